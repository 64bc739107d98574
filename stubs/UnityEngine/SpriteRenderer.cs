// Stand-in for UnityEngine.SpriteRenderer: holds the sprite and the tint it is given; draws nothing.
namespace UnityEngine
{
	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
}
