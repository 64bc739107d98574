/*
 * Builds the prefabs the game loads by path and reads its challenge and survival level lists from
 * levels.txt. Each prefab is created inactive, filled through its components and child nodes, then
 * passed to Register. Register prefixes "Trioo/" to the path and only then activates the prefab,
 * so its scripts see finished fields. ReadLevels parses each line of the one file read twice, once
 * per kind, numbering levels from 0 within each kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
	/// <summary>The six prefabs src/ResourceCash/Cash.cs loads, registered under its paths, and the level lists
	/// read from levels.txt. Art is blank: textures are 1x1 placeholders, sprites use the atlas's frame rectangles.</summary>
	public partial class GameScene
	{
		/// <summary>
		/// Prefix added by Register to every resource path.
		/// </summary>
		public const string Root = "Trioo/";

		/// <summary>A prefab is built inactive (so no script wakes while its fields are set), then registered.</summary>
		private static GameObject Prefab(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

		private static void Register(string path, GameObject prefab)
		{
			// Activation comes last, after the path is registered and every field is set.
			Resources.Register(Root + path, prefab);
			prefab.SetActive(true);
		}

		private static void RegisterPrefabs(string dataDir)
		{
			GameObject values = Prefab("values");
			TOGameValues v = values.AddComponent<TOGameValues>();
			v.initialCoinCount = 100;
			v.ballColors = new[] { Color.red, Color.green, Color.blue, Color.yellow };
			v.slotCount = 3;
			v.ShowAddOnceInGameOvers = 3;
			v.slotTimeTolerance = 0.15f;
			v.survivalParameters = new TOGameValues.SurvivalParameters();
			// A missing levels.txt throws FileNotFoundException here, before any level is read.
			string[] lines = File.ReadAllLines(Path.Combine(dataDir, "levels.txt"));
			v.defaultChallenges = Node<TOLevelListData>(values.transform, "challenges");
			v.defaultChallenges.levels = ReadLevels(lines, "challenge");
			v.survivalBaseChallenges = Node<TOLevelListData>(values.transform, "survival");
			v.survivalBaseChallenges.levels = ReadLevels(lines, "survival");
			Register("Shared/values", values);

			GameObject types = Prefab("powerup types");
			TOPowerupData data = types.AddComponent<TOPowerupData>();
			data.types = new TOPowerupData.PowerupTypeList();
			// ids 0..3 in this order: double coins, static board, extra life, hard mode.
			data.types.addElement(new TOPowerupData.PowerupType { name = "Double Coins", spriteName = "double coins", orderId = 0, price = 50, maxUsage = 1 });
			data.types.addElement(new TOPowerupData.PowerupType { name = "Static Board", spriteName = "static board", orderId = 1, price = 30, maxUsage = 3 });
			data.types.addElement(new TOPowerupData.PowerupType { name = "Extra Life", spriteName = "heart", orderId = 2, price = 40, maxUsage = 3 });
			data.types.addElement(new TOPowerupData.PowerupType { name = "Hard Mode", spriteName = "hard mode", orderId = 3, price = 0, maxUsage = 1,
				availability = TOPowerupData.Availability.Survival });
			Register("Shared/powerup types", types);

			GameObject ball = Prefab("ball");
			TOBall b = ball.AddComponent<TOBall>();
			b.tr = ball.transform;
			b.size = new Vector2(1, 1);
			// The ball's size stays (1, 1), while its transform is scaled by 2 on every axis.
			b.tr.localScale = new Vector3(2, 2, 2);
			SheetSprite(ball, "ball.png");
			b.fx = Node<TOFx>(b.tr, "bounce fx");
			b.fx.Audio = b.fx.gameObject.AddComponent<AudioSource>();
			b.fx.Audio.clip = AudioClip.Create("bounce", 0.2f);
			Register("Game/Prefabs/ball", ball);

			GameObject background = Prefab("background");
			TOGameBackground bg = background.AddComponent<TOGameBackground>();
			bg.tr = background.transform;
			bg.renderer = Quad(bg.tr, "back", 0);
			// The front quad sits 0.1 units toward negative z from the back quad.
			bg.renderer2 = Quad(bg.tr, "front", -0.1f);
			bg.textures = new[] { Placeholder("menu backdrop"), Placeholder("game backdrop") };
			bg.bounds = new Rect(-0.5f, -0.5f, 1, 1);
			Register("Game/Prefabs/background", background);

			GameObject board = Prefab("board");
			TOBoard tb = board.AddComponent<TOBoard>();
			tb.tr = board.transform;
			// The same Sprite is assigned to both sprite and main.
			tb.sprite = tb.main = SheetSprite(Node(tb.tr, "board sprite"), "board1.png");
			tb.bounds = new Rect(-1, -0.2f, 2, 0.4f);
			tb.hitEffect = Node<ParticleSystem>(tb.tr, "hit effect");
			Register("Game/Prefabs/board", board);

			// The sprite sits on the static board's own object: that object is moved, scaled and hidden.
			GameObject staticBoard = Prefab("static board");
			TOStaticBoard sb = staticBoard.AddComponent<TOStaticBoard>();
			// No frame is set on the sprite here; the frame name is kept on TOStaticBoard instead.
			sb.sprite = SheetSprite(staticBoard, null);
			sb.frameName = "static board.png";
			sb.bounds = new Rect(-1, -0.3f, 2, 0.6f);
			// The inner rectangle is 0.1 smaller on every side: x runs -0.9..0.9 inside -1..1, and
			// y runs -0.2..0.2 inside -0.3..0.3.
			sb.innerBounds = new Rect(-0.9f, -0.2f, 1.8f, 0.4f);
			Register("Game/Prefabs/static board", staticBoard);
		}

		/// <summary>One line a level: kind, then one ball a word, time[/period[/height]].</summary>
		public static TOLevelData[] ReadLevels(string[] lines, string kind)
		{
			var levels = new List<TOLevelData>();
			foreach (string line in lines) {
				string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				// Blank lines, lines of another kind and a kind word with no balls are skipped, so
				// levelIDs stay consecutive.
				if (words.Length < 2 || words[0] != kind) continue;
				levels.Add(new TOLevelData { levelID = levels.Count, ballsInfos = words.Skip(1).Select(w => {
					// "2.5/1/0.3" gives time 2.5, jumpPeriod 1 and heightAmount 0.3, while "4"
					// sets time only. An empty part such as "2//3" throws FormatException.
					float[] p = w.Split('/').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
					var ball = new TOLevelData.BallSpawnInfo { time = p[0] };
					if (p.Length > 1) ball.jumpPeriod = p[1];
					if (p.Length > 2) ball.heightAmount = p[2];
					return ball;
				}).ToArray() });
			}
			return levels.ToArray();
		}

		private static Sprite SheetSprite(GameObject go, string frame)
		{
			Sprite s = go.AddComponent<Sprite>();
			// A null frame leaves the sprite without a frame name.
			if (frame != null) s.setFrameName(frame);
			return s;
		}

		private static MeshRenderer Quad(Transform parent, string name, float z)
		{
			MeshRenderer r = Node<MeshRenderer>(parent, name);
			r.transform.localPosition = new Vector3(0, 0, z);
			// Each quad gets its own new material.
			r.sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
			return r;
		}

		private static Texture2D Placeholder(string name) { return new Texture2D(1, 1) { name = name }; }
	}
}
