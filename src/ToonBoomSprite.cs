/*
 * Base node of a sprite tree. update walks down the tree and stores in curmat the parent's matrix
 * times this node's local matrix. draw writes this sprite's quad, transformed by curmat, into
 * shared vertex, uv and color arrays. The Parent setter keeps the children lists and the Transform
 * hierarchy in agreement. saveCoordinates and deleteCoordinates only recurse here, for subclasses
 * to extend.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ToomBoomToUnity;
using static SpriteSheet;

public class ToonBoomSprite : Sprite 
{
	
	[SerializeField]
	internal List<ToonBoomSprite> children;
	
	[SerializeField]
	protected ToonBoomSprite parent;
	
	
	/// <summary>
	/// Set during update and read by draw, so draw shows the pose from the last update.
	/// </summary>
	[SerializeField]
	internal Matrix4x4 curmat=Matrix4x4.identity;

	public Matrix4x4 CurrentMatrix{
		get{
			return curmat;
		}
	}



	virtual protected void deleteCoordinates(){
		for (int i=0; i<children.Count; i++) {
			children[i].deleteCoordinates();
		}
	}
	virtual protected void saveCoordinates(updateInfo ui, float fadeProgress){
		for (int i=0; i<children.Count; i++) {
			children[i].saveCoordinates(ui,fadeProgress);
		}
	}

	public void setSheetIndexTraversal(int sheetIndex){
		SheetIndex=sheetIndex;
		if(children!=null)
			for (int i=0; i<children.Count; i++) {
				children[i].setSheetIndexTraversal(sheetIndex);
			}
	}

	/// <summary>
	/// frame is the current index, interpolate is the fraction toward frame+1, and mul scales
	/// multipliers in ToonBoomNode.
	/// </summary>
	public class updateInfo{
		public int frame;
		public float interpolate;
		public Matrix4x4 mat;
		public float mul=1;

		public override string ToString() {
			return frame+" "+interpolate;
		}
	}


	public ToonBoomSprite Parent {
		get {
			return parent;
		}
		set {
			// Assigning the same parent again removes this node and adds it back at the end of the
			// list.
			if(parent)
				parent.children.Remove(this);
			parent=value;
			if(parent){
				parent.children.Add(this);	
				// Setting Transform.parent keeps the world position, not the local one.
				this.Tr.parent=parent.Tr;
			}
			else{
				this.Tr.parent=null;
			}
		}
	}


	public static ToonBoomSprite construct(string objectName , int sheetIndex , Frame frame){
		GameObject go=new GameObject(objectName);
		return construct(go,sheetIndex,frame);
	}
	public static ToonBoomSprite construct(GameObject go , int sheetIndex , Frame frame){
		ToonBoomSprite node=go.AddComponent<ToonBoomSprite>();
		node.SheetIndex=sheetIndex;
		node.Frame=frame;
		node.Tr.localPosition=new Vector3(0,0,0);
		node.children=new List<ToonBoomSprite>(0);
		return node;
	}

	public void setColor(Color color){
		this.color=color;
		for (int i=0; i<children.Count; i++) {
			(children[i]).setColor (color);
		}
	}
	public virtual  void update (updateInfo ui, Matrix4x4 parent, Vector2 parentPivot) {
		// A fadeProgress of 1.1 is above 1, so no fade blending happens.
		this.update (ui, parent,parentPivot ,1.1f,0f, new Vector2());
	}
	public virtual  void update (updateInfo ui, Matrix4x4 parent, Vector2 parentPivot,float fadeProgress , float extraz , Vector2 currentPivot ) {
		
		// A local variable, so the z field is not changed; children get extraz values starting at
		// 0.00001.
		float z=0;
		Vector3 pos = this.Tr.localPosition;
		Vector3 scale = this.Tr.localScale;
		
		// Only localPosition and localScale are used; rotation is ignored.
		Matrix4x4 curMat=Matrix4x4.identity;
		
		curMat.m03+=pos.x;
		curMat.m13+=pos.y;
		curMat.m23+=pos.z;
		
		curMat.m00=scale.x;
		curMat.m11=scale.y;
		curMat.m22=scale.z;
		
		
		curmat=parent*curMat;
		
		var childZ=z;
		for (var i=0; i<children.Count; i++) {
			ToonBoomSprite child=children[i];
			childZ+=0.00001f;
			if(child.gameObject.activeSelf)
				child.update (ui, curmat, parentPivot, fadeProgress, childZ,currentPivot);
		}
	}
	
	
	public override int draw(DynamicArray<Vector3> verts, DynamicArray<Vector2> uv, DynamicArray<Color> colors, int index)
	{
		// Unity overloads == so that a destroyed component compares equal to null; in that case
		// the index still advances.
		if(this==null){return index+PictureCount;}
		
		
		Matrix4x4 mat=this.curmat;
		
		
		Frame frame= this.frame;
		
		
		Vector2 tl=frame.topLeft;
		Vector2 rd=frame.bottomRight;
		
		Vector2 tr;
		Vector2 bl;
		bltrg(tl, rd,out tr , out  bl) ;
		
		
		tl=Sheet.multiplyUv(tl);
		rd=Sheet.multiplyUv(rd);
		
		// Each sprite fills four consecutive slots.
		int vertIndex=index*4;
		
		colors[vertIndex]=this.color;
		colors[vertIndex+1]=this.color;
		colors[vertIndex+2]=this.color;
		colors[vertIndex+3]=this.color;
		
		// For example, an edge of 200 pixels becomes 2 units.
		float k=0.01f; // pixel per unit
		
		verts[vertIndex+3]=mat.MultiplyPoint3x4(new Vector3(bl.x,bl.y,0)*k);
		verts[vertIndex+2]=mat.MultiplyPoint3x4(new Vector3(tr.x,bl.y,0)*k);
		verts[vertIndex+1]=mat.MultiplyPoint3x4(new Vector3(tr.x,tr.y,0)*k);
		verts[vertIndex+0]=mat.MultiplyPoint3x4(new Vector3(bl.x,tr.y,0)*k);
		
		
		fillUvs(uv,index*4, tl,rd);
		return index+1;
	}
	
	/// <summary>
	/// Yields lazily, depth-first, each node before its children.
	/// </summary>
	public IEnumerable<ToonBoomSprite> allHierarchy{
		get {
			yield return this;
			foreach(ToonBoomSprite s in children)
				foreach(var k in s.allHierarchy)
					yield return k;
		}
	}
	
	
}
