// Stand-in for Unity's rendering: Mesh, Material, Shader, Texture, renderers and Graphics hold
// what is set and give it back; Graphics.DrawMesh records each call for the frame. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector2[] m_Uv = new Vector2[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector4[] m_Tangents = new Vector4[0];
		private Color[] m_Colors = new Color[0];
		private BoneWeight[] m_BoneWeights = new BoneWeight[0];
		private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
		private int[] m_Triangles = new int[0];

		public Bounds bounds { get; set; }

		public Mesh() { name = ""; }

		/// <summary>
		/// Takes any array here, even one too short for the current triangle indices; Unity refuses
		/// such an array and logs an error instead.
		/// </summary>
		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = copy(value); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = copy(value); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = copy(value); } }
		public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = copy(value); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = copy(value); } }
		public BoneWeight[] boneWeights { get { return (BoneWeight[])m_BoneWeights.Clone(); } set { m_BoneWeights = copy(value); } }
		public Matrix4x4[] bindposes { get { return (Matrix4x4[])m_Bindposes.Clone(); } set { m_Bindposes = copy(value); } }
		public int vertexCount { get { return m_Vertices.Length; } }

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			// Bounds are left as they were here, while in Unity assigning triangles also
			// recalculates the bounding volume, so code that needs bounds must call
			// RecalculateBounds itself.
			set { if (valid(value)) m_Triangles = copy(value); }
		}

		private bool valid(int[] tris)
		{
			if (tris == null) return true;
			if (tris.Length % 3 != 0) {
				Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
				return false;
			}
			foreach (int i in tris) {
				if (i < 0 || i >= m_Vertices.Length) {
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
					return false;
				}
			}
			return true;
		}

		private static T[] copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public void Clear()
		{
			m_Vertices = new Vector3[0]; m_Uv = new Vector2[0]; m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0]; m_Colors = new Color[0]; m_BoneWeights = new BoneWeight[0];
			m_Triangles = new int[0];
			bounds = new Bounds();
		}
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Empty here; in Unity it marks the mesh for frequent updates.
		/// </summary>
		public void MarkDynamic() { }
	}

	[Serializable]
	public partial struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed partial class Texture2D : Texture
	{
		private Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
	}

	public sealed partial class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>Every shader name is found: the stand-in has no shader files to miss.</summary>
		public static Shader Find(string name)
		{
			// Unity returns null for a shader name it cannot find; here each name gets one shared
			// instance, made on its first lookup.
			Shader s;
			if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public partial class Material : Object
	{
		private readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			foreach (var p in source.props) props[p.Key] = p.Value;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		private T get<T>(string key, T def) { object v; return props.TryGetValue(key, out v) ? (T)v : def; }
		public Color GetColor(string name) { return get(name, Color.white); }
		public void SetColor(string name, Color c) { props[name] = c; }
		public Texture GetTexture(string name) { return get<Texture>(name, null); }
		public void SetTexture(string name, Texture t) { props[name] = t; }
		public Vector2 GetTextureScale(string name) { return get(name + "_ST_scale", Vector2.one); }
		public void SetTextureScale(string name, Vector2 s) { props[name + "_ST_scale"] = s; }
		public Vector2 GetTextureOffset(string name) { return get(name + "_ST_offset", Vector2.zero); }
		public void SetTextureOffset(string name, Vector2 o) { props[name + "_ST_offset"] = o; }
	}

	public partial class Renderer : Component
	{
		[SerializeField] private Material[] m_Materials = new Material[0];
		[NonSerialized] private bool instanced;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// True here whenever the renderer is enabled and its object is active in the hierarchy; in
		/// Unity it is true only while some camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; instanced = false; }
		}

		/// <summary>As in Unity, the first read gives this renderer its own copies of its materials.</summary>
		public Material material
		{
			get { instance(); return sharedMaterial; }
			set { sharedMaterial = value; instanced = true; }
		}

		private void instance()
		{
			if (instanced) return;
			instanced = true;
			for (int i = 0; i < m_Materials.Length; i++) {
				if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
			}
		}
	}

	public partial class MeshRenderer : Renderer { }

	public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

	public partial class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones = new Transform[0];
		public Mesh sharedMesh;
		public Transform rootBone;
		public SkinQuality quality;
		public Bounds localBounds;
	}

	public sealed partial class MeshFilter : Component
	{
		[SerializeField] private Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	public static partial class Graphics
	{
		public struct DrawCall
		{
			public Mesh mesh;
			public Matrix4x4 matrix;
			public Material material;
			public int layer;
		}

		// stand-in: the meshes asked to be drawn this frame (cleared at the start of each frame).
		public static readonly List<DrawCall> drawn = new List<DrawCall>();

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
			drawn.Add(new DrawCall { mesh = mesh, matrix = matrix, material = material, layer = layer });
		}
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
		{
			DrawMesh(mesh, Matrix4x4.TRS(position, rotation, Vector3.one), material, layer);
		}
	}

	/// <summary>Editor gizmos: nothing is drawn.</summary>
	public static partial class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
