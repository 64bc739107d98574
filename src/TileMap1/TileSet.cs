/*
 * Describes a texture sheet cut into equal tiles spaced by a margin after a start offset, plus the
 * material and terrains that go with it. Instances live in SharedData.shared.tileSets under an id
 * given by newSet or clone, and layers look them up by that id. Count2D is recomputed whenever
 * texture, tile size, margin or start offset change, and it maps between linear tile indexes and
 * column/row. The material is made lazily from one of three shaders chosen by MaterialType, scaled
 * so pixel UVs address the texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ES = ExtensionSaver;
using Savable = System.Collections.Generic.Dictionary<string, object>;
using ExtensionsMethods;

namespace TileMap1
{
    [System.Serializable]
    public class TileSet
    {
        [SerializeField]
        Texture2D tex;
        public int renderQueue;
        [SerializeField]
        int2 tileSize;
        [SerializeField]
        int margin;
        [SerializeField]
        int startOffset;
        public string name;

        /// <summary>
        /// Private so instances come only from newSet and clone, which always register an id.
        /// </summary>
        private TileSet()
        {
            terrains = new List<TileTerrain>();
            name = string.Empty;
            count2D = new int2();
            tileSize = new int2(1, 1);
        }

        private Material material;
        
        public Texture2D Tex
        {
            get { return tex; }
            set 
            {
                // Needs a non-null texture. The scale maps pixel UVs to texture space with V
                // flipped; for a 256-wide texture, u = 37 becomes about 0.145.
                tex = value;
                Material.mainTexture = tex;
                Material.mainTextureScale = new Vector2(1.0F / tex.width, -1.0F / tex.height);
                refreshCount2D();
            }
        }

        public int2 TileSize
        {
            get { return tileSize; }
            set 
            { 
                tileSize = value;
                refreshCount2D(); 
            }
        }

        public int Margin
        {
            get { return margin; }
            set 
            { 
                margin = value;
                refreshCount2D(); 
            }
        }

        public int StartOffset
        {
            get { return startOffset; }
            set 
            { 
                startOffset = value; 
                refreshCount2D();
            }
        }

        [SerializeField]
        List<TileTerrain> terrains;
        public List<TileTerrain> Terrains
        {
            get { return terrains; }
        }

        [SerializeField]
        int id;
        public int ID { get { return id; } }

        [SerializeField]
        int2 count2D;
        public int2 Count2D
        {
            get { return count2D; }
        }
        
        /// <summary>
        /// Tiles fitting on each axis with integer division; the margin is added back because the
        /// last tile needs none after it. Example 256 wide, offset 1, margin 2, 16-wide tiles: 257
        /// / 18 = 14.
        /// </summary>
        private void refreshCount2D()
        {
            count2D.x = (Tex.width - startOffset + margin) / (TileSize.x + margin);
            count2D.y = (Tex.height - startOffset + margin) / (TileSize.y + margin);
        }

        /// <summary>
        /// Restituie indexul tile-ului 
        /// </summary>
        /// <returns>numarul a sectiunii (tieli-ului) texturii</returns>
        /// <param name="index2">Index2.</param>
        public int getTileIndex(int2 index2)
        {
            // Row-major by count2D.x and the inverse of the overload below; with 14 columns, (3,2)
            // gives 31 and 31 gives (3,2).
            return index2.x + index2.y * count2D.x;
        }

        /// <summary>
        /// Texture index to 2d indexes
        /// </summary>
        /// <returns>2d index of tile from linear index</returns>
        /// <param name="index">Index.</param>
        public int2 getTileIndex(int index)
        {
            return new int2(index % count2D.x, index / count2D.x);
        }

        [SerializeField]
        MaterialType materialType;

        [SerializeField]
        MaterialType matType = MaterialType.MeshColor;
        /// <summary>
        /// Created on first access with the stored MaterialType; Tex must be set because the setup
        /// reads its size.
        /// </summary>
        public Material Material
        {
            get
            {
                if (!material)
                {
                    setMatrialByType(materialType);
                }

                return material;
            }
        }
        public static TileSet newSet()
        {
            TileSet tile = new TileSet();
            tile.id = tileSets.addElement(tile);
            return tile;
        }

        /// <summary>
        /// materialType and renderQueue are copied before Tex, whose setter builds the material, so
        /// the copy's material gets the same shader and queue; terrains are cloned under the new
        /// id.
        /// </summary>
        public TileSet clone()
        {
            TileSet res = new TileSet();
            res.id = tileSets.addElement(res);
            res.renderQueue = renderQueue;
            res.materialType = materialType;
            res.Tex = Tex;
            res.TileSize = TileSize.clone();
            res.Margin = Margin;
            res.StartOffset = StartOffset;
            res.name = name;
            foreach (TileTerrain terrain in terrains)
            {
                res.terrains.Add(terrain.clone(res.id));
            }

            return res;
        }
        public void destroy()
        {
            tileSets.removeAt(id);
        }
        public static void destroy(int id)
        {
            tileSets.removeAt(id);
        }
        static setlist tileSets
        {
            get { return SharedData.shared.tileSets; }
        }
        public static IEnumerable<KeyValuePair<int, TileSet>> TileSets 
        {
            get
            {
                foreach(KeyValuePair<int, TileSet> ts in tileSets)
                {
                    yield return ts;
                }
            }
        }

        public static bool tryGetTileSet(int id, out TileSet ts)
        {
            return tileSets.tryGetElement(id, out ts);
        }

        public static TileSet getTileSet(int id)
        {
            return tileSets[id];
        }

        /// <summary>
        /// Returns the first match in registry order, or null.
        /// </summary>
        public static TileSet getTileSet(string name)
        {
            foreach (KeyValuePair<int, TileSet> ts in tileSets)
            {
                if (ts.Value.name == name)
                {
                    return ts.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Indexed by (int)MaterialType; refilled when unset or when its first slot is null.
        /// </summary>
        private static Shader[] sharedShaders;

        public static Shader getShader(MaterialType type)
        {
            if (sharedShaders == null || sharedShaders[0] == null)
            {
                sharedShaders = new Shader[3];
                sharedShaders[(int)MaterialType.MeshColor] = Shader.Find("TileMap/TransparentWithColor");
                sharedShaders[(int)MaterialType.ShaderColor] = Shader.Find("TileMap/Transparent");
                sharedShaders[(int)MaterialType.Texture] = Shader.Find("TileMap/Texture");
            }
            return sharedShaders[(int)type];
        }

        /// <summary>
        /// An existing material only has its shader swapped, so renderers already holding it see
        /// the change.
        /// </summary>
        public void setMatrialByType(MaterialType type)
        {
            materialType = type;
            if (material)
            {
                material.shader = getShader(type);
            }
            else
            {
                material = new Material(getShader(type));
            }
            material.mainTexture = Tex;
            material.mainTextureScale = new Vector2(1.0F / Tex.width, -1.0F / Tex.height);
            material.renderQueue = renderQueue;
        }

        public MaterialType MaterialType
        {
            get { return materialType; }
            set { setMatrialByType(value); }
        }
    }

    public static class TileSetCash
    {
        private static void debugPrintTileset()
        {
        }

        /// <summary>
        /// Overrided also counts as success.
        /// </summary>
        public static bool isSuccess(this TileSetResult r)
        {
            return r == TileSetResult.Success || r == TileSetResult.Overrided;
        }
    }
}
