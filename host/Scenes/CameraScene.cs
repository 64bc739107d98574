/*
 * Builds a following camera, two off-screen trackers, a transform test and a few display scripts,
 * then lets commands move targets, shake the camera, change the aspect or the tracker mode,
 * destroy the tracked object and press GUI buttons. Objects are built in a set order: the camera's
 * components get their values while its object is inactive, and the capsule resource is registered
 * before TrackerTest2 is added. Each command only changes state and prints "ok". The effect shows
 * after `frames N`, when AfterFrames prints camera, tracker, test-matrix and GUI state.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Host
{
	/// <summary>A main camera (perspective, 20 units back) with TargetCamera following a target and
	/// HorizontalSizedCamera keeping 10 units of half-width (90 degrees wide); an OutScreenTracker on a
	/// second target at (60, 20, 0); TrackerTest2 with its capsule prefab; an FPSDisplayer; Test1 built
	/// before the SpriteSheetManager and Test2 after it; Test on an object at (3, 2, 0), holding the
	/// Coordinates a saved scene would give it (position (1, 2, 0), scale (1, 1), rotation 90). `target`
	/// moves the followed target with a JumpTo over 1 s.</summary>
	[Scene("camera", "camera [speedRate=0.1] [rotRate=0.1]")]
	public class CameraScene : Scene
	{
		public Camera Cam;
		public TargetCamera Follow;
		public HorizontalSizedCamera Sized;
		public Transform Target;
		public Transform Tracked;
		public OutScreenTracker Tracker;
		public TrackerTest2 TrackerDemo;
		public Test TestScript;

		public override string Commands
		{
			get { return "target X Y Z, shake, aspect A, mode AllEdges|RightOnly|TopOnly, tracked X Y Z, destroy (the tracked target), click BUTTON (e.g. delete)"; }
		}

		public override void Build(string[] args)
		{
			Target = new GameObject("target").transform;

			// Built inactive so the inspector values are in place before Awake and OnEnable, as a
			// loaded scene has them.
			var camGo = new GameObject("Main Camera");
			camGo.SetActive(false);
			camGo.tag = "MainCamera";
			// y of -5 puts the camera below the target's start before TargetCamera moves it.
			camGo.transform.localPosition = new Vector3(0, -5, -20);
			Cam = camGo.AddComponent<Camera>();
			Cam.aspect = 16f / 9f;
			Sized = camGo.AddComponent<HorizontalSizedCamera>();
			Sized.size = 10;
			Sized.fieldOfView = 90;
			Follow = camGo.AddComponent<TargetCamera>();
			Follow.target = Target;
			Follow.speedRate = arg(args, 0, 0.1f);
			Follow.rotRate = arg(args, 1, 0.1f);
			// Follow limits are given as a rectangle from (-10, -8) to (40, 8).
			Follow.bottomLeft = new Vector2(-10, -8);
			Follow.topRight = new Vector2(40, 8);
			camGo.SetActive(true);

			Tracked = new GameObject("tracked").transform;
			Tracked.position = new Vector3(60, 20, 0);
			// The tracked object starts at (60, 20), so with the camera near the origin it begins
			// off screen.
			Tracker = OutScreenTracker.construct(Tracked, new Vector2(0.5f, 0.5f));

			var capsule = new GameObject("Capsule");
			// Registered before TrackerTest2 exists, so the capsule path already resolves when
			// that component wakes.
			Resources.Register("Prefabs/Test/Capsule", capsule);
			TrackerDemo = new GameObject("tracker test").AddComponent<TrackerTest2>();

			new GameObject("fps").AddComponent<FPSDisplayer>();
			new GameObject("test1").AddComponent<Test1>();
			new GameObject("sprite sheet manager").AddComponent<SpriteSheetManager>();
			new GameObject("test2").AddComponent<Test2>();

			var testGo = new GameObject("test");
			testGo.transform.position = new Vector3(3, 2, 0);
			TestScript = testGo.AddComponent<Test>();
			var coordinates = new ToomBoomToUnity.Coordinates { position = new Vector3(1, 2, 0), scale = Vector2.one, rotation = 90 };
			// The field `c` is non-public, so reflection writes it, as a loaded scene would fill
			// it.
			typeof(Test).GetField("c", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TestScript, coordinates);
		}

		public override bool Command(string[] words)
		{
			switch (words[0]) {
			case "target":
				// A fresh JumpTo is fired for each command; it moves the target over 1 s of
				// frames.
				new JumpTo(1f, Target, new Vector3(num(words[1]), num(words[2]), num(words[3]))).fire();
				break;
			case "shake":
				Follow.shake();
				break;
			case "aspect":
				Cam.aspect = num(words[1]);
				break;
			case "mode":
				// An unknown mode name makes Enum.Parse throw ArgumentException, and a missing
				// word throws IndexOutOfRangeException; the host prints both as bad arguments.
				Tracker.mode = (OutScreenTracker.Mode)Enum.Parse(typeof(OutScreenTracker.Mode), words[1]);
				break;
			case "tracked":
				Tracked.position = new Vector3(num(words[1]), num(words[2]), num(words[3]));
				break;
			case "destroy":
				UnityEngine.Object.Destroy(Tracked.gameObject);
				break;
			case "click":
				GUI.Click(words[1]);
				break;
			default:
				return false;
			}
			Console.WriteLine("ok; run frames to see it");
			return true;
		}

		public override void AfterFrames(int frames)
		{
			Transform ct = Cam.transform;
			// Width between the left and right viewport edges at mid height, 20 units in front of
			// the camera. With a 90-degree horizontal view this is 2·20·tan 45° = 40.
			Vector3 edge = Cam.ViewportToWorldPoint(new Vector3(1, 0.5f, 20)) - Cam.ViewportToWorldPoint(new Vector3(0, 0.5f, 20));
			Console.WriteLine("t=" + Time.time.ToString("F3") + " target " + Target.position.ToString("F2") + " camera at "
				+ ct.position.ToString("F2") + " rotation " + ct.eulerAngles.ToString("F1"));
			Console.WriteLine("  aspect " + Cam.aspect.ToString("F3") + " orthographicSize " + Cam.orthographicSize.ToString("F3")
				+ " fieldOfView " + Cam.fieldOfView.ToString("F2") + " visible width at 20: " + edge.magnitude.ToString("F2"));
			Console.WriteLine("  " + describe("tracker", Tracker));
			// A destroyed TrackerDemo tests false, and describe then prints "gone".
			Console.WriteLine("  " + describe("TrackerTest2's tracker", TrackerDemo ? TrackerDemo.transform.parent.GetComponent<OutScreenTracker>() : null));
			// Column 3 of a transform matrix holds its translation; columns 0 and 1 are its x and
			// y axes.
			Console.WriteLine("  test object at " + TestScript.transform.position.ToString("F2") + ", m translation "
				+ ((Vector3)TestScript.m.GetColumn(3)).ToString("F2") + ", mc columns " + ((Vector3)TestScript.mc.GetColumn(0)).ToString("F2")
				+ " " + ((Vector3)TestScript.mc.GetColumn(1)).ToString("F2") + " " + ((Vector3)TestScript.mc.GetColumn(3)).ToString("F2"));
			// Newlines become " | " so each GUI entry prints on one line.
			foreach (var shown in GUI.Shown) Console.WriteLine("  GUI " + shown.Key + ": " + shown.Value.Replace("\n", " | "));
		}

		private static string describe(string name, OutScreenTracker t)
		{
			if (!t) return name + ": gone";
			// A positive x scale counts as shown. The layer size comes from the tracker's parent
			// Layer.
			Vector2 layer = t.tr.parent.GetComponent<Layer>().size;
			return name + ": " + (t.tr.localScale.x > 0 ? "shows" : "hidden") + " (scale " + t.tr.localScale.x.ToString("F2") + ") at "
				+ ((Vector2)t.tr.localPosition).ToString("F2") + " on a layer of " + layer.ToString("F2") + ", mode " + t.mode
				+ ", distance " + t.distance.ToString("F2");
		}

		private static float num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		/// <summary>
		/// An argument that is not a number throws FormatException before any object is built.
		/// </summary>
		private static float arg(string[] args, int i, float def) { return args.Length > i ? num(args[i]) : def; }
	}
}
