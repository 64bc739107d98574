/*
 * Component for one tile-map layer. It stores the layer's points, tile set index, scale and
 * collider flag, and owns two meshes: the main one on this object and an optional middle one on a
 * child. ensureInit adds the main renderer and filter on demand. The middle pair is created only
 * when a non-null middleMaterial is set, and it is destroyed when middleMaterial is set to null.
 */
using UnityEngine;
using System;
#pragma warning disable 0660
#pragma warning disable 0661

public class TM2Layer : MonoBehaviour {
	
	public const float MIN_WALL_ANGLE = 0.67544246f;
	
	/// <summary>
	/// Pi over nine radians, that is 20 degrees.
	/// </summary>
	public const float MIDDLE_TILE_ANGLE = Mathf.PI/9.0f;
	
	#region SerializedFields
	
	[SerializeField]
	MeshRenderer mr;
	[SerializeField]
	MeshFilter mf;
	[SerializeField]
	MeshRenderer mrc;
	[SerializeField]
	MeshFilter mfc;
	
	public Vector2 meshOffset;
	
	[SerializeField]
	Transform _tr;
	[SerializeField]
	Point[] points;
	[SerializeField]
	int tileIndex;
	[SerializeField]
	float scl;
	[SerializeField]
	bool hasCollider;
	
	#endregion
	
	public int forceSingleLine = -1;
	
	public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	
	#region public Properties
		
	public Transform tr {
		get {
			return _tr;
		}
		set {
			// The assigned value is ignored; the field is set to this component's own transform.
			_tr = transform;
		}
	}
	
	public enum PointType {
		Full, Empty, Cut
	}
	
	[Serializable]
	public class Point {
		
		public Vector3 pos;
		public PointType type;
		
		public Point () {
			pos = new Vector3();
			type = PointType.Full;
		}
		
		public Point (Vector3 pos) {
			this.pos = pos;
			this.type = PointType.Full;
		}
		
		public Point (Vector3 pos, PointType type) {
			this.type = type;
			this.pos = pos;
		}
		
		/// <summary>
		/// Lets a Point stand in wherever a Vector3 position is expected.
		/// </summary>
		public static implicit operator Vector3(Point v) {
			return v.pos;
		} 
	}
	
	public Point[] Points {
		get {
			return points;
		}
		set {
			points = value;
		}
	}
	
	public int SetIndex {
		get {
			return tileIndex;
		}
		set {
			tileIndex = value;
		}
	}
	
	public TM2Data.TileSet TileSet {
		// Looks up tileIndex in the set list of the shared data asset.
		get {return TM2Data.Shared.Sets[tileIndex];}
	}
	
	public bool HasCollider {
		get {return hasCollider;}
		set {hasCollider = value;}
	}
	
	public float Scl {
		get {return scl;}
		set {scl = value;}
	}
	
	public void ensureInit () {
		var g = gameObject;
		if (!mr) {
			mr = g.AddComponent<MeshRenderer>();
		}
		
		// Only a layer without a MeshFilter gets its scale reset to 1 and its transform cached.
		if (mf == null) {
			scl = 1;
			_tr = transform;
			mf = (g.AddComponent<MeshFilter>());
            
		}
        
	}
    
	#endregion
	
    
	public virtual int renderQueue
	{
		get {return material.renderQueue;}
	}
    
	public Mesh mesh
	{
		get {
			return mf.sharedMesh;
		}
		set{
			ensureInit();
			mf.sharedMesh = value;
		}
	}
	
	public Mesh middleMesh
	{
		get {
			if (mfc) {
				return mfc.sharedMesh;
			}
			return null;
		}
		set{
			// ensureInit does not create the middle filter, which exists only after a non-null
			// middleMaterial has been set, so set that first.
			ensureInit();
			mfc.sharedMesh = value;
		}
	}
    
    #region innerMeshRenderers
	public MeshRenderer MR {
		get {return mr;}
	}
    
	public MeshFilter MF {
		get {return mf;}
	}
    
	public MeshRenderer MRC {
		get {return mrc;}
	}
    
	public MeshFilter MFC {
		get {return mfc;}
	}
    #endregion
    
    #region GetPerporties set every mesh refresh
	public Rect calculatePointsBounds () {
		// Only x and y count. Points (0,0) and (2,3) give a rect at (0,0) sized 2 by 3; with no
		// points the infinite start values remain.
		var min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
		var max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
		for (int i = 0;i<CommonCollections.getLength(points);i++) {
			var p = points[i];
			min.x = Mathf.Min(min.x, p.pos.x);
			min.y = Mathf.Min(min.y, p.pos.y);
			max.x = Mathf.Max(max.x, p.pos.x);
			max.y = Mathf.Max(max.y, p.pos.y);
		}
		return new Rect(min.x, min.y, max.x-min.x, max.y-min.y);
	}
	#endregion
	
	#region materialHandling
	public Material material {
		get {
			return mr.sharedMaterial;
		}
		set {
			mr.sharedMaterial = value;
		}
	}
	
	public Material middleMaterial {
		get {
			if (mrc) {
				return mrc.sharedMaterial;
			}
			return null;
		}
		set {
			if (value) {
				if (!mrc) {
					var middleTr = new GameObject("middle").transform;
					middleTr.parent =  tr;
					// A small local z offset keeps the middle mesh off the main mesh's plane.
					middleTr.localPosition = new Vector3(0, 0, 0.001f);
					middleTr.localRotation = Quaternion.identity;
					middleTr.localScale = new Vector3(1, 1, 1);
					mrc = middleTr.gameObject.AddComponent<MeshRenderer>();
					mfc = middleTr.gameObject.AddComponent<MeshFilter>();  
				}
				
				mrc.sharedMaterial = value;
			} else if (mrc) {
				this.DestroyObj(mrc.gameObject);
			}
		}
	}
	#endregion
}
