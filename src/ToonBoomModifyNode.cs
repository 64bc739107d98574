/*
 * A sprite that replace inserts between an existing sprite and that sprite's children. replace
 * moves every child under it and makes it a child of the original. It can also take over drawing:
 * it gets the original's enabled state and root data, and the original is disabled. update
 * composes its matrix from its own Transform and, when it has a node id, picks its drawing from
 * the node's key frames before updating its children.
 */
using System;
using System.Collections.Generic;
using ToomBoomToUnity;
using UnityEngine;

public class ToonBoomModifyNode : ToonBoomSprite
{
	[SerializeField]
	public ToonBoomAnimation root;
	
	[SerializeField]
	public int nodeId = -1;


	/// <summary>
	/// Reused as the search key for each BinarySearch; CompareTo looks only at frame.
	/// </summary>
	ToonBoomNode.DrawingKeyFrame dkf = new ToonBoomNode.DrawingKeyFrame (0,0);
	

	internal TBData.NodeData nodeData {
		get {
			return root.animInfo.nodes[nodeId];
		}
	}
	public static ToonBoomModifyNode construct(GameObject go , int sheetIndex , Frame frame){
		ToonBoomModifyNode node=go.AddComponent<ToonBoomModifyNode>();
		node.SheetIndex=sheetIndex;
		node.Frame=frame;
		node.Tr.localPosition=new Vector3(0,0,0);
		node.children=new List<ToonBoomSprite>(0);
		return node;
	}
	
	public static ToonBoomModifyNode replaceNode(ToonBoomNode spr, bool takeImage = true) {
		return replace ( spr ,takeImage,spr.root,spr.nodeId );
	}
	public static ToonBoomModifyNode replace(ToonBoomSprite spr ,bool takeImage = true	,ToonBoomAnimation root = null ,int nodeId = -1){
		ToonBoomModifyNode node = construct (new GameObject ("modify"), spr.SheetIndex, spr.Frame);
		if (takeImage) {
			node.enabled = spr.enabled;
			spr.enabled = false;
			node.root = root;
			node.nodeId = nodeId;
		} else {
			node.enabled = false;
		}
		// The loop ends because the Parent setter removes each child from spr.children.
		while (spr.children.Count > 0) {
			spr.children[0].Parent = node;
		}
		node.Parent = spr;
		// Reset after reparenting, because setting Transform.parent keeps the world position.
		node.Tr.localPosition = new Vector3 (0f, 0f, 0f);
		node.Tr.localScale=new Vector3(1,1,1);
		return node;
	}
	public override void update (updateInfo ui, Matrix4x4 parent, Vector2 parentPivot, float fadeProgress, float extraz, Vector2 currentPivot)
	{
		float d=0;
		Vector3 pos = this.Tr.localPosition;
		Vector3 scale = this.Tr.localScale;
		Matrix4x4 curMat=Matrix4x4.TRS(pos, Tr.localRotation, scale);
		curmat = parent * curMat;
		if (nodeId>=0) {
			dkf.frame=ui.frame;
			
			ToonBoomNode.DrawingKeyFrame[] dkfs=nodeData.keyFrames;
			Frame[] frames= nodeData.frames;
			int ind=Array.BinarySearch(dkfs,dkf);
			// A miss gives the complement of the insertion point, and minus one selects the last
			// key before the frame. For example, keys at 0, 5 and 10 with frame 7 give ~2, so the
			// index is 2-1=1, the key at 5.
			if(ind<0){ind=~ind;ind--;}
			int j=dkfs[ind].index;
			
			if(j<frames.Length && j>=0){
				this.frame= frames[j];	
			}
		}
		this.z=-curMat.m23+extraz;
		d=z;
		for (var i=0; i<children.Count; i++) {
			ToonBoomSprite child=children[i];
			// Each later child gets a z larger by 0.00001, which orders siblings.
			d+=0.00001f;
			if(child.gameObject.activeSelf)
				child.update (ui, curmat, parentPivot,fadeProgress, d,currentPivot);
		}
		
		// Children received the full matrix before z is cleared here for this node's own drawing.
		curmat.m23=0;
		
	}
	
	void Update(){
		
		if (thisTransform) {
			Sheet.AddSprite (this,PictureCount);
			
		}
	}

}
