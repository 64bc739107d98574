// Stand-in for UnityEngine.Sprite: a rectangle of a texture with a pivot; holds what it is made from.
namespace UnityEngine
{
	public sealed partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>Pivot in pixels from the rectangle's bottom-left corner, as in Unity.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}
	}
}
