/*
 * Turns a line-based map file into a tile set with one terrain, paints its filled cells onto a
 * TileLayer, then builds colliders, caches the mesh and prints tiles, mesh quads and colliders.
 * Build sets the shared fields (Set, Terrain, Layer, OpenEdges) that every later command reads, so
 * commands work only after Build. Each editing command ends in Rebuild, so the printout always
 * reflects the latest edit. The camera command only reports and returns early, leaving layer,
 * colliders and mesh untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TileMap1;
using UnityEngine;

namespace Host
{
	/// <summary>Reads a map file (atlas, tile size, one terrain's 3x3 marks per atlas tile, a grid of
	/// filled cells), registers the shared tile-map asset with that tile set, paints the cells with the
	/// terrain brush onto a TileLayer, then builds the layer's colliders and caches its mesh.</summary>
	[Scene("tilemap", "tilemap <map file> [openEdges=false]")]
	public class TileMapScene : Scene
	{
		public TileSet Set;
		public TileTerrain Terrain;
		public TileLayer Layer;
		public Mesh Mesh;
		public int MeshIndex;
		public bool OpenEdges;

		public override string Commands { get { return "paint x y, resize w h, move left|right|up|down n, trim, camera ortho|persp [x y]"; } }

		public override void Build(string[] args)
		{
			// The optional flag goes through bool.Parse, so "true" or "false" in any case works
			// and any other text throws. With one argument the && short-circuits to false.
			Build(File.ReadAllLines(args[0]), args.Length > 1 && bool.Parse(args[1]));
		}

		/// <summary>Builds from the lines of a map file (see host/Data/tilemap/block.map).</summary>
		public void Build(IEnumerable<string> lines, bool openEdges)
		{
			OpenEdges = openEdges;
			// What the missing editor does: a fresh shared asset under Resources/TileMap/cash.
			Resources.Register(Common.SharedDataAssetFolder + "/" + Common.SharedDataAssetName, Common.generateSharedData());
			Set = TileSet.newSet();
			var grid = new List<string>();
			bool inGrid = false;
			foreach (string raw in lines) {
				// Text after '#' is dropped and blank lines are skipped. Once a "grid" line is
				// seen, every later non-empty line is taken as a grid row, even one that starts
				// with a keyword.
				string line = raw.Split('#')[0].Trim();
				if (line == "") continue;
				if (inGrid) { grid.Add(line); continue; }
				string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				// Order matters: "mark" indexes the most recent "terrain" and fails if none came
				// before it. "terrain" takes Set.ID, so it should follow the tile settings it
				// describes.
				switch (w[0]) {
				case "atlas": Set.Tex = new Texture2D(int.Parse(w[1]), int.Parse(w[2])); break;
				case "tile":
					Set.TileSize = new int2(int.Parse(w[1]), int.Parse(w[2]));
					Set.Margin = int.Parse(w[3]);
					Set.StartOffset = int.Parse(w[4]);
					break;
				case "terrain":
					Terrain = new TileTerrain(Set.ID, w[1]);
					Terrain.colliderSize = new Vector2(float.Parse(w[2]), float.Parse(w[3]));
					Terrain.layer = int.Parse(w[4]);
					Set.Terrains.Add(Terrain);
					break;
				case "mark":
					TerrainNode node = Terrain[int.Parse(w[1])];
					// w[2], w[3] and w[4] are the three rows of marks, y=0 first, each read for
					// three characters. In "mark 5 X.X ... XXX", tile 5 gets corners (0,0) and
					// (2,0) set and all of row y=2 set. A row shorter than 3 characters throws.
					for (int y = 0; y < 3; y++)
						for (int x = 0; x < 3; x++) node[new int2(x, y)] = w[2 + y][x] == 'X';
					break;
				case "grid": inGrid = true; break;
				default: throw new FormatException("unknown map line: " + line);
				}
			}

			var cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<TileMapCam>();

			Layer = new GameObject("layer").AddComponent<TileLayer>();
			// The width comes from the first grid row only and the height is the row count. A file
			// with no grid rows fails here on grid[0].
			Layer.LayerSize = new int2(grid[0].Length, grid.Count);
			for (int row = 0; row < grid.Count; row++)
				for (int x = 0; x < grid[row].Length; x++)
					if (grid[row][x] == 'X') Terrain.paintPoint(Layer, new int2(x, grid.Count - 1 - row));
			Rebuild();
		}

		/// <summary>Builds the colliders, caches the mesh in the shared asset and prints them.</summary>
		public void Rebuild()
		{
			Layer.refreshColliders<BoxCollider>(OpenEdges);
			// MeshIndex receives the mesh's slot in the shared asset, and Print reports it.
			Mesh = Layer.cashMesh(out MeshIndex);
			Print();
		}

		public override bool Command(string[] w)
		{
			switch (w[0]) {
			case "paint":
				var cell = new int2(int.Parse(w[1]), int.Parse(w[2]));
				// An outside cell is reported and the method returns true without painting or
				// rebuilding.
				if (!Layer.contains(cell)) { Console.WriteLine("cell " + cell.x + "," + cell.y + " is outside the layer"); return true; }
				Terrain.paintPoint(Layer, cell);
				break;
			case "resize": Layer.LayerSize = new int2(int.Parse(w[1]), int.Parse(w[2])); break;
			case "trim": Layer.trim(); break;
			case "move":
				int n = int.Parse(w[2]);
				switch (w[1]) {
				case "left": Layer.moveLeft(n); break;
				case "right": Layer.moveRight(n); break;
				case "up": Layer.moveUp(n); break;
				case "down": Layer.moveDown(n); break;
				// An unknown direction returns false before Rebuild, so nothing is rebuilt.
				default: return false;
				}
				break;
			case "camera":
				TileMapCam tmc = TileMapCam.Shared;
				Camera c = Camera.main;
				// The mode is checked before anything changes, so a bad word leaves the camera as
				// it was.
				if (w[1] != "ortho" && w[1] != "persp") throw new FormatException();
				c.orthographic = w[1] == "ortho";
				// With fewer than four words, the camera goes to the origin.
				tmc.setPixelPerfecPosition(w.Length > 3 ? new Vector3(float.Parse(w[2]), float.Parse(w[3]), 0) : Vector3.zero);
				Console.WriteLine("camera " + (c.orthographic ? "orthographic" : "perspective fov " + f(c.fieldOfView)) + ", orthographic size " + f(c.orthographicSize)
					+ " at " + v3(tmc.tr.localPosition) + ", sees at z=0: " + Rect(tmc.getKadraj(0)));
				return true;
			default: return false;
			}
			Rebuild();
			return true;
		}

		private static string v3(Vector3 p) { return "(" + f(p.x) + ", " + f(p.y) + ", " + f(p.z) + ")"; }

		private static string Rect(Rect r)
		{
			return "x " + f(r.x) + " y " + f(r.y) + " w " + f(r.width) + " h " + f(r.height);
		}

		public void Print()
		{
			int2 size = Layer.LayerSize;
			Console.WriteLine("layer " + size.x + "x" + size.y + ", tiles (top row first):");
			// Rows print from y=size.y-1 down to 0, so the output has the same orientation as the
			// map file. Each value is padded to width 2.
			for (int y = size.y - 1; y >= 0; y--)
				Console.WriteLine("  " + string.Join(" ", Enumerable.Range(0, size.x).Select(x => Layer.getValue(x, y).ToString().PadLeft(2))));
			Vector3[] v = Mesh.vertices;
			Vector2[] uv = Mesh.uv;
			int[] tris = Mesh.triangles;
			Console.WriteLine("mesh " + MeshIndex + ": " + v.Length + " vertices, " + uv.Length + " uvs, " + tris.Length / 3 + " triangles");
			// Only whole quads print: with 10 vertices, quads 0 and 1 show and the last two
			// vertices are skipped.
			for (int i = 0; i + 3 < v.Length; i += 4)
				Console.WriteLine("  quad " + i / 4 + ": v" + string.Concat(v.Skip(i).Take(4).Select(p => " (" + f(p.x) + ", " + f(p.y) + ")"))
					+ "  uv" + string.Concat(uv.Skip(i).Take(4).Select(p => " (" + f(p.x) + ", " + f(p.y) + ")")));
			Console.WriteLine("  triangles: " + string.Join(" ", tris));
			IEnumerator<BoxCollider> cols = Layer.getColliders<BoxCollider>();
			while (cols.MoveNext())
				Console.WriteLine("collider at " + v3(cols.Current.transform.localPosition) + " size " + v3(cols.Current.size)
					+ " layer " + cols.Current.gameObject.layer);
		}
	}
}
