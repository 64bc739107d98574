/*
 * Simulates and draws a water surface as a row of bone transforms under tr, each piece holding a
 * height, velocity and acceleration. Update runs a neighbour-coupled wave and writes the heights
 * into bone y, which bends a skinned mesh. Bodies in the trigger collider set the nearest piece's
 * velocity, and entering bodies start delayed splash and bubble effects. reConstruct rebuilds
 * bones, mesh and collider, while reconstructMesh merges MGRope strips with a triangulated fill.
 * The defaults and the material come from the MGWaterData entry at waterResourceID.
 */
using UnityEngine;

public class MGWater : MonoBehaviour
{
	/// <summary>
	/// This is the key into MGWaterData.Shared.waterInfos used by Awake, reConstruct and the
	/// WaterResource accessors.
	/// </summary>
	[SerializeField]private int waterResourceID = -1;
	[SerializeField]private float textureScale = 1f;
	[SerializeField]private float pieceLength = 0.5f;
	[SerializeField]public float maxAmplitude = 1f;
	[SerializeField]public float maxVelocityTimesMass = 15f;

	[SerializeField]private float width = 5f;
	[SerializeField]private float depth = 1f;

	[SerializeField]private Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

	[SerializeField]private float topTextureScale = 1f;

	public const float WATER_TEXTURE_HEIGHT_RATE = 0.375f;
	public const float WATER_TEXTURE_BODY_HEIGHT_RATE = 0.5f;
	public const float WATER_TEXTURE_EDGE_HEIGHT_RATE = 0.125f;

	public Transform tr;

	[SerializeField]private SkinnedMeshRenderer skin;
	
	[SerializeField]public float drag;
	[SerializeField]public Vector3[] bodyPoints;
	[SerializeField]public float attack;

	/// <summary>
	/// One surface sample: _y is the height, v and a drive it in Update, and setTransformY copies
	/// the height into the bone's local y.
	/// </summary>
	[System.Serializable]
	public class Piece
	{
		public Transform tr;
		float _y;
		public float v;
		public float a;
		
		public float y
		{
			get
			{
				return _y;
			}
			set
			{
				_y = value;
			}
		}

		public void setTransformY()
		{
			float y = this._y;

			var pos = tr.localPosition;
			pos.y = y;
			tr.localPosition = pos;
		}
	}

	[SerializeField]private Piece[] pieces;
	[SerializeField]private BoxCollider2D col;

	ParticleSystem splashParticles;
	Transform splashParticlesTr;

	ParticleSystem bubbles;
	Transform bubblesTr;

	void Awake()
	{
		MGWaterData.WaterInfo data;
		// Effects are created only when skin is set and the id resolves; both particle systems are
		// parented under tr, so tr must already be assigned.
		if(skin && MGWaterData.Shared.waterInfos.tryGetElement(waterResourceID, out data))
		{
			skin.sharedMaterial = data.sharedMaterial;

			if(data.splash)
			{
				splashParticles = MonoBehaviourExtension.instantiate(data.splash);
				splashParticlesTr = splashParticles.transform;
				splashParticlesTr.parent = tr;
			}
			
			if(data.airBubles)
			{
				bubbles = MonoBehaviourExtension.instantiate(data.airBubles);
				bubblesTr = bubbles.transform;
				bubblesTr.parent = tr;
			}
		}
	}

	public int WaterResourceID
	{
		get
		{
			return waterResourceID;
		}
		set
		{
			// Only a real change reloads the defaults; an id missing from the list leaves the
			// current parameters and mesh as they are.
			if (waterResourceID != value)
			{
				waterResourceID = value;
				MGWaterData.WaterInfo data;
				if (MGWaterData.Shared.waterInfos.tryGetElement(waterResourceID, out data))
				{
					this.loadDefaultParams(data);
				}
			}
		}
	}

	public MGWaterData.WaterInfo WaterResource
	{
		get
		{
			MGWaterData.WaterInfo data = null;
			if (MGWaterData.Shared.waterInfos.tryGetElement(waterResourceID, out data))
			{
			}
			return data;
		}
	}

	public void loadDefaultParams(MGWaterData.WaterInfo data)
	{
		this.textureScale = data.defaultTextureScale;
		this.topTextureScale = data.defaultTopTextureScale;
		this.pieceLength = data.defaultPieceLength;
		this.maxAmplitude = data.defaultMaxAmplitude;
		this.maxVelocityTimesMass = data.defaultMaxVelocityTimesMass;
		this.drag = data.defaultDrag;
		this.attack = data.defaultAttack;

		this.reConstruct();
	}

	public Color Color
	{
		get
		{
			return color;
		}
		set
		{
			if(color != value)
			{
				color = value;
				this.reconstructMeshColors();
			}
		}
	}

	public float TopTextureScale
	{
		get
		{
			return topTextureScale;
		}
		set
		{
			// Changes of 0.01 or less, or changes made with no skin, are ignored. The texture
			// scales only rebuild the mesh, while PieceLength, Width and Depth rebuild the bones
			// too.
			if (Mathf.Abs(topTextureScale - value) > 0.01f && skin)
			{
				topTextureScale = value;
				this.reconstructMesh();
			}
		}
	}

	public float TextureScale
	{
		get
		{
			return textureScale;
		}
		set
		{
			if (Mathf.Abs(textureScale - value) > 0.01f && skin)
			{
				textureScale = value;
				this.reconstructMesh();
			}
		}
	}

	public float PieceLength
	{
		get
		{
			return pieceLength;
		}
		set
		{
			if (Mathf.Abs(pieceLength - value) > 0.01f && skin)
			{
				pieceLength = value;
				this.reConstruct();
			}
		}
	}

	public float Width
	{
		get
		{
			return width;
		}
		set
		{
			if (Mathf.Abs(width - value) > 0.01f && skin)
			{
				width = value;
				this.reConstruct();
			}
		}
	}

	public float Depth
	{
		get
		{
			return depth;
		}
		set
		{
			if (Mathf.Abs(depth - value) > 0.01f && skin)
			{
				depth = value;
				this.reConstruct();
			}
		}
	}

	void initCol()
	{
		if (!col)
		{
			col = GetComponent<BoxCollider2D>();

			if (!col)
			{
				col = gameObject.AddComponent<BoxCollider2D>();
			}
		}

		// The box is as wide as the water and textureScale * 0.5 * WATER_TEXTURE_EDGE_HEIGHT_RATE
		// tall, so 0.0625 for textureScale 1. Centring it at width/2 makes it span local x from 0
		// to width.
		col.size = new Vector2(width, textureScale * 0.5f * WATER_TEXTURE_EDGE_HEIGHT_RATE);
		col.center = new Vector2(width * 0.5f, 0);
		col.isTrigger = true;
	}

	void Update()
	{
		// The wave advances only while the renderer is visible; each frame runs seven passes, and
		// each pass steps every piece by Time.deltaTime.
		if(skin.isVisible)
		{
			// On the first pass prev is piece 0 itself; after that, prev carries the last piece
			// into the next pass. Since next wraps with the modulo, the two ends are coupled.
			Piece prev = this.pieces[0];
			for (int count = 0; count < 7; ++count)
			{
				for (int i = 0; i < this.pieces.Length; ++i)
				{
					var me = this.pieces[i];
					
					// Height uses the old velocity; velocity is then damped by drag and gains the
					// acceleration from the previous pass, and the new acceleration is computed
					// last.
					me.y += me.v * Time.deltaTime;
					me.v *= 1f - drag;
					me.v += me.a * Time.deltaTime;
					
					var next = this.pieces[(i + 1)%pieces.Length];
					
					// Because the factor 2.3 is above 2, it adds a pull back toward height 0. With
					// both neighbours at 0 and this piece at 1, dy is -2.3 and a is -2.3 * attack.
					// prev already holds this pass's height, while next still holds the old one.
					float dy = prev.y + next.y - me.y * 2.3f;
					me.a = attack * dy;
					
					prev = me;
				}
			}

			for (int i = 0; i < pieces.Length; ++i)
			{
				this.pieces[i].setTransformY();
			}
		}
	}

	void OnTriggerEnter2D(Collider2D c)
	{
		var rb = c.attachedRigidbody;
		if (rb && !rb.isKinematic)
		{
			Vector2 pos;
			if(splashParticles)
			{
				float thisy = tr.position.y;
				pos = rb.getPosition();
				
				float vy = rb.velocity.y;
				// Only falling bodies splash. vy is captured at entry, so vy -5 gives start speed
				// 4 and lifetime 1; the splash plays 0.175 s later at the surface y and the body's
				// x at that moment.
				if(vy < 0)
				{
					var spp = pos;
					spp.y = thisy;

					var action = new WaitSec(0.175f);
					action.onFinish += (object s, ActionEventArgs a) =>
					{
						if(splashParticles)
						{
							splashParticles.startSpeed = -vy * 0.8f;
							splashParticles.startLifetime = (-vy) * 0.2f;

							if(rb)
							{
								spp.x = rb.getPosition().x;
							}
							splashParticlesTr.position = spp;
							splashParticles.Play(true);
						}
					};
					action.fire();
				}
			}
			
			pos = rb.getPosition();
			
			if(bubbles)
			{
				float thisy = tr.position.y;
				// Bubbles require the body to be above the surface at entry. 0.225 s later, 15 are
				// emitted 2 units below the surface at the body's latest x, or at its entry x if
				// the body is gone.
				if(pos.y > thisy)
				{
					var action = new WaitSec(0.225f);
					action.onFinish += (object s, ActionEventArgs a) =>
					{
						if(rb)
						{
							pos = rb.getPosition();
						}
						pos.y = thisy - 2f;
						bubblesTr.position = pos;
						bubbles.Emit(15);
					};
					action.fire();
				}
			}
		}
	}

	void OnTriggerStay2D(Collider2D c)
	{
		Rigidbody2D rb = c.attachedRigidbody;
		if(rb && !rb.isKinematic)
		{
			Vector2 pos = rb.getPosition();
			
			var firstPiecePos = pieces[0].tr.position;
			float dx = pos.x - firstPiecePos.x;
			
			float pieceLength = width / pieces.Length;
			// Rounds dx to the nearest piece: width 5 with 10 pieces gives spacing 0.5, so dx 1.3
			// maps to piece 3. The clamp to 1..Length-2 keeps the end pieces from being driven
			// directly.
			int pieceIndex = (int)(dx / pieceLength + 0.5f);

			if(pieceIndex < 1)
			{
				pieceIndex = 1;
			}
			else if(pieceIndex >= pieces.Length - 1)
			{
				pieceIndex = pieces.Length - 2;
			}
			
			Piece target = pieces[pieceIndex];
			
			float vy = rb.velocity.y;
			
			// The piece's velocity is replaced, not added to: vy -7.5 with maxVelocityTimesMass 15
			// and maxAmplitude 1 sets v to -0.5, and the rate clamps at ±1.
			float velocity = vy / maxVelocityTimesMass;
			float rate = Mathf.Clamp(velocity, -1f, 1f);
			float amplitude = rate * maxAmplitude;
			
			target.v = amplitude;
		}
	}
	
	public void reConstruct()
	{
		var data = MGWaterData.Shared.waterInfos[waterResourceID];

		if(skin == null)
		{
			skin = GetComponent<SkinnedMeshRenderer>();
			if(skin == null)
			{
				skin = gameObject.AddComponent<SkinnedMeshRenderer>();
			}
		}
		
		skin.rootBone = tr;
		skin.sharedMaterial = data.sharedMaterial;
		
		// Rounds width/pieceLength: width 5.2 with pieceLength 0.5 gives 10 pieces spaced 0.52.
		// With 2 or fewer pieces, bones and mesh stay as they were, but the collider is still
		// updated.
		int pieceCount = (int)(width / pieceLength + 0.5f);
		
		if(pieceCount > 2)
		{
			tr.RemoveAllChildren();

			float pieceDistance = width / pieceCount;
			
			float x = 0f;

			this.pieces = new Piece[pieceCount];

			var meshRot = this.meshRot;
			for (int i = 0; i < pieceCount; ++i)
			{
				var piece = new Piece();
				var obj = new GameObject("piece");
				piece.tr = obj.transform;
				piece.tr.parent = tr;
				piece.tr.localRotation = meshRot;
				piece.tr.localPosition = new Vector3(x, 0, 0);

				x += pieceDistance;
				
				this.pieces[i] = piece;
			}
				
			// One bone per piece plus an extra bone at the origin with index pieceCount, which the
			// fill vertices are weighted to; Bone2 lets each vertex blend two bones.
			Transform[] transforms = new Transform[pieces.Length + 1];

			for (int i = 0; i < this.pieces.Length; ++i)
			{
				transforms[i] = pieces[i].tr;
			}
			
			Transform extraBone = (new GameObject("extra")).transform;
			extraBone.parent = tr;
			extraBone.localPosition = new Vector3(0, 0, 0);
			extraBone.localRotation = meshRot;

			transforms[this.pieces.Length] = extraBone;
			
			skin.bones = transforms;
			
			skin.quality = SkinQuality.Bone2;
			
			this.reconstructMesh();
		}

		this.initCol();
	}

	Quaternion meshRot
	{
		get
		{
			return MonoBehaviourExtension.QuaternionFromZ(-Mathf.PI/2);
		}
	}

	public void reconstructMesh()
	{
		// Because pieces[0] sits at local x 0, the x of pieces[1] is the spacing, so at least two
		// pieces are needed.
		float pieceDistance = this.pieces[1].tr.localPosition.x;
		int pieceCount = this.pieces.getLength();

		float edgeHeight = (WATER_TEXTURE_EDGE_HEIGHT_RATE) * textureScale;
		
		// The first call builds the edge strip, which is then taken out of the renderer as between
		// before the body strip is built into it.
		MGRope.reconstructMesh(this.skin, edgeHeight, textureScale, pieceLength, pieceCount, pieceDistance, WATER_TEXTURE_HEIGHT_RATE * 2.5f, new Vector3(1, 0, 0), 0, 1);

		{
			var between = skin.sharedMesh;
			skin.sharedMesh = null;

			float bodyHeightInWorld = this.depth;

			float minY = 0;
			int bodyPointsLength = bodyPoints.getLength();
			for(int i = 0; i < bodyPointsLength; ++i)
			{
				if(minY > bodyPoints[i].y)
				{
					minY = bodyPoints[i].y;
				}
			}

			// minY is the lowest bodyPoints y and is never above 0; the bounds span from minY to
			// depth. For example, depth 1 and minY -2 give centre y -0.5 and height 3.
			skin.localBounds = new Bounds(new Vector3(width * 0.5f, (bodyHeightInWorld + minY)*0.5f, 0), new Vector3(width, bodyHeightInWorld - minY, 0));


			edgeHeight = depth;
			MGRope.reconstructMesh(skin, edgeHeight, depth / WATER_TEXTURE_HEIGHT_RATE, pieceLength, pieceCount, pieceDistance, WATER_TEXTURE_HEIGHT_RATE * 0.5f, new Vector3(1, 0, 0), -0.5f, topTextureScale);
			var bodyMesh = skin.sharedMesh;

			var vs = new Vector3[bodyMesh.vertices.Length + between.vertices.Length + bodyPointsLength];
			var uv = new Vector2[bodyMesh.uv.Length + between.uv.Length + bodyPointsLength];
			var normals = new Vector3[bodyMesh.normals.Length + between.normals.Length + bodyPointsLength];
			// The fill polygon has the body points plus half the body strip's vertices; a polygon
			// of n vertices triangulates into n - 2 triangles, hence (n - 2) * 3 extra indices.
			var triangles = new int[bodyMesh.triangles.Length + between.triangles.Length + System.Math.Max(0, (bodyPointsLength + bodyMesh.vertices.Length/2 - 2)*3)];
			var boneWeights = new BoneWeight[bodyMesh.boneWeights.Length + between.boneWeights.Length + bodyPointsLength];
			var poses = new Matrix4x4[bodyMesh.bindposes.Length + 1];

			System.Array.Copy(bodyMesh.vertices, vs, bodyMesh.vertices.Length);
			System.Array.Copy(bodyMesh.uv, uv, bodyMesh.uv.Length);
			System.Array.Copy(bodyMesh.normals, normals, bodyMesh.normals.Length);
			System.Array.Copy(bodyMesh.triangles, triangles, bodyMesh.triangles.Length);
			System.Array.Copy(bodyMesh.boneWeights, boneWeights, bodyMesh.boneWeights.Length);
			System.Array.Copy(bodyMesh.bindposes, poses, bodyMesh.bindposes.Length);

			// This is the bind pose of the extra bone; the index assumes the body strip has one
			// bind pose per piece.
			poses[pieceCount] = Matrix4x4.identity;

			System.Array.Copy(between.vertices, 0, vs, bodyMesh.vertices.Length, between.vertices.Length);
			System.Array.Copy(between.uv, 0, uv, bodyMesh.uv.Length, between.uv.Length);
			System.Array.Copy(between.normals, 0, normals, bodyMesh.normals.Length, between.normals.Length);
			System.Array.Copy(between.boneWeights, 0, boneWeights, bodyMesh.boneWeights.Length, between.boneWeights.Length);

			// between's triangles index into its own vertices, so they are shifted past the body
			// strip's vertices.
			for (int i = 0; i < between.triangles.Length; ++i)
			{
				triangles[i + bodyMesh.triangles.Length] = between.triangles[i] + bodyMesh.vertices.Length;
			}
			
			// Every second weight from the start of the combined array gets 0.2 on its first bone
			// and 0.8 on the extra bone.
			for (int i = 0; i < between.boneWeights.Length; i += 2)
			{
				var be = boneWeights[i];
				be.weight0 = 0.2f;
				be.weight1 = 0.8f;
				be.boneIndex1 = pieceCount;
				boneWeights[i] = be;
			}
			
			if (bodyPointsLength > 0)
			{
				int bodyVertexCount = bodyMesh.vertices.Length;
				int curveVertexCount = bodyVertexCount/2;
				bodyPointsLength += curveVertexCount;

				var skinVectors = new Vector2[bodyPointsLength];
				
				int fillStart = bodyMesh.vertices.Length + between.vertices.Length;
				int fillTriStart = bodyMesh.triangles.Length + between.triangles.Length;

				var meshRot = this.meshRot;

				for (int i = 0; i < bodyPoints.Length; ++i)
				{
					// Body points are negated and rotated by meshRot into mesh space. They are
					// followed by every odd-indexed body strip vertex, which closes the polygon.
					skinVectors[i] = meshRot * -bodyPoints[i];
				}

				int curveStart = bodyPoints.Length;
				for (int i = 1; i < bodyMesh.vertices.Length; i += 2)
				{
					skinVectors[curveStart] = bodyMesh.vertices[i];
					++curveStart;
				}

				Triangulator triangulator = new Triangulator(skinVectors);
				var indices = triangulator.Triangulate();

				// Maps triangulator indices back: body points go to their slots after both strips,
				// and curve point k goes to body vertex (k - bodyPoints.Length) * 2 + 1. With 4
				// body points, index 5 becomes vertex 3.
				for (int i = 0; i < indices.Length; ++i)
				{
					if(indices[i] < bodyPoints.Length)
					{
						indices[i] += fillStart;
					}
					else
					{
						indices[i] = (indices[i] - bodyPoints.Length)*2 + 1;
					}
				}
				
				for (int i = 0; i < indices.Length; ++i)
				{
					triangles[i + fillTriStart] = indices[i];
				}
				
				{
					Vector2 pieceStart = new Vector2(7f/8f, 0.5f);
					Vector2 pieceEnd = new Vector2(WATER_TEXTURE_HEIGHT_RATE, 0.5f);

					BoneWeight bodyWeight;
					bodyWeight = new BoneWeight();
					bodyWeight.weight1 = 0f;
					bodyWeight.weight0 = 1f;
					bodyWeight.boneIndex0 = pieceCount;

					for (int i = 0; i < bodyPoints.Length; ++i)
					{
						var uvp = pieceStart;
						// uv x is WATER_TEXTURE_HEIGHT_RATE plus 0.5 * (-x) / minY, moving toward
						// 7/8. Fill vertices face -z and follow only the extra bone.
						uvp.x = pieceEnd.x + (pieceStart.x - pieceEnd.x) * (-skinVectors[i].x)/minY;
						uvp.y = skinVectors[i].y;

						uv[i + fillStart] = uvp;
						normals[i + fillStart] = new Vector3(0, 0, -1);
						vs[i + fillStart] = skinVectors[i];
						boneWeights[i + fillStart] = bodyWeight;
					}
				}
			}

			var mesh = new Mesh();
			mesh.vertices = vs;
			mesh.uv = uv;
			mesh.normals = normals;
			mesh.triangles = triangles;
			mesh.boneWeights = boneWeights;
			mesh.bindposes = poses;

			skin.sharedMesh = mesh;
		}
		
		this.reconstructMeshColors();
	}

	void reconstructMeshColors()
	{
		if(skin && skin.sharedMesh)
		{
			// Every vertex gets the same color; this runs after each mesh rebuild and each Color
			// change.
			var colors = new Color[skin.sharedMesh.vertices.Length];
			for (int k = 0; k < colors.Length; ++k)
			{
				colors[k] = color;
			}
			skin.sharedMesh.colors = colors;
		}
	}

	public Mesh Mesh
	{
		get
		{
			if (!skin)
			{
				return null;
			}

			return skin.sharedMesh;
		}
		set
		{
			if (skin)
			{
				skin.sharedMesh = value;
			}
		}
	}
}
