using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
	/// <summary>Registers a sheet from the plist, imports the export into a TBData under Resources
	/// "ToonBoom/cash" (as the missing import tool would), adds the clip states given as
	/// `start end mode` triples, and builds the export twice at the origin: a ToonBoomAnimation
	/// (sheet path) and a TBSAnimation (simple path), each with a sound component on its events.
	/// Commands drive both alike and print each node's world transform and drawing, events, sounds
	/// and the quads the sheet drew.</summary>
	[Scene("toonboom", "toonboom <export.xml> <atlas.plist> [start end mode]...")]
	public class ToonBoomScene : Scene
	{
		public SpriteSheet Sheet;
		public ToonBoomAnimation Anim;
		public TBSAnimation Simple;
		public ToonBoomSound Sound;
		public TBSSound SimpleSound;
		public MGSData Sounds;
		/// <summary>Parts added by `attach` and `modify`, printed with the nodes.</summary>
		public List<ToonBoomSprite> Parts = new List<ToonBoomSprite>();
		public ToonBoomTest Test;

		public override string Commands
		{
			get { return "play <clip>, crossfade <clip>, pose <clip> <0..1>, event <frame> <id> (an event with its own sound), idle (idle controllers over every clip), helper <clip> <dy> (play the clip and move the sheet object by dy after 6 pre-frames), "
				+ "attach <node> <frame name> [absolute|mesh] (a sheet-path part on the node; absolute: under an absolute-position node; mesh: a mesh of that name), "
				+ "modify <node> <x> <y> [noimage] (a modify node under the node, at x y, that takes the node's image), "
				+ "test <clip> <matrices file> (ToonBoomTest2 plays the clip on both paths, ToonBoomTest reads the file)"; }
		}

		public override void Build(string[] args)
		{
			Sheet = SpritesScene.BuildSheet(args[1]);
			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.transform.position = new Vector3(0, 0, -10);
			int id = Import(Path.GetFileNameWithoutExtension(args[0]), File.ReadAllText(args[0]), Sheet.Index);

			Anim = new GameObject("sheet").AddComponent<ToonBoomAnimation>();
			Anim.animID = id;
			Simple = new GameObject("simple").AddComponent<TBSAnimation>();
			Simple.animID = id;
			for (int i = 2; i + 2 < args.Length; i += 3) {
				Anim.addState(new ToonBoomAnimation.State {
					startFrame = int.Parse(args[i]), endFrame = int.Parse(args[i + 1]), speed = 1, name = args[i + 2],
					mode = (ToonBoomAnimation.Mode)Enum.Parse(typeof(ToonBoomAnimation.Mode), args[i + 2], true) });
			}

			Sounds = ScriptableObject.CreateInstance<MGSData>();
			Sounds.clips = new AudioClip[0];
			Sound = Anim.gameObject.AddComponent<ToonBoomSound>();
			Sound.anim = Anim;
			Sound.audioSource = Anim.gameObject.AddComponent<AudioSource>();
			Sound.soundData = Sounds;
			Sound.infos = new ToonBoomSound.SoundInfo[0];
			SimpleSound = Simple.gameObject.AddComponent<TBSSound>();
			SimpleSound.anim = Simple;
			SimpleSound.audioSource = Simple.gameObject.AddComponent<AudioSource>();
			SimpleSound.soundData = Sounds;
			SimpleSound.infos = new ToonBoomSound.SoundInfo[0];
			Anim.onAnimEvent += e => Console.WriteLine("event " + e + " (sheet path)");
			Simple.onAnimEvent += e => Console.WriteLine("event " + e + " (simple path)");

			TBData.AnimationInfo info = Anim.animInfo;
			Console.WriteLine("imported '" + info.name + "': " + info.frameCount + " frames, " + info.nodes.Length + " nodes");
			for (int i = 0; i < info.nodes.Length; i++) {
				TBData.NodeData n = info.nodes[i];
				string line = "node " + i + " " + n.name + ": parent " + n.parent + ", children " + n.childCount;
				if (n.drawable) {
					line += ", key frames";
					foreach (var k in n.keyFrames) line += " " + k.frame + ":" + drawing(n, k.index);
					line += ", pivots";
					for (int j = 0; j < n.pivots.Length; j++) line += " " + n.frameNames[j] + " " + n.pivots[j];
				}
				Console.WriteLine(line);
			}
			for (int i = 0; i < Anim.StateCount; i++) Console.WriteLine("clip " + i + ": " + describe(Anim[i]));
		}

		/// <summary>Plays the missing import tool's part: a new TBData holding the export, marked
		/// simple so that the simple path gets Unity sprites, registered under Resources
		/// "ToonBoom/cash". Returns the animation id.</summary>
		public static int Import(string name, string xml, int sheetIndex)
		{
			TBData data = TBData.construct();
			var info = new TBData.AnimationInfo(name, xml, sheetIndex);
			info.simple = true;
			int id = data.animations.addElement(info);
			Resources.Register(TBData.assetFolder + "/" + TBData.assetName, data);
			return id;
		}

		public override bool Command(string[] words)
		{
			switch (words[0]) {
			case "play":
				Anim.playAmination(int.Parse(words[1]));
				Simple.playAmination(int.Parse(words[1]));
				break;
			case "crossfade":
				Anim.crossFade(int.Parse(words[1]));
				Simple.crossFade(int.Parse(words[1]));
				break;
			case "pose":
				Anim.setPose(int.Parse(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture));
				Simple.setPose(int.Parse(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture));
				break;
			case "event":
				var e = new ToonBoomAnimation.AnimEvent { keyFrame = float.Parse(words[1], CultureInfo.InvariantCulture), eventID = int.Parse(words[2]) };
				Anim.events = Anim.events.add(e);
				Anim.sortEvents();
				Simple.events = Simple.events.add(e);
				Simple.sortEvents();
				Sounds.clips = Sounds.clips.add(AudioClip.Create("sound-" + e.eventID, 0.2f));
				var sound = new ToonBoomSound.SoundInfo { id = e.eventID, soundId = Sounds.clips.Length - 1 };
				Sound.infos = Sound.infos.add(sound);
				Sound.sortInfos();
				SimpleSound.infos = SimpleSound.infos.add(sound);
				SimpleSound.sortInfos();
				break;
			case "idle":
				Idle();
				break;
			case "helper":
				Anim.playAnimationWithCorrectionY(Anim.transform, int.Parse(words[1]), 1, 6, 6, ToonBoomAnimationHelper.Axis.Y,
					new Vector3(0, float.Parse(words[2], CultureInfo.InvariantCulture), 0));
				break;
			case "attach":
				Attach(sheetNode(words[1]), words[2], words.Length > 3 ? words[3] : "");
				break;
			case "modify":
				ToonBoomModifyNode m = ToonBoomModifyNode.replaceNode((ToonBoomNode)sheetNode(words[1]), words.Length < 5 || words[4] != "noimage");
				m.Tr.localPosition = new Vector3(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
				Parts.Add(m);
				break;
			case "test":
				ToonBoomTest2 t = Anim.gameObject.AddComponent<ToonBoomTest2>();
				t.anim = Anim;
				t.simpleAnim = Simple;
				t.index = int.Parse(words[1]);
				Test = Anim.gameObject.AddComponent<ToonBoomTest>();
				Test.animData = new TextAsset(File.ReadAllText(words[2]));
				break;
			default:
				return false;
			}
			show();
			return true;
		}

		/// <summary>The sheet-path node (or part) of that name; an unknown name is a bad argument.</summary>
		private ToonBoomSprite sheetNode(string name)
		{
			foreach (ToonBoomSprite s in Anim.allHierarchy) if (s.name == name) return s;
			throw new FormatException();
		}

		/// <summary>Adds a part under the node as code would: a ToonBoomSprite of the sheet frame, or a
		/// ToonBoomMeshSprite drawing an empty mesh of that name with the sheet's material; with
		/// `absolute` the part sits under a TBAbsolutePosNode in absolute mode.</summary>
		public void Attach(ToonBoomSprite node, string frame, string kind)
		{
			if (kind == "absolute") {
				var a = new GameObject("absolute").AddComponent<TBAbsolutePosNode>();
				a.children = new List<ToonBoomSprite>();
				a.Parent = node;
				a.AbsolutePosModeEnabled = true;
				node = a;
			}
			ToonBoomSprite part;
			if (kind == "mesh") {
				var ms = new GameObject(frame).AddComponent<ToonBoomMeshSprite>();
				ms.children = new List<ToonBoomSprite>();
				ms.mesh = new Mesh { name = frame };
				ms.material = Sheet.material;
				part = ms;
			}
			else part = ToonBoomSprite.construct(frame, Sheet.Index, Sheet.getFrame(frame));
			part.Parent = node;
			part.Tr.localPosition = Vector3.zero;
			Parts.Add(part);
		}

		/// <summary>Stops both paths and hands them to the idle controllers, whose idle group holds
		/// every clip: a ToonBoomAnimationController picks at random on the sheet path, a
		/// TBAnimationController by weight (clip i weighs i+1) on the simple path, each time the
		/// clip playing ends.</summary>
		public void Idle()
		{
			var states = new ToonBoomCharacterController.AnimState[Anim.StateCount];
			var weighted = new TBAnimationController.AnimState[Anim.StateCount];
			float total = 0;
			for (int i = 0; i < states.Length; i++) {
				states[i] = new ToonBoomCharacterController.AnimState { index = i, speed = 1 };
				total += i + 1;
				weighted[i] = new TBAnimationController.AnimState(total) { index = i, speed = 1 };
			}
			var c = Anim.gameObject.AddComponent<ToonBoomAnimationController>();
			c.anim = Anim;
			c.stateGroups = new[] { new ToonBoomAnimationController.AnimStateList { states = states, name = "idle" } };
			var w = Simple.gameObject.AddComponent<TBAnimationController>();
			w.anim = Simple;
			w.stateGroups = new[] { new TBAnimationController.AnimStateList { states = weighted, name = "idle", playMode = TBAnimationController.PlayMode.WeightedOnce } };
			Anim.clearQueue();
			Simple.clearQueue();
		}

		public override void AfterFrames(int frames)
		{
			show();
			SpritesScene.DrawPrinter.Print(Sheet);
		}

		private void show()
		{
			Console.WriteLine("t=" + Time.time.ToString("F3") + " sheet path (object at y " + f(Anim.transform.localPosition.y) + "): "
				+ describe(Anim.currentState) + " time " + f(Anim.getTime())
				+ "; simple path: " + describe(Simple.currentState));
			foreach (ToonBoomSprite s in Anim.allHierarchy) {
				ToonBoomNode n = s as ToonBoomNode;
				if (n != null && n.nodeId >= 0)
					node("sheet ", n.name, n.CurrentMatrix, n.nodeData, n.nodeData.drawable ? Array.IndexOf(n.nodeData.frames, n.Frame) : 0);
			}
			foreach (TBSNode n in Simple.GetComponentsInChildren<TBSNode>()) {
				if (n.nodeId >= 0)
					node("simple", n.name, n.tr.localToWorldMatrix, n.nodeData, n.sprite ? Array.IndexOf(n.nodeData.unitySprites, n.sprite.sprite) : 0);
			}
			foreach (ToonBoomSprite p in Parts) Console.WriteLine("  part " + p.name + " on " + p.Parent.name + " at " + place(p.CurrentMatrix));
			foreach (Graphics.DrawCall d in Graphics.drawn)
				if (d.mesh != Sheet.mesh) Console.WriteLine("  mesh " + d.mesh.name + " drawn at " + place(d.matrix));
			if (Test != null && Test.matrices != null) {
				Console.WriteLine("ToonBoomTest read " + Test.matrices.Count + " matrices (rows):");
				foreach (Matrix4x4 m in Test.matrices) {
					string line = " ";
					for (int i = 0; i < 16; i++) line += (i % 4 == 0 ? " |" : "") + " " + f(m[i / 4, i % 4]);
					Console.WriteLine(line);
				}
				Test = null;
			}
		}

		private static void node(string path, string name, Matrix4x4 m, TBData.NodeData nd, int drawingIndex)
		{
			Console.WriteLine("  " + path + " " + name + " at " + place(m) + (nd.drawable ? " drawing " + drawing(nd, drawingIndex) : ""));
		}

		private static string place(Matrix4x4 m)
		{
			return "(" + f(m.m03) + ", " + f(m.m13) + ", " + f(m.m23) + ") angle " + f(Mathf.Atan2(m.m10, m.m00) * Mathf.Rad2Deg)
				+ " scale (" + f(new Vector2(m.m00, m.m10).magnitude) + ", " + f(new Vector2(m.m01, m.m11).magnitude) + ")";
		}

		/// <summary>Index 0 of a node's drawings is "no drawing".</summary>
		private static string drawing(TBData.NodeData nd, int index)
		{
			return index <= 0 ? "none" : nd.frameNames[index - 1];
		}

		private static string describe(ToonBoomAnimation.State s)
		{
			return s == null ? "no clip" : s.mode + " " + s.startFrame + "-" + s.endFrame + " speed " + f(s.speed);
		}

	}
}
