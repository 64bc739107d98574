/*
 * Batches many sprites into one dynamic mesh per sheet. Sprites queue themselves with AddSprite
 * each frame. LateUpdate then sizes the buffers from the summed picture count, sorts the queue and
 * lets each sprite write its quads. It adds two triangles per quad, uploads the buffers, issues
 * one DrawMesh with the sheet material and empties the queue. Frames are looked up by name through
 * a dictionary built from the parallel frames and keys lists. setPath reloads those from a parsed
 * atlas and re-applies old frame names to sprites drawn last frame, and to replica sheets of this
 * one. register and OnDestroy take and release a SpriteSheetManager slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region ">>>>>>>>>>>>>>>>>> SpriteSheet <<<<<<<<<<<<<<<<<<<<"

/// <summary>
/// ExecuteInEditMode makes Awake, LateUpdate and OnDestroy run in the editor too, so the sheet
/// draws outside play mode.
/// </summary>
[Serializable, AddComponentMenu("Sprite Sheet/Sheet"), ExecuteInEditMode]
public class SpriteSheet : MonoBehaviour, IComparable<SpriteSheet> {
    //Main
    [SerializeField]
    Vector2 texSize;
    [SerializeField]
    public Material material;
    public int layer;
    // Data Test
    public List<Frame> frames;
    /// <summary>
    /// keys[i] is the name of frames[i]; initData reads both lists by the same index, so they must
    /// be equal in length.
    /// </summary>
    public List<string> keys;
    /// <summary>
    /// Rebuilt from frames and keys by initData; it is not serialized, so FrameData builds it again
    /// on demand.
    /// </summary>
    Dictionary<string, Frame> data;
    // Sprites
    public List<Sprite> sprites;
    /// <summary>
    /// Sprites queued through AddSprite since the last draw; LateUpdate clears it after uploading.
    /// </summary>
    List<Sprite> list;
    List<int> truthCheck;
    /// <summary>
    /// Sprites drawn in the previous LateUpdate; setPath renames their frames. It starts empty, so
    /// a setPath before the first draw renames nothing.
    /// </summary>
    Sprite[] oldList;
    /// <summary>
    /// Sum of the picture counts passed to AddSprite this frame; one picture is one quad of 4
    /// vertices and 6 indices.
    /// </summary>
    public int count;


    [SerializeField]
    public UnityEngine.Mesh mesh;
    public string textureResourcePath;

    [SerializeField]
    bool calculateTangents;

    /// <summary>
    /// Largest vertex count the mesh has reached since Awake.
    /// </summary>
    int maxvert = 0;
    public IntPtr sheet;
    public int index = -1; // -1 Means not registered

    // Temporar   
    public class DynamicArray<T> : PublicList<T> {
        public DynamicArray(int multipleOf, float maxUnusedElements = 0.2f, int capacity = 10)
            : base(multipleOf, maxUnusedElements, capacity) {
        }
    }

    /// <summary>
    /// Per-vertex buffers hold 4 entries per picture, and triangles holds 6 per picture.
    /// </summary>
    public DynamicArray<UnityEngine.Vector2> uv;
    public DynamicArray<UnityEngine.Vector3> verts;
    public DynamicArray<int> triangles;
    public DynamicArray<UnityEngine.Vector3> normals;
    public DynamicArray<UnityEngine.Vector4> tangents;
    public DynamicArray<UnityEngine.Color> colors;
    Texture texture;
    [SerializeField]
    internal Vector2 uvMultiplayer;

    //Public Properties
    [SerializeField]
    private string path = String.Empty;

    #region WakeUp

    /// <summary>
    /// Frame lists come first so FrameData works. Setting Layer pushes the serialized layer into
    /// the material's render queue. The temp buffers created last are the ones LateUpdate writes
    /// into.
    /// </summary>
    void Awake() {

        initData();

        texture = material != null ? material.mainTexture : null;

        Layer = layer;

        maxvert = 0;

        initTempData();
    }

    void ensureSheet() {
    }

    /// <summary>
    /// Runs only while unregistered. It creates the mesh and adds a manager to this GameObject if
    /// none can be found, so takeIndex always has a manager to call.
    /// </summary>
    public void register() {
        if (index < 0) {
            mesh = new Mesh();
            if (SpriteSheetManager.Singelton == null) {
                SpriteSheetManager.Singelton = gameObject.AddComponent<SpriteSheetManager>();
            }
            // Register
            index = takeIndex();
        }
    }

    #endregion

    #region Properties
    public int Layer {
        get { return layer; }
        set {
            layer = value;
            if (material != null) {
                // 3000 is Unity's transparent queue, so layer 5 renders at queue 3005.
                material.renderQueue = 3000 + layer;
            }
        }
    }

    public virtual int Index {
        get {
            return index;
        }
    }

    #endregion
    #region IComparable
    /// <summary>
    /// Orders sheets by ascending render queue of their materials; both sheets need a material.
    /// </summary>
    public int CompareTo(SpriteSheet other) {
        return Material.renderQueue - other.Material.renderQueue;
    }
    #endregion
    protected virtual int takeIndex() {
        // The slot returned is this sheet's position in the manager's main list, and it becomes
        // index.
        return SpriteSheetManager.Singelton.addSheet(this);
    }

    public Material Material {
        get { return material; }
        set {
            // Only a real change of material marks the manager's sheet set as changed; the manager
            // must already exist.
            if (this.material != value) {
                SpriteSheetManager.Singelton.sheetsChanged = true;
            }
            material = value;
            // Without a main texture, texSize and uvMultiplayer keep their old values. The texture
            // scale is reset to 1 because multiplyUv already normalizes pixel coordinates.
            if (material != null && material.mainTexture) {
                texSize = new Vector2(material.mainTexture.width, material.mainTexture.height);
                material.mainTextureScale = new Vector2(1, 1);
                uvMultiplayer = new Vector2(1 / texSize.x, -1 / texSize.y);
            }
        }
    }

    public virtual string Path {
        get { return path; }
        set {
            // Setting the same path or null does nothing; otherwise the atlas is parsed again.
            if (path != value) {
                if (value != null) {
                    setPath(value);
                    SpriteSheetManager.Singelton.sheetsChanged = true;
                }
            }
        }
    }

    public bool CalculateTangents {
        get { return calculateTangents; }
        set {
            if (this.calculateTangents != value) {
                this.calculateTangents = value;
                // The tangent buffer exists only while this is on, and LateUpdate writes tangents
                // under the same flag.
                if (this.calculateTangents) {
                    float maxDelta = 0.4f;
                    tangents = new DynamicArray<Vector4>(4, maxDelta);
                }
                else {
                    tangents = null;
                }
            }
        }
    }

    #region Data
    /// <summary>
    /// Buffers get multipleOf 4 for vertex data and 6 for indices, matching one quad per picture,
    /// with maxUnusedElements 0.4.
    /// </summary>
    void initTempData() {
        float maxDelta = 0.4f;

        verts = new DynamicArray<Vector3>(4, maxDelta);
        if (this.calculateTangents) {
            tangents = new DynamicArray<UnityEngine.Vector4>(4, maxDelta);
        }

        uv = new DynamicArray<Vector2>(4, maxDelta);

        triangles = new DynamicArray<int>(6, maxDelta);

        normals = new DynamicArray<Vector3>(4, maxDelta);

        colors = new DynamicArray<Color>(4, maxDelta);

        list = new List<Sprite>();

        truthCheck = new List<int>();

        oldList = new Sprite[0];
    }

    /// <summary>
    /// Parses the atlas into new parallel lists, switches data to them, and renames sprites while
    /// frames and keys still hold the old lists. Only then are the old lists replaced, so the order
    /// of these steps matters.
    /// </summary>
    public void setPath(String value) {
        path = value;
        List<SpriteAttribute> attrList = ZwoptexParser.getSprites(path);
        List<Frame> newFrames = new List<Frame>(attrList.Count);
        List<string> newKeys = new List<string>(attrList.Count);
        for (int x = 0; x < attrList.Count; x++) {
            SpriteAttribute attr = attrList[x];
            Frame frame = new Frame(attr);
            newFrames.Add(frame);
            newKeys.Add(attr.name);
        }

        initData(newFrames, newKeys);

        // With no earlier frames, as on a first load, there is nothing to rename.
        if (frames.Count > 0) {
            updateFrames(frames, newFrames, keys, newKeys);
        }
        frames = newFrames;
        keys = newKeys;
    }

    /// <summary>
    /// Linear search comparing with ==; it returns the key at the matching position, or an empty
    /// string when no frame matches.
    /// </summary>
    static string findFrameName(Frame f, List<Frame> frameList, List<string> keyList) {
        int i = 0;
        foreach (Frame f1 in frameList) {
            if (f == f1) {
                return keyList[i];
            }
            i++;
        }
        return String.Empty;
    }

    /// <summary>
    /// Each sprite drawn last frame gets the name its current frame had in the old list. A main
    /// sheet, whose index is below MAX_SHEET_COUNT, then forwards the same lists to every replica
    /// whose originalIndex equals it; replicaSheets entries must be ReplicaSpriteSheet.
    /// </summary>
    private void updateFrames(List<Frame> frames, List<Frame> newFrames, List<string> keys, List<string> newkeys) {
        foreach (Sprite s in oldList) {
            string frameName = findFrameName(s.Frame, frames, keys);
            if (frameName.Count() > 0) {
                s.setFrameName(frameName);
            }
        }
        if (Index < SpriteSheetManager.MAX_SHEET_COUNT) {
            List<SpriteSheet> replicaList = SpriteSheetManager.Singelton.replicaSheets;
            foreach (SpriteSheet sheet in replicaList) {
                if (sheet != null) {
                    ReplicaSpriteSheet replicaSheet = (ReplicaSpriteSheet)sheet;
                    if (replicaSheet.originalIndex == Index) {
                        replicaSheet.updateFrames(frames, newFrames, keys,newkeys);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks every Sprite under tr, inactive ones included, and renames those on this sheet. It
    /// returns true if any sprite was renamed.
    /// </summary>
    public bool updateFrames(Transform tr, List<Frame> frames, List<Frame> newFrames, List<string> keys) {

        bool updated = false;

        Sprite[] sprites = tr.GetComponentsInChildren<Sprite>(true);
        foreach (Sprite s in sprites) {
            // The second test matches replica indices: SheetIndex 20003 gives 20003 / 10000 - 1 =
            // 1, so it matches sheet 1, the same mapping as getOriginalSheet.
            if (s.SheetIndex == index || (s.SheetIndex / SpriteSheetManager.MAX_SHEET_COUNT - 1 ) == index ) {
                string frameName = findFrameName(s.Frame, frames, keys);
                if (frameName.Count() > 0) {
                    updated = true;
                    s.setFrameName(frameName);
                }
            }
        }
        return updated;
    }

    #endregion

    #region Public 
    /// <summary>
    /// A duplicate key keeps the last frame with that name; a keys list shorter than frames throws.
    /// </summary>
    void initData(List<Frame> frames, List<String> keys) {
        data = new Dictionary<string, Frame>(frames.Count);

        for (int i = 0; i < frames.Count; i++) {
            data[keys[i]] = frames[i];
        }
    }

    void initData() {
        // A null frames list means a fresh component, so all lists start empty and count restarts
        // at 0; serialized lists are reused as they are.
        if (frames == null) {
            frames = new List<Frame>();
            keys = new List<string>();
            sprites = new List<Sprite>();
            count = 0;
        }
        initData(frames, keys);
    }

    public virtual Dictionary<string, Frame> FrameData {
        get {
            if (data == null) {
                initData();
            }
            return data;
        }
    }

    /// <summary>
    /// On a miss it logs the name and returns what TryGetValue leaves in res, the default for
    /// Frame.
    /// </summary>
    public Frame getFrame(string frameName) {
        Frame res;
        if (!FrameData.TryGetValue(frameName, out res)) {
            Debug.Log("missing frame: " + frameName);
        }
        return res;
    }

    public UnityEngine.Sprite getUnitySprite(string frameName) {
        Debug.Log(textureResourcePath + "/" + frameName);
        // Resources.Load returns null when no sprite exists at textureResourcePath/frameName.
        return (UnityEngine.Sprite)Resources.Load(textureResourcePath + "/" + frameName, typeof(UnityEngine.Sprite));
    }

    public void initializeComponents() {
        // Awake in the editor
        if (triangles == null) {
            initTempData();
        }
    }
    #endregion

    #region Draw
    void LateUpdate() {

        // The first call only creates the mesh; nothing is drawn in that frame.
        if (mesh == null) {
            mesh = new Mesh();
            mesh.MarkDynamic();
            return;
        }

        if (calculateTangents) {
            // Buffers follow count: 3 pictures need 12 vertices and 18 indices.
            tangents.Size = count * 4;
        }

        verts.Size = count * 4;

        uv.Size = count * 4;

        triangles.Size = count * 6;

        normals.Size = count * 4;

        colors.Size = count * 4;

        // data can be longer than Size, and whole arrays go to the mesh. Zeroing the tail indices
        // collapses leftover triangles from larger earlier frames onto vertex 0.
        for (int i = triangles.Size; i < triangles.data.Length; i++) {
            triangles[i] = 0;
        }
        int picturesCount = 0;
        // With nothing queued, the upload and DrawMesh are skipped, so the sheet shows nothing
        // this frame.
        if (list.Count > 0) {
            // Sorting uses Sprite's own ordering and fixes the order in which quads land in the
            // buffers.
            list.Sort();
            for (int i = 0; i < list.Count; i++) {
                Sprite s = list[i];
                // Each draw writes its quads starting at picture picturesCount and returns the
                // next free picture.
                picturesCount = s.draw(verts, uv, colors, picturesCount);
            }

            // Quad i uses vertices 4i..4i+3 as triangles (0,1,2) and (0,2,3). For i = 2 that gives
            // indices 8,9,10,8,10,11.
            for (int i = 0; i < count; i++) {
                int triangleIndex = i * 6;
                int vertIndex = i * 4;
                triangles[triangleIndex] = vertIndex;
                triangles[triangleIndex + 1] = vertIndex + 1;
                triangles[triangleIndex + 2] = vertIndex + 2;
                triangles[triangleIndex + 3] = vertIndex;
                triangles[triangleIndex + 4] = vertIndex + 2;
                triangles[triangleIndex + 5] = vertIndex + 3;

                // All normals point toward -z with length 0.1.
                normals[vertIndex] = new Vector3(0, 0, -0.1f);
                normals[vertIndex + 1] = new Vector3(0, 0, -0.1f);
                normals[vertIndex + 2] = new Vector3(0, 0, -0.1f);
                normals[vertIndex + 3] = new Vector3(0, 0, -0.1f);
                if (calculateTangents) {
                    tangents[vertIndex] = new Vector4(-1, 1, 0, 1);
                    tangents[vertIndex + 1] = new Vector4(1, 1, 0, 1);
                    tangents[vertIndex + 2] = new Vector4(1, -1, 0, 1);
                    tangents[vertIndex + 3] = new Vector4(-1, -1, 0, 1);
                }
            }
            // Assigning mesh
            if (mesh.vertexCount != verts.data.Length) {
                mesh.Clear();
            }
            mesh.vertices = verts.data;
            mesh.uv = uv.data;
            mesh.normals = normals.data;
            if (calculateTangents) {
                mesh.tangents = tangents.data;
            }
            mesh.colors = colors.data;
            mesh.triangles = triangles.data;

            // The huge bounds keep Unity from frustum-culling the mesh.
            mesh.bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(1000000, 1000000, 1000000));
            if (maxvert < mesh.vertexCount) {
                maxvert = mesh.vertexCount;
            }
            // Count keeps the last drawn picture total and oldList the drawn sprites, which setPath
            // renames. count and list are emptied so sprites must register again each frame.
            Count = count;
            count = 0;
            oldList = list.ToArray();
            list.Clear();
            
            // The mesh is drawn at the origin with no rotation, so sprite draw methods must write
            // world positions.
            Graphics.DrawMesh(mesh, new Vector3(0, 0, 0), Quaternion.identity, material, 0);
        }
    }

    /// <summary>
    /// Number of pictures uploaded in the last draw.
    /// </summary>
    public int Count {
        get;
        set;
    }
    #endregion

    #region Destroy
    protected virtual void removeIndex() {
        // Frees this sheet's slot in the manager's main list so a later sheet can reuse it.
        SpriteSheetManager.Singelton.removeSheet(index);
    }

    void OnDestroy() {
        // Only registered sheets release a slot, and only while a manager still exists. The mesh
        // is destroyed with DestroyImmediate, which also works in edit mode.
        if (index >= 0) {
            if (SpriteSheetManager.Singelton != null) {
                removeIndex();
            }
        }
        if (mesh != null) {
            DestroyImmediate(mesh);
        }
    }
    #endregion

    #region Sprite Interface
    /// <summary>
    /// Adds the sprite to drawing sheet.
    /// </summary>
    /// <param name="sprite"></param>
    /// <param name="pictureCount">Picture count.</param>
    internal void AddSprite(Sprite sprite, int pictureCount) {
        // Must be called every frame before LateUpdate. pictureCount must equal the quads the
        // sprite's draw writes, because the buffers are sized from count.
        count += pictureCount;
        list.Add(sprite);
    }
    #endregion


    #region String

    public override string ToString() {
        // Returns the last path segment: "atlas/hero" gives "hero", and a path without '/' is
        // returned whole.
        int i = Path.LastIndexOf('/');
        String res = Path;
        if (i >= 0) {
            res = Path.Substring(i + 1);
        }
        return res;
    }

    #endregion

    #region Helper

    public Vector2 multiplyUv(Vector2 uv) {
        // Multiplies componentwise by uvMultiplayer, turning pixel coordinates into flipped UVs.
        return new Vector2(uv.x * uvMultiplayer.x, uv.y * uvMultiplayer.y);
    }


    #endregion
}
#endregion
