/*
 * Drives one node from the per-frame data in root.animInfo.nodes[nodeId]. Each update takes the
 * pose at ui.frame, blended toward ui.frame+1 by ui.interpolate. It uses baked matrices when the
 * frame's multiplier is not negative, and coordinates otherwise. While a fade runs (fadeProgress
 * below 1), it blends from the pose that saveCoordinates stored. It then chooses the drawing from
 * the key frames, shifts the translation by pivot deltas passed down the tree, and recurses into
 * the children. deleteCoordinates clears the stored pose so that the next save starts fresh.
 */
using System;
using UnityEngine;
using ToomBoomToUnity;


public class ToonBoomNode : ToonBoomSprite
{
	[SerializeField]
	internal ToonBoomAnimation root;
	
	[SerializeField]
	internal int nodeId;
	/// <summary>
	/// False means the next saveCoordinates stores the new pose as it is, instead of blending from
	/// an old one.
	/// </summary>
	bool hasCoordinates;
	public float extraZ;
	Coordinates currentCoordinate=new Coordinates();
	DrawingKeyFrame dkf=new DrawingKeyFrame(0,0);
	internal TBData.NodeData nodeData {
		get {
			return root.animInfo.nodes[nodeId];
		}
	}


	protected override void deleteCoordinates ()
	{
		hasCoordinates=false;
		base.deleteCoordinates ();
	}
	protected override void  saveCoordinates (updateInfo ui, float fadeProgress)
	{
		if (nodeId>=0) {
			TBData.NodeData nodeData=this.nodeData;
			
			Coordinates[] cs=nodeData.coordinates;
			
			// Both ui.frame and ui.frame+1 are indexed below, so this logs when the second would
			// be past the end.
			if(ui.frame+1>=cs.Length)
				UnityEngine.Debug.Log(this.name+" "+ui.frame+" "+cs.Length);
			
			
			
			CoordinatesStruct c1=cs[ui.frame].lerped(cs[ui.frame+1],ui.interpolate);
			if(hasCoordinates){
				// A stored pose is blended toward the new one by fadeProgress, so an interrupted
				// fade continues from where it was.
				c1=currentCoordinate.lerped(c1,fadeProgress);
			}
			currentCoordinate.setPropertiesFrom(c1);
			hasCoordinates=true;
		}
		base.saveCoordinates (ui, fadeProgress);
	}
	public void update (updateInfo ui, Matrix4x4 parent, Vector2 parentPivot ,float fadeProgress , float extraz ) {
		update ( ui,  parent,  parentPivot, fadeProgress ,extraz , new Vector2 (0f,0f));
	}
	
	public override int PictureCount {
		get {
			return base.PictureCount;
		}
	}
	public override void update (updateInfo ui, Matrix4x4 parent, Vector2 parentPivot,float fadeProgress , float extraz ,Vector2 currentPivot) {
		
		z=0;
		
		if (nodeId>=0) {
			
			TBData.NodeData nodeData=this.nodeData;
			
			Matrix4x4[] matrices=nodeData.matrices;
			Coordinates[] coordinates=nodeData.coordinates;
			DrawingKeyFrame[] drawingKeyFrames=nodeData.keyFrames;
			Frame[] frames= nodeData.frames;
			
			
			Matrix4x4 curMat;
			// A multiplier that is zero or more selects matrix blending with the linear part
			// scaled by 1-ui.mul*mul. For example, ui.mul 1 and mul 0.25 scale it by 0.75. A
			// negative multiplier selects coordinates.
			float mul=nodeData.multiplayers[ui.frame];
			
			if(fadeProgress<1){
				// last animation with fadein which first frame is greater then last animation last frame
				CoordinatesStruct c1=coordinates[ui.frame].lerped(coordinates[ui.frame+1],ui.interpolate);
				curMat=currentCoordinate.lerped(c1,fadeProgress).matrix;
			}else if (mul>=0) {
				// Blends matrix entries directly rather than angles.
				curMat=lerp(matrices[ui.frame],matrices[ui.frame+1], ui.interpolate ,1f-ui.mul*mul);
			}else{
				CoordinatesStruct c1=coordinates[ui.frame].lerped(coordinates[ui.frame+1],ui.interpolate);
				curMat=c1.matrix;
			}
			
			if(nodeData.drawable){
				// A node disabled by a modify node that took its image is drawn by that node.
				if(enabled)addToSheet ();
				
				dkf.frame=ui.frame;
				
				int ind=Array.BinarySearch(drawingKeyFrames,dkf);
				// Same lookup as in ToonBoomModifyNode, so ind is -1 when the frame lies before
				// the first key.
				if(ind<0){ind=~ind;ind--;}
				// A frame before the first key frame shows no drawing (index 0).
				int j=ind<0?0:drawingKeyFrames[ind].index;
				
				if(j<frames.Length && j>=0){
					this.frame= frames[j];	
					// calculate pivot of child and of parent
					
					if(frame.originalSize.x>0){
						
						// Pivots are in pixels; the factor 0.01 matches the pixel size used in
						// draw.
						Vector2 childPivotScaled=nodeData.pivots[j-1]*0.01f;
						// The translation moves by how far this drawing's pivot lies from the
						// parent's. Children then measure from this pivot and get the delta as
						// currentPivot.
						Vector2 deltaPivot=childPivotScaled-parentPivot;
						parentPivot=childPivotScaled;
						
						currentPivot=deltaPivot;
						curMat.m03+=deltaPivot.x;
						curMat.m13+=deltaPivot.y;
						
						
					}else{
						
						// An image with no size reuses the pivot offset passed down and adds it to
						// the pivot handed to children.
						Vector2 pivot=currentPivot;
						curMat.m03+=pivot.x;
						curMat.m13+=pivot.y;
						
						
						parentPivot=pivot+parentPivot;
						
					}
					
				}
				}else{
					
					// Non-drawable nodes use a single fixed pivot from the node data.
					Vector2 pivot=nodeData.pivot;
					Vector2 deltaPivot=pivot-parentPivot;
			
			curMat.m03+=deltaPivot.x;
			curMat.m13+=deltaPivot.y;
			
			parentPivot=pivot;
			
		}
		
		// z comes from the local matrix, before the parent's matrix is applied.
		this.z=-curMat.m23;
		
		curmat =parent*curMat;
		
		
		
		}else{
			// With no node data the node passes its parent's matrix unchanged.
			curmat=parent;
		}
		
		this.z+=extraz+extraZ;
		var d=this.z;
		for (var i=0; i<children.Count; i++) {
			ToonBoomSprite child=children[i];
			d+=0.00001f;
			if(child.gameObject.activeSelf)
				child.update (ui, curmat, parentPivot, fadeProgress, d,currentPivot);
		}
		
		
		
		
		// After the children are updated, the root's world z goes into this node's matrix and z.
		float r=root.thisTransform.position.z;
		curmat.m23=r;
		z+=r;
		
	}
	
	
	/// <summary>
	/// Rebuilds children depth-first from Transform children that have a ToonBoomNode. It sets the
	/// parent field directly, so Transforms are not reparented.
	/// </summary>
	protected void refreshHierarchy () {
		children.Clear ();
		
		foreach (Transform t in Tr) {
			ToonBoomNode node=t.GetComponent<ToonBoomNode>();
			if(node){
				node.parent=this;
				children.Add(node);
				node.refreshHierarchy();
			}
		}
	}
	
	bool b;
	void Update(){
		b=true;
	}
	
	
	void addToSheet(){
		Sheet.AddSprite (this,PictureCount);
	}
	
	
	[System.Serializable]
	public class DrawingKeyFrame : System.IComparable<DrawingKeyFrame>
	{
	   public int frame;
	   public int index;
		public DrawingKeyFrame(int frame, int index){
			this.frame=frame;
			this.index=index;
		}
		/// <summary>
		/// Orders by frame only, so key frames must be sorted by frame for BinarySearch, and a key
		/// matches any entry with the same frame.
		/// </summary>
		public int CompareTo(DrawingKeyFrame other){
			return -other.frame+this.frame;
		} 
	}
	
	public void printMatrixList(){
		ToonBoomNode spr = this;
		System.Text.StringBuilder str=new System.Text.StringBuilder();
		for (int i=0 ;i< spr.nodeData.matrices.Length;i++) {
			var m=spr.nodeData.matrices[i];
			// Prints rows in the order 2, 3, 0, 1.
			str.AppendLine(m.GetRow(2)+" "+m.GetRow(3)+" "+m.GetRow(0)+" "+m.GetRow(1));
		}
		Debug.Log(str);
	}
	
	[System.Serializable]
	
	internal class CoordinatePair{
		public Coordinates c1;
		public Coordinates c2;
		
		public CoordinatePair(Coordinates c1,Coordinates c2){
			this.c1=c1;
			this.c2=c2;
		}
		public Matrix4x4 interpolate(float t){
			return c1.lerped(c2,t).matrix;
		}
	}
	
	
	private static float lerp(float  f1, float f2,float amount){
		return f1+(f2-f1)*amount;
	}
	
	/// <summary>
	/// Blends only the 2x2 linear part and the x,y translation; every other entry comes from m1.
	/// </summary>
	private static Matrix4x4 lerp(Matrix4x4 m1, Matrix4x4 m2,float amount){
		m1.m00= lerp(m1.m00, m2.m00, amount);
		m1.m10= lerp(m1.m10, m2.m10, amount);
		m1.m01= lerp(m1.m01, m2.m01, amount);
		m1.m11= lerp(m1.m11, m2.m11, amount);
		
		m1.m03= lerp(m1.m03, m2.m03, amount);
		m1.m13= lerp(m1.m13, m2.m13, amount);
		return m1;
	}
	
	/// <summary>
	/// Scales only the linear part by mul. For example, m00 values 1 and 3 at amount 0.5 with mul
	/// 0.5 give 1, while the translation stays unscaled.
	/// </summary>
	public static Matrix4x4 lerp(Matrix4x4 m1,Matrix4x4 m2, float amount , float mul){
		m1.m00= lerp(m1.m00, m2.m00, amount)*mul;
		m1.m10= lerp(m1.m10, m2.m10, amount)*mul;
		m1.m01= lerp(m1.m01, m2.m01, amount)*mul;
		m1.m11= lerp(m1.m11, m2.m11, amount)*mul;
		
		m1.m03= lerp(m1.m03, m2.m03, amount);
		m1.m13= lerp(m1.m13, m2.m13, amount);
		return m1;
	}
	
}
