/*
 * Drives the camera scene through host commands to check the following camera, its shake, its
 * handling of aspect changes, the off-screen trackers and two small scripts. build passes a follow
 * rate and a rotation rate to the scene and run forwards words to Program.Execute. Most tests
 * advance frames and then read the camera's or a tracker's transform; the last one captures
 * console output while the scene builds.
 */
using System;
using System.IO;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class CameraTests : EngineTest
	{
		/// <summary>The camera scene; rotRate 0 keeps the camera facing +z, so the trackers' layer
		/// numbers below follow from the plain geometry.</summary>
		static CameraScene build(float rotRate = 0.1f)
		{
			var scene = new CameraScene();
			// Invariant culture keeps the decimal point a dot, so the scene reads the rate the
			// same on any locale.
			scene.Build(new[] { "0.1", rotRate.ToString(System.Globalization.CultureInfo.InvariantCulture) });
			return scene;
		}

		static void run(CameraScene scene, params string[] words) { Program.Execute(scene, words); }

		static Vector3 camPos(CameraScene scene) { return scene.Cam.transform.position; }

		[Fact]
		public void CameraEasesPastTheTargetWithItsLeadThenStopsAtItsBounds()
		{
			var scene = build();
			// After 20 frames the camera is still between start and target; over the next 120 its
			// lead carries it past 30.05 before it settles back to 30 within 0.1.
			run(scene, "target", "30", "0", "0");
			run(scene, "frames", "20");
			Assert.InRange(camPos(scene).x, 0.1f, scene.Target.position.x - 0.1f);
			float most = 0;
			for (int i = 0; i < 120; i++) {
				run(scene, "frames", "1");
				most = Mathf.Max(most, camPos(scene).x);
			}
			Assert.True(most > 30.05f, "the lead carries the camera past the target: " + most);
			Assert.Equal(30f, camPos(scene).x, 1);
			// A target at (100,20) lies beyond the bounds, so the camera stops at (40,8) with z
			// -20.
			run(scene, "target", "100", "20", "0");
			run(scene, "frames", "400");
			Assert.Equal(new Vector3(40, 8, -20), camPos(scene));
		}

		[Fact]
		public void ShakeMovesTheCameraUpAndDownThenSettles()
		{
			var scene = build();
			run(scene, "frames", "10");
			run(scene, "shake");
			float low = 0, high = 0;
			for (int i = 0; i < 24; i++) {
				run(scene, "frames", "1");
				// The camera rests at y -5, so adding 5 gives the shake's offset, which must swing
				// beyond ±1 and come back to rest.
				low = Mathf.Min(low, camPos(scene).y + 5);
				high = Mathf.Max(high, camPos(scene).y + 5);
			}
			Assert.True(low < -1 && high > 1, low + " " + high);
			run(scene, "frames", "10");
			Assert.Equal(-5f, camPos(scene).y, 4);
		}

		[Fact]
		public void VisibleWidthStaysWhenTheAspectChanges()
		{
			var scene = build();
			foreach (string aspect in new[] { "1.7778", "1.3333", "0.5" }) {
				run(scene, "aspect", aspect);
				run(scene, "frames", "1");
				// Half-width stays 10 for every aspect, e.g. aspect 0.5 gives orthographicSize 20;
				// tan(fov/2) × aspect = 1 keeps the horizontal half-angle at 45°.
				Assert.Equal(10f, scene.Cam.orthographicSize * scene.Cam.aspect, 3);
				Assert.Equal(1f, Mathf.Tan(scene.Cam.fieldOfView * Mathf.Deg2Rad / 2) * scene.Cam.aspect, 4);
			}
		}

		[Fact]
		public void TrackerSitsOnTheEdgeTowardTheTargetAndHidesOnScreenOrWhenItIsDestroyed()
		{
			var scene = build(0);
			run(scene, "frames", "30");
			Transform tr = scene.Tracker.tr;
			// Scale 1 means the marker is shown; scale 0 is how it hides.
			Assert.Equal(1f, tr.localScale.x);
			// From the layer's centre (4, 2.25) toward the target, the inset rect is left on its right edge.
			Assert.Equal(7.5f, tr.localPosition.x, 4);
			Assert.Equal(3.71f, tr.localPosition.y, 2);
			// At (2,-4) the tracked object is on screen, so the marker hides; destroying the
			// target takes the tracker with it.
			scene.Tracked.position = new Vector3(2, -4, 0);
			run(scene, "frames", "20");
			Assert.Equal(0f, tr.localScale.x);
			run(scene, "destroy");
			run(scene, "frames", "20");
			Assert.True(scene.Tracker == null);
		}

		[Fact]
		public void RightOnlyAndTopOnlyTrackersTakeOnlyTheirEdge()
		{
			var scene = build(0);
			// A target at (10,40) is above the view: the default tracker pins y to the top edge at
			// 4, RightOnly hides instead of falling back to the top, and TopOnly shows on the top
			// edge.
			scene.Tracked.position = new Vector3(10, 40, 0);
			run(scene, "frames", "20");
			Transform tr = scene.Tracker.tr;
			Assert.Equal(4f, tr.localPosition.y, 4);
			run(scene, "mode", "RightOnly");
			run(scene, "frames", "20");
			Assert.Equal(0f, tr.localScale.x);
			run(scene, "mode", "TopOnly");
			run(scene, "frames", "20");
			Assert.Equal(1f, tr.localScale.x);
			Assert.Equal(4.39f, tr.localPosition.x, 2);
			Assert.Equal(4f, tr.localPosition.y, 4);
		}

		[Fact]
		public void TrackerTest2ShowsItsMarkerAndItsDeleteButtonRemovesIt()
		{
			var scene = build(0);
			run(scene, "frames", "30");
			// The demo object sits under its tracker, found on its parent; clicking delete removes
			// both within a frame.
			OutScreenTracker tracker = scene.TrackerDemo.transform.parent.GetComponent<OutScreenTracker>();
			Assert.Equal(1f, tracker.tr.localScale.x);
			Assert.Equal(8f, tracker.tr.localPosition.x, 4);
			run(scene, "click", "delete");
			run(scene, "frames", "1");
			Assert.True(tracker == null && scene.TrackerDemo == null);
		}

		[Fact]
		public void FpsDisplayerShowsTheAverageAndTheSlowestFrameRate()
		{
			new GameObject("fps").AddComponent<FPSDisplayer>();
			for (int i = 0; i < 40; i++) {
				// Sleeping 15 ms before each frame puts a floor under every frame's length, which
				// caps the rates that can be shown.
				Thread.Sleep(15);
				Frames(1);
			}
			// The displayer's text field holds the average rate on its first line and the slowest
			// on the second.
			string[] rates = GUI.Shown.Find(c => c.Key.StartsWith("TextField")).Value.Split('\n');
			// The first frame starts the clock (almost no time), every later one takes at least 15 ms: at most
			// 1 + 34 frames in the first half second (70 a second), 67 for the slowest frame.
			Assert.InRange(int.Parse(rates[0]), 2, 70);
			Assert.InRange(int.Parse(rates[1]), 1, 67);
		}

		[Fact]
		public void TestScriptsLogTheManagerOnceItExistsAndTestJumpsToTheOrigin()
		{
			var log = new StringWriter();
			TextWriter stdout = Console.Out;
			Console.SetOut(log);
			CameraScene scene;
			// Output is captured only while the scene builds and runs one frame; finally restores
			// stdout even if building throws.
			try {
				scene = build();
				Frames(1);
			} finally {
				Console.SetOut(stdout);
			}
			string manager = "sprite sheet manager (SpriteSheetManager)";
			Assert.Equal(new[] { "Null", manager, manager, manager, "5", "10" }, log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
			Frames(60);
			// 60 frames later the test script has moved to x 1.5, and 70 after that it is back at
			// the origin.
			Assert.Equal(1.5f, scene.TestScript.transform.position.x, 2);
			Frames(70);
			Assert.Equal(0f, scene.TestScript.transform.position.magnitude, 5);
			Assert.Equal(1f, scene.TestScript.mc.m10, 5);
		}
	}
}
