using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
	/// <summary>Three sheets of one plist (far, middle, near), an SBData registered where
	/// SBData.Shared loads it, with one background: id 0 an SBSprite prefab (the plist's first frame),
	/// 1024.. a sprite item generator over every frame (its selector puts z &lt;= 0 on the near sheet,
	/// z up to 5 on the middle one, deeper on the far one), then a gradient generator. A layout file
	/// becomes the LevelBackground that SBData.generateBackground builds. After frames the tree is
	/// printed, and each frame what the sheets drew.</summary>
	[Scene("background", "background <atlas.plist> <layout file>")]
	public class BackgroundScene : Scene
	{
		public static readonly string[] SheetNames = { "far", "middle", "near" };
		public SpriteSheet[] Sheets = new SpriteSheet[3];
		public SBData Data;
		public SBSpriteItemGenerator Frames;
		public GradientGenerator Gradient;
		public SBData.LevelBackground Layout;
		public Transform Root;

		public override void Build(string[] args)
		{
			BuildData(args[0]);
			Layout = ReadLayout(args[1]);
			Root = SBData.generateBackground(Layout);
			Console.WriteLine(Root == null ? "background " + Layout.backgroundId + " is unknown: nothing built"
				: "built background " + Layout.backgroundId + "; sprites pick their sheet at Start (run frames)");
		}

		/// <summary>Plays the editor's part: sheets, the prefab and generators (registered as assets,
		/// so they stay out of the scene) and the data asset.</summary>
		public void BuildData(string plist)
		{
			for (int i = 0; i < 3; i++) {
				Sheets[i] = SpritesScene.BuildSheet(plist);
				Sheets[i].name = SheetNames[i] + " sheet";
			}
			List<string> keys = Sheets[0].keys;
			var prefab = new GameObject("sprite prefab").AddComponent<SBSprite>();
			prefab.frameName = keys[0];
			prefab.SheetIndex = Sheets[0].Index;
			prefab.frontSheetIndex = Sheets[2].Index;
			Resources.Register("Shared/StaticBackground/sprite", prefab.gameObject);

			Frames = new GameObject("frames").AddComponent<SBSpriteItemGenerator>();
			Frames.sheetIndex = Sheets[0].Index;
			Frames.datas = keys.ConvertAll(k => new SBSpriteItemGenerator.SpriteData { frameName = k }).ToArray();
			Frames.sheetSelector = new SBSpriteItemGenerator.SheetSelector {
				zs = new[] { 0f, 5f }, sheets = new[] { Sheets[2].Index, Sheets[1].Index, Sheets[0].Index } };
			Resources.Register("Shared/StaticBackground/frames", Frames.gameObject);

			Gradient = new GameObject("sky").AddComponent<GradientGenerator>();
			Gradient.size = new Vector2(4, 3);
			Gradient.topColor = new Color(0.2f, 0.4f, 1, 1);
			Gradient.bottomColor = new Color(1, 0.8f, 0.6f, 1);
			Gradient.material = new Material(Shader.Find("Vertex Colored"));
			var creator = Gradient.gameObject.AddComponent<SBGradientCreator>();
			creator.generators = new[] { new SBGradientCreator.NamedGenerator { generator = Gradient, name = "sky" } };
			Resources.Register("Shared/StaticBackground/sky", Gradient.gameObject);

			var back = new SBData.Background { name = "level" };
			string ids = "item ids: " + back.resourceList.addElement(prefab) + " sprite prefab (" + keys[0] + ")";
			for (int i = 0; i < keys.Count; i++)
				ids += ", " + (SBData.maxResourceItemCount + back.resourceGeneratorList.addElement(new SBData.ItemGeneratorResource { obj = Frames, itemIndex = i })) + " " + keys[i];
			ids += ", " + (SBData.maxResourceItemCount + back.resourceGeneratorList.addElement(new SBData.ItemGeneratorResource { obj = creator, itemIndex = 0 })) + " gradient sky";
			Data = SBData.construct();
			Console.WriteLine("background " + Data.backgrounds.addElement(back) + ": " + ids);
			Resources.Register(SBData.RESOURCE_PATH, Data);
			for (int i = 0; i < 3; i++) {
				new GameObject("printer").AddComponent<SpritesScene.DrawPrinter>().Sheet = Sheets[i];
				Console.WriteLine("sheet " + Sheets[i].Index + ": " + SheetNames[i]);
			}
		}

		/// <summary>Lines: `background ID`; `group x y z rotation(deg about z) scaleX scaleY r g b a`;
		/// `item id x y z r g b a` (joins the last group). `#` starts a comment.</summary>
		public static SBData.LevelBackground ReadLayout(string path)
		{
			var level = new SBData.LevelBackground();
			var groups = new List<SBData.ItemGroup>();
			var items = new List<SBData.Item>();
			foreach (string raw in File.ReadAllLines(path)) {
				string[] w = raw.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0) continue;
				Func<int, float> n = i => float.Parse(w[i], CultureInfo.InvariantCulture);
				if (w[0] == "background") {
					level.backgroundId = (int)n(1);
				} else if (w[0] == "group") {
					if (groups.Count > 0) groups[groups.Count - 1].items = items.ToArray();
					items.Clear();
					groups.Add(new SBData.ItemGroup { name = "group " + groups.Count, pos = new Vector3(n(1), n(2), n(3)), rot = n(4),
						realRot = Quaternion.Euler(0, 0, n(4)), scl = new Vector2(n(5), n(6)), color = new Color(n(7), n(8), n(9), n(10)) });
				} else if (w[0] == "item") {
					items.Add(new SBData.Item { id = (int)n(1), pos = new Vector3(n(2), n(3), n(4)), color = new Color(n(5), n(6), n(7), n(8)) });
				} else {
					throw new FormatException("layout line: " + raw);
				}
			}
			if (groups.Count > 0) groups[groups.Count - 1].items = items.ToArray();
			level.groups = groups.ToArray();
			return level;
		}

		public override void AfterFrames(int frames)
		{
			if (Root) print(Root, "");
		}

		private void print(Transform t, string indent)
		{
			string line = indent + t.name + "  pos " + v(t.localPosition) + " rot " + v(t.localEulerAngles) + " scale " + v(t.localScale);
			var sprite = t.GetComponent<SBSprite>();
			if (sprite != null) {
				int s = Array.FindIndex(Sheets, x => x.Index == sprite.SheetIndex);
				line += "  sprite rgba " + c(sprite.color) + " world z " + f(t.position.z) + " -> sheet " + sprite.SheetIndex + " (" + (s < 0 ? "?" : SheetNames[s]) + ")";
			}
			var mesh = t.GetComponent<MeshFilter>();
			if (mesh != null) {
				Color[] k = mesh.sharedMesh.colors;
				line += "  gradient mesh " + mesh.sharedMesh.vertexCount + " vertices, top rgba " + c(k[0]) + " bottom rgba " + c(k[3]);
			}
			Console.WriteLine(line);
			foreach (Transform child in t) print(child, indent + "  ");
		}

		private static string v(Vector3 p) { return "(" + f(p.x) + "," + f(p.y) + "," + f(p.z) + ")"; }
		private static string c(Color k) { return f(k.r) + "," + f(k.g) + "," + f(k.b) + "," + f(k.a); }
	}
}
