/*
 * Builds a physical rope from anchor points through MGRope's own setup, prints its pieces, joints
 * and skin mesh, and hangs a character with a trigger box and an MGRopeClimber on its middle
 * piece. Rope types are created on an inactive object, configured, then activated, so their Awake
 * sees the final anchors, mode and resource id. Before that, rope data with one entry is
 * registered in Resources under the path the ropes read. Commands send trigger messages and step
 * frames by hand; they set the climber's input, change the rope's look, hinge an end to a new
 * body, lay a river over the same anchors or add an engine. AfterFrames reads back the climber,
 * the river and the engine, the engine through a private method by reflection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	/// <summary>Builds a rope over the anchors given, as the rope editor would (through MGRope's setters), hangs a
	/// climbing character on one of its pieces, and on command changes its look, fixes an end to a body, builds the same
	/// anchors as a river or adds a winch.
	/// Triggers are sent here as Box2D would send them.</summary>
	[Scene("rope", "rope [x,y x,y ...] (rope anchors, default 0,0 0,-2 1,-3)")]
	public class RopeScene : Scene
	{
		public Vector2[] Anchors = { new Vector2(0, 0), new Vector2(0, -2), new Vector2(1, -3) };
		public MGRope Rope;
		public MGRopeClimber Climber;
		public BoxCollider2D CharacterBox;
		public MGRiver River;
		public Rigidbody2D Floating;
		public MGRopeEngine Engine;

		public override string Commands
		{
			get { return "input -1|0|1, touch [piece], look [width] [textureScale] [pieceMass] [colliderWidth], fix start|end <x> <y>, river [flowSpeed=2] [flowPower=3] [piece], engine [limitForce=0] [maxPiece=5]"; }
		}

		public override void Build(string[] args)
		{
			// Two or more x,y words replace the anchors; a single word keeps the defaults.
			if (args.Length >= 2) Anchors = args.Select(parse).ToArray();
			MGRopeData data = MGRopeData.construct();
			// One rope info, so the resource id 0 that build sets refers to it.
			data.ropeInfos.addElement(new MGRopeData.RopeInfo { name = "rope", sharedMaterial = new Material(Shader.Find("Rope")) });
			Resources.Register(MGRopeData.RESOURCE_PATH, data);

			Rope = build<MGRope>("rope", MGRope.Mode.HasPhysics, true);
			print(Rope);

			var character = new GameObject("character");
			var rb = character.AddComponent<Rigidbody2D>();
			CharacterBox = character.AddComponent<BoxCollider2D>();
			CharacterBox.size = new Vector2(0.5f, 0.8f);
			// A trigger box, so that a piece can receive it in OnTriggerStay2D as Box2D would send
			// it.
			CharacterBox.isTrigger = true;
			Climber = character.AddComponent<MGRopeClimber>();
			Climber.rb = rb;
			// One frame first, so that the rope and climber have started before the first touch.
			Player.Step(Program.FrameTime);
			// The middle piece by integer division: 7 pieces gives piece 3.
			Touch(Rope.pieces.Length / 2);
		}

		/// <summary>Makes a rope of type T as the editor would: the object is built inactive through the setters,
		/// then the scene starts and its Awake runs over the finished pieces.</summary>
		private T build<T>(string name, MGRope.Mode mode, bool walkable) where T : MGRope
		{
			var go = new GameObject(name);
			// Inactive until every field below is set, so that Awake runs once, over the finished
			// configuration.
			go.SetActive(false);
			T rope = go.AddComponent<T>();
			rope.tr = go.transform;
			rope.startingPoints = Anchors;
			rope.walkable = walkable;
			// Index 0 is the single rope info registered in Build.
			rope.RopeResourceID = 0;
			rope.mode = mode;
			go.SetActive(true);
			return rope;
		}

		private static void print(MGRope rope)
		{
			Console.WriteLine(rope.name + ": " + rope.pieces.Length + " pieces, mode " + rope.mode + ", piece length " + rope.PieceLength);
			for (int i = 0; i < rope.pieces.Length; i++) {
				MGRope.Piece p = rope.pieces[i];
				// Position and rotation are in world space.
				string line = "  piece " + i + ": at " + ((Vector2)p.tr.position).ToString("F2") + " rotation " + p.tr.eulerAngles.z.ToString("F1") + " height " + p.height.ToString("F3");
				if (p.box) line += ", box center " + p.box.center.ToString("F2") + " size " + p.box.size.ToString("F2") + (p.box.isTrigger ? " trigger" : "");
				if (p.rb) line += ", body mass " + p.rb.mass + " drag " + p.rb.drag;
				HingeJoint2D hinge = p.tr.GetComponent<HingeJoint2D>();
				// The hinge's partner is the piece whose body it connects to, or -1 when it
				// connects to none of them.
				if (hinge) line += ", hinge to piece " + Array.FindIndex(rope.pieces, q => q.rb == hinge.connectedBody) + " at " + hinge.connectedAnchor.ToString("F2");
				Console.WriteLine(line);
			}
			// The skinned mesh is read from piece 0.
			var skin = rope.pieces[0].tr.GetComponent<SkinnedMeshRenderer>();
			Mesh mesh = skin.sharedMesh;
			// m13 is the translation y of each bind-pose matrix.
			Console.WriteLine("  skin on piece 0: " + mesh.vertexCount + " vertices, " + skin.bones.Length + " bones, " + mesh.triangles.Length / 3
				+ " triangles, quality " + skin.quality + ", bind pose y offsets " + string.Join(" ", mesh.bindposes.Select(m => m.m13.ToString("F2"))));
			// The distinct vertex x values show the skin's spread across the rope; the first and
			// last uv show the texture range it covers.
			Console.WriteLine("  skin vertex x " + string.Join(" ", mesh.vertices.Select(p => p.x.ToString("F3")).Distinct()) + ", uv " + mesh.uv[0].ToString("F3") + " to " + mesh.uv[mesh.uv.Length - 1].ToString("F3"));
		}

		/// <summary>Puts the character's hand on the middle of a piece and sends the piece's trigger stay.</summary>
		public void Touch(int index)
		{
			MGRope.Piece p = Rope.pieces[index];
			// Half the piece's height along its up direction: a height of 0.5 puts the hand 0.25
			// up the piece.
			Vector3 hand = p.tr.position + p.tr.up * (p.height / 2);
			// The box is 0.8 high, so centring it 0.4 below the hand puts its top edge at the
			// hand.
			CharacterBox.transform.position = hand - new Vector3(0, 0.4f);
			Console.WriteLine("character touches piece " + index);
			// DontRequireReceiver keeps the send from raising an error when the piece has no
			// handler.
			p.tr.gameObject.SendMessage("OnTriggerStay2D", CharacterBox, SendMessageOptions.DontRequireReceiver);
			AfterFrames(0);
		}

		/// <summary>Puts a body at the point given and hinges the rope's start or end to it where that end lies, with its cap.</summary>
		public HingeJoint2D Fix(bool start, Vector2 at)
		{
			var body = new GameObject("body").AddComponent<Rigidbody2D>();
			body.transform.position = at;
			int index = start ? 0 : Rope.pieces.Length - 1;
			// The anchor is in the body's local space, taken from the rope end's current world
			// position, so the hinge holds the end where it lies.
			Vector2 anchor = body.transform.InverseTransformPoint(start ? Rope.getStartRealPos() : Rope.getEndRealPos());
			if (start) Rope.addHingeToStart(body.transform, body, anchor);
			else Rope.addHingeToEnd(body.transform, body, anchor);
			// The hinge just added is taken to be the last one on the piece.
			HingeJoint2D hinge = Rope.pieces[index].tr.GetComponents<HingeJoint2D>().Last();
			Console.WriteLine("piece " + index + " hinged at " + hinge.anchor.ToString("F2") + " to " + hinge.connectedBody.name + " at " + at.ToString("F2") + ", connected anchor " + hinge.connectedAnchor.ToString("F2"));
			// The cap's mesh is looked up under the new body.
			var cap = body.GetComponentInChildren<MeshFilter>();
			Console.WriteLine("  cap at " + ((Vector2)cap.transform.position).ToString("F2") + " up " + ((Vector2)cap.transform.up).ToString("F2") + ", vertices " + string.Join(" ", cap.sharedMesh.vertices.Select(p => ((Vector2)p).ToString("F3")))
				+ ", uv " + string.Join(" ", cap.sharedMesh.uv.Select(p => p.ToString("F2"))));
			return hinge;
		}

		/// <summary>Builds the anchors again as a river and sends one piece's trigger stay for a floating body.</summary>
		public void BuildRiver(float flowSpeed, float flowPower, int index)
		{
			// The same anchors, but with trigger colliders only and not walkable.
			River = build<MGRiver>("river", MGRope.Mode.OnlyTriggerColliders, false);
			River.flowSpeed = flowSpeed;
			River.flowPower = flowPower;
			// The flow values are set after activation; the frame step follows them.
			Player.Step(Program.FrameTime);
			print(River);
			MGRope.Piece p = River.pieces[index];
			var go = new GameObject("floating");
			// The floating body is placed at the middle of the piece, as the hand is in Touch.
			go.transform.position = p.tr.position + p.tr.up * (p.height / 2);
			Floating = go.AddComponent<Rigidbody2D>();
			var box = go.AddComponent<BoxCollider2D>();
			p.tr.gameObject.SendMessage("OnTriggerStay2D", box, SendMessageOptions.DontRequireReceiver);
			// The flow direction is the piece's down vector. totalForce is read right after the
			// message, with no frame stepped in between.
			Console.WriteLine("river piece " + index + " flows along " + ((Vector2)(-p.tr.up)).ToString("F2") + ", it pushes the floating body with " + Floating.totalForce.ToString("F2"));
		}

		public void AddEngine(float limitForce, int maxPiece)
		{
			var go = new GameObject("engine");
			// The engine starts at the rope's start point.
			go.transform.position = Rope.getStartRealPos();
			Engine = go.AddComponent<MGRopeEngine>();
			Engine.rope = Rope;
			Engine.limitForce = limitForce;
			// Capped at the piece count: 5 on a 3-piece rope gives 3.
			Engine.maxPiece = Math.Min(maxPiece, Rope.pieces.Length);
			Player.Step(Program.FrameTime);
		}

		public override bool Command(string[] words)
		{
			// Commands that print for themselves return at once; the others print through
			// AfterFrames(0).
			switch (words[0]) {
				case "input":
					// Takes -1, 0 or 1, as the command text lists.
					Climber.input = int.Parse(words[1]);
					break;
				case "touch":
					Touch(words.Length > 1 ? int.Parse(words[1]) : Rope.pieces.Length / 2);
					return true;
				case "look":
					// Each value is optional, and a missing one keeps the rope's current value.
					Rope.Width = arg(words, 1, Rope.Width);
					Rope.TextureScale = arg(words, 2, Rope.TextureScale);
					Rope.PieceMass = arg(words, 3, Rope.PieceMass);
					Rope.ColliderWidth = arg(words, 4, Rope.ColliderWidth);
					print(Rope);
					return true;
				case "fix":
					// Any word other than "start" fixes the end; missing coordinates default to 0.
					Fix(words[1] == "start", new Vector2(arg(words, 2, 0f), arg(words, 3, 0f)));
					return true;
				case "river":
					// The piece index is parsed as a float and truncated.
					BuildRiver(arg(words, 1, 2f), arg(words, 2, 3f), (int)arg(words, 3, Rope.pieces.Length / 2));
					break;
				case "engine":
					AddEngine(arg(words, 1, 0f), (int)arg(words, 2, 5f));
					break;
				default:
					return false;
			}
			AfterFrames(0);
			return true;
		}

		public override void AfterFrames(int frames)
		{
			var motor = Climber.HandTr.GetComponent<SliderJoint2D>().motor;
			Console.WriteLine("t=" + Time.time.ToString("F3") + " climber: " + (Climber.climbing ? "climbing piece " + Climber.CurrentPieceIndex : "not climbing")
				+ ", input " + Climber.input + ", motor speed " + motor.motorSpeed);
			if (River != null) Console.WriteLine("  river texture offset " + River.pieces[0].tr.GetComponent<SkinnedMeshRenderer>().sharedMaterial.mainTextureOffset.ToString("F3") + ", flow speed " + River.flowSpeed);
			if (Engine == null) return;
			var spring = Engine.GetComponent<SpringJoint2D>();
			// getPosition is private, hence reflection. Its result is printed as a position in
			// pieces.
			object position = typeof(MGRopeEngine).GetMethod("getPosition", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Engine, null);
			// A piece counts as switched off when its body is not simulated.
			Console.WriteLine("  engine at " + ((float)position).ToString("F3") + " pieces, spring to piece " + Array.FindIndex(Rope.pieces, q => q.rb == spring.connectedBody)
				+ " anchor " + spring.anchor.ToString("F2") + " frequency " + spring.frequency.ToString("F2") + ", switched off: "
				+ string.Join(" ", Enumerable.Range(0, Rope.pieces.Length).Where(i => !Rope.pieces[i].rb.simulated)));
		}

		private static float arg(string[] words, int i, float def)
		{
			// Invariant culture, so decimals use a point under any locale.
			return words.Length > i ? float.Parse(words[i], CultureInfo.InvariantCulture) : def;
		}

		private static Vector2 parse(string xy)
		{
			// Expects "x,y" with no spaces; a word without a comma fails at p[1].
			string[] p = xy.Split(',');
			return new Vector2(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
		}
	}
}
