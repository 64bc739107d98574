// Stand-in for NGUI's UIPanel: a clipped panel's view is its clip region's size, an unclipped
// one sees the whole screen.
using UnityEngine;

public partial class UIPanel : MonoBehaviour
{
	/// <summary>Clip region: centre x, y and size z (width), w (height); size 0 means no clipping.</summary>
	public Vector4 baseClipRegion;

	public Transform cachedTransform { get { return transform; } }

	public Vector2 GetViewSize()
	{
		if (baseClipRegion.z > 0 && baseClipRegion.w > 0) return new Vector2(baseClipRegion.z, baseClipRegion.w);
		return new Vector2(Screen.width, Screen.height);
	}
}
