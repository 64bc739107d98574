/*
 * Keeps a grid of tile ids in a flat row-major array (index = x + y * width, negative meaning
 * empty) and mirrors it into a mesh with four vertices per cell. Edits go through setValue, which
 * updates a per-cell UV cache and raises dirty bits packed into one flags byte; assigning Locked
 * then pushes the dirty vertices, UVs and triangles into the mesh, but only while the tile set
 * resolves and has a texture. Bulk edits (shifts, trim, resize) unlock first and relock at the end
 * so the mesh is rebuilt once. cashMesh registers the mesh in SharedData.shared.meshes under
 * meshId, and Awake reattaches it from there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TileMap1;

using ExtensionsMethods;

using ES = ExtensionSaver;
using Savable = System.Collections.Generic.Dictionary<string, object>;

public class TileLayer : MonoBehaviour
{
    /// <summary>
    /// UV cache, four entries per cell in texture pixels; the tile set's material scales them by
    /// 1/width and -1/height into texture space.
    /// </summary>
    [SerializeField]
    private Vector2[] uvs;
    
    [SerializeField]
    private MeshFilter mf;
    
    [SerializeField]
    private MeshRenderer mr;
    
    /// <summary>
    /// Reading this can create a new mesh, which marks every part dirty so the next lock rebuilds
    /// it completely.
    /// </summary>
    private Mesh mesh
    {
        get
        {
            ensureMesh();
            return mf.sharedMesh;
        }
    }
    
    /// <summary>
    /// Returns true only when a new mesh had to be created.
    /// </summary>
    private bool ensureMesh()
    {
        if (!mf.sharedMesh)
        {
            mf.sharedMesh = new Mesh();
            verticesDirty = true;
            uvsDirty = true;
            copyUvsCash = true;
            trianglesDirty = true;
            
            return true;
        }
        
        return false;
    }
    
    
    [SerializeField]
    private List<Collider> colliders;

    /// <summary>
    /// Row-major, LayerSize.area long after any resize; values &gt;= 0 index tiles in the tile set,
    /// negative cells get no triangles.
    /// </summary>
    [SerializeField]
    public int[] tiles;
    
    [SerializeField]
    private int2 _layerSize;
    
    [SerializeField]
    private int tileSet;

    [SerializeField]
    private Transform _tr;
    
    /// <summary>
    /// Index into SharedData.shared.meshes; -1 means not registered yet.
    /// </summary>
    [SerializeField]
    private int meshId = -1;
    
    /// <summary>
    /// Bit 1 locked, 2 vertices dirty, 4 UVs dirty, 8 UV cache to copy, 16 triangles dirty; the
    /// default 1 starts the layer locked with nothing dirty.
    /// </summary>
    [SerializeField]
    private byte flags = 1;
    
    public Transform tr
    {
        get
        {
            if (!_tr)
            {
                _tr = transform;
            }
            return _tr;
        }
    }
    
    /// <summary>
    /// Setting this reapplies the material and, when locked, pushes every dirty part to the mesh;
    /// both only while the tile set exists and has a texture. "Locked = Locked" is used elsewhere
    /// to flush pending changes.
    /// </summary>
    public bool Locked
    {
        get { return locked; }
        set 
        {
            locked = value;
            if (hasUsableTileMap)
            {
                mr.sharedMaterial = TileSet.Material;
            }
            if (locked && hasUsableTileMap)
            {
                // ensureMesh comes first so a missing mesh is recreated with all dirty bits set
                // before the refreshes read them.
                ensureMesh();
                refreshVertices();
                refreshUvs();
                // Vertices are written before UVs and triangles because the mesh needs uv arrays
                // the same length as the vertex array and triangle indexes inside it.
                writeUvsCashToMesh();
                refreshTriangles();
            }
        }
    }
    
    private bool locked
    {
        get { return getBit(flags, (byte)1); }
        set { flags = setBit(flags, (byte)1, value); }
    }
    
    private bool verticesDirty
    {
        get {return getBit(flags, (byte)2);}
        set {flags = setBit(flags, (byte)2, value);}
    }

    private bool uvsDirty
    {
        get { return getBit(flags, (byte)4); }
        set { flags = setBit(flags, (byte)4, value); }
    }
    /// <summary>
    /// Separate from uvsDirty: this only means the cache differs from mesh.uv, while uvsDirty means
    /// the whole cache must be rebuilt.
    /// </summary>
    private bool copyUvsCash
    {
        get {return getBit(flags, (byte)8); }
        set {flags = setBit(flags, (byte)8, value);}
    }
    private bool trianglesDirty
    {
        get {return getBit(flags, (byte)16);}
        set {flags = setBit(flags, (byte)16, value);}
    }
    
    
    /// <summary>
    /// Pure helpers that return the new value instead of changing it; for example setBit((byte)3,
    /// (byte)2, false) returns 1 and getBit((byte)3, (byte)2) returns true.
    /// </summary>
    public static bool getBit(byte flags, byte mask)
    {
        return 0 != (flags & mask);
    }
    public static byte setBit(byte flags, byte mask, bool value)
    {
        if (value)
        {
            flags |= mask;
        }
        else
        {
            // The cast is needed because ~ promotes a byte to int.
            flags &= (byte)(~mask);
        }
        return flags;
    }
    
    
    public static bool getBit(short flags, short mask)
    {
        return 0 != (flags & mask);
    }
    public static short setBit(short flags, short mask, bool value)
    {
        if (value)
        {
            flags |= mask;
        }
        else
        {
            flags &= (short)~mask;
        }
        return flags;
    }
    
    
    public static bool getBit(int flags, int mask)
    {
        return 0 != (flags & mask);
    }
    public static int setBit(int flags, int mask, bool value)
    {
        if (value)
        {
            flags |= mask;
        }
        else
        {
            flags &= ~mask;
        }
        return flags;
    }
    
    public static bool getBit(ushort flags, ushort mask)
    {
        return 0 != (flags & mask);
    }
    public static ushort setBit(ushort flags, ushort mask, bool value)
    {
        if (value)
        {
            flags |= mask;
        }
        else
        {
            flags &= (ushort)~mask;
        }
        return flags;
    }

    /// <summary>
    /// move left
    /// </summary>
    public void moveLeft(int amount)
    {
        // Going left to right is correct because the source x + amount lies ahead of the cell
        // being written. Example width 5, amount 2: cells 0..2 take columns 2..4, cells 3..4
        // become -1. An amount of width or more empties every row. Unlocking keeps each setValue
        // from rebuilding the mesh; relocking flushes once.
        if (amount > 0)
        {
            Locked = false;
            int width = _layerSize.x;
            for (int y = 0; y < _layerSize.y; y++)
            {
                int xi = 0;
                for(; xi < width - amount; xi++)
                {
                    setValue(xi, y, getValue(xi + amount, y));
                }
                for (; xi < width; xi++)
                {
                    setValue(xi, y, -1);
                }
            }
            Locked = true;
        }
    }

    /// <summary>
    /// Trim this instance.
    /// </summary>
    public void trim()
    {
        int emptyX, emptyTopX, emptyY, emptyTopY;
        trim(out emptyX, out emptyTopX, out emptyY, out emptyTopY);
    }
    
    /// <summary>
    /// Counts the empty border on each side, moves the content to the lower-left corner, then
    /// shrinks. Example 5x4 with tiles only at (2,1) and (3,2): emptyX 2, emptyTopX 1, emptyY 1,
    /// emptyTopY 1, so it shifts left 2, down 1 and the size becomes 2x2.
    /// </summary>
    public void trim(out int emptyX, out int emptyTopX, out int emptyY, out int emptyTopY)
    {
        //prazdno z leva
        emptyX = 0;
        bool found = false;
        // Stops at the first column holding any tile. In an all-empty layer every column counts
        // here and none from the right, so the layer trims to 0x0.
        for (int x = 0; x < _layerSize.x && !found; x++)
        {
            for (int y = 0; y < _layerSize.y; y++)
            {
                if (getValue(x, y) >= 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                emptyX++;
            }
        }

        //prazdno z desna
        emptyTopX = 0;
        found = false;
        // Stops at emptyX so columns already counted from the left are not counted again.
        for (int x = _layerSize.x - 1; x >= emptyX && !found; x--)
        {
            for (int y = 0; y < _layerSize.y; y++)
            {
                if (getValue(x, y) >= 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                emptyTopX++;
            }
        }

        //prazdno z doleu
        emptyY = 0;
        found = false;
        for (int y = 0; y < _layerSize.y && !found; y++)
        {
            // Row scans only cover the columns left between the empty side borders.
            for (int x = emptyX; x < _layerSize.x - emptyTopX; x++)
            {
                if (getValue(x, y) >= 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                emptyY++;
            }
        }

        //prazdno z gore
        emptyTopY = 0;
        found = false;
        for (int y = _layerSize.y - 1; y >= emptyY && !found; y--)
        {
            for (int x = emptyX; x < _layerSize.x - emptyTopX; x++)
            {
                if (getValue(x, y) >= 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                emptyTopY++;
            }
        }

        // The shifts must happen before the resize because LayerSize keeps only the lower-left
        // rectangle.
        moveLeft(emptyX);
        moveDown(emptyY);

        LayerSize = new int2(_layerSize.x - (emptyX + emptyTopX), _layerSize.y - (emptyTopY + emptyY));
    }
    
    /// <summary>
    /// Moves the right.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void moveRight(int amount)
    {
        if (amount > 0)
        {
            Locked = false;
            int width = _layerSize.x;
            for (int y = 0; y < _layerSize.y; y++)
            {
                // Walks right to left so each source cell xi - amount is read before it is
                // overwritten; the first amount columns become -1.
                int xi = width-1;
                
                for (; xi >= amount; xi--)
                {
                    setValue(xi, y, getValue(xi - amount, y));
                }
                
                for (; xi >= 0; xi--)
                {
                    setValue(xi, y, -1);
                }
            }
            Locked = true;
        }
    }
    
    /// <summary>
    /// Moves the up.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void moveUp(int amount)
    {
        // Shifts whole rows by moving amount * width cells in the flat array, walking from the end
        // so sources are read first; the bottom amount rows become -1.
        if (amount > 0)
        {
            Locked = false;
            int cellShift = amount * _layerSize.x;
            int size = tiles.Length;
            int index = size - 1;
            
            for(;index >= cellShift; index--)
            {
                setValue(index, tiles[index - cellShift]);
            }
            
            for(;index >= 0; index--)
            {
                setValue(index, -1);
            }
            Locked = true;
        }
    }

    /// <summary>
    /// Moves Down.
    /// </summary>
    /// <param name="amount">Amount.</param>
    public void moveDown(int amount)
    {
        // Mirror of moveUp: walks forward and empties the top amount rows.
        if (amount > 0)
        {
            Locked = false;
            int cellShift = amount * _layerSize.x;
            int size = tiles.Length;
            int index = 0;
            
            for(; index < size - cellShift; index++)
            {
                setValue(index, tiles[index+cellShift]);
            }
            
            for(; index < size; index++)
            {
                setValue(index, -1);
            }
            Locked = true;
        }
    }
    
    /// <summary>
    /// True when the tile set id resolves and its texture is a live Unity object.
    /// </summary>
    private bool hasUsableTileMap
    {
        get
        {
            return TileSet != null && TileSet.Tex;
        }
    }
    
    public int getValue(int2 index)
    {
        return getValue(index.x, index.y);
    }

    /// <summary>
    /// x is not checked against the width, so x == width lands on the first cell of the next row;
    /// use contains to check a 2D index.
    /// </summary>
    public int getValue(int x, int y)
    {
        return getValue(x + y * LayerSize.x);
    }

    public int getValue(int index)
    {
        return tiles[index];
    }

    public void setValue(int2 index, int value)
    {
        setValue(index.x, index.y, value);
    }

    public int tileCount
    {
        get { return tiles.Length; }
    }

    /// <summary>
    /// The four UVs of this cell are recomputed from the new value (left unchanged for empty
    /// values, which draw nothing). Triangles are rebuilt only when a cell switches between empty
    /// and filled: 3 -&gt; 7 just copies UVs, -1 -&gt; 7 also rebuilds triangles. Locked = Locked
    /// then flushes if the layer is locked.
    /// </summary>
    public void setValue(int index, int value)
    {
        int lastValue = tiles[index];
        tiles[index] = value;
        putUvValues(index, index * 4);
        if (lastValue != value)
        {
            if (lastValue < 0 || value < 0)
            {
                trianglesDirty = true;
            }
            copyUvsCash = true;
        }
        Locked = Locked;
    }

    public void setValue(int x, int y, int value)
    {
        int index = x + y * LayerSize.x;
        setValue(index, value);
    }
    
    public bool contains(int2 index)
    {
        return index.x >= 0 && index.y >= 0 && index.x < LayerSize.x && index.y < LayerSize.y;
    }

    /// <summary>
    /// A registered mesh with a valid meshId is reused and marked dynamic for frequent updates;
    /// otherwise a non-empty layer marks everything dirty so Locked = true builds a fresh mesh.
    /// Either branch leaves the layer locked.
    /// </summary>
    void Awake()
    {
        ensureInit();

        if (hasUsableTileMap)
        {
            mr.sharedMaterial = TileSet.Material;
        }
        LayerMeshPair layerMeshLink;

        if (
            meshId >= 0 &&
            SharedData.shared.meshes.tryGetElement(meshId, out layerMeshLink) &&
            layerMeshLink.mesh
            )
        {
            mf.sharedMesh = SharedData.shared.meshes[meshId].mesh;
            mf.sharedMesh.MarkDynamic();
            Locked = true;
        }
        else if (tiles.Length > 0)
        {
            verticesDirty = true;
            uvsDirty = true;
            copyUvsCash = true;
            trianglesDirty = true;
            Locked = true;
        }
    }

    /// <summary>
    /// Ensures the initialization.
    /// </summary>
    /// <returns><c>true</c>, if initialization was called, <c>false</c> otherwise.</returns>
    private bool ensureInit()
    {
        if (tiles == null)
        {
            _tr = transform;
            _layerSize = new int2(0, 0);
            tiles = new int[0];
            mf = GetComponent<MeshFilter>();
            if (!mf)
            {
                mf = gameObject.AddComponent<MeshFilter>();
            }
            mr = GetComponent<MeshRenderer>();
            if (!mr)
            {
                mr = gameObject.AddComponent<MeshRenderer>();
            }
            
            if (hasUsableTileMap)
            {
                mr.sharedMaterial = TileSet.Material;
            }
            
            // Reading mesh creates the mesh if the filter has none.
            mf.sharedMesh = mesh;

            return true;
        }
        return false;
    }

    void Reset()
    {
        ensureInit();
        mf.sharedMesh = mesh;
    }

    /// <summary>
    /// A real size change marks everything dirty, keeps the overlapping lower-left tiles and
    /// flushes; setting the same size does nothing.
    /// </summary>
    public int2 LayerSize
    {
        get { return _layerSize; }
        set
        {
            int2 lastSize = _layerSize;
            _layerSize = value.clone();
            if (lastSize.x != _layerSize.x || lastSize.y != _layerSize.y)
            {
                verticesDirty = true;
                uvsDirty = true;
                copyUvsCash = true;
                trianglesDirty = true;
                convertTilesLB(lastSize, _layerSize);
                Locked = Locked;
            }
        }
    }

    private int[] createEmptyTiles(int size)
    {
        int[] sceneTiles = new int[size];
        for (int i = 0; i < sceneTiles.Length; i++)
        {
            sceneTiles[i] = -1;
        }
        return sceneTiles;
    }
    
    /// <summary>
    /// Copies the overlapping lower-left rectangle, re-indexing rows by the new width. Example 3x2
    /// to 2x3: newTiles[x + y * 2] = tiles[x + y * 3] for x, y in 0..1, and row 2 stays -1.
    /// </summary>
    private void convertTilesLB(int2 oldSize, int2 newSize)
    {
        int2 lbCornerSize = new int2(Mathf.Min(oldSize.x, newSize.x), System.Math.Min(oldSize.y, newSize.y));
        int[] newTiles = createEmptyTiles(newSize.area);
        for (int x = 0; x < lbCornerSize.x; x++)
        {
            for(int y = 0; y < lbCornerSize.y; y++)
            {
                newTiles[x + y * newSize.x] = tiles[x + y * oldSize.x];
            }
        }
        tiles = newTiles;
    }

    /// <summary>
    /// Centred variant: on an axis that grows, old tiles are written about half the growth in; on
    /// one that shrinks, reading starts about half the shrink in and copies the new size.
    /// </summary>
    private void convertTiles(int2 oldSize, int2 newSize)
    {
        int[] newTiles = createEmptyTiles(newSize.area);
        int2 delta = newSize - oldSize;
        int2 newTileOffset = new int2();
        int2 oldTileOffset = delta * 0.5F;
        int2 tempSize = oldSize.clone();

        if (delta.x < 0)
        {
            newTileOffset.x = -oldTileOffset.x;
            oldTileOffset.x = 0;
            tempSize.x = newSize.x;
        }
        if (delta.y < 0)
        {
            newTileOffset.y = -oldTileOffset.y;
            oldTileOffset.y = 0;
            tempSize.y = newSize.y;
        }

        for (int x = 0; x < tempSize.x; x++)
        {
            for (int y = 0; y < tempSize.y; y++)
            {
                newTiles[(oldTileOffset.y + y) * newSize.x + oldTileOffset.x + x] = 
                    tiles[(newTileOffset.y + y) * oldSize.x + newTileOffset.x + x];
            }
        }
        tiles = newTiles;
    }

    /// <summary>
    /// Resolved through the shared registry on every access; hasUsableTileMap is checked before
    /// using it.
    /// </summary>
    public TileSet TileSet
    {
        get
        {
            TileSet retval;
            TileSet.tryGetTileSet(tileSet, out retval);
            return retval;
        }
    }

    /// <summary>
    /// A different set clears every tile to -1, because tile ids index a different sheet, and marks
    /// vertices and UVs dirty since tile size can differ.
    /// </summary>
    public int TileSetID
    {
        get { return tileSet; }
        set 
        {
            int lastSetID = tileSet;
            tileSet = value;

            if (hasUsableTileMap)
            {
                mr.sharedMaterial = TileSet.Material;
            }
            if (lastSetID != tileSet)
            {
                normalizeTiles();
                verticesDirty = true;
                uvsDirty = true;
                copyUvsCash = true;
                Locked = Locked;
            }
        }
    }
    
    private void normalizeTiles()
    {
        tiles = createEmptyTiles(LayerSize.area);
    }
    
    /// <summary>
    /// Triangles are cleared first so a shorter vertex array never leaves triangles pointing past
    /// its end. The layer is centred on the local origin. Example 16x16 tiles in a 4x2 layer:
    /// offset (-32,-16), and cell (1,0) gets (-16,0), (0,0), (0,-16), (-16,-16), i.e. top-left,
    /// top-right, bottom-right, bottom-left.
    /// </summary>
    void refreshVertices()
    {
        if (verticesDirty)
        {
            log("refreshing vertices");
            mesh.triangles = new int[0];
            verticesDirty = false;
            Vector3[] meshVertices = new Vector3[_layerSize.area * 4];
            int2 tileSize = TileSet.TileSize;
            int2 cornerDeltaX = new int2(tileSize.x, 0);
            int2 cornerDeltaY = new int2(0, tileSize.y);

            int vertexIndex = 0;

            Vector2 layerOffset = new Vector2(tileSize.x * LayerSize.x, tileSize.y * LayerSize.y) * -0.5F;

            Vector2 tileDelta = new Vector2(tileSize.x, tileSize.y);

            for (int y = 0; y < _layerSize.y; y++)
            {
                for (int x = 0; x < _layerSize.x; x++)
                {
                    Vector2 tilePos = new Vector2(tileDelta.x * x, tileDelta.y * y) + layerOffset;
                    meshVertices[vertexIndex ] = (Vector3)(new Vector2(cornerDeltaY.x, cornerDeltaY.y) + tilePos);
                    meshVertices[vertexIndex + 1] = (Vector3)(new Vector2(cornerDeltaX.x, cornerDeltaY.y) + tilePos);
                    meshVertices[vertexIndex + 2] = (Vector3)(new Vector2(cornerDeltaX.x, cornerDeltaX.y) + tilePos);
                    meshVertices[vertexIndex + 3] = (Vector3)(new Vector2(cornerDeltaY.x, cornerDeltaX.y) + tilePos);

                    vertexIndex += 4;
                }
            }
            mesh.vertices = meshVertices;
            // Colors and normals are reset to zero-filled arrays matching the new vertex count.
            mesh.colors = new Color[_layerSize.area * 4];
            mesh.normals = new Vector3[_layerSize.area * 4];
        }
    }

    private void log(object m)
    {
    }

    private void writeUvsCashToMesh()
    {
        if (copyUvsCash)
        {
            copyUvsCash = false;
            mesh.uv = uvs;
        }
    }

    /// <summary>
    /// i is the cell index and i4 = i * 4 its first UV. The tile's column is tile % count.x and its
    /// row tile / count.x, each stepped by tile size plus margin after StartOffset. Example count.x
    /// 8, 16x16 tiles, margin 2, offset 1, tile 10: column 2, row 1, so sx = 37 and sy = 19.
    /// </summary>
    private void putUvValues(int i, int i4)
    {
        int tile = tiles[i];
        if (tile >= 0)
        {
            int2 tileSize = TileSet.TileSize;
            int2 count = TileSet.Count2D;

            int sx = (tile % count.x) * (TileSet.Margin + tileSize.x) + TileSet.StartOffset;
            int sy = (tile / count.x) * (TileSet.Margin + tileSize.y) + TileSet.StartOffset;

            uvs[i4]         = new Vector2(0 + sx, 0 + sy);
            uvs[i4 + 1]     = new Vector2(tileSize.x + sx,   0 + sy);
            uvs[i4 + 2]     = new Vector2(tileSize.x + sx,   tileSize.y + sy);
            uvs[i4 + 3]     = new Vector2(0 + sx,   tileSize.y + sy);
        }
    }

    /// <summary>
    /// Rebuilds the cache for every cell; empty cells keep zero UVs. Every place in this class that
    /// sets uvsDirty also sets copyUvsCash, so the rebuilt cache reaches the mesh.
    /// </summary>
    private void refreshUvs()
    {
        if (uvsDirty)
        {
            log("refreshing uvs");
            uvsDirty = false;

            int size = _layerSize.area;
            uvs = new Vector2[size * 4];
            int u4 = 0;
            for (int i = 0; i < size; i++)
            {
                putUvValues(i, u4);
                u4 += 4;
            }
        }
    }

    /// <summary>
    /// Two triangles (0,1,2) and (0,2,3) per filled cell; empty cells are skipped and so stay
    /// invisible. Example: three cells with only cell 1 filled gives 4,5,6,4,6,7.
    /// </summary>
    private void refreshTriangles()
    {
        if (trianglesDirty)
        {
            log("refreshing triangles");
            trianglesDirty = false;

            List<int> triangles = new List<int>();
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i] >= 0)
                {
                    int vi = i * 4;
                    triangles.Add(vi);
                    triangles.Add(vi + 1);
                    triangles.Add(vi + 2);

                    triangles.Add(vi);
                    triangles.Add(vi + 2);
                    triangles.Add(vi + 3);
                }
            }
            mesh.triangles = triangles.ToArray();
        }
    }

    /// <summary>
    /// Same extent as the mesh: cells times tile size, in local units.
    /// </summary>
    public Vector2 LocalSize
    {
        get
        {
            int2 tileSize = TileSet.TileSize;
            return new Vector2(LayerSize.x * tileSize.x,
                               LayerSize.y * tileSize.y);
        }
    }

    public Rect LocalRect
    {
        get 
        {
            Vector2 size = LocalSize;
            Vector2 halfSize = size * 0.5F;
            return new Rect(-halfSize.x, -halfSize.y, size.x, size.y); 
        }
    }
    /// <summary>
    /// Converting LocalSize to Vector3 leaves z at 0, so the bounds are flat; only position and x/y
    /// scale are applied, not rotation.
    /// </summary>
    private Bounds calculateBounds(Vector3 pos, Vector3 scl)
    {
        Vector3 cornerDimensions = (Vector3)LocalSize;
        cornerDimensions.x *= scl.x;
        cornerDimensions.y *= scl.y;
        return new Bounds(pos, cornerDimensions);
    }
    public Bounds LocalBounds
    {
        get
        {
            Vector3 scl = tr.localScale;
            Vector3 pos = tr.localPosition;
            return calculateBounds(pos, scl);
        }
    }
    public Bounds Bounds
    {
        get
        {
            Vector3 scl = tr.lossyScale;
            Vector3 pos = tr.position;
            return calculateBounds(pos, scl);
        }
    }

    /// <summary>
    /// foreach casts each element to T, so a collider of another type in the list throws
    /// InvalidCastException.
    /// </summary>
    public IEnumerator<T> getColliders<T>() where T : Collider
    {
        if (colliders != null)
        {
            foreach (T c in colliders)
            {
                yield return c;
            }
        }
    }

    /// <summary>
    /// Hands each collider's GameObject to DestroyObj, skipping ones Unity already reports
    /// destroyed, then empties the list.
    /// </summary>
    public void destroyColliders()
    {
        if (colliders != null)
        {
            foreach (Collider c in colliders)
            {
                if (c)
                {
                    this.DestroyObj(c.gameObject);
                }
            }
            colliders.Clear();
        }
    }
    /// <summary>
    /// Leaves an existing, empty list ready for generation either way.
    /// </summary>
    private void cleanColliders()
    {
        if (colliders != null)
        {
            destroyColliders();
        }
        else
        {
            colliders = new List<Collider>();
        }
    }
    public void refreshColliders<T>(bool openEdges) where T : Collider
    {
        cleanColliders();
        initColliders<T>(openEdges);
    }
    private void initColliders<T>(bool openEdges) where T : Collider
    {
        TerrainColliderGenerator.generateColliders(this, colliders, openEdges);
    }

    /// <summary>
    /// Locks first so the registered mesh is up to date. A new entry is added when there is no id,
    /// the id is missing, or its slot belongs to another layer; otherwise the existing entry gets
    /// this mesh. The id is returned for Awake-style reattachment.
    /// </summary>
    public Mesh cashMesh(out int index)
    {
        Locked = true;
        SharedData shared = SharedData.shared;
        LayerMeshPair layerMesh;
        if (meshId < 0 || 
            shared.meshes.tryGetElement(meshId, out layerMesh) == false ||
            shared.meshes[meshId].layer != this)
        {
            meshId = shared.meshes.addElement(new LayerMeshPair(mesh, this));
        }
        else
        {
            shared.meshes[meshId].mesh = mesh;
        }
        index = meshId;
        return mesh;
    }
    /// <summary>
    /// For each filled cell, asks the terrain owning that tile id in this set to place the tile at
    /// the cell; cells with no owning terrain are left as they are.
    /// </summary>
    public void refreshTerrains(bool considerEdgesFilled=false)
    {
        for (int x = 0; x < LayerSize.x; x++)
        {
            for (int y = 0; y < LayerSize.y; y++)
            {
                int i = x + y * LayerSize.x;
                if (tiles[i] >= 0)
                {
                    TileTerrain terrain = TileTerrain.findOwner(TileSet, getValue(new int2(x, y)));
                    if (terrain != null)
                    {
                        terrain.putTile(this, new int2(x, y), considerEdgesFilled);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A recreated mesh is only filled on the next Locked assignment.
    /// </summary>
    public void load()
    {
        ensureMesh();
    }
}
