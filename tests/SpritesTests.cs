/*
 * Tests for sprite sheets: parsing a plist atlas, looking up frames, building the batched mesh of
 * plain, trail, waving and wavy sprites, replica sheets with encoded indices, reloading from a new
 * atlas path, and texture-imported Unity sprites. Most tests build a sheet from the shared atlas
 * through SpritesScene helpers. They then advance frames and inspect the sheet's single mesh,
 * whose quads are 4 vertices each, drawn with the sheet's material.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SpritesTests : EngineTest
	{
		/// <summary>host/Data/sprites/atlas.plist: hero.png (2,4) 64x32 offset (0,-1.5), white.png
		/// (70,2) 8x8, texture 512x256.</summary>
		static readonly string Atlas = DataFile("sprites/atlas.plist");

		static T sheet<T>() where T : SpriteSheet
		{
			// The object is made inactive before the component is added. This lets the material be
			// set before the component's Awake runs, which happens when the object is activated
			// again.
			var go = new GameObject("sheet");
			go.SetActive(false);
			T s = go.AddComponent<T>();
			s.material = new Material(Shader.Find("Sprite Sheet"));
			go.SetActive(true);
			return s;
		}

		[Fact]
		public void ParserReadsFramesInOrderWithADecimalPointUnderAnyCulture()
		{
			CultureInfo old = Thread.CurrentThread.CurrentCulture;
			// German culture writes decimals with a comma, so a culture-bound parse of values such
			// as -1.5 would read them wrongly.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try {
				var list = ZwoptexParser.getSprites(Atlas);
				Assert.Equal(new[] { "hero.png", "white.png" }, list.Select(a => a.name).ToArray());
				SpriteAttribute hero = list[0];
				Assert.Equal(new[] { 2f, 4f, 64f, 32f, 0f, -1.5f, 64f, 35f },
					new[] { hero.xPos, hero.yPos, hero.width, hero.height, hero.offsetX, hero.offsetY, hero.originalWidth, hero.originalHeight });
				Assert.Equal(70f, list[1].xPos);
			} finally {
				// The old culture is restored in finally so that later tests are unaffected.
				Thread.CurrentThread.CurrentCulture = old;
			}
		}

		[Fact]
		public void FrameLookupFindsTheRectangleAndAMissingNameIsLoggedAndDrawsNothing()
		{
			var scene = new SpritesScene();
			var log = new StringWriter();
			TextWriter stdout = Console.Out;
			// The console is redirected so the missing-frame message can be checked.
			Console.SetOut(log);
			try {
				scene.Build(new[] { Atlas, "hero.png", "nope.png" });
				Program.Execute(scene, "frames", "1");
			} finally {
				Console.SetOut(stdout);
			}
			Frame hero = scene.Sheet.getFrame("hero.png");
			Assert.Equal(new Vector2(2, 4), hero.topLeft);
			// bottomRight is topLeft plus the frame size: (2 + 64, 4 + 32).
			Assert.Equal(new Vector2(66, 36), hero.bottomRight);
			Assert.Equal(new Vector2(0, -1.5f), hero.anchor);
			// The size is in world units at 100 px per unit: 64 px gives 0.64.
			Assert.Equal(0.64f, hero.size.x, 5);
			Assert.Contains("missing frame: nope.png", log.ToString());
			Assert.Null(scene.Plain[1].Frame);
			// hero, the trail sprite, four waving strips and two wavy quads; nothing for nope.png.
			Assert.Equal(8, scene.Sheet.Count);
		}

		[Fact]
		public void PlainSpriteDrawsOneQuadAtPixelsOverAHundredWithTextureUvs()
		{
			SpriteSheet s = SpritesScene.BuildSheet(Atlas);
			Sprite sprite = SpritesScene.AddSprite<Sprite>(s, "hero.png", new Vector3(1, 2, 0));
			sprite.color = new Color(1, 0, 0, 0.5f);
			Frames(2);
			// The whole sheet is drawn in one draw call, with the sheet's material.
			Assert.Single(Graphics.drawn);
			Assert.Same(s.material, Graphics.drawn[0].material);
			Assert.Equal(1, s.Count);
			Mesh m = s.mesh;
			Vector3[] v = m.vertices;
			Vector2[] uv = m.uv;
			// The quad is centred at the position plus offset / 100, which gives (1, 1.985). A
			// half-size of 0.32 × 0.16 then puts x at 0.68 and 1.32, and y at 2.145 and 1.825.
			var expected = new[] { new Vector3(0.68f, 2.145f, 0), new Vector3(1.32f, 2.145f, 0), new Vector3(1.32f, 1.825f, 0), new Vector3(0.68f, 1.825f, 0) };
			// Uvs are pixel coordinates divided by the 512 × 256 texture size, with y negated: x
			// from 2/512 to 66/512 and y from -4/256 to -36/256.
			var expectedUv = new[] { new Vector2(2f / 512, -4f / 256), new Vector2(66f / 512, -4f / 256), new Vector2(66f / 512, -36f / 256), new Vector2(2f / 512, -36f / 256) };
			for (int i = 0; i < 4; i++) {
				Assert.True((v[i] - expected[i]).magnitude < 1e-5f, "vertex " + i + " " + v[i]);
				Assert.True((uv[i] - expectedUv[i]).magnitude < 1e-6f, "uv " + i + " " + uv[i]);
				Assert.Equal(sprite.color, m.colors[i]);
			}
			// Only the first quad's two triangles are real; the rest of the index buffer is zero,
			// which makes degenerate triangles.
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, m.triangles.Take(6).ToArray());
			Assert.All(m.triangles.Skip(6), t => Assert.Equal(0, t));
		}

		[Fact]
		public void SpritesAreDrawnFarthestFirst()
		{
			SpriteSheet s = SpritesScene.BuildSheet(Atlas);
			SpritesScene.AddSprite<Sprite>(s, "white.png", new Vector3(0, 0, -1));
			SpritesScene.AddSprite<Sprite>(s, "hero.png", new Vector3(0, 0, 3));
			Frames(1);
			// The quad at z = 3 comes first in the mesh and the one at z = -1 second, so the
			// farther sprite is drawn first.
			Assert.Equal(new[] { 3f, 3f, 3f, 3f, -1f, -1f, -1f, -1f }, s.mesh.vertices.Take(8).Select(p => p.z).ToArray());
		}

		[Fact]
		public void WavingAndWavySpritesDrawWithTextureUvs()
		{
			var scene = new SpritesScene();
			scene.Build(new[] { Atlas, "hero.png" });
			Program.Execute(scene, "frames", "1");
			Assert.Equal(8, scene.Sheet.Count);
			Vector2[] uv = scene.Sheet.mesh.uv;
			// Every vertex of all eight quads must sample inside the hero rectangle of the atlas.
			for (int i = 0; i < 4 * scene.Sheet.Count; i++) {
				Assert.InRange(uv[i].x, 2f / 512, 66f / 512);
				Assert.InRange(uv[i].y, -36f / 256, -4f / 256);
			}
		}

		[Fact]
		public void TrailKeepsFadingCopiesWhereTheSpriteWas()
		{
			SpriteSheet s = SpritesScene.BuildSheet(Atlas);
			TrailSprite trail = SpritesScene.AddSprite<TrailSprite>(s, "white.png", new Vector3(0, 0, 0));
			// A CopyCount of 2.5 yields 3 fading copies in front of the sprite itself.
			trail.CopyCount = 2.5f;
			for (int i = 1; i <= 30; i++) {
				Frames(1);
				trail.Tr.position = new Vector3(i, 0, 0);
			}
			// The last quad is the sprite itself; all quads before it are copies.
			int n = s.Count - 1;
			Assert.Equal(3, n);
			Vector3[] v = s.mesh.vertices;
			Color[] c = s.mesh.colors;
			for (int k = 0; k < n; k++) {
				// Copy k has alpha (0.5 + k) / 3, which gives about 0.167, 0.5 and 0.833, oldest
				// first.
				Assert.Equal((0.5f + k) / n, c[4 * k].a, 5);
				Assert.True(v[4 * k].x < v[4 * (k + 1)].x, "older copies lie further back");
			}
			Assert.Equal(1f, c[4 * n].a);
			// The last frame drew the sprite at x = 29. The 8 px white frame is 0.08 wide, so its
			// left edge is at 28.96.
			Assert.Equal(28.96f, v[4 * n].x, 4);
		}

		[Fact]
		public void ReplicaSheetsEncodeTheirOriginalInTheIndexAndReuseFreedSlots()
		{
			new GameObject("manager").AddComponent<SpriteSheetManager>();
			SpriteSheet a = SpritesScene.BuildSheet(Atlas), b = sheet<SpriteSheet>();
			b.register();
			ReplicaSpriteSheet r1 = sheet<ReplicaSpriteSheet>(), r2 = sheet<ReplicaSpriteSheet>();
			r1.originalIndex = r2.originalIndex = a.Index;
			r1.register();
			r2.register();
			// The expected values fit (originalIndex + 1) × 10000 plus a slot for replicas, while
			// plain sheets take 0 and 1.
			Assert.Equal(new[] { 0, 1, 10000, 10001 }, new[] { a.Index, b.Index, r1.Index, r2.Index });
			SpriteSheetManager m = SpriteSheetManager.Singelton;
			Assert.Same(r2, m.getSheet(10001));
			// getOriginalSheet maps a replica index back to the sheet it copies.
			Assert.Same(a, m.getOriginalSheet(10001));
			// A sprite on the replica takes its frames from the original.
			Sprite sprite = SpritesScene.AddSprite<Sprite>(r2, "hero.png", Vector3.zero);
			Assert.Same(a.getFrame("hero.png"), sprite.Frame);
			// Destroying r1 frees its slot under original 0.
			UnityEngine.Object.DestroyImmediate(r1);
			ReplicaSpriteSheet r3 = sheet<ReplicaSpriteSheet>();
			r3.originalIndex = b.Index;
			r3.register();
			// A replica of b, which has index 1, takes the first slot under 20000.
			Assert.Equal(20000, r3.Index);
			Assert.Same(r3, m.getSheet(20000));
			Assert.Same(b, m.getOriginalSheet(20000));
		}

		[Fact]
		public void ANewAtlasPathMovesTheSpritesThatDrewToTheNewFrames()
		{
			var scene = new SpritesScene();
			scene.Build(new[] { Atlas, "hero.png", "white.png" });
			Program.Execute(scene, "frames", "1");
			Directory.CreateDirectory(DataPath);
			string moved = Path.Combine(DataPath, "moved.plist");
			// The copied atlas moves the white frame's x from 70 to 100.
			File.WriteAllText(moved, File.ReadAllText(Atlas).Replace("<integer>70</integer>", "<integer>100</integer>"));
			// Setting Path reloads the frames. Sprites that were drawing must end up holding the
			// new frame objects.
			scene.Sheet.Path = moved;
			Frame white = scene.Sheet.getFrame("white.png");
			Assert.Equal(new Vector2(100, 2), white.topLeft);
			Assert.Same(white, scene.Plain[1].Frame);
			Assert.Same(scene.Sheet.getFrame("hero.png"), scene.Trail.Frame);
		}

		[Fact]
		public void ASheetAddedBeforeItsMaterialDrawsOnceItHasOne()
		{
			new GameObject("sprite sheets").AddComponent<SpriteSheetManager>();
			var log = new StringWriter();
			TextWriter stdout = Console.Out;
			Console.SetOut(log);
			SpriteSheet s;
			try {
				s = new GameObject("sheet").AddComponent<SpriteSheet>();
				// Unlike the sheet helper, this sets the material after the component is already
				// active, and the test expects no exception to be logged.
				s.Material = new Material(Shader.Find("Sprite Sheet")) { mainTexture = new Texture2D(512, 256) };
				s.Path = Atlas;
				s.register();
				SpritesScene.AddSprite<Sprite>(s, "hero.png", Vector3.zero);
				Frames(2);
			} finally {
				Console.SetOut(stdout);
			}
			Assert.DoesNotContain("Exception", log.ToString());
			Assert.Equal(1, s.Count);
		}

		[Fact]
		public void UnitySpriteIsTheSpriteOfATextureImportedAsSprites()
		{
			SpriteSheet s = SpritesScene.BuildSheet(Atlas);
			s.textureResourcePath = "atlas";
			var texture = new Texture2D(64, 32);
			UnityEngine.Sprite hero = UnityEngine.Sprite.Create(texture, new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f), 100);
			// The texture and its sprite are registered under textureResourcePath/name, where
			// getUnitySprite("hero") looks them up.
			Resources.Register("atlas/hero", texture);
			Resources.RegisterSubAsset("atlas/hero", hero);
			Assert.Same(hero, s.getUnitySprite("hero"));
		}
	}
}
