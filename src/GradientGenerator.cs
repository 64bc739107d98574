using UnityEngine;

/// <summary>
/// A quad of size whose vertex colours run from bottomColor at its base to topColor at its top.
/// The pivot is the bottom centre, so a generated object stands on its position like the
/// background sprites. Every generated object shares the one mesh that refreshMesh rebuilds.
/// </summary>
public class GradientGenerator : MonoBehaviour
{
	public Vector2 size = new Vector2(1, 1);
	public Color topColor = Color.white;
	public Color bottomColor = Color.black;
	public Material material;

	Mesh mesh;

	/// <summary>
	/// Rebuilds the quad from size and colours; objects made before see the change.
	/// </summary>
	public void refreshMesh()
	{
		if(mesh == null)
		{
			mesh = new Mesh();
			mesh.name = name;
		}
		mesh.Clear();
		float x = size.x * 0.5f;
		// Top left, top right, bottom right, bottom left, as the sprite sheets write quads.
		mesh.vertices = new Vector3[] { new Vector3(-x, size.y, 0), new Vector3(x, size.y, 0), new Vector3(x, 0, 0), new Vector3(-x, 0, 0) };
		mesh.uv = new Vector2[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
		mesh.colors = new Color[] { topColor, topColor, bottomColor, bottomColor };
		mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// A new object that shows the gradient with material; the mesh is built first if needed.
	/// </summary>
	public Transform generateObject()
	{
		if(mesh == null)
		{
			refreshMesh();
		}
		var go = new GameObject(name);
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		return go.transform;
	}
}
