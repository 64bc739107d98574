/*
 * Hands its parent's matrix to its active children, and each child gets a z offset that grows by
 * 0.00001 per child slot. In absolute mode the matrix translation becomes this node's world
 * position, which drops the parent's offset.
 */
using UnityEngine;

public class TBAbsolutePosNode : ToonBoomSprite {
	 
	bool absolueModeEnabled;
	
	public bool AbsolutePosModeEnabled {
		get {return absolueModeEnabled;}
		set { absolueModeEnabled = value;
		    Tr.localPosition = new Vector3(0, 0, 0);
		Tr.localScale = new Vector3(1, 1, 1);}
	}
	
	
	 	// Use this for initialization
	void Awake () {
		thisTransform = transform;
    	AbsolutePosModeEnabled = false;
	}
	
	public override void update(updateInfo ui, Matrix4x4 parent, Vector2 parentPivot, float fadeProgress, float extraz, Vector2 currentPivot)
	{
		float totalZ = 0;
		curmat =  parent; 
		if (absolueModeEnabled) {
			Vector3 v  = Tr.position;
			float m = curmat.m33;
			// Scaling by m33 keeps the point unchanged once divided by w; with m33 = 1 the world
			// position is stored as is.
			v*= m;
			curmat.SetColumn(3, new Vector4(v.x, v.y, v.z, m));
		}
    	z = extraz;
		
		for (int i = 0;i<children.Count;i++)
		{
			ToonBoomSprite c = children[i];
			totalZ+=0.00001f;
			if (c.gameObject.activeSelf)
				c.update(ui, curmat, parentPivot, fadeProgress, totalZ, currentPivot);
		}
	}
	
	void Update () {
	}
}
