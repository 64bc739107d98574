/*
 * Sets up a test water surface and reports what it builds. Build registers a water data resource
 * with one look and two named prefabs, then fills in an inactive MGWater. It activates the object,
 * steps one frame and prints the skinned mesh: bone positions, the vertex and triangle ranges of
 * the two strips and the fill, the colours, the bounds and the trigger collider. Command turns
 * "drop x vy" into Drop, which sends the trigger messages itself, and then prints bone heights and
 * particle state through AfterFrames.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Host
{
	/// <summary>Builds a water surface as the water editor would (through MGWater's setters) over one registered water
	/// look with splash and bubble prefabs, and drops falling bodies into it. Triggers are sent here as Box2D would
	/// send them.</summary>
	[Scene("water", "water [width=5] [depth=1] [x,y ...] (fill points under the surface, right to left; default width,-2 0,-2)")]
	public class WaterScene : Scene
	{
		public MGWater Water;
		public SkinnedMeshRenderer Skin;
		public ParticleSystem Splash, Bubbles;

		public override string Commands { get { return "drop <x> <vy>"; } }

		public override void Build(string[] args)
		{
			// Width defaults to 5 and depth to 1. Numbers are parsed with the invariant culture,
			// so "2.5" reads the same under any locale.
			float width = args.Length > 0 ? parse(args[0]) : 5f, depth = args.Length > 1 ? parse(args[1]) : 1f;
			MGWaterData data = MGWaterData.construct();
			data.waterInfos.addElement(new MGWaterData.WaterInfo {
				name = "water", sharedMaterial = new Material(Shader.Find("Water")), splash = prefab("splash"), airBubles = prefab("bubbles"),
				defaultDrag = 0.03f, defaultAttack = 15f, defaultTopTextureScale = 1f
			});
			// Each prefab is registered under this same path plus "/" and its name.
			Resources.Register(MGWaterData.RESOURCE_PATH, data);

			var go = new GameObject("water");
			// Unity defers Awake and OnEnable on an inactive object, so the component's start-up
			// code runs only after every field below is set.
			go.SetActive(false);
			Water = go.AddComponent<MGWater>();
			Water.tr = go.transform;
			// Each extra argument is one "x,y" point. Without any, the two points are (width,-2)
			// and then (0,-2).
			Water.bodyPoints = args.Length > 2 ? args.Skip(2).Select(point).ToArray() : new[] { new Vector3(width, -2), new Vector3(0, -2) };
			Water.WaterResourceID = 0;
			Water.Width = width;
			Water.Depth = depth;
			go.SetActive(true);
			Skin = go.GetComponent<SkinnedMeshRenderer>();
			// Both systems are found by name prefix among the children; FirstOrDefault gives null
			// when none match.
			Splash = go.GetComponentsInChildren<ParticleSystem>().FirstOrDefault(p => p.name.StartsWith("splash"));
			Bubbles = go.GetComponentsInChildren<ParticleSystem>().FirstOrDefault(p => p.name.StartsWith("bubbles"));
			Player.Step(Program.FrameTime);
			print();
		}

		private static ParticleSystem prefab(string name)
		{
			var go = new GameObject(name);
			Resources.Register(MGWaterData.RESOURCE_PATH + "/" + name, go);
			return go.AddComponent<ParticleSystem>();
		}

		private void print()
		{
			Transform[] bones = Skin.bones;
			Console.WriteLine("water: width " + Water.Width + ", depth " + Water.Depth + ", " + (bones.Length - 1) + " pieces at x "
				+ string.Join(" ", bones.Take(bones.Length - 1).Select(b => b.localPosition.x.ToString("F2"))) + ", extra bone at "
				+ bones[bones.Length - 1].localPosition.x.ToString("F2"));
			Mesh mesh = Skin.sharedMesh;
			// A strip has four vertices and twelve triangle indices per piece. With 11 bones:
			// strip 40, stripTris 120, so the edge strip uses vertices 40-79 and the fill starts
			// at vertex 80 and index 240.
			int strip = (bones.Length - 1) * 4, stripTris = strip * 3;
			part(mesh, "body strip", 0, strip, 0, stripTris);
			part(mesh, "edge strip", strip, strip, stripTris, stripTris);
			part(mesh, "fill", 2 * strip, mesh.vertexCount - 2 * strip, 2 * stripTris, mesh.triangles.Length - 2 * stripTris);
			Transform extra = bones[bones.Length - 1];
			// Fill vertices are mapped through the extra bone into world space and shown as 2D
			// points.
			Console.WriteLine("  fill vertices drawn at " + string.Join(" ", mesh.vertices.Skip(2 * strip).Select(v => ((Vector2)extra.TransformPoint(v)).ToString("F2")))
				+ ", fill triangles use " + string.Join(" ", mesh.triangles.Skip(2 * stripTris).Distinct().OrderBy(i => i)));
			Console.WriteLine("  colours " + string.Join(", ", mesh.colors.Distinct()) + ", bounds " + Skin.localBounds);
			BoxCollider2D col = Water.GetComponent<BoxCollider2D>();
			Console.WriteLine("  trigger: " + col.isTrigger + ", center " + col.center.ToString("F3") + " size " + col.size.ToString("F4"));
		}

		/// <summary>
		/// start and count are vertex positions, while triStart and triCount are triangle indices
		/// divided by 3 when printed; 120 and 120 print triangles 40-79. count must be positive, or
		/// Min throws.
		/// </summary>
		private static void part(Mesh mesh, string name, int start, int count, int triStart, int triCount)
		{
			Vector2[] uv = mesh.uv.Skip(start).Take(count).ToArray();
			Console.WriteLine("  " + name + ": vertices " + start + "-" + (start + count - 1) + ", triangles " + triStart / 3 + "-" + ((triStart + triCount) / 3 - 1)
				+ ", U " + uv.Min(p => p.x).ToString("F3") + "-" + uv.Max(p => p.x).ToString("F3") + ", V " + uv.Min(p => p.y).ToString("F3") + "-" + uv.Max(p => p.y).ToString("F3"));
		}

		/// <summary>Drops a falling body onto the surface at x and sends the water its trigger enter and stay.</summary>
		public Rigidbody2D Drop(float x, float vy)
		{
			var go = new GameObject("body");
			// The body starts 0.25 above the water's origin, offset by x.
			go.transform.position = Water.tr.position + new Vector3(x, 0.25f);
			var rb = go.AddComponent<Rigidbody2D>();
			rb.velocity = new Vector2(0, vy);
			var box = go.AddComponent<BoxCollider2D>();
			box.size = new Vector2(0.5f, 0.5f);
			Console.WriteLine("body falls into the water at x " + x + " with vy " + vy);
			// Enter is sent before Stay, the order a real contact produces.
			Water.gameObject.SendMessage("OnTriggerEnter2D", box);
			Water.gameObject.SendMessage("OnTriggerStay2D", box);
			return rb;
		}

		public override bool Command(string[] words)
		{
			if (words[0] != "drop") return false;
			Drop(parse(words[1]), parse(words[2]));
			// With zero frames, this prints the state at once.
			AfterFrames(0);
			return true;
		}

		public override void AfterFrames(int frames)
		{
			Transform[] bones = Skin.bones;
			// Splash details appear only while it plays, and bubbles only when there are
			// particles.
			Console.WriteLine("t=" + Time.time.ToString("F3") + " heights " + string.Join(" ", bones.Take(bones.Length - 1).Select(b => b.localPosition.y.ToString("F3")))
				+ (Splash.isPlaying ? ", splash at " + Splash.transform.position.ToString("F2") + " speed " + Splash.startSpeed + " lifetime " + Splash.startLifetime : "")
				+ (Bubbles.particleCount > 0 ? ", " + Bubbles.particleCount + " bubbles from " + Bubbles.transform.position.ToString("F2") : ""));
		}

		private static float parse(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		private static Vector3 point(string xy)
		{
			string[] p = xy.Split(',');
			// The Vector2 becomes a Vector3 with z 0.
			return new Vector2(parse(p[0]), parse(p[1]));
		}
	}
}
