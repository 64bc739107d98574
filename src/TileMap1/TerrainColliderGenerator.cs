/*
 * Builds box colliders for a tile layer by classifying each cell along both axes, merging runs of
 * cells into rectangles, pruning redundant ones and turning the rest into BoxCollider objects.
 * generateColliders fills a TypeHolder grid, one entry per cell, with a row-axis type, a
 * column-axis type and the owning terrain, then hands it to calculateCollidersV3. That pass scans
 * rows and then columns and grows each run across the other axis with the expandTo helpers. It
 * records each rectangle and counts in handleCount how many rectangles cover each cell.
 * removeUnnecessaryColliders drops rectangles whose every cell is covered by another, and
 * generateCollider turns each survivor into a child object of the layer, so all rectangles must be
 * recorded before pruning starts.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TileMap1
{
    /// <summary>
    /// The class keeps no fields; all working state lives in locals and in the TypeHolder grid
    /// passed between methods, so each call stands on its own.
    /// </summary>
    public static class TerrainColliderGenerator
    {
        #region Public Methods
        /// <summary>
        /// Appends one collider per surviving rectangle to colliders without clearing it first;
        /// openEdges lets rectangles that touch the layer border reach the full border tile.
        /// </summary>
        public static void generateColliders(TileLayer layer, List<Collider> colliders, bool openEdges)
        {
            var size = layer.LayerSize;
            // Indexed [x, y]; cells with no terrain owner get None on both axes, so every scan
            // treats them as gaps.
            var typeHolders = new TypeHolder[size.x, size.y];
            for (int x = 0; x < typeHolders.GetLength(0); x++)
            {
                for (int y = 0; y < typeHolders.GetLength(1); y++)
                {
                    // The owner is found from the cell's raw tile value, and the node is then read
                    // from that owner using the same cell's value through the int2 overload.
                    var terrain = TileTerrain.findOwner(layer.TileSet, layer.getValue(x, y));
                    if(terrain != null)
                    {
                        var node = terrain[layer.getValue(new int2(x, y))];
                        NodeType vertical, horisontal;
                        // vertical is built from the node's left and right sides and drives the
                        // row scan; horisontal is built from bottom and top and drives the column
                        // scan.
                        getType(node, out vertical, out horisontal);
                        var th = new TypeHolder(vertical, horisontal);
                        th.terrain = terrain;
                        typeHolders[x, y] = th;
                    }
                    else
                    {
                        typeHolders[x, y] = new TypeHolder(NodeType.None, NodeType.None);
                    }
                }
            }
            calculateCollidersV3(layer, colliders, typeHolders, openEdges);
        }
        #endregion
        

        #region Private Methods
        
        #region Colliders Calculations
        /// <summary>
        /// Seeds two single-cell candidates at each cell whose row or column type is a start or
        /// end, grows the two in different axis orders, then prunes and generates as V3 does. The
        /// first of a pair grows down, right, up, left, so it lengthens along y before widening;
        /// the second grows right, down, left, up, widening along x first.
        /// </summary>
        private static void calculateCollidersV4(TileLayer layer, List<Collider> colliders, TypeHolder[,] ths, bool openEdges)
        {
            var colliderIndexes = new List<ColliderIndexes>();
            // Same list object, not a copy, so pruning cisFinal prunes colliderIndexes too.
            var cisFinal = colliderIndexes;
            for (int x = 0; x < ths.GetLength(0); x++)
            {
                for (int y = 0; y < ths.GetLength(1); y++)
                {
                    var th = ths[x, y];
                    if ((th.vertical.isStart() || th.horisontal.isStart() ||
                         th.vertical.isEnd() || th.horisontal.isEnd()))
                    {
                        // Candidates are added in pairs, so the count stays even and the loop
                        // below can step by two and read index i + 1.
                        colliderIndexes.Add(new ColliderIndexes(new int2(x, y), new int2(x, y), th.terrain));
                        colliderIndexes.Add(new ColliderIndexes(new int2(x, y), new int2(x, y), th.terrain));
                    }
                }
            }
            for(int i = 0; i < colliderIndexes.Count; i += 2)
            {
                var ci = colliderIndexes[i];
                var ci2 = colliderIndexes[i + 1];
                // ColliderIndexes is a class, so ref on its fields lets each expand helper write
                // the grown bounds straight into the stored candidate.
                expandToDown(ref ci.start, ref ci.end, ths, layer);
                expandToRight(ref ci.start, ref ci.end, ths, layer);
                expandToUp(ref ci.start, ref ci.end, ths, layer);
                expandToLeft(ref ci.start, ref ci.end, ths, layer);
                // Each cell of the grown rectangle gains one count, which
                // removeUnnecessaryColliders reads later.
                foreach (var ind in ci.allIndexes)
                {
                    ths[ind.x, ind.y].handleCount++;
                }
                expandToRight(ref ci2.start, ref ci2.end, ths, layer);
                expandToDown(ref ci2.start, ref ci2.end, ths, layer);
                expandToLeft(ref ci2.start, ref ci2.end, ths, layer);
                expandToUp(ref ci2.start, ref ci2.end, ths, layer);
                foreach (var ind in ci2.allIndexes)
                {
                    ths[ind.x, ind.y].handleCount++;
                }
            }
            // Two identical candidates each add one to the same cells, so pruning keeps at most
            // one of such a pair.
            removeUnnecessaryColliders(ths, cisFinal);
            foreach (var ci in cisFinal)
            {
                colliders.Add(generateCollider(layer, ci.start, ci.end, ci.terrain, openEdges));
            }
            Debug.Log(string.Empty + colliders.Count + " colliders generated");
        }
        /// <summary>
        /// Per row, a run opens on a start or Straight cell and closes on EndClosed (that cell
        /// included), on None (at the last EndOpen seen, else the previous cell), on a start cell
        /// whose expand side differs, or at the row end. Each closed run goes to addCollider, which
        /// grows it across the scan axis and stores it in colliderIndexes; the column pass then
        /// does the same along y.
        /// </summary>
        private static void calculateCollidersV3(TileLayer layer, List<Collider> colliders, TypeHolder[,] ths, bool openEdges)
        {
            var colliderIndexes = new List<ColliderIndexes>();
            // int2 is a reference type here (end is later set to null); start is reused for every
            // run and rewritten field by field when a run opens.
            var start = new int2();
            var end = new int2();
            
            // Reset at each row end, so runs never span rows, and false again when the column pass
            // begins.
            bool searching = false;
            TileTerrain terrain = null;
            var expandDir = ExpandDirection.None;
            // True grows the run toward larger y (Down) in the row pass and toward larger x
            // (Right) in the column pass.
            bool increasing = false;
            for (int y = 0; y < ths.GetLength(1); y++)
            {
                int x = 0;
                for (; x < ths.GetLength(0); x++)
                {
                    var th = ths[x, y];
                    if (searching)
                    {
                        if (th.vertical == NodeType.EndClosed)
                        {
                            searching = false;
                            addCollider(start, new int2(x, y), layer, colliders, terrain,
                                HandleType.Horizontal, ths, expandDir, colliderIndexes, openEdges);
                        }
                        else if (th.vertical == NodeType.None)
                        {
                            searching = false;
                            // A gap ends the run before it. Example: start at x=2, EndOpen at x=4,
                            // Straight at x=5, None at x=6 gives a run from 2 to 4, leaving x=5
                            // out.
                            addCollider(start, end ?? new int2(x - 1, y), layer, colliders, terrain,
                                HandleType.Horizontal, ths, expandDir, colliderIndexes, openEdges);
                        }
                        else if (th.vertical == NodeType.EndOpen)
                        {
                            // EndOpen does not stop the run; it only records the latest fallback
                            // end for a later None.
                            end = new int2(x, y);
                        }
                        else if (th.vertical.isStart())
                        {
                            // A start cell with the same expand side continues the run; one with
                            // the other side splits it, closing the current run and opening a new
                            // one at this cell.
                            bool incr = th.horisontal.hasIncreasingExpand();
                            if (incr != increasing)
                            {
                                searching = false;
                                addCollider(start, end ?? new int2(x - 1, y), layer, colliders, terrain,
                                    HandleType.Horizontal, ths, expandDir, colliderIndexes, openEdges);
                                increasing = incr;
                                terrain = th.terrain;
                                searching = true;
                                start.x = x;
                                start.y = y;
                                // Null marks that the new run has seen no EndOpen cell yet, which
                                // the ?? fallbacks rely on.
                                end = null;
                                expandDir = increasing ? ExpandDirection.Down : ExpandDirection.Up;
                            }
                        }
                    }
                    else if (th.vertical.isStart() || th.vertical == NodeType.Straight)
                    {
                        increasing = th.horisontal.hasIncreasingExpand();
                        terrain = th.terrain;
                        searching = true;
                        start.x = x;
                        start.y = y;
                        end = null;
                        expandDir = increasing ? ExpandDirection.Down : ExpandDirection.Up;
                    }
                }
                if (searching)
                {
                    searching = false;
                    // After the inner loop x equals the row width, so x - 1 is the last column.
                    addCollider(start, new int2(x - 1, y), layer, colliders, terrain, 
                        HandleType.Horizontal, ths, expandDir, colliderIndexes, openEdges);
                }
            }
            // Mirrors the row pass with axes swapped: runs follow horisontal along y, and
            // vertical.hasIncreasingExpand picks Right or Left growth.
            for (int x = 0; x < ths.GetLength(0); x++)
            {
                int y = 0;
                for (; y < ths.GetLength(1); y++)
                {
                    var th = ths[x, y];
                    if (searching)
                    {
                        if (th.horisontal == NodeType.EndClosed)
                        {
                            searching = false;
                            addCollider(start, new int2(x, y), layer, colliders, terrain,
                                HandleType.Vertical, ths, expandDir, colliderIndexes, openEdges);
                        }
                        else if (th.horisontal == NodeType.None)
                        {
                            searching = false;
                            addCollider(start, end ?? new int2(x, y - 1), layer, colliders, terrain,
                                HandleType.Vertical, ths, expandDir, colliderIndexes, openEdges);
                        }
                        else if (th.horisontal == NodeType.EndOpen)
                        {
                            end = new int2(x, y);
                        }
                        else if (th.horisontal.isStart())
                        {
                            bool incr = th.vertical.hasIncreasingExpand();
                            if (incr != increasing)
                            {
                                searching = false;
                                addCollider(start, end ?? new int2(x, y - 1), layer, colliders, terrain, 
                                    HandleType.Vertical, ths, expandDir, colliderIndexes, openEdges);
                                increasing = incr;
                                terrain = th.terrain;
                                searching = true;
                                start.x = x;
                                start.y = y;
                                end = null;
                                expandDir = increasing ? ExpandDirection.Right : ExpandDirection.Left;
                            }
                        }
                    }
                    else if (th.horisontal.isStart() || th.horisontal == NodeType.Straight)
                    {
                        increasing = th.vertical.hasIncreasingExpand();
                        terrain = th.terrain;
                        searching = true;
                        start.x = x;
                        start.y = y;
                        end = null;
                        expandDir = increasing ? ExpandDirection.Right : ExpandDirection.Left;
                    }
                }
                if (searching)
                {
                    searching = false;
                    addCollider(start, new int2(x, y - 1), layer, colliders, terrain, 
                        HandleType.Vertical, ths, expandDir, colliderIndexes, openEdges);
                }
            }
            // Pruning waits for both passes because row and column rectangles over the same cells
            // all add to handleCount, and only the full totals show which are redundant.
            removeUnnecessaryColliders(ths, colliderIndexes);
            foreach (var colliderIndex in colliderIndexes)
            {
                colliders.Add(generateCollider(layer, colliderIndex.start, colliderIndex.end, colliderIndex.terrain, openEdges));
            }
            Debug.Log(string.Empty + colliders.Count + " colliders generated");
        }
        /// <summary>
        /// Two-pass run scan like V3 but with no growth, no split on expand side and no pruning;
        /// each run goes straight to addCollider, which builds its collider at once since no index
        /// list is passed.
        /// </summary>
        private static void calculateCollidersV2(TileLayer layer, List<Collider> colliders, TypeHolder[,] ths)
        {
            var start = new int2();
            var end = new int2();
            bool searching = false;
            TileTerrain terrain = null;
            for (int y = 0; y < ths.GetLength(1); y++)
            {
                int x = 0;
                for (; x < ths.GetLength(0); x++)
                {
                    var th = ths[x, y];
                    if (searching)
                    {
                        if (th.vertical == NodeType.EndClosed)
                        {
                            searching = false;
                            addCollider(start, new int2(x, y), layer, colliders, terrain, HandleType.DontCare);
                        }
                        else if (th.vertical == NodeType.None)
                        {
                            searching = false;
                            addCollider(start, end, layer, colliders, terrain, HandleType.DontCare);
                        }
                        else if (th.vertical == NodeType.EndOpen)
                        {
                            end.x = x;
                            end.y = y;
                        }
                    }
                    else if (th.vertical.isStart() || th.vertical == NodeType.Straight)
                    {
                        terrain = th.terrain;
                        searching = true;
                        start.x = x;
                        start.y = y;
                    }
                }
                if (searching)
                {
                    searching = false;
                    addCollider(start, new int2(x - 1, y), layer, colliders, terrain, HandleType.DontCare);
                }
            }
            for (int x = 0; x < ths.GetLength(0); x++)
            {
                int y = 0;
                for (; y < ths.GetLength(1); y++)
                {
                    var th = ths[x, y];
                    if (searching)
                    {
                        if (th.horisontal == NodeType.EndClosed)
                        {
                            searching = false;
                            addCollider(start, new int2(x, y), layer, colliders, terrain, HandleType.DontCare);
                        }
                        else if (th.horisontal == NodeType.None)
                        {
                            searching = false;
                            addCollider(start, end, layer, colliders, terrain, HandleType.DontCare);
                        }
                        else if (th.horisontal == NodeType.EndOpen)
                        {
                            end.x = x;
                            end.y = y;
                        }
                    }
                    else if (th.horisontal.isStart() || th.horisontal == NodeType.Straight)
                    {
                        terrain = th.terrain;
                        searching = true;
                        start.x = x;
                        start.y = y;
                    }
                }
                if (searching)
                {
                    searching = false;
                    addCollider(start, new int2(x, y - 1), layer, colliders, terrain, HandleType.DontCare);
                }
            }
            Debug.Log(string.Empty + colliders.Count + " colliders generated");
        }
        /// <summary>
        /// Simplest two-pass scan: any end type closes a run including that cell, a None or
        /// OwnedNode cell closes it at the cell before, and a run still open at the row or column
        /// end closes at the last cell.
        /// </summary>
        private static void calculateCollidersV1(TileLayer layer, List<Collider> colliders, TypeHolder[,] ths)
        {
            var start = new int2();
            bool searching = false;
            TileTerrain terrain = null;
            for (int y = 0; y < ths.GetLength(1); y++)
            {
                int x = 0;
                for (; x < ths.GetLength(0); x++)
                {
                    var th = ths[x, y];
                    if (searching)
                    {
                        if (th.vertical.isEnd())
                        {
                            searching = false;
                            addCollider(start, new int2(x, y), layer, colliders, terrain, HandleType.DontCare);
                        }
                        else if (th.vertical.isNone())
                        {
                            searching = false;
                            addCollider(start, new int2(x - 1, y), layer, colliders, terrain, HandleType.DontCare);
                        }
                    }
                    else if (th.vertical.isStart() || th.vertical == NodeType.Straight)
                    {
                        terrain = th.terrain;
                        searching = true;
                        start.x = x;
                        start.y = y;
                    }
                }
                if (searching)
                {
                    searching = false;
                    addCollider(start, new int2(x - 1, y), layer, colliders, terrain, HandleType.DontCare);
                }
            }
            for (int x = 0; x < ths.GetLength(0); x++)
            {
                int y = 0;
                for (; y < ths.GetLength(1); y++)
                {
                    var th = ths[x, y];
                    if (searching)
                    {
                        if (th.horisontal.isEnd())
                        {
                            searching = false;
                            addCollider(start, new int2(x, y), layer, colliders, terrain, HandleType.DontCare);
                        }
                        else if (th.horisontal.isNone())
                        {
                            searching = false;
                            addCollider(start, new int2(x, y - 1), layer, colliders, terrain, HandleType.DontCare);
                        }
                    }
                    else if (th.horisontal.isStart() || th.horisontal == NodeType.Straight)
                    {
                        terrain = th.terrain;
                        searching = true;
                        start.x = x;
                        start.y = y;
                    }
                }
                if (searching)
                {
                    searching = false;
                    addCollider(start, new int2(x, y - 1), layer, colliders, terrain, HandleType.DontCare);
                }
            }
            Debug.Log(string.Empty + colliders.Count + " colliders generated");
        }
        
        #endregion
        #region AdditionHelpers
        /// <summary>
        /// Raises end.y one row at a time while every cell from start.x to end.x in the current row
        /// has its top flag and the cell at y + 1 is marked. Example: end.y=3, rows 4 and 5 pass,
        /// row 6 has MarkData 0 somewhere, so the check at y=5 fails and end.y becomes 5; it never
        /// goes past size.y - 1.
        /// </summary>
        private static void expandToDown(ref int2 start, ref int2 end, TypeHolder[,] ths, TileLayer tl)
        {
            var size = tl.LayerSize;
            int y = end.y;
            bool blocked = false;
            for (; y < size.y - 1; y++)
            {
                for (int x = start.x; x <= end.x; x++)
                {
                    var val = tl.getValue(x, y);
                    var valNext = tl.getValue(x, y + 1);
                    // Both val and valNext are looked up in this cell's terrain, not in the owner
                    // of the next cell.
                    var terrain = ths[x, y].terrain;
                    if (!terrain[val].top) { blocked = true; break; }
                    // A negative tile value blocks before it is used as an index.
                    if (valNext < 0 || terrain[valNext].MarkData == 0) { blocked = true; break; }
                }
                if (blocked) break;
            }
            // Only the field is written; since int2 is a reference type, any other holder of this
            // object sees the new bound too.
            end.y = y;
        }
        /// <summary>
        /// Mirror of expandToDown toward smaller y: checks the bottom flag of row y and the marks
        /// of row y - 1, lowering start.y to 0 at most.
        /// </summary>
        private static void expandToUp(ref int2 start, ref int2 end, TypeHolder[,] ths, TileLayer tl)
        {
            int y = start.y;
            bool blocked = false;
            for (; y > 0; y--)
            {
                for (int x = start.x; x <= end.x; x++)
                {
                    var val = tl.getValue(x, y);
                    var valNext = tl.getValue(x, y - 1);
                    var terrain = ths[x, y].terrain;
                    if (!terrain[val].bottom) { blocked = true; break; }
                    if (valNext < 0 || terrain[valNext].MarkData == 0) { blocked = true; break; }
                }
                if (blocked) break;
            }
            start.y = y;
        }
        /// <summary>
        /// Lowers start.x while every cell of column x from start.y to end.y has its left flag and
        /// column x - 1 is marked; it stops at 0.
        /// </summary>
        private static void expandToLeft(ref int2 start, ref int2 end, TypeHolder[,] ths, TileLayer tl)
        {
            int x = start.x;
            bool blocked = false;
            for (; x > 0; x--)
            {
                for (int y = start.y; y <= end.y; y++)
                {
                    var val = tl.getValue(x, y);
                    var valNext = tl.getValue(x - 1, y);
                    var terrain = ths[x, y].terrain;
                    if (terrain == null)
                    {
                        Debug.Log("sth is wrong");
                    }
                    if (!terrain[val].left) { blocked = true; break; }
                    if (valNext < 0 || terrain[valNext].MarkData == 0) { blocked = true; break; }
                }
                if (blocked) break;
            }
            start.x = x;
        }
        /// <summary>
        /// Raises end.x while every cell of column x from start.y to end.y has its right flag and
        /// column x + 1 is marked; it stops at size.x - 1.
        /// </summary>
        private static void expandToRight(ref int2 start, ref int2 end, TypeHolder[,] ths, TileLayer tl)
        {
            var size = tl.LayerSize;
            int x = end.x;
            bool blocked = false;
            for (; x < size.x - 1; x++)
            {
                for (int y = start.y; y <= end.y; y++)
                {
                    var val = tl.getValue(x, y);
                    var valNext = tl.getValue(x + 1, y);
                    var terrain = ths[x, y].terrain;
                    if (!terrain[val].right) { blocked = true; break; }
                    if (valNext < 0 || terrain[valNext].MarkData == 0) { blocked = true; break; }
                }
                if (blocked) break;
            }
            end.x = x;
        }
        #endregion
        
        #region CommonTools

        /// <summary>
        /// Grows the run along expDir, then stores it in colliderIndexes for later pruning or, with
        /// no list, builds its collider at once. It then adds one to handleCount for each covered
        /// cell and sets the handled flag that matches handleType.
        /// </summary>
        private static void addCollider(int2 start, int2 end, TileLayer tl, List<Collider> colliders, TileTerrain terrain,
            HandleType handleType = HandleType.DontCare, TypeHolder[,] ths = null, ExpandDirection expDir = ExpandDirection.None,
            List<ColliderIndexes> colliderIndexes = null, bool openEdges = false)
        {
            // ExpandDirection.None matches no case, leaving the rectangle as scanned.
            switch (expDir)
            {
                case ExpandDirection.Down:
                    expandToDown(ref start, ref end, ths, tl);
                    break;
                case ExpandDirection.Up:
                    expandToUp(ref start, ref end, ths, tl);
                    break;
                case ExpandDirection.Right:
                    expandToRight(ref start, ref end, ths, tl);
                    break;
                case ExpandDirection.Left:
                    expandToLeft(ref start, ref end, ths, tl);
                    break;
            }

            if (colliderIndexes != null)
            {
                // ColliderIndexes clones start and end, so later reuse of the scan's int2 objects
                // cannot move the stored rectangle.
                colliderIndexes.Add(new ColliderIndexes(start, end, terrain, openEdges));
            }
            else
            {
                colliders.Add(generateCollider(tl, start, end, terrain, openEdges));
            }
            // With inset 0 the loop covers the whole rectangle; a positive inset would leave a
            // border of that many cells uncounted.
            int inset = 0;
            for (int x = start.x + inset; x <= end.x - inset; x++)
            {
                for (int y = start.y + inset; y <= end.y - inset; y++)
                {
                    // Writing through ths[x, y] changes the array element itself; TypeHolder is a
                    // struct, so changing a local copy would not.
                    ths[x, y].handleCount++;
                }
            }
            // DontCare matches no case and sets neither handled flag.
            switch (handleType)
            {
                case HandleType.Horizontal:
                    for (int x = start.x; x <= end.x; x++)
                    {
                        for (int y = start.y; y <= end.y; y++)
                        {
                            ths[x, y].horisonHandled = true;
                        }
                    }
                    break;
                case HandleType.Vertical:
                    for (int x = start.x; x <= end.x; x++)
                    {
                        for (int y = start.y; y <= end.y; y++)
                        {
                            ths[x, y].vertHandled = true;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Turns an inclusive cell rectangle into a BoxCollider on a new child of the layer
        /// transform, in layer-local units centred on the layer. Example with tile size 16,
        /// start.x=2, end.x=4, colliderSize.x=0.75: scaledStart.x=(2+1-0.75)*16=36 and
        /// scaledEnd.x=(4+0.75)*16=76, a box 40 wide; with both expands at 1 it spans 32 to 80, all
        /// three tiles.
        /// </summary>
        private static Collider generateCollider(TileLayer tl, int2 start, int2 end, TileTerrain terrain, bool openEdges)
        {
            var ts = tl.TileSet.TileSize;
            var ls = tl.LayerSize;
            // Minus half the layer's extent; for 8 tiles of width 16 it is -64, which shifts cell
            // coordinates so the layer centre is the origin.
            var half = new Vector2(ts.x * ls.x, ts.y * ls.y) * -.5f;
            var startExpand = terrain.colliderSize;
            var endExpand = terrain.colliderSize;
            // On any side touching the layer border, the terrain's size is replaced by 1 so the
            // box reaches the outer edge of the border tile.
            if (openEdges)
            {
                if (start.x == 0)
                {
                    startExpand.x = 1;
                }
                if (end.x == tl.LayerSize.x - 1)
                {
                    endExpand.x = 1;
                }
                if (end.y == tl.LayerSize.y - 1)
                {
                    endExpand.y = 1;
                }
                if (start.y == 0)
                {
                    startExpand.y = 1;
                }
            }
            // Each side covers colliderSize of its border tile, measured from that tile's inner
            // edge: the start bound sits that far before the start cell's far edge, and the end
            // bound that far past the end cell's near edge.
            var scaledStart = new Vector2((start.x + 1 - startExpand.x) * ts.x, (start.y + 1 - startExpand.y) * ts.y);
            var scaledEnd = new Vector2((end.x + endExpand.x) * ts.x,(end.y + endExpand.y) * ts.y);
            var hobj = new GameObject("col");
            hobj.layer = terrain.layer;
            var tr = hobj.transform;
            tr.parent = tl.tr;
            // Centre of the box shifted by half; scale is set to one so the box size reads in
            // layer units.
            tr.localPosition = (scaledStart + scaledEnd) * .5f + half;
            tr.localScale = new Vector3(1, 1, 1);
            var bc = hobj.AddComponent<BoxCollider>();
            Vector3 dif3 = scaledEnd - scaledStart;
            // Depth along z is fixed at 60; x and y come from the rectangle.
            dif3.z = 60;
            bc.size = dif3;
            return bc;
        }
        
        /// <summary>
        /// Logs the handleCount grid with the highest y first, tab separated, using "-" for zero,
        /// to show per-cell coverage.
        /// </summary>
        private static void printHandleCounts(TypeHolder[,] ths)
        {
            var stringBuilder = new StringBuilder();
            for (int y = ths.GetLength(1) - 1; y >= 0; y--)
            {
                for (int x = 0; x < ths.GetLength(0); x++)
                {
                    int count = ths[x, y].handleCount;
                    if (count != 0)
                        stringBuilder.Append(string.Empty + count + "\t");
                    else
                        stringBuilder.Append("-\t");
                }
                stringBuilder.Append("\n");
            }
            Debug.Log(stringBuilder);
        }

        /// <summary>
        /// Drops a rectangle when every cell it covers has handleCount of at least two, then lowers
        /// those counts so later checks see the reduced coverage. Order decides which overlapping
        /// rectangle stays: of two identical rectangles over cells counted 2, the first checked
        /// goes, its cells drop to 1, and the second is kept.
        /// </summary>
        private static void removeUnnecessaryColliders(TypeHolder[,] ths, List<ColliderIndexes> colliderIndexes)
        {
            int count = 0;
            int j = 0;
            while (j < colliderIndexes.Count)
            {
                var ind = colliderIndexes[j];
                bool necessary = false;
                for (int i = ind.start.x; i <= ind.end.x && !necessary; i++)
                {
                    for (int k = ind.start.y; k <= ind.end.y; k++)
                    {
                        // Any cell at 1 or below means no other stored rectangle covers it, so
                        // this one must stay.
                        if (ths[i, k].handleCount <= 1)
                        {
                            necessary = true;
                            break;
                        }
                    }
                }
                if (necessary)
                {
                    j++;
                    continue;
                }
                for (int i = ind.start.x; i <= ind.end.x; i++)
                {
                    for (int k = ind.start.y; k <= ind.end.y; k++)
                    {
                        ths[i, k].handleCount--;
                    }
                }
                // j is not advanced after a removal, so whichever entry FastRemoveAt leaves at
                // index j is checked next.
                colliderIndexes.FastRemoveAt(j);
                count++;
            }
            Debug.Log(string.Empty + count + " unnecessary colliders removed");
        }
        #endregion
        #region NodeType Selection

        /// <summary>
        /// A node with MarkData 0 is empty on both axes. Otherwise the row type pairs the left side
        /// (start) with the right side (end), and the column type pairs bottom (start) with top
        /// (end), each side passed with its two corners.
        /// </summary>
        private static void getType(TerrainNode node, out NodeType verticalType, out NodeType horizontalType)
        {
            if (node.MarkData == 0)
            {
                horizontalType = NodeType.None;
                verticalType = NodeType.None;
                return;
            }
            verticalType = getType(node.left, node.topLeft, node.bottomLeft, node.right, node.topRight, node.bottomRight);
            horizontalType = getType(node.bottom, node.bottomRight, node.bottomLeft, node.top, node.topRight, node.topLeft);
        }
        /// <summary>
        /// Both sides road gives Straight, neither gives OwnedNode; with a road on one side only,
        /// the result is an end or a start, open when the other side's flag is set. Example: left
        /// set with only topLeft set is a road; right unset is no road and no flag, so the result
        /// is EndClosed.
        /// </summary>
        private static NodeType getType(bool start, bool startRT, bool startLB, bool end, bool endRT, bool endLB)
        {
            NodeType type;
            bool roadStart = road(start, startRT, startLB);
            bool roadEnd = road(end, endRT, endLB);
            if (roadStart)
            {
                if (roadEnd)
                    type = NodeType.Straight;
                else
                    type = end ? NodeType.EndOpen : NodeType.EndClosed;
            }
            else if (roadEnd)
            {
                type = start ? NodeType.StartOpen : NodeType.StartClosed;
            }
            else
                type = NodeType.OwnedNode;
            return type;
        }
        private static bool road(bool middle, bool edge1, bool edge2)
        {
            // A side counts as road when it is set and at most one of its two corners is set.
            return middle && (!edge1 || !edge2);
        }
        #endregion
        #region NodeType Extensions

        private static bool isEnd(this NodeType type)
        {
            return type == NodeType.EndClosed || type == NodeType.EndOpen;
        }
        private static bool isStart(this NodeType type)
        {
            return type == NodeType.StartClosed || type == NodeType.StartOpen;
        }
        /// <summary>
        /// Used by V1, where OwnedNode therefore closes a run; V2 and V3 compare with None alone,
        /// so OwnedNode continues a run there.
        /// </summary>
        private static bool isNone(this NodeType type)
        {
            return type == NodeType.None || type == NodeType.OwnedNode;
        }
        /// <summary>
        /// ColliderCap values are single bits, so this is true when the two share any direction.
        /// </summary>
        private static bool contains(this ColliderCap cap, ColliderCap other)
        {
            return ((cap & other) != 0);
        }
        /// <summary>
        /// StartClosed and EndOpen choose growth toward larger coordinates (Down or Right); every
        /// other type chooses Up or Left.
        /// </summary>
        private static bool hasIncreasingExpand(this NodeType type)
        {
            return type == NodeType.StartClosed || type == NodeType.EndOpen;
        }
        #endregion
        #endregion

        #region Types

        /// <summary>
        /// Per-cell state for one generation call; the var th copies in the scans are read-only
        /// snapshots, and changes must go through ths[x, y].
        /// </summary>
        private struct TypeHolder
        {
            public NodeType vertical;
            public NodeType horisontal;
            public bool vertHandled;
            public bool horisonHandled;
            public TileTerrain terrain;
            /// <summary>
            /// Number of recorded rectangles covering this cell.
            /// </summary>
            public int handleCount;

            public TypeHolder(NodeType vertical, NodeType horisontal)
            {
                this.vertical = vertical;
                this.horisontal = horisontal;
                vertHandled = false;
                horisonHandled = false;
                terrain = null;
                handleCount = 0;
            }

            /// <summary>
            /// True once either pass has marked the cell through addCollider.
            /// </summary>
            public bool Handled
            {
                get { return vertHandled || horisonHandled; }
            }
        }

        /// <summary>
        /// Inclusive cell rectangle plus the terrain whose colliderSize and layer its collider will
        /// use.
        /// </summary>
        private class ColliderIndexes
        {
            public int2 start;
            public int2 end;
            public TileTerrain terrain;
            public bool openEdges;

            public ColliderIndexes(int2 start, int2 end, TileTerrain terrain, bool openEdges = false)
            {
                this.openEdges = openEdges;
                this.start = start.clone();
                this.end = end.clone();
                this.terrain = terrain;
            }

            /// <summary>
            /// Lazily yields every cell of the inclusive rectangle, x outer and y inner; a 2 by 3
            /// rectangle yields 6 cells.
            /// </summary>
            public IEnumerable<int2> allIndexes
            {
                get
                {
                    for (int x = start.x; x <= end.x; x++)
                    {
                        for (int y = start.y; y <= end.y; y++)
                        {
                            yield return new int2(x, y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Powers of two so directions can be combined and tested with contains.
        /// </summary>
        private enum ColliderCap
        {
            None = 0,
            Up = 1,
            Down = 2,
            Right = 4,
            Left = 8,
        }

        /// <summary>
        /// Down and Right grow toward larger y and x, Up and Left toward smaller.
        /// </summary>
        private enum ExpandDirection
        {
            None = 0,
            Down = 1,
            Up = 2,
            Right = 3,
            Left = 4,
        }

        private enum HandleType
        {
            Horizontal = 0,
            Vertical = 1,
            DontCare = 2,
        }

        /// <summary>
        /// Per-axis role of a cell from getType: None for unowned or unmarked cells, OwnedNode when
        /// neither side is a road, Straight when both are, and the Start and End kinds when only
        /// one is.
        /// </summary>
        private enum NodeType
        {
            None = 0,
            OwnedNode = 1,
            Straight = 2,
            StartOpen = 3,
            StartClosed = 4,
            EndOpen = 5,
            EndClosed = 6,
        }

        #endregion
    }
}
