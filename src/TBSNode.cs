/*
 * A node in the tree that TBSAnimation builds. Each update reads its NodeData through root and
 * nodeId, interpolates coordinates between ui.frame and ui.frame+1, and may blend them with a
 * saved pose. It then offsets the result by pivots, picks the drawing from key frames, writes the
 * local transform and recurses into active children. saveCoordinates and deleteCoordinates keep
 * and clear the saved pose for cross fades.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using ToomBoomToUnity;
using static ToonBoomNode;

using Object = UnityEngine.Object;

public class TBSNode : MonoBehaviour 
{
	/// <summary>
	/// Frame index, interpolation weight toward the next frame, and mul, all written by
	/// TBSAnimation.
	/// </summary>
	public class updateInfo
	{
		public int frame;
		public float interpolate;
		public Matrix4x4 mat;
		public float mul = 1;

		public override string ToString()
		{
			return frame + " " + interpolate;
		}
	}

	
	public SpriteRenderer sprite;
	public Transform tr;
	public List<TBSNode> children; 
	[SerializeField] protected TBSNode parent;

	[SerializeField] internal TBSAnimation root;
	[SerializeField] internal int nodeId;

	/// <summary>
	/// Set once a pose is saved; later saves blend from currentCoordinate instead of replacing it.
	/// </summary>
	bool hasCoordinates;

	Coordinates currentCoordinate = new Coordinates();

	/// <summary>
	/// Shared search key for the key-frame lookup.
	/// </summary>
	static ToonBoomNode.DrawingKeyFrame dkf = new ToonBoomNode.DrawingKeyFrame(0,0);

	internal TBData.NodeData nodeData {
		get {
			return root.animInfo.nodes[nodeId];
		}
	}

	public TBSNode Parent {
		get {
			return parent;
		}
		// Keeps children lists and transform parents in step: the node leaves the old parent's
		// list, joins the new one's and reparents tr, or detaches tr when the value is null.
		set {
			if (parent) 
			{
				parent.children.Remove(this);
			}
			parent = value;
			if (parent) 
			{
				parent.children.Add(this);
				tr.parent = parent.tr;
			} 
			else 
			{
				tr.parent = null;
			}			
		}
	}

	public void setColor(Color color)
	{
		if (sprite) 
		{
			sprite.color = color;
		}
		for (int i=0; i<children.Count; i++)
		{
			children[i].setColor(color);
		}
	}

	/// <summary>
	/// Stores the pose between ui.frame and frame+1. If a pose is already saved, it blends from
	/// that pose by fadeProgress, so an interrupted fade starts from what was shown. ui.frame+1
	/// must be within coordinates; otherwise a log line is written before indexing.
	/// </summary>
	protected virtual void saveCoordinates(updateInfo ui, float fadeProgress)
	{
		if (nodeId >= 0)
		{
			TBData.NodeData nd = nodeData;
			Coordinates[] crds = nd.coordinates;
			if (ui.frame+1>=crds.Length) {
				Debug.Log(name + " " + ui.frame + " " + crds.Length);
			}
			CoordinatesStruct c0 = crds[ui.frame].lerped(crds[ui.frame+1], ui.interpolate);
			if (hasCoordinates) 
			{
				c0 = currentCoordinate.lerped(c0, fadeProgress);
			}
			currentCoordinate.setPropertiesFrom(c0);	
			hasCoordinates = true;
		}
		for (int i=0; i<children.Count; i++)
		{
			children[i].saveCoordinates(ui, fadeProgress);
		}
	}

	protected virtual void deleteCoordinates() {
		hasCoordinates = false;
		for (int i=0; i<children.Count; i++)
		{
			children[i].deleteCoordinates();
		}
	}

	/// <summary>
	/// A fadeProgress below 1 blends from the saved pose; TBSAnimation passes 1.1 to use the
	/// interpolated pose alone.
	/// </summary>
	public void update(updateInfo ui, Vector2 parentPivot, float fadeProgress, float extraz, Vector2 currentPivot)
	{
		if (nodeId>=0)
		{
			TBData.NodeData nd = nodeData;
			Coordinates[] crds = nd.coordinates;
			ToonBoomNode.DrawingKeyFrame[] frs = nd.keyFrames;
			UnityEngine.Sprite[] sprs = nd.unitySprites;

			CoordinatesStruct c0;
			if (fadeProgress < 1.0f) 
			{
				CoordinatesStruct c00 = crds[ui.frame].lerped(crds[ui.frame+1], ui.interpolate);
				c0 = currentCoordinate.lerped(c00, fadeProgress);
			} else {
				c0 = crds[ui.frame].lerped(crds[ui.frame+1], ui.interpolate);
			}

			if (nd.drawable) 
			{
				dkf.frame = ui.frame;
				// Finds the last key frame at or before ui.frame; a frame before the first key
				// gives index -1 and shows no drawing (index 0).
				int keyFrameIndex = Array.BinarySearch<ToonBoomNode.DrawingKeyFrame>(frs, dkf);
				if (keyFrameIndex<0) {
					keyFrameIndex = ~keyFrameIndex;
					keyFrameIndex--;
				}


				// Drawing indices count from 1, so pivots is read at index-1. Index 0 hits the
				// unassigned slot 0 of unitySprites, which clears the sprite and keeps
				// currentPivot.
				int index = keyFrameIndex<0 ? 0 : frs[keyFrameIndex].index;
				if (index>=sprs.Length || index<0) 
				{
				}
				else 
				{	
					sprite.sprite = sprs[index];
					if (sprs[index]) 
					{
						Vector2 pivot = nd.pivots[index-1]; //pivot where drawing should be located
						pivot *= 0.01f; //pixels to units
						Vector2 pivotDelta = pivot - parentPivot;//important!
						parentPivot = pivot;
						currentPivot = pivotDelta;
						//displace Unity's sprite relatively to node's pivot
						c0.Pos_x += pivotDelta.x;
						c0.Pos_y += pivotDelta.y;
					} 
					else 
					{
						//displace according to usual pivot
						Vector2 pivotDelta = currentPivot;
						c0.Pos_x += pivotDelta.x;
						c0.Pos_y += pivotDelta.y;	
						parentPivot = pivotDelta + parentPivot;	
					}
				}
			} else {
				// Non-drawable nodes are offset by their general pivot relative to the parent's
				// pivot.
				Vector2 pivot = nd.pivot; //pivot where drawing should be located
				Vector2 pivotDelta = pivot - parentPivot;//important!
				c0.Pos_x += pivotDelta.x;
				c0.Pos_y += pivotDelta.y;	
				parentPivot = pivot;
			}
			if (nd.pivot.x!=0) {
			}
			//fix, cause animation might be fucked upside down in some rare cases
			c0.Pos_z += extraz;
			// Scales depth down; with the sibling steps below, the third child gets extraz 0.0003,
			// which shifts its z by -0.0000003.
			c0.Pos_z *= -.001f;
			setCoords(c0);
		} else {

		}
		if (parent) 
		{
		}
		float z = 0f;
		// Inactive children still take a z step, so their siblings keep the same depth when one is
		// hidden.
		for (int i=0; i<children.Count; i++)
		{
			TBSNode node = children[i];
			z += 0.0001f;
			if (node.gameObject.activeSelf)
			{
				node.update(ui, parentPivot, fadeProgress, z, currentPivot);
			}
		}

	}

	/// <summary>
	/// Rebuilds children from the transform's children recursively; it sets parent directly, so no
	/// transform is reparented.
	/// </summary>
	protected void refreshHierarchy() 
	{
		children.Clear();
		foreach(Transform t in tr) 
		{	
			var node = t.GetComponent<TBSNode>();
			if (node) 
			{
				node.parent = this;
				children.Add(node);
				node.refreshHierarchy();
			}
		}
	}

	/// <summary>
	/// Only rotation about z is applied.
	/// </summary>
	private void setCoords(CoordinatesStruct coords) 
	{
		tr.localPosition = coords.position;
		tr.localEulerAngles = new Vector3(0,0,coords.rotation);
		tr.localScale = coords.scale3;
	}

	private void setCoordinatesToIdentity()
	{
		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
		tr.localScale = new Vector3(1,1,1);
	}

	internal void setMaterial(Material mat) 
	{
		if (sprite) {
			sprite.sharedMaterial = mat;
		}
		for (int i=0; i<children.Count; i++)
		{
			children[i].setMaterial(mat);
		}
	}
}
