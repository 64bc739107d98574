/*
 * Builds a 2D rope as a chain of child "piece" objects laid between the anchor points in
 * startingPoints, optionally with colliders, rigidbodies and hinge joints, and skins one strip
 * mesh over them. reConstruct runs the whole pipeline: recalculatePoints splits each span into
 * pieceLength steps, a Piece is made for each consecutive point pair, joints link neighbours, and
 * a SkinnedMeshRenderer on the first piece gets the mesh from reconstructMesh with one bone per
 * piece. Property setters write the serialized settings and then rebuild either the whole chain or
 * only the mesh. When walkable, each piece offers its index to climbers touching it, and climbers
 * mark the rope through setIsClimbed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class MGRope : MonoBehaviour
{
	public Transform            tr;
    /// <summary>
    /// Anchor points in the local space of tr; each consecutive pair becomes a span that fillGap
    /// fills with pieces.
    /// </summary>
    public Vector2[]            startingPoints;
    [SerializeField]
	private int ropeResourceID=-1;
    [SerializeField]
    private float           width;
    [SerializeField]
    private float           colliderWidth;
    [SerializeField]
    private Mode            hasPhysics;
    [SerializeField]
    private float           textureScale = 1;
    [SerializeField]
    private float           pieceLength = 0.5f;
    [SerializeField]
    private float           pieceMass = 0.2f;
    [SerializeField]
    public Piece[]          pieces;
    /// <summary>
    /// Written by setIsClimbed and compared against Time.time in isClimbed.
    /// </summary>
    private float lastClimbedTime;

    [SerializeField]
    private SkinnedMeshRenderer skin;

    public bool walkable;

    void Awake()
	{
		// A skin is set only by reConstruct, so this branch rebuilds the mesh and reapplies the
		// shared material for a rope that was already built.
		if (skin)
		{
			reconstructMesh ();

			MGRopeData.RopeInfo ropeInfo;
			if (MGRopeData.Shared.ropeInfos.tryGetElement (ropeResourceID, out ropeInfo))
			{
				skin.sharedMaterial = ropeInfo.sharedMaterial;
			}
		}
    
        // ExecuteInEditMode also runs Awake in the editor, so climb triggers are only added in
        // play mode.
        if (walkable && Application.isPlaying)
        {
			for (int pI = pieces.Length, pIndex = 0; pIndex < pI; pIndex++)
			{
				// Copies the loop index so each lambda captures its own piece index instead of the
				// single shared loop variable.
				int index = pIndex;
				var piece = pieces[pIndex];
                // Every piece of a walkable rope reports, on trigger stay, to any MGRopeClimber on
                // the touching collider.
                var trigger=piece.tr.gameObject.AddComponent<Trigger2DNotifier>();
                trigger.TriggerStayAction = (col) =>
                {
                    MGRopeClimber climber = getClimberFromCol(col);

                    if (climber)
                    {
                        climber.ropeEnter(this,index);
                    }

                };
            }
        }
    }

    private MGRopeClimber getClimberFromCol(Collider2D col)
    {
            return col.GetComponent<MGRopeClimber>();
    }

    /// <summary>
    /// True while setIsClimbed ran within the last two frame deltas; with deltaTime 0.02 the window
    /// is 0.04 seconds.
    /// </summary>
    public bool isClimbed()
    {
           return Time.time- lastClimbedTime<2*Time.deltaTime;
    }

    protected SkinnedMeshRenderer Skin
    {
        get { return this.skin; }
    }

    public float Width
    {
        get { return width; }
        // The width is always stored, but the mesh is rebuilt only when a skin exists.
        set
        {
            width = value;
            if (this.skin)
            {
                reconstructMesh();
            }
        }
    }

    public Mode mode
    {
        get { return hasPhysics; }
        // Rebuilds the whole chain only on a real change, since the mode decides which components
        // each piece carries.
        set
        {
            if (hasPhysics != value)
            {
                hasPhysics = value;

                reConstruct();
            }
        }
    }

    public float PieceLength
    {
        get { return pieceLength; }
        // Changes of 0.01 or less, and any change while there is no skin, are not stored at all;
        // otherwise the chain is rebuilt because the piece count depends on the length.
        set
        {
            if (Mathf.Abs(this.pieceLength - value) > 0.01f && this.skin)
            {
                this.pieceLength = value;

                this.reConstruct();
            }
        }
    }

    public float PieceMass
    {
        get { return pieceMass; }
        set
        {
            // Only HasPhysics pieces own a rigidbody, so masses are pushed to live bodies there;
            // in other modes the value is just kept for the next reConstruct.
            if (Mathf.Abs(this.pieceMass - value) > 0.0001f && this.skin)
            {
                this.pieceMass = value;
                if (hasPhysics == Mode.HasPhysics)
                {
                    for (int pI = CommonCollections.getLength(pieces), pIndex = 0; pIndex < pI; pIndex++)
                    {
                        var piece = this.pieces[pIndex];

                        piece.rb.mass = pieceMass;
                    }
                }
            }
        }
    }

    public float TextureScale
    {
        get { return textureScale; }
        set
        {
            // Same 0.01 threshold and skin requirement as PieceLength, but only the UVs change, so
            // rebuilding the mesh is enough.
            if (Mathf.Abs(this.textureScale - value) > 0.01f && this.skin)
            {
                this.textureScale = value;

                this.reconstructMesh();
            }
        }
    }

    public float ColliderWidth
    {
        get { return colliderWidth; }
        // Boxes are created 0.1 wide, so this setter is what applies the configured width; only
        // the x size changes and the length stays the piece height.
        set
        {
            this.colliderWidth = value;
            if (hasCollider(hasPhysics))
            {
                for (int pI = CommonCollections.getLength(pieces), pIndex = 0; pIndex < pI; pIndex++)
                {
                    var piece = this.pieces[pIndex];
                    var boxSize = piece.box.size;
                    boxSize.x = colliderWidth;
                    piece.box.size = boxSize;
                }
            }
        }
    }

    public static bool hasCollider(MGRope.Mode mode)
    {
        // True for HasPhysics, OnlyColliders and OnlyTriggerColliders.
        return mode != MGRope.Mode.NoColliders;
    }
    public static bool hasTriggerCollider(MGRope.Mode mode)
    {
        return mode == MGRope.Mode.OnlyTriggerColliders;
    }

    public int RopeResourceID
    {
        get { return ropeResourceID; }
        set
        {
            // For a new id found in the shared data, all defaults are copied straight into the
            // fields, bypassing the setters, and one reConstruct applies them together; an unknown
            // id is stored without any rebuild.
            if (ropeResourceID != value)
            {
                this.ropeResourceID = value;

                MGRopeData.RopeInfo ropeInfo;
                if (MGRopeData.Shared.ropeInfos.tryGetElement(ropeResourceID,out ropeInfo))
                {
                    width = ropeInfo.defaultWidth;
                    colliderWidth = ropeInfo.defaultColliderWidth;
                    textureScale = ropeInfo.defaultTextureScale;
                    pieceLength = ropeInfo.defaultPieceLength;
                    pieceMass = ropeInfo.defaultPieceMass;

                    reConstruct();
                }
            }
        }
    }

    /// <summary>
    /// Appends points from start toward end at pieceLength steps, leaving out start itself, which
    /// the caller already holds.
    /// </summary>
    private void fillGap(List<Vector2> points,Vector2 start, Vector2 end)
    {
        var diff = end - start;
        var length = diff.magnitude;
        var normal = diff / length;

        // Rounds to the nearest whole number of pieces. Example: length 1.2, pieceLength 0.5 gives
        // 2 points, so the last point lands 0.2 short of the end anchor.
        int count = (int)(length / pieceLength + 0.5f);
        var diffPerPiece = normal * pieceLength;
        for (int i = 0; i < count; i++)
        {
            points.Add(start+diffPerPiece*(i+1));
        }

    }


    /// <summary>
    /// Keeps the first anchor and fills each later span from the last generated point rather than
    /// from the anchor, so rounding carries forward. Example: anchors (0,0) and (1.2,0) with
    /// pieceLength 0.5 give (0,0), (0.5,0), (1,0); the end anchor itself is not added.
    /// </summary>
    private Vector2[] recalculatePoints()
    {
        List<Vector2>  resultPoints=new List<Vector2>();
        int pointsCount = CommonCollections.getLength(this.startingPoints);
        if (pointsCount > 0)
        {
            resultPoints.Add(this.startingPoints[0]);
            for (int i = 0; i < pointsCount-1; i++)
            {
                var lastResultPoint = resultPoints[resultPoints.Count - 1];
                var nextPoint = startingPoints[i + 1];
                fillGap(resultPoints,lastResultPoint, nextPoint);
            }
        }
        return resultPoints.ToArray();
    }

    /// <summary>
    /// Discards all children of tr and rebuilds the rope from startingPoints, reading the material
    /// from the entry for ropeResourceID through the indexer.
    /// </summary>
    public void reConstruct()
    {
        this.tr.RemoveAllChildren();

        MGRopeData.RopeInfo ropeInfo = MGRopeData.Shared.ropeInfos[this.ropeResourceID];

        var points = recalculatePoints();


        int pointsCount = CommonCollections.getLength(points);
        float pieceY = 0;
        // At least two points are needed for one piece; with fewer, pieces becomes null and no
        // skin is created.
        if (pointsCount >= 2)
        {
            this.pieces = new Piece[pointsCount-1];
            for (int i = 0; i < pointsCount - 1; i++)
            {
                var point = points[i];
                var nextPoint = points[i + 1];
                // Piece n spans points n to n+1, so pointsCount points give pointsCount-1 pieces.
                this.pieces[i] = new Piece(this.tr, point, nextPoint, pieceY, pieceMass, hasPhysics);

                pieceY += pieces[i].height;
            }

            if (hasPhysics==Mode.HasPhysics)
            {
                // Each hinge sits on piece i+1 and connects to piece i, so n pieces get n-1
                // joints.
                for (int i = 0; i < pointsCount-2; i++)
                {
                    var piece = pieces[i];
                    var nextPiece = pieces[i + 1];

                    piece.addJoint(nextPiece);
                }
            }

            // The renderer lives on the first piece, whose transform is also the root bone.
            this.skin = pieces[0].tr.gameObject.AddComponent<SkinnedMeshRenderer>();
            this.skin.sharedMaterial = ropeInfo.sharedMaterial;


            this.skin.rootBone = this.pieces[0].tr;
            // Bones are listed in piece order so that bone index i in the mesh weights means piece
            // i.
            Transform[] bones = new Transform[pieces.Length];
            for (int i = 0; i < this.pieces.Length; i++)
            {
                bones[i] = pieces[i].tr;
            }
            this.skin.bones = bones;
            // Bone2 matches the two bones each vertex is weighted to.
            this.skin.quality = SkinQuality.Bone2;

            reconstructMesh();
        }
        else
        {
            pieces = null;
        }


    }

    private void reconstructMesh()
    {
        // Every piece is given the height of pieces[0], the texture centre is u 0.25, and the
        // surface normal (1,0,0) with offset 0 lays the strip flat in x; y comes back as the total
        // strip length.
        float y = reconstructMesh(skin, this.width, this.textureScale,this.pieceLength,this.pieces.Length, this.pieces[0].height,0.25f,new Vector3(1,0,0),0);
        // Reassigning through the property pushes colliderWidth onto every box.
        this.ColliderWidth = this.ColliderWidth;
        // Bounds centred on the root bone with half-size y in x and y, enough to hold the full
        // length in any in-plane direction.
        this.skin.localBounds = new Bounds(new Vector3(0, 0, 0), new Vector3(y, y, 0) * 2);
    }


    /// <summary>
    /// Writes a straight strip along +y into skin.sharedMesh, clearing and reusing an existing mesh
    /// or creating one, with four vertices per piece at a quarter and three quarters of its height.
    /// Each piece's own quad plus a bridge quad to the next piece's lower pair form the strip, so
    /// bending shows mainly across the bridges. Returns pieceCount*pieceHeight.
    /// </summary>
    public static float reconstructMesh(SkinnedMeshRenderer skin,
        float width,
        float textureScale,
        float pieceLength, 
        int pieceCount, 
        float pieceHeight,
        float uvxcenter,
        Vector3 surfaceNormal, float surfaceOffset, float uvHeightMultiplier=1)
    {
        Mesh mesh = skin.sharedMesh;
        if (mesh == null)
        {
            mesh = new Mesh();
        }
        else
        {
            mesh.Clear();
        }
        var verts = new Vector3[pieceCount * 4];
        var uv = new Vector2[verts.Length];
        var normals = new Vector3[verts.Length];
        var tris = new int[pieceCount * 12];
        var bindPoses = new Matrix4x4[pieceCount];

        var weights = new BoneWeight[verts.Length];

        float y = 0f;

        int b1 = 0;
        int b2 = 0;
        for (int pI = 0; pI < pieceCount; pI++)
        {
            int vertStart = pI * 4;

            // Bind pose i shifts by -y so a vertex at mesh height y lands on the origin of bone i,
            // the start of piece i.
            var bindPose = Matrix4x4.identity;
            bindPose.m13 = -y;
            bindPoses[pI] = bindPose;



            // b2 is the next piece; for the last piece it is clamped to itself and no bridge quad
            // is written.
            b2 = pI + 1;


            int triStart = pI * 12;
            addRect(tris, triStart, vertStart);
            if (b2 >= pieceCount)
            {
                b2 = pieceCount - 1;
            }
            else
            {
                addRect(tris, triStart + 6, vertStart + 2);
            }


            initIndexes(pI, b1, pI, b2, y, pieceHeight, verts, uv, normals,weights, width, uvxcenter, textureScale,pieceLength,surfaceNormal, surfaceOffset, uvHeightMultiplier);

            y += pieceHeight;

            // b1 becomes the previous piece for the next pass; the first piece uses itself as its
            // lower bone.
            b1 = pI;
        }

        // The end pairs are pulled a quarter piece out to the strip ends, so their v moves by half
        // a quad's v span. Example: pieceLength 0.5, textureScale 1, multiplier 1: a quad spans
        // 0.25 in v and fix ends up 0.125.
        float fix = uvHeightMultiplier * pieceLength * 0.5f / textureScale;
        fix *= 0.5f;

        verts[0].y = 0;
        verts[1].y = 0;
        uv[0].y -= fix;
        uv[1].y -= fix;


        int lastIndex = verts.Length - 2;
        // lastIndex addresses the upper pair of the last piece, moved to the top end y.
        verts[lastIndex].y = y;
        verts[lastIndex + 1].y = y;
        uv[lastIndex].y += fix;
        uv[lastIndex + 1].y += fix;


        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.normals = normals;
        mesh.uv = uv;

        mesh.bindposes = bindPoses;
        mesh.boneWeights = weights;

        skin.sharedMesh = mesh;

        return y;
    }

    /// <summary>
    /// Writes two triangles over the four vertices from vertStart, ordered left-lower, right-lower,
    /// left-upper, right-upper; called at vertStart+2 it joins a piece's upper pair to the next
    /// piece's lower pair.
    /// </summary>
    private static void addRect(int[] tris, int triStart, int vertStart)
    {
        int i = vertStart;
        int t = triStart;
        tris[t + 0] = i + 0;
        tris[t + 1] = i + 3;
        tris[t + 2] = i + 1;
        tris[t + 3] = i + 0;
        tris[t + 4] = i + 2;
        tris[t + 5] = i + 3;
    }

    /// <summary>
    /// Fills position, UV, normal and bone weight for the four vertices of piece pIndex.
    /// </summary>
    private static void initIndexes(int pIndex, int lowerBone, int ownBone,int upperBone, float starty, float pieceHeight, Vector3[] verts, Vector2[] uv, Vector3[] normals, BoneWeight[] weights, float width, float uvxcenter, float textureScale, float pieceLength,
        Vector3 surfaceNormal, float surfaceOffset, float textureHeightMultiplier)
    {
        int vertStart = pIndex * 4;

        // surfaceNormal.x and .z spread the width across x and z; with normal (1,0,0) and offset 0
        // the strip runs from -width/2 to width/2 in x at z 0.
        float right = width * (surfaceOffset + 0.5f);
        float left = width * (surfaceOffset - 0.5f);


        float rightZ = right * surfaceNormal.z;
        float leftZ = left * surfaceNormal.z;

        right *= surfaceNormal.x;
        left *= surfaceNormal.x;


        verts[vertStart + 0] = new Vector3(left, starty + pieceHeight * 0.25f, leftZ);
        verts[vertStart + 1] = new Vector3(right, starty + pieceHeight * 0.25f, rightZ);
        verts[vertStart + 2] = new Vector3(left, starty + pieceHeight * 0.75f, leftZ);
        verts[vertStart + 3] = new Vector3(right, starty + pieceHeight * 0.75f, rightZ);

        pieceLength *= textureHeightMultiplier;

        // v grows by pieceLength/textureScale per piece while the quad covers half of that,
        // leaving the other half to the bridge quad.
        float uvy = (pIndex * pieceLength / textureScale);

        // u spans width/textureScale around uvxcenter; with centre 0.25, width 0.5 and scale 1 it
        // covers u 0 to 0.5.
        float uvxstart = 0.5f * width / textureScale;
        float uvxleft = uvxcenter - uvxstart;
        float uvxright = uvxcenter + uvxstart;
        uv[vertStart + 0] = new Vector2(uvxleft, uvy);
        uv[vertStart + 1] = new Vector2(uvxright, uvy);
        uv[vertStart + 2] = new Vector2(uvxleft, uvy + pieceLength * 0.5f / textureScale);
        uv[vertStart + 3] = new Vector2(uvxright, uvy + pieceLength * 0.5f / textureScale);


        normals[vertStart + 0] = new Vector3(0, 0, -1);
        normals[vertStart + 1] = new Vector3(0, 0, -1);
        normals[vertStart + 2] = new Vector3(0, 0, -1);
        normals[vertStart + 3] = new Vector3(0, 0, -1);


        // The lower pair follows its own bone at 0.8 and the previous bone at 0.2; the upper pair
        // blends toward the next bone instead, smoothing each joint.
        BoneWeight bw=new BoneWeight();
        bw.boneIndex0 = ownBone;
        bw.boneIndex1 = lowerBone;
        bw.weight0 = 0.8f;
        bw.weight1 = 0.2f;
        bw.weight2 = 0;
        bw.weight3 = 0;
        weights[vertStart + 0] = bw;
        weights[vertStart + 1] = bw;
        bw.boneIndex0 = ownBone;
        bw.boneIndex1 = upperBone;
        bw.weight0 = 0.8f;
        bw.weight1 = 0.2f;
        weights[vertStart + 2] = bw;
        weights[vertStart + 3] = bw;
    }
    /// <summary>
    /// Pins the first piece at its origin to rb at otherAnchor and, when the rope entry exists,
    /// places a tip quad under tr at otherAnchor using the texture quarter at u 0.5, v 0.5.
    /// </summary>
    public void addHingeToStart(Transform tr, Rigidbody2D rb, Vector2 otherAnchor)
    {
        var hinge = pieces[0].rb.gameObject.AddComponent<HingeJoint2D>();
        hinge.connectedBody = rb;
        hinge.connectedAnchor = otherAnchor;
        var ropeInfo = MGRopeData.Shared.ropeInfos[ropeResourceID];
        if (ropeInfo != null)
        {
            addTip(ropeInfo, otherAnchor, tr, pieces[0], pieces[0].tr.up, generateSquareMesh(1, 1));
        }
    }

    /// <summary>
    /// Square of side textureScale*0.5 centred on the origin, mapped to one quarter of the texture;
    /// with uvx 1 and uvy 0 it covers u 0.5 to 1 and v 0 to 0.5.
    /// </summary>
    private Mesh generateSquareMesh(int uvx, int uvy)
    {
        Mesh mesh = new Mesh();

        var size = this.textureScale * 0.25f;
        mesh.vertices = new Vector3[]{
            new Vector3(-size,-size,0),
            new Vector3(+size,-size,0),
            new Vector3(+size,+size,0),
            new Vector3(-size,+size,0),
        };

        Vector2 uvStart = new Vector2(uvx * 0.5f, uvy * 0.5f);
        Vector2 uvEnd = new Vector2(uvStart.x + 0.5f, uvStart.y + 0.5f);

        mesh.uv = new Vector2[]{
            new Vector2(uvStart.x,uvEnd.y),
            new Vector2(uvEnd.x,uvEnd.y),
            new Vector2(uvEnd.x,uvStart.y),
            new Vector2(uvStart.x,uvStart.y)
        };

        mesh.triangles = new[] {
            0,2,1, 0,3,2
        };



        mesh.normals = new Vector3[]{
            new Vector3(0,0,-1),
            new Vector3(0,0,-1),
            new Vector3(0,0,-1),
            new Vector3(0,0,-1),
        };
        return mesh;
    }

    public HingeJoint2D addHingeToEnd(Transform tr, Rigidbody2D rb,Vector2 otherAnchor)
    {
        var piece = pieces[pieces.Length - 1];
        var hinge = piece.rb.gameObject.AddComponent<HingeJoint2D>();
        // (0, height) is the far end of the last piece in its local space.
        hinge.anchor = new Vector2(0, piece.height);
        hinge.connectedBody = rb;
        hinge.connectedAnchor = otherAnchor;
        var ropeInfo = MGRopeData.Shared.ropeInfos[ropeResourceID];
        if (ropeInfo != null)
        {
            var dir = piece.tr.up;
            // The direction is negated so that addTip's up = -dir points the tip along the piece's
            // own up, beyond the rope end; at the start it points back past the origin.
            addTip(ropeInfo, otherAnchor,tr, piece, -dir, generateSquareMesh(1, 0));
        }
        return hinge;
    }

    /// <summary>
    /// Creates a "tip" object under parent at local pos with its up axis opposite dir, drawn with
    /// the rope's material.
    /// </summary>
    private void addTip(MGRopeData.RopeInfo data, Vector3 pos, Transform parent, Piece p, Vector2 dir,Mesh mesh)
    {
        var go = new GameObject("tip");
        var tr = go.transform;
        tr.parent = parent;
        tr.localPosition = pos;
        tr.up = -dir;
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = data.sharedMaterial;
        var meshF = go.AddComponent<MeshFilter>();
        meshF.sharedMesh = mesh;
    }

    public bool hasPieces
    {
        get { return pieces != null && pieces.Length >= 1; }
    }

    /// <summary>
    /// The first piece's origin is the rope start.
    /// </summary>
    public Vector3 getStartRealPos()
    {
        return pieces[0].tr.position;
    }

    public Vector3 getEndRealPos()
    {
        Piece piece = pieces[pieces.Length - 1];
        // The last piece's origin plus its height along its up axis is the rope end.
        return piece.tr.position + piece.height * piece.tr.up;

    }

    [Serializable]
    public class Piece
    {
        public BoxCollider2D box;
        public Rigidbody2D rb;
        public Transform tr;

        [SerializeField]
        private float _height;

        public Piece(Transform parent,Vector2 pos, Vector2 nextPos, float y, float pieceMass, Mode hasPhysics)
        {
            var diff = nextPos - pos;
            var length = diff.magnitude;
            var normal = diff / length;

            var go = new GameObject("piece");
            tr = go.transform;
            tr.parent = parent;
            tr.localPosition = pos;
            // LookRotation with forward +z keeps the piece in the 2D plane while turning its up
            // axis toward nextPos.
            tr.localRotation = Quaternion.LookRotation(new Vector3(0, 0, 1), normal);


            _height = length;
            if (hasCollider(hasPhysics))
            {
                box = go.AddComponent<BoxCollider2D>();
                // The box runs from the origin to the far end along local up; its width is
                // replaced later through ColliderWidth.
                box.center = new Vector2(0, length * 0.5f);
                box.size = new Vector2(0.1f, length);
                if (MGRope.hasTriggerCollider(hasPhysics))
                {
                    box.isTrigger = true;
                }
            }
            if (hasPhysics == Mode.HasPhysics)
            {
                rb = go.AddComponent<Rigidbody2D>();
                rb.drag = 0.15f;
                rb.mass = pieceMass;
            }
        }

        public float height
        {
            get { return _height; }
        }

        /// <summary>
        /// Needs rb and box on this piece and rb on nextPiece, which reConstruct only provides in
        /// HasPhysics mode. The hinge anchors at nextPiece's origin and connects to this piece's
        /// top (0, box.size.y), where that origin sits.
        /// </summary>
        public void addJoint(Piece nextPiece)
        {
            var hinge = nextPiece.rb.gameObject.AddComponent<HingeJoint2D>();
            hinge.connectedBody = rb;
            hinge.connectedAnchor = new Vector2(0, this.box.size.y);
        }
    }

    /// <summary>
    /// HasPhysics adds boxes, rigidbodies and joints; OnlyColliders adds solid boxes;
    /// OnlyTriggerColliders adds trigger boxes; NoColliders adds none.
    /// </summary>
    public enum Mode
    {
        HasPhysics,
        OnlyColliders,
        OnlyTriggerColliders,
        NoColliders,
    }

    internal void setIsClimbed()
    {
        lastClimbedTime = Time.time;
    }

    /// <summary>
    /// Returns -1 when no piece matches.
    /// </summary>
    internal int getPieceIndexOfRb(Rigidbody2D rigidbody2D)
    {
        for (int i = 0; i < this.pieces.Length; i++)
        {
            if (rigidbody2D==this.pieces[i].rb)
            {
                return i;
            }
        }
        return -1;
    }
}
