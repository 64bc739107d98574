using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace Host
{
	/// <summary>A SpriteSheetManager and one SpriteSheet whose frames come from a Zwoptex plist; one
	/// plain Sprite per named frame (2 units apart on x), a TrailSprite, a WavingSprite (4 strips) and
	/// a WavyBackgroundSprite (3 dots), all with the first named frame. Each frame prints what the
	/// sheet drew.</summary>
	[Scene("sprites", "sprites <atlas.plist> <frame name>...")]
	public class SpritesScene : Scene
	{
		public SpriteSheet Sheet;
		public List<Sprite> Plain = new List<Sprite>();
		public TrailSprite Trail;
		public WavingSprite Waving;
		public WavyBackgroundSprite Wavy;

		public override string Commands { get { return "move X Y (moves the trail sprite)"; } }

		public override void Build(string[] args)
		{
			Sheet = BuildSheet(args[0]);
			for (int i = 1; i < args.Length; i++) Plain.Add(AddSprite<Sprite>(Sheet, args[i], new Vector3(2 * (i - 1), 0, 0)));
			string first = args.Length > 1 ? args[1] : "";
			Trail = AddSprite<TrailSprite>(Sheet, first, new Vector3(0, 2, 0));
			Trail.CopyCount = 3;
			Waving = AddSprite<WavingSprite>(Sheet, first, new Vector3(0, 4, 0));
			Waving.Reset();
			Waving.Sampling = 4;
			Wavy = WavyBackgroundSprite.construct(Sheet.Index, Sheet.getFrame(first),
				new[] { new Vector3(0, 1, 0), new Vector3(1, 1.5f, 0), new Vector3(2, 1, 0) });
			Wavy.transform.position = new Vector3(0, -3, 1);
			new GameObject("printer").AddComponent<DrawPrinter>().Sheet = Sheet;
		}

		/// <summary>Plays the editor's part: the manager, then a sheet with a material whose texture
		/// has the plist's size, its atlas path set and registered with the manager.</summary>
		public static SpriteSheet BuildSheet(string plist)
		{
			if (SpriteSheetManager.Singelton == null) new GameObject("sprite sheets").AddComponent<SpriteSheetManager>();
			var doc = new XmlDocument { XmlResolver = null };
			doc.Load(plist);
			XmlNode tex = doc.SelectSingleNode("/plist/dict/key[.='texture']/following-sibling::dict[1]");
			var texture = new Texture2D(texInt(tex, "width"), texInt(tex, "height")) { wrapMode = TextureWrapMode.Repeat };
			var go = new GameObject("sheet");
			go.SetActive(false);
			SpriteSheet sheet = go.AddComponent<SpriteSheet>();
			sheet.Material = new Material(Shader.Find("Sprite Sheet")) { mainTexture = texture };
			go.SetActive(true);
			sheet.Path = plist;
			sheet.register();
			return sheet;
		}

		private static int texInt(XmlNode dict, string key)
		{
			return int.Parse(dict.SelectSingleNode("key[.='" + key + "']/following-sibling::*[1]").InnerText, CultureInfo.InvariantCulture);
		}

		public static T AddSprite<T>(SpriteSheet sheet, string frameName, Vector3 position) where T : Sprite
		{
			T s = new GameObject(frameName).AddComponent<T>();
			s.SheetIndex = sheet.Index;
			s.setFrameName(frameName);
			s.Tr.position = position;
			return s;
		}

		public override bool Command(string[] words)
		{
			if (words[0] != "move") return false;
			Trail.Tr.position = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0);
			Console.WriteLine("trail sprite at " + Trail.Tr.position);
			return true;
		}

		/// <summary>Prints the sheet's mesh after every LateUpdate (OnGUI comes after them).</summary>
		public class DrawPrinter : MonoBehaviour
		{
			public SpriteSheet Sheet;

			void OnGUI() { Print(Sheet); }

			/// <summary>What the sheet drew in the last frame (also used by the toonboom scene).</summary>
			public static void Print(SpriteSheet Sheet)
			{
				if (!Graphics.drawn.Exists(d => d.mesh == Sheet.mesh)) {
					Console.WriteLine("frame " + Time.frameCount + ": sheet " + Sheet.Index + " drew nothing");
					return;
				}
				Vector3[] v = Sheet.mesh.vertices;
				Vector2[] uv = Sheet.mesh.uv;
				Color[] c = Sheet.mesh.colors;
				Console.WriteLine("frame " + Time.frameCount + ": sheet " + Sheet.Index + " drew " + Sheet.Count + " quads");
				for (int q = 0; q < Sheet.Count; q++) {
					string line = "  quad " + q + ": v";
					for (int i = 4 * q; i < 4 * q + 4; i++) line += " " + f(v[i].x) + "," + f(v[i].y) + "," + f(v[i].z);
					line += "  uv";
					for (int i = 4 * q; i < 4 * q + 4; i++) line += " " + f(uv[i].x) + "," + f(uv[i].y);
					Color k = c[4 * q];
					Console.WriteLine(line + "  rgba " + f(k.r) + "," + f(k.g) + "," + f(k.b) + "," + f(k.a));
				}
			}

			private static string f(float x) { return x.ToString("0.####", CultureInfo.InvariantCulture); }
		}
	}
}
