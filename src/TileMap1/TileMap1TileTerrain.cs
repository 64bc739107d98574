/*
 * Auto-tiles a terrain painted onto a tile layer. A TileTerrain keeps one TerrainNode per tile of
 * its set's grid. Each node's 9-bit mark says which cells of a 3×3 neighbourhood that tile covers,
 * and a non-zero mark means the tile belongs to this terrain. putTile builds a 3×3 mask of the
 * neighbours whose tiles this terrain marks, scores every marked tile against it, and writes a
 * random pick from the best scores. paintPoint does that, then reruns putTile on each cell of the
 * window through the terrain that owns that cell's tile, so the neighbours adapt. ensureTiles
 * keeps the node array sized to the set's grid.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TileMap1
{
    [System.Serializable]
    public class TileTerrain
    {
        public string name;

        [SerializeField]
        private int setId;
        [SerializeField]
        private TerrainNode[] tiles;
        public Vector2 colliderSize;
        public int layer;
        public int2 count;
        public float colliderThickness;

        public TileTerrain(int setId, string name)
        {
            this.name = name;
            this.setId = setId;
            layer = 0;
            count = new int2(0, 0);

            // Builds one blank node per tile of the set's grid, so the set must already exist when
            // the constructor runs.
            ensureTiles(true);
        }

        public TileSet set
        {
            get
            {
                return TileSet.getTileSet(setId);
            }
        }

        public void paintPoint(TileLayer tl, int2 point, bool considerEdgesFilled = false)
        {
            putTile(tl, point, considerEdgesFilled);
            int2 size = new int2(1, 1);
            // A 3×3 window around point, clipped to the layer. E.g. point x 0 gives start.x -1 and
            // freeStart.x 1, so only columns 0 and 1 are visited. On a layer 10 wide, point x 9
            // gives end.x 11, so sizeToScan.x drops to 2 and columns 8 and 9 are visited.
            int2 start = point - size;
            int2 sizeToScan = size * 2 + new int2(1, 1);
            int2 end = start + sizeToScan;
            int2 freeStart = new int2(0, 0);
            int2 maxTile = tl.LayerSize;

            if (start.x < 0)
            {
                freeStart.x = -start.x;
            }
            if (start.y < 0)
            {
                freeStart.y = -start.y;
            }
            if (end.x > maxTile.x)
            {
                sizeToScan.x -= end.x - maxTile.x;
            }
            if (end.y > maxTile.y)
            {
                sizeToScan.y -= end.y - maxTile.y;
            }

            for (int y = freeStart.y; y < sizeToScan.y; y++)
                for (int x = freeStart.x; x < sizeToScan.x; x++)
                {
                    int2 rpoint = start + new int2(x, y);
                    // Each cell, the centre included, is redone by its own owner terrain, which
                    // can differ from this one; empty cells have no owner and are skipped.
                    TileTerrain terrain = findOwner(tl.TileSet, tl.getValue(rpoint));
                    if (terrain != null)
                    {
                        terrain.putTile(tl, rpoint, considerEdgesFilled);
                    }
                }
        }

        public static TileTerrain findOwner(TileSet set, int tileIndex)
        {
            int _;
            return findOwner(set, tileIndex, out _);
        }
        public static TileTerrain findOwner(TileSet set, int tileIndex, out int terrainIndex)
        {
            // A negative index is an empty cell: the result is null with terrainIndex -1.
            // Otherwise the first terrain in the set's list that marks the tile wins.
            if (tileIndex >= 0)
            {
                List<TileTerrain> terrains = set.Terrains;
                for (int i = 0; i < terrains.Count; i++)
                {
                    TileTerrain terr = terrains[i];
                    if (terr.tiles[tileIndex].MarkData != 0)
                    {
                        terrainIndex = i;
                        return terr;
                    }
                }
            }
            terrainIndex = -1;
            return null;
        }

        public int firstTile()
        {
            int i = 0;
            foreach (TerrainNode node in tiles)
            {
                if (node.MarkData > 0)
                    return i;
                i++;
            }
            // Returns 0 both when tile 0 is marked and when no tile is marked.
            return 0;
        }

        /// <summary>
        /// Returns the chosen tile's extras: the mask bits that both the neighbourhood and that
        /// tile have set.
        /// </summary>
        public int putTile(TileLayer tl, int2 point, bool considerEdgesFilled)
        {
            int mask;
            if (considerEdgesFilled)
                mask = 61439;
            else
                mask = 0;

            int2 size = new int2(1, 1);
            int2 start = point - size;
            int2 sizeToScan = size * 2 + new int2(1, 1);
            int2 end = start + sizeToScan;
            int2 freeStart = new int2(0, 0);
            int2 maxTile = tl.LayerSize;

            if (start.x < 0)
            {
                freeStart.x = -start.x;
            }
            if (start.y < 0)
            {
                freeStart.y = -start.y;
            }
            if (end.x > maxTile.x)
            {
                sizeToScan.x -= end.x - maxTile.x;
            }
            if (end.y > maxTile.y)
            {
                sizeToScan.y -= end.y - maxTile.y;
            }


            // Only in-layer cells are scanned, so cells off the layer keep the bits of the
            // starting mask. The centre cell is scanned too, with the tile it held before this
            // call.
            for (int y = freeStart.y; y < sizeToScan.y; y++)
                for (int x = freeStart.x; x < sizeToScan.x; x++)
                {
                    int2 relative = new int2(x, y);
                    int2 rpoint = start + relative;
                    int tileIndex = tl.getValue(rpoint);

                    if (tileIndex >= 0)
                    {
                        // A neighbour counts as filled only when its tile is marked by this
                        // terrain, not by some other one.
                        mask = TileLayer.setBit(mask, TerrainNode.getMask(relative), tiles[tileIndex].MarkData != 0);
                    }
                    else
                    {
                        // Empty cells clear their bit even when considerEdgesFilled is set.
                        mask = TileLayer.setBit(mask, TerrainNode.getMask(relative), false);
                    }
                }

            int minDiffence = int.MaxValue;
            List<int> bestTiles = new List<int>();
            int extras;
            // Only tiles this terrain marks are candidates, and ties collect in bestTiles. If no
            // tile is marked, the list is empty and indexing it throws.
            for (int i = 0; i < tiles.Length; i++)
            {
                if (tiles[i].MarkData != 0)
                {
                    int diff = compare(tiles[i].NarmalData, mask, out extras);
                    if (minDiffence > diff)
                    {
                        minDiffence = diff;
                        bestTiles.Clear();
                        bestTiles.Add(i);
                    }
                    else if (diff == minDiffence)
                    {
                        bestTiles.Add(i);
                    }
                }
            }
            int tileNum = bestTiles[Random.Range(0, bestTiles.Count)];
            tl.setValue(point, tileNum);
            // Runs again for the chosen tile, because extras from the loop hold whichever tile was
            // scored last.
            compare(tiles[tileNum].NarmalData, mask, out extras);
            return extras;
        }

        /// <summary>
        /// A bit the tile has but the mask lacks costs 4, and a bit the mask has but the tile lacks
        /// costs 1, so missing neighbours cost more than uncovered ones. E.g. mask 16 against tile
        /// bits 16|128 scores 4, against 16 alone scores 0.
        /// </summary>
        private int compare(int tileMarks, int mask, out int extras)
        {
            int tileScore = 0;
            extras = 0;
            for (int i = 0; i < 9; i++)
            {
                int bit = (1 << i);
                bool maskBit = TileLayer.getBit(mask, bit);
                bool tileBit = TileLayer.getBit(tileMarks, bit);
                if (maskBit != tileBit)
                {
                    if (tileBit)
                    {
                        tileScore += 4;
                    }
                    else
                    {
                        tileScore += 1;
                    }
                }
                else
                {
                    if (tileBit)
                    {
                        extras = TileLayer.setBit(extras, bit, true);
                    }
                }
            }

            return tileScore;
        }

        public void resetColliders(TileLayer tl)
        {

        }

        public TerrainNode this[int2 index]
        {
            // Row-major, using the set's grid width.
            get { return tiles[index.x + set.Count2D.x * index.y]; }
        }
        public TerrainNode this[int index]
        {
            get { return tiles[index]; }
        }

        public bool ensureTiles(bool forceRecreate = true)
        {
            var newCount = set.Count2D;
            // If the stored count disagrees with the array length it is resynced to the set first;
            // the array is still rebuilt below when its length does not fit the set's grid.
            if (count == null || ((tiles != null) && (count.area != tiles.Length)))
            {
                count.x = newCount.x;
                count.y = newCount.y;
            }

            if (tiles == null || tiles.Length != newCount.area || count.x != newCount.x || count.y != newCount.y)
            {
                // With forceRecreate false a mismatch returns false and leaves the array as it is.
                // Otherwise every node is rebuilt blank and all marks are lost.
                if (forceRecreate)
                {
                    count.x = newCount.x;
                    count.y = newCount.y;
                    tiles = new TerrainNode[newCount.area];
                    for (int i = 0; i < tiles.Length; i++)
                    {
                        tiles[i] = new TerrainNode();
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A copy with its own marks, owned by the set with the given id (a clone of this one's set).
        /// </summary>
        public TileTerrain clone(int setId)
        {
            TileTerrain res = (TileTerrain)MemberwiseClone();
            res.setId = setId;
            res.count = count.clone();
            // Nodes are copied one by one, so the clone's marks can be edited without touching
            // this terrain.
            res.tiles = new TerrainNode[tiles.Length];
            for (int i = 0; i < tiles.Length; i++)
            {
                res.tiles[i] = tiles[i].clone();
            }
            return res;
        }
    }

    [System.Serializable]
    public class TerrainNode
    {
        [SerializeField]
        private int markData;


        public TerrainNode()
        {
            markData = 0;
        }

        public TerrainNode clone()
        {
            return (TerrainNode)MemberwiseClone();
        }

        public int MarkData { get { return markData; } }

        public int NarmalData
        {
            get
            {
                // Swaps the bottom row of marks (bits 6-8) with the top row (bits 0-2) and keeps
                // the middle row, so marks line up with the row order of putTile's layer scan,
                // e.g. topLeft 1 becomes 64.
                int value = markData;
                int top = value & 7;
                int bottom = value & 448;
                top = top << 6;
                bottom = bottom >> 6;
                return bottom | top | (value & 56);
            }
        }

        public bool this[int2 index]
        {
            get
            {
                int mask = getMask(index);
                return TileLayer.getBit(markData, mask);
            }
            set
            {
                int mask = getMask(index);
                markData = TileLayer.setBit(markData, mask, value);
            }
        }
        public static int getMask(int2 index)
        {
            // Bit x + 3·y of the 3×3 cell: (0,0) is 1, (1,1) is 16, (2,2) is 256; the named corner
            // and edge properties below use these same bits.
            return (ushort)(1 << (index.x + index.y * 3));
        }
        public bool top
        {
            get { return TileLayer.getBit(markData, 2); }
            set { markData = TileLayer.setBit(markData, 2, value); }
        }
        public bool bottom
        {
            get { return TileLayer.getBit(markData, 128); }
            set { markData = TileLayer.setBit(markData, 128, value); }
        }
        public bool right
        {
            get { return TileLayer.getBit(markData, 32); }
            set { markData = TileLayer.setBit(markData, 32, value); }
        }
        public bool left
        {
            get { return TileLayer.getBit(markData, 8); }
            set { markData = TileLayer.setBit(markData, 8, value); }
        }
        public bool topRight
        {
            get { return TileLayer.getBit(markData, 4); }
            set { markData = TileLayer.setBit(markData, 4, value); }
        }
        public bool topLeft
        {
            get { return TileLayer.getBit(markData, 1); }
            set { markData = TileLayer.setBit(markData, 1, value); }
        }
        public bool bottomRight
        {
            get { return TileLayer.getBit(markData, 256); }
            set { markData = TileLayer.setBit(markData, 256, value); }
        }
        public bool bottomLeft
        {
            get { return TileLayer.getBit(markData, 64); }
            set { markData = TileLayer.setBit(markData, 64, value); }
        }
    }
}
