/*
 * Draws a Mesh with a Material instead of adding quads to the shared vertex arrays: draw returns
 * the index unchanged and PictureCount is 0. After the base update has computed curmat, the mesh
 * is submitted with Graphics.DrawMesh on layer 0.
 */
using UnityEngine;
using static SpriteSheet;
public class ToonBoomMeshSprite:ToonBoomSprite{

	public Mesh mesh;

	public override int PictureCount {
		get {
			return 0;
		}
	}
	public Material material;


	public override int draw (DynamicArray<Vector3> verts, DynamicArray<Vector2> uv, DynamicArray<Color> colors, int index)
	{
		return index;
		
	}

	public override void update (updateInfo ui, Matrix4x4 parent, Vector2 parentPivot, float fadeProgress, float extraz, Vector2 currentPivot)
	{
		base.update (ui, parent, parentPivot, fadeProgress, extraz, currentPivot);
		if(mesh){
			Graphics.DrawMesh(mesh, curmat, material, 0);
		}
	}

	void Update(){
	}
}
