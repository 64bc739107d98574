/*
 * Tests the water scene, built from optional arguments: a width, a second number and "x,y" body
 * points. The first test checks the skinned mesh, collider and material from one such build. The
 * rest drop a body with Drop, advance frames through Program.Execute, and read bone heights, the
 * splash particle system and the bubble particle system.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class WaterTests : EngineTest
	{
		private static WaterScene scene(params string[] args)
		{
			var s = new WaterScene();
			s.Build(args);
			return s;
		}

		private static float[] heights(WaterScene s)
		{
			// The last bone is skipped because it is not on the surface; the fill vertices are
			// given in its space.
			return s.Skin.bones.Take(s.Skin.bones.Length - 1).Select(b => b.localPosition.y).ToArray();
		}

		[Fact]
		public void WaterHasBonesAlongItsWidthABodyAndEdgeStripAndAFillOverTheBodyPoints()
		{
			WaterScene s = scene("3", "0.5", "3,-1", "1.5,-2.5", "0,-1");
			Transform[] bones = s.Skin.bones;
			Assert.Equal(7, bones.Length);
			Assert.Equal(2.5f, bones[5].localPosition.x, 4);
			Mesh mesh = s.Skin.sharedMesh;
			// 24 body vertices, 24 edge-strip vertices and 3 fill points make 51 vertices; the
			// strips form 48 triangles.
			Assert.Equal(24 + 24 + 3, mesh.vertexCount);
			Assert.Equal((24 + 24) * 3 + (3 + 12 - 2) * 3, mesh.triangles.Length);
			Vector2[] uv = mesh.uv;
			Assert.Equal(0.375f, uv.Take(24).Max(p => p.x), 4);
			Assert.Equal(0.875f, uv.Skip(24).Take(24).Min(p => p.x), 4);
			// Mapped through the last bone, the fill vertices land back on the world points passed
			// to Build.
			Vector2[] fill = mesh.vertices.Skip(48).Select(v => (Vector2)bones[6].TransformPoint(v)).ToArray();
			Vector2[] points = { new Vector2(3, -1), new Vector2(1.5f, -2.5f), new Vector2(0, -1) };
			Assert.All(Enumerable.Range(0, 3), i => Assert.True((fill[i] - points[i]).magnitude < 1e-4f));
			int[] fillTris = mesh.triangles.Skip(48 * 3).ToArray();
			Assert.Equal(new[] { 48, 49, 50 }.Concat(Enumerable.Range(0, 12).Select(i => 2 * i + 1)).OrderBy(i => i), fillTris.Distinct().OrderBy(i => i));
			Assert.All(mesh.colors, c => Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), c));
			var col = s.Water.GetComponent<BoxCollider2D>();
			Assert.True(col.isTrigger);
			// A trigger box centred at half the width of 3.
			Assert.Equal(new Vector2(1.5f, 0), col.center);
			Assert.Equal(2980, s.Skin.sharedMaterial.renderQueue);
		}

		[Fact]
		public void DroppedBodyStartsAWaveUnderItThatSpreadsAndDiesDown()
		{
			WaterScene s = scene();
			// A downward -10 splashes, while the upward 3 in RisingBodyMakesNoSplashButBubbles
			// does not.
			s.Drop(2.5f, -10);
			Program.Execute(s, "frames", "1");
			float[] h = heights(s);
			// After one frame bone 5, under x 2.5, is pushed down, bone 4 less so, and bone 3
			// barely; five frames later the wave has reached bone 3.
			Assert.True(h[5] < -0.05f);
			Assert.True(Mathf.Abs(h[4]) < Mathf.Abs(h[5]) && Mathf.Abs(h[3]) < 0.001f);
			Program.Execute(s, "frames", "5");
			Assert.True(Mathf.Abs(heights(s)[3]) > 0.01f);
			Program.Execute(s, "frames", "180");
			Assert.All(heights(s), y => Assert.True(Mathf.Abs(y) < 1e-3f));
		}

		[Fact]
		public void SplashPlaysAtTheBodyAfterADelayAndBubblesLater()
		{
			WaterScene s = scene();
			s.Drop(1.2f, -10);
			// The splash starts on frame 11 at the body's x on the surface, and the bubbles (15 at
			// y -2) appear on frame 14.
			Program.Execute(s, "frames", "10");
			Assert.False(s.Splash.isPlaying);
			Program.Execute(s, "frames", "1");
			Assert.True(s.Splash.isPlaying);
			Assert.Equal(new Vector3(1.2f, 0, 0), s.Splash.transform.position);
			Assert.Equal(8f, s.Splash.startSpeed, 4);
			Assert.Equal(2f, s.Splash.startLifetime, 4);
			Program.Execute(s, "frames", "2");
			Assert.Equal(0, s.Bubbles.particleCount);
			Program.Execute(s, "frames", "1");
			Assert.Equal(15, s.Bubbles.particleCount);
			Assert.Equal(new Vector2(1.2f, -2), (Vector2)s.Bubbles.transform.position);
		}

		[Fact]
		public void RisingBodyMakesNoSplashButBubbles()
		{
			WaterScene s = scene();
			s.Drop(1.2f, 3);
			Program.Execute(s, "frames", "20");
			Assert.False(s.Splash.isPlaying);
			Assert.Equal(15, s.Bubbles.particleCount);
		}

		[Fact]
		public void TooNarrowAWidthKeepsTheBuiltPieces()
		{
			WaterScene s = scene("1");
			Assert.Equal(11, s.Skin.bones.Length);
			// Unity's bool conversion is false for destroyed objects, so every bone built for
			// width 1 still exists.
			Assert.All(s.Skin.bones, b => Assert.True(b));
		}
	}
}
