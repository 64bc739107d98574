using System;
using UnityEngine;

/// <summary>
/// One picture of a sprite sheet. Each frame it registers with its sheet, which sorts the sprites by
/// z and lets each write its quads into the sheet's single mesh in LateUpdate.
/// </summary>
[ExecuteInEditMode]
public class Sprite : MonoBehaviour, IComparable<Sprite> {
	[SerializeField]
	int sheetIndex;
	[SerializeField]
	protected Frame frame;
	public Color color = Color.white;
	/// <summary>
	/// Shift of the picture as a fraction of the frame size: (0,-0.5) puts the bottom centre on the
	/// position.
	/// </summary>
	public Vector2 anchor;
	/// <summary>
	/// Depth the sheet sorts by; the farthest (largest z) is drawn first.
	/// </summary>
	[NonSerialized]
	public float z;
	[NonSerialized]
	protected Transform thisTransform;
	/// <summary>
	/// The last quad drawn, for sprites that keep it (the caller allocates it).
	/// </summary>
	[NonSerialized]
	protected Vector3[] fixedPoints;

	public int SheetIndex {
		get { return sheetIndex; }
		set { sheetIndex = value; }
	}

	public SpriteSheet Sheet {
		get { return SpriteSheetManager.Singelton.getSheet(sheetIndex); }
	}

	public Frame Frame {
		get { return frame; }
		set { frame = value; }
	}

	public Color RealColor {
		set { color = value; }
	}

	/// <summary>
	/// Valid right after AddComponent, and in subclasses that declare their own Awake.
	/// </summary>
	public Transform Tr {
		get {
			if (thisTransform == null) {
				thisTransform = transform;
			}
			return thisTransform;
		}
	}

	public virtual int PictureCount {
		get { return 1; }
	}

	void Awake() {
		thisTransform = transform;
	}

	void OnEnable() {
		thisTransform = transform;
	}

	public void Start() {
	}

	/// <summary>
	/// Registers with the sheet; a sprite without a frame or a sheet draws nothing.
	/// </summary>
	void Update() {
		if (frame == null) {
			return;
		}
		SpriteSheet sheet = Sheet;
		if (sheet != null) {
			z = Tr.position.z;
			sheet.AddSprite(this, PictureCount);
		}
	}

	public void setFrameName(string frameName) {
		Frame = Sheet.getFrame(frameName);
	}

	public int CompareTo(Sprite other) {
		return other.z.CompareTo(z);
	}

	/// <summary>
	/// Writes the sprite's quads from index on and returns the next free quad index.
	/// </summary>
	public virtual int draw(SpriteSheet.DynamicArray<Vector3> verts, SpriteSheet.DynamicArray<Vector2> uv, SpriteSheet.DynamicArray<Color> colors, int index) {
		drawi(verts, uv, colors, index);
		return index + 1;
	}

	/// <summary>
	/// Writes one quad of the frame at quad index: top left, top right, bottom right, bottom left.
	/// </summary>
	protected void drawi(SpriteSheet.DynamicArray<Vector3> verts, SpriteSheet.DynamicArray<Vector2> uv, SpriteSheet.DynamicArray<Color> colors, int index) {
		Vector2 tr;
		Vector2 bl;
		bltrg(frame.topLeft, frame.bottomRight, out tr, out bl);
		Matrix4x4 matrix = Tr.localToWorldMatrix;
		int ind = index * 4;
		// Pixels to world units, 100 pixels to one unit.
		verts[ind] = matrix.MultiplyPoint3x4(new Vector3(bl.x, tr.y, 0) * 0.01f);
		verts[ind + 1] = matrix.MultiplyPoint3x4(new Vector3(tr.x, tr.y, 0) * 0.01f);
		verts[ind + 2] = matrix.MultiplyPoint3x4(new Vector3(tr.x, bl.y, 0) * 0.01f);
		verts[ind + 3] = matrix.MultiplyPoint3x4(new Vector3(bl.x, bl.y, 0) * 0.01f);
		SpriteSheet sheet = Sheet;
		fillUvs(uv, ind, sheet.multiplyUv(frame.topLeft), sheet.multiplyUv(frame.bottomRight));
		colors[ind] = color;
		colors[ind + 1] = color;
		colors[ind + 2] = color;
		colors[ind + 3] = color;
	}

	/// <summary>
	/// Corners of the quad in pixels around the pivot, from the frame's atlas corners (tl, rd).
	/// </summary>
	protected void bltrg(Vector2 tl, Vector2 rd, out Vector2 tr, out Vector2 bl) {
		Vector2 size = tl - rd;
		Vector2 half = size * 0.5f;
		Vector2 shift = new Vector2(size.x * anchor.x, size.y * anchor.y);
		bl = half + frame.anchor + shift;
		tr = -half + frame.anchor + shift;
	}

	/// <summary>
	/// Takes UVs already converted by the sheet.
	/// </summary>
	protected void fillUvs(SpriteSheet.DynamicArray<Vector2> uv, int vertIndex, Vector2 tlUv, Vector2 brUv) {
		uv[vertIndex] = new Vector2(tlUv.x, tlUv.y);
		uv[vertIndex + 1] = new Vector2(brUv.x, tlUv.y);
		uv[vertIndex + 2] = new Vector2(brUv.x, brUv.y);
		uv[vertIndex + 3] = new Vector2(tlUv.x, brUv.y);
	}

	protected void updateFixedPoints(int vertIndex, SpriteSheet.DynamicArray<Vector3> verts) {
		for (int i = 0; i < 4; i++) {
			fixedPoints[i] = verts[vertIndex + i];
		}
	}

	/// <summary>
	/// Scales the transform so the frame fills size (world units); keepAspect scales both axes
	/// alike so the frame fits inside.
	/// </summary>
	public void fitInto(Vector2 size, bool keepAspect) {
		float x = size.x / frame.size.x;
		float y = size.y / frame.size.y;
		if (keepAspect) {
			x = y = Mathf.Min(x, y);
		}
		Tr.localScale = new Vector3(x, y, 1);
	}
}
