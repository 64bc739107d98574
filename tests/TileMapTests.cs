/*
 * Tests for the tile map: terrain brushes picking tiles, the layer mesh, merged box colliders,
 * moving and trimming, tile set materials and clones, mesh caching, and the pixel-perfect camera.
 * Build reads the tile set lines of block.map up to "grid" and appends a grid of rows, listed top
 * first. ExactMarks instead defines a terrain that has a tile for every 3 × 3 pattern. The
 * collider tests map box bounds back to cells to check that they cover exactly the filled cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using TileMap1;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class TileMapTests : EngineTest
	{
		/// <summary>
		/// A 6 × 5 grid with a filled 4 × 3 block in the middle.
		/// </summary>
		static readonly string[] Block = { "......", ".XXXX.", ".XXXX.", ".XXXX.", "......" };

		/// <summary>The scene built from block.map's tile set (16 tiles, 16 px) and the given grid.</summary>
		static TileMapScene Build(params string[] grid)
		{
			// Only the tile set part of the file is kept, so any grid can follow.
			var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Data", "tilemap", "block.map")).TakeWhile(l => l != "grid");
			return Build(lines, grid);
		}

		static TileMapScene Build(IEnumerable<string> tileSet, string[] grid)
		{
			var scene = new TileMapScene();
			// The grid lines follow a "grid" marker line after the tile set lines.
			scene.Build(tileSet.Concat(new[] { "grid" }).Concat(grid), false);
			return scene;
		}

		/// <summary>A terrain with one atlas tile for each of the 511 non-empty 3x3 patterns.</summary>
		static IEnumerable<string> ExactMarks()
		{
			yield return "atlas 512 256";
			yield return "tile 16 16 0 0";
			yield return "terrain ground 1 1 8";
			// Mark i turns bit b into row b / 3, column b % 3, and starts each row with a space.
			// For example, i = 1 gives " X.. ... ...".
			for (int i = 1; i < 512; i++)
				yield return "mark " + i + string.Concat(Enumerable.Range(0, 9).Select(b => (b % 3 == 0 ? " " : "") + (((i >> b) & 1) == 1 ? "X" : ".")));
		}

		static List<BoxCollider> Boxes(TileMapScene s)
		{
			var list = new List<BoxCollider>();
			// getColliders hands out an enumerator rather than a list, so it is drained by hand.
			IEnumerator<BoxCollider> it = s.Layer.getColliders<BoxCollider>();
			while (it.MoveNext()) list.Add(it.Current);
			return list;
		}

		static void AssertBoxesCoverExactlyTheFilledCells(TileMapScene s, string[] grid)
		{
			int w = grid[0].Length, h = grid.Length;
			var covered = new bool[w, h];
			foreach (BoxCollider b in Boxes(s)) {
				Vector3 p = b.transform.localPosition;
				// Box positions are centred on the layer. Dividing by 16 px and adding half the
				// grid size gives cell edges; the block's box at x = 0 with width 64 covers
				// columns 1 to 4.
				int x0 = Mathf.RoundToInt((p.x - b.size.x / 2) / 16 + w / 2f), x1 = Mathf.RoundToInt((p.x + b.size.x / 2) / 16 + w / 2f);
				int y0 = Mathf.RoundToInt((p.y - b.size.y / 2) / 16 + h / 2f), y1 = Mathf.RoundToInt((p.y + b.size.y / 2) / 16 + h / 2f);
				for (int x = x0; x < x1; x++)
					for (int y = y0; y < y1; y++) {
						// Rows are listed top first, so cell y reads grid row h - 1 - y.
						Assert.Equal('X', grid[h - 1 - y][x]);
						covered[x, y] = true;
					}
			}
			// Every X must be covered and every dot left bare.
			for (int x = 0; x < w; x++)
				for (int y = 0; y < h; y++) Assert.Equal(grid[h - 1 - y][x] == 'X', covered[x, y]);
		}

		[Fact]
		public void TerrainBrushPicksTheNineSliceTiles()
		{
			var s = Build(Block);
			var rows = Enumerable.Range(0, 5).Reverse().Select(y => string.Join(",", Enumerable.Range(0, 6).Select(x => s.Layer.getValue(x, y))));
			// Rows are read top first. The 9-slice tiles come from a 4-column atlas: 0, 1, 2 on
			// top, 4, 5, 6 in the middle and 8, 9, 10 at the bottom, with the middle tiles
			// repeated and -1 for empty cells.
			Assert.Equal(new[] { "-1,-1,-1,-1,-1,-1", "-1,0,1,1,2,-1", "-1,4,5,5,6,-1", "-1,8,9,9,10,-1", "-1,-1,-1,-1,-1,-1" }, rows);
		}

		[Fact]
		public void LayerMeshHasCentredQuadsPixelUvsAndTrianglesForFilledCells()
		{
			var s = Build(Block);
			Vector3[] v = s.Mesh.vertices;
			Vector2[] uv = s.Mesh.uv;
			// All 30 cells get a quad (30 × 4 = 120 vertices), but only the 12 filled cells get
			// triangles.
			Assert.Equal(120, v.Length);
			// cell (1,1) holds tile 8: atlas column 0, row 2
			Assert.Equal(new[] { new Vector3(-32, -8, 0), new Vector3(-16, -8, 0), new Vector3(-16, -24, 0), new Vector3(-32, -24, 0) }, v.Skip(28).Take(4));
			// The uvs stay in pixels; the material's 1/64 and -1/64 texture scale turns them into
			// texture space.
			Assert.Equal(new[] { new Vector2(0, 32), new Vector2(16, 32), new Vector2(16, 48), new Vector2(0, 48) }, uv.Skip(28).Take(4));
			int[] t = s.Mesh.triangles;
			Assert.Equal(12 * 6, t.Length);
			Assert.Equal(new[] { 28, 29, 30, 28, 30, 31 }, t.Take(6));
			Material m = s.Layer.GetComponent<MeshRenderer>().sharedMaterial;
			Assert.Equal("TileMap/TransparentWithColor", m.shader.name);
			Assert.Equal(new Vector2(1 / 64f, -1 / 64f), m.mainTextureScale);
		}

		[Fact]
		public void BlockGetsOneBoxAsAChildOfTheLayer()
		{
			var s = Build(Block);
			BoxCollider b = Boxes(s).Single();
			Assert.Equal(Vector3.zero, b.transform.localPosition);
			// 4 × 3 cells of 16 px make one 64 × 48 box, with a depth of 60.
			Assert.Equal(new Vector3(64, 48, 60), b.size);
			Assert.Equal(8, b.gameObject.layer);
			Assert.Same(s.Layer.transform, b.transform.parent);
		}

		[Fact]
		public void OpenEdgesWidenBoxesToTheBorderTile()
		{
			var s = Build(Block);
			s.Terrain.colliderSize = new Vector2(0.5f, 0.5f);
			Program.Execute(s, "trim");
			// With half-size tile colliders, the expected box is 16 px smaller on each axis. Open
			// edges bring it back to the full block.
			Assert.Equal(new Vector3(48, 32, 60), Boxes(s).Single().size);
			s.OpenEdges = true;
			s.Rebuild();
			Assert.Equal(new Vector3(64, 48, 60), Boxes(s).Single().size);
		}

		[Theory]
		[InlineData("..XX../..XX../.XXXX./...X../.XXXX.")] // a restart read on the column's own axis
		[InlineData("......./..X..../..XX.../.XXXX../..X.XX./.......")] // and grown the way that axis says
		public void ColumnPassRestartsOnItsOwnAxis(string rows)
		{
			string[] grid = rows.Split('/');
			// Each grid is checked against the exact-mark terrain, so every filled pattern has its
			// own tile.
			AssertBoxesCoverExactlyTheFilledCells(Build(ExactMarks(), grid), grid);
		}

		[Fact]
		public void RunWithoutEndOpenTileClosesAtItsOwnLastTile()
		{
			string[] grid = { ".X....", ".XX.X.", ".XXXX.", "...XX." };
			AssertBoxesCoverExactlyTheFilledCells(Build(ExactMarks(), grid), grid);
		}

		[Fact]
		public void MoveAndTrimShiftContentAndDropEmptyBorders()
		{
			var s = Build(Block);
			// Moving right by 1 and trimming removes 2 empty columns on the left, none on the
			// right, and one row at top and bottom. That leaves 4 × 3 cells, with the bottom-left
			// corner now holding tile 8 and the top-right holding tile 2.
			Program.Execute(s, "move", "right", "1");
			int ex, etx, ey, ety;
			s.Layer.trim(out ex, out etx, out ey, out ety);
			Assert.Equal(new[] { 2, 0, 1, 1 }, new[] { ex, etx, ey, ety });
			Assert.Equal(new[] { 4, 3 }, new[] { s.Layer.LayerSize.x, s.Layer.LayerSize.y });
			Assert.Equal(8, s.Layer.getValue(0, 0));
			Assert.Equal(2, s.Layer.getValue(3, 2));
		}

		[Fact]
		public void TrimmingAnEmptyLayerLeavesNoCells()
		{
			var s = Build("...", "...");
			// A layer with no filled cells trims to 0 × 0.
			s.Layer.trim();
			Assert.Equal(new[] { 0, 0 }, new[] { s.Layer.LayerSize.x, s.Layer.LayerSize.y });
		}

		[Fact]
		public void ReloadedTileSetKeepsItsMaterialType()
		{
			var s = Build(Block);
			s.Set.MaterialType = MaterialType.Texture;
			// A reload is simulated: the shared data is replaced by a registered copy. The set
			// found by its ID must still use the Texture material.
			UnityEngine.Object reloaded = UnityEngine.Object.Instantiate(Common.getSharedData());
			UnityEngine.Object.DestroyImmediate(Common.getSharedData());
			Resources.Register("TileMap/cash", reloaded);
			Assert.Equal("TileMap/Texture", TileSet.getTileSet(s.Set.ID).Material.shader.name);
		}

		[Fact]
		public void NewTextureRescalesTheMaterialUvs()
		{
			var s = Build(Block);
			s.Set.Tex = new Texture2D(128, 32);
			// The texture scale follows the new size: 1/128 across and -1/32 down.
			Assert.Equal(new Vector2(1 / 128f, -1 / 32f), s.Set.Material.mainTextureScale);
		}

		[Fact]
		public void ClonedTileSetKeepsItsGridAndMaterial()
		{
			var s = Build(Block);
			s.Set.Margin = 2;
			s.Set.StartOffset = 1;
			s.Set.renderQueue = 3005;
			s.Set.MaterialType = MaterialType.Texture;
			TileSet c = s.Set.clone();
			// With a margin of 2 and a start offset of 1, the clone fits 3 × 3 tiles. It must also
			// keep the material type and render queue.
			Assert.Equal(new[] { 3, 3 }, new[] { c.Count2D.x, c.Count2D.y });
			Assert.Equal("TileMap/Texture", c.Material.shader.name);
			Assert.Equal(3005, c.Material.renderQueue);
			// findOwner must return a terrain that belongs to the clone and carries the same mark
			// data.
			TileTerrain t = TileTerrain.findOwner(c, 5);
			Assert.Same(c, t.set);
			Assert.Equal(s.Terrain[5].MarkData, t[5].MarkData);
		}

		[Fact]
		public void TerrainWithAStaleCountFollowsTheSetsNewGrid()
		{
			var s = Build(Block);
			s.Terrain.count = new int2(0, 0); // as a terrain saved without its count reads back
			// A 128 × 64 texture holds 8 × 4 tiles, so ensureTiles must grow the terrain to
			// include tile (7,3).
			s.Set.Tex = new Texture2D(128, 64);
			Assert.True(s.Terrain.ensureTiles());
			Assert.Equal(0, s.Terrain[new int2(7, 3)].MarkData);
		}

		[Fact]
		public void LayerWhoseTileSetIsGoneTakesEditsAndDrawsOnceASetHasItsId()
		{
			var s = Build(Block);
			s.Set.destroy();
			TileLayer added = new GameObject("new layer").AddComponent<TileLayer>();
			// A layer added while no set exists still gets a mesh.
			Assert.NotNull(added.GetComponent<MeshFilter>().sharedMesh);
			s.Layer.setValue(1, 1, -1);
			TileSet back = s.Set.clone();
			// The clone takes the destroyed set's ID, so the old layer finds it again.
			Assert.Equal(s.Layer.TileSetID, back.ID);
			s.Layer.Locked = true;
			Assert.Same(back.Material, s.Layer.GetComponent<MeshRenderer>().sharedMaterial);
			// Clearing cell (1,1) leaves 11 filled cells to triangulate.
			Assert.Equal(11 * 6, s.Mesh.triangles.Length);
		}

		[Fact]
		public void CachedMeshIsReusedByACopyOfTheLayer()
		{
			var s = Build(Block);
			int again;
			// cashMesh returns the cached mesh together with its cache index.
			Assert.Same(s.Mesh, s.Layer.cashMesh(out again));
			Assert.Equal(s.MeshIndex, again);
			TileLayer copy = UnityEngine.Object.Instantiate(s.Layer.gameObject).GetComponent<TileLayer>();
			Assert.Same(s.Mesh, copy.GetComponent<MeshFilter>().sharedMesh);
			// The copy shares the mesh until it caches its own under a new index. Once the
			// original layer is gone, the old mesh is the only unused one.
			copy.cashMesh(out again);
			Assert.NotEqual(s.MeshIndex, again);
			UnityEngine.Object.DestroyImmediate(s.Layer.gameObject);
			Assert.Same(s.Mesh, Common.deleteUnusuedMeshes().Single());
		}

		[Fact]
		public void PixelPerfectPerspectiveCameraSeesTheScreenInWorldUnits()
		{
			var s = Build(Block);
			TileMapCam cam = TileMapCam.Shared;
			cam.setPixelPerfecPosition(new Vector3(10, 20, 0));
			// The screen is 720 px tall and the tangent of 30° is used, so the camera stands 360 /
			// tan 30° away, where one world unit shows as one pixel.
			Assert.Equal(-360 / Mathf.Tan(30 * Mathf.Deg2Rad), cam.tr.localPosition.z, 2);
			Rect r = cam.getKadraj(0);
			// The view rectangle is centred on (10, 20): x = 10 - 640, y = 20 - 360, 1280 × 720.
			Assert.Equal(new[] { -630f, -340f, 1280f, 720f }, new[] { r.x, r.y, r.width, r.height }.Select(f => (float)Math.Round(f, 2)));
		}

		[Fact]
		public void PerspectiveCameraAfterOrthographicDropsTheOrthographicOffset()
		{
			var s = Build(Block);
			s.Command(new[] { "camera", "ortho" });
			s.Command(new[] { "camera", "persp" });
			// Going through orthographic mode must leave no offset behind: the distance and width
			// match a fresh perspective camera.
			Assert.Equal(-360 / Mathf.Tan(30 * Mathf.Deg2Rad), TileMapCam.Shared.tr.localPosition.z, 2);
			Assert.Equal(1280, TileMapCam.Shared.getKadraj(0).width, 2);
		}

		[Fact]
		public void PixelPerfectOrthographicCameraSizeIsHalfTheScreen()
		{
			var s = Build(Block);
			Camera.main.orthographic = true;
			TileMapCam.Shared.setPixelPerfecPosition(Vector3.zero);
			// The orthographic size is half the 720 px height.
			Assert.Equal(360, Camera.main.orthographicSize);
			Rect r = TileMapCam.Shared.getKadraj(0);
			Assert.Equal(new[] { -640f, -360f, 1280f, 720f }, new[] { r.x, r.y, r.width, r.height });
		}
	}
}
