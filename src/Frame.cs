using System;
using UnityEngine;

/// <summary>
/// One picture of an atlas. topLeft and bottomRight are atlas pixels (y counted down), anchor is the
/// pixel offset of the picture centre from the pivot (y up), size is in world units (pixels / 100).
/// </summary>
[Serializable]
public class Frame {
	public Vector2 topLeft;
	public Vector2 bottomRight;
	public Vector2 anchor;
	public Vector2 size;
	public Vector2 originalSize;

	/// <summary>
	/// An empty frame draws nothing.
	/// </summary>
	public Frame() {
	}

	/// <summary>
	/// A null frame gives an empty copy.
	/// </summary>
	public Frame(Frame other) {
		if (other != null) {
			topLeft = other.topLeft;
			bottomRight = other.bottomRight;
			anchor = other.anchor;
			size = other.size;
			originalSize = other.originalSize;
		}
	}

	public Frame(SpriteAttribute attr) {
		topLeft = new Vector2(attr.xPos, attr.yPos);
		bottomRight = new Vector2(attr.xPos + attr.width, attr.yPos + attr.height);
		anchor = new Vector2(attr.offsetX, attr.offsetY);
		size = new Vector2(attr.width, attr.height) / 100f;
		originalSize = new Vector2(attr.originalWidth, attr.originalHeight);
	}

	/// <summary>
	/// Moves every edge px pixels inwards.
	/// </summary>
	public void shrinkBy(int px) {
		topLeft += new Vector2(px, px);
		bottomRight -= new Vector2(px, px);
		size -= new Vector2(px, px) * 0.02f;
	}

	/// <summary>
	/// A Unity sprite on the sheet's texture with this frame's rectangle, pivot at the anchor.
	/// </summary>
	public UnityEngine.Sprite generateUnitySprite(SpriteSheet sheet) {
		Texture2D texture = (Texture2D)sheet.material.mainTexture;
		Vector2 px = bottomRight - topLeft;
		Rect rect = new Rect(topLeft.x, texture.height - bottomRight.y, px.x, px.y);
		Vector2 pivot = new Vector2(0.5f - anchor.x / px.x, 0.5f - anchor.y / px.y);
		return UnityEngine.Sprite.Create(texture, rect, pivot, 100f);
	}
}
