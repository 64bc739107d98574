// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite) and UIAtlas: they hold what is set
// (colour, alpha, text). Nothing is drawn.
using UnityEngine;

public partial class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	public float alpha { get { return color.a; } set { color.a = value; } }
	public Transform cachedTransform { get { return transform; } }
}

public partial class UILabel : UIWidget
{
	public string text = "";
}

public partial class UISprite : UIWidget { }

public partial class UIAtlas : MonoBehaviour { }
