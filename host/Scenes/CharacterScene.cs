using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
	/// <summary>A floor box, a character body with feet, a ground-state accumulator, tilt/key push, a lift force and
	/// the skeleton controller; a held object (Button4 + HoldableObject, its box stretched by BoxColliderExtender);
	/// and a walker: a ToonBoomCharacterController over an animation imported as the toonboom scene does. The
	/// stand-ins have no contact solver to hold bodies on the floor, so the world has no gravity; the lift pushes
	/// the body up and its feet pull it back. Box2D's part is played here: after each physics step both bodies get
	/// OnCollisionStay2D with the contact normal set by `contact` (the floor's top, (0, 1), to start with). `tilt x`
	/// sets the device acceleration to (x, -1, 0); the mouse is in screen pixels (1280x720).</summary>
	[Scene("character", "character <export.xml> <atlas.plist> [lift=2]")]
	public class CharacterScene : Scene
	{
		public BoxCollider2D Floor;
		public Rigidbody2D Body;
		public MGFeet Feet;
		public IsOnGroundCalculater Ground = new IsOnGroundCalculater();
		public MBCharacterController2D Owner;
		public Button4 Button;
		public HoldableObject Held;
		public BoxCollider HeldBox;
		public ToonBoomAnimation Anim;
		public ToonBoomCharacterController Walker;
		public Vector2? Contact = new Vector2(0, 1);

		public override string Commands
		{
			get { return "key a|d|off, tilt <x>, mouse <x> <y> down|up (screen pixels), walk <speed> (0 stops), contact <normal x> <normal y>|off"; }
		}

		public override void Build(string[] args)
		{
			SpriteSheet sheet = SpritesScene.BuildSheet(args[1]);
			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.transform.position = new Vector3(0, 0, -10);
			Physics2D.gravity = Vector2.zero;

			Floor = new GameObject("floor").AddComponent<BoxCollider2D>();
			Floor.transform.position = new Vector3(0, -1);
			Floor.size = new Vector2(10, 1);

			Body = body("body", 2, 2);
			Feet = Body.gameObject.AddComponent<MGFeet>();
			Feet.rb = Body;
			Feet.tr = Body.transform;
			Feet.maxVelocity = 2;
			Feet.feetPosition = new Vector2(0, -0.5f);
			Feet.checkDistance = 0.5f;
			Feet.minGroundNormalY = 0.7f;
			Feet.layerMask = 1;
			MGTiltToGravity.construct(Body, 30, 5, 2);
			Body.gameObject.AddComponent<ConstantForce2D>().force = new Vector3(0, args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 2);
			Owner = Body.gameObject.AddComponent<MBCharacterController2D>();
			Owner.feetPos = new Vector2(0, -0.5f);
			Owner.feetRadius = 0.5f;
			Owner.walkableLayerMask = 1;
			Body.gameObject.AddComponent<FixedUpdateNotifier>().onFixedUpdate = () => { Feet.fixedUpdate(); Ground.fixedUpdate(); };

			var held = new GameObject("held");
			held.transform.position = new Vector3(0, 2);
			Button = held.AddComponent<Button4>();
			Button.bounds = new Rect(-0.5f, -0.5f, 1, 1);
			Held = held.AddComponent<HoldableObject>();
			Held.obj = Button;
			var rb = held.AddComponent<Rigidbody>();
			rb.useGravity = false;
			HeldBox = held.AddComponent<BoxCollider>();
			HeldBox.size = new Vector3(0.1f, 0.1f, 0.1f);
			BoxColliderExtender.construct(rb, HeldBox, 1);

			int id = ToonBoomScene.Import(Path.GetFileNameWithoutExtension(args[0]), File.ReadAllText(args[0]), sheet.Index);
			Rigidbody2D walker = body("walker", -2, 9);
			Walker = walker.gameObject.AddComponent<ToonBoomCharacterController>();
			var animObject = new GameObject("walker animation");
			animObject.transform.parent = walker.transform;
			Anim = animObject.AddComponent<ToonBoomAnimation>();
			Anim.animID = id;
			int last = Anim.animInfo.frameCount - 1;
			clip("walk", 0, last);
			clip("walk start", 0, last / 2);
			clip("jump start", last / 2, last);
			clip("idle", 1, last);
			clip("idle 2", 0, last - 1);
			Walker.anim = Anim;
			Walker.tr = walker.transform;
			Walker.rb = walker;
			Walker.col = walker.GetComponent<BoxCollider2D>();
			Walker.walkAnims = new[] { state(0, 1) };
			Walker.walkStartAnim = state(1, 0.5f);
			Walker.jumpStartAnim = state(2, 1);
			Walker.idleAnims = new[] { state(3, 0.5f), state(4, 1) };
			Walker.walkForcePoint = new Vector2(0.6f, -0.5f);
			Walker.minGroundNormalY = 0.7f;
			Walker.power = 25;
			Walker.returnIfEmpty = true;
			Walker.setCenterOfMass = true;
			Walker.centerOfMass = new Vector2(0, -0.5f);

			Player.PhysicsStep += sendContacts;
			Player.ResetHooks += detach;
			for (int i = 0; i < Anim.StateCount; i++) Console.WriteLine("clip " + i + ": " + describe(Anim[i]));
			Console.WriteLine("held object on screen at " + v((Vector2)Camera.main.WorldToScreenPoint(held.transform.position)));
			AfterFrames(0);
		}

		/// <summary>A unit box body standing on the floor. The feet look for the floor's layer (0) only; the body is
		/// on "Ignore Raycast" (2), which the walker's ledge ray (default mask) passes.</summary>
		private static Rigidbody2D body(string name, float x, int layer)
		{
			var go = new GameObject(name);
			go.layer = layer;
			go.AddComponent<BoxCollider2D>();
			Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
			rb.drag = 1;
			rb.position = new Vector2(x, 0);
			return rb;
		}

		private void clip(string name, int start, int end)
		{
			Anim.addState(new ToonBoomAnimation.State { name = name, startFrame = start, endFrame = end, speed = 1, mode = ToonBoomAnimation.Mode.Once });
		}

		private static ToonBoomCharacterController.AnimState state(int index, float speed)
		{
			return new ToonBoomCharacterController.AnimState { index = index, speed = speed };
		}

		/// <summary>Box2D's stay message for each body touching the floor along the set normal, at the body box's edge;
		/// the body's owner hands it on to its ground-state accumulator.</summary>
		private void sendContacts(float dt)
		{
			if (Contact == null) return;
			foreach (Rigidbody2D rb in new[] { Body, Walker.rb }) {
				Vector2 n = Contact.Value;
				Vector2 edge = Vector2.Scale(n, rb.GetComponent<BoxCollider2D>().size * 0.5f);
				var collision = new Collision2D(new ContactPoint2D(rb.position - edge, n, Floor));
				rb.SendMessage("OnCollisionStay2D", collision);
				if (rb == Body) Ground.onCollisionStay2D(collision, Body.transform.up);
			}
		}

		private void detach()
		{
			Player.PhysicsStep -= sendContacts;
			Player.ResetHooks -= detach;
		}

		public override bool Command(string[] words)
		{
			switch (words[0]) {
			case "key":
				Input.SetKey(KeyCode.A, words[1] == "a");
				Input.SetKey(KeyCode.D, words[1] == "d");
				break;
			case "tilt":
				Input.SetAcceleration(new Vector3(num(words[1]), -1, 0));
				break;
			case "mouse":
				Input.SetMouse(new Vector3(num(words[1]), num(words[2])), words[3] == "down");
				break;
			case "walk":
				if (num(words[1]) == 0) Walker.stopWalk(); else Walker.walk(num(words[1]));
				break;
			case "contact":
				Contact = words[1] == "off" ? (Vector2?)null : new Vector2(num(words[1]), num(words[2]));
				break;
			default:
				return false;
			}
			AfterFrames(0);
			return true;
		}

		public override void AfterFrames(int frames)
		{
			Console.WriteLine("t=" + Time.time.ToString("F3") + " body at " + v(Body.position) + " velocity " + v(Body.velocity) + "; feet: "
				+ (Feet.onGround ? "on ground" : "off ground") + ", normal " + v(Feet.groundNormal) + ", walls " + Feet.touchedWalls
				+ "; ground state " + Ground.OnGround + ", normal " + v(Ground.Normal) + ", touch " + v(Ground.TouchPos)
				+ "; owner " + (Owner.isOnGround ? "on ground" : "off ground"));
			Rigidbody rb = Held.rigidbody;
			Console.WriteLine("  held object " + Button.state + " at " + v(Held.transform.position) + " velocity " + v(rb.velocity)
				+ ", box size " + v(HeldBox.size) + " center " + v(HeldBox.center));
			Console.WriteLine("  walker at " + v(Walker.rb.position) + " velocity " + v(Walker.rb.velocity) + ", scale x " + f(Walker.tr.localScale.x)
				+ ", " + (Walker.isWalking() ? "walking " + (Walker.isCurrentlyLookingRight ? "right" : "left") : "not walking")
				+ ", " + (Walker.onGround ? "on ground" : "off ground")
				+ ", plays " + describe(Anim.currentState));
		}

		/// <summary>Queued states are copies: the clip is the one with the same frames.</summary>
		private string describe(ToonBoomAnimation.State s)
		{
			if (s == null) return "no clip";
			for (int i = 0; i < Anim.StateCount; i++) {
				if (Anim[i].Equals(s)) return Anim[i].name + " (" + s.startFrame + "-" + s.endFrame + ") speed " + f(s.speed);
			}
			return s.startFrame + "-" + s.endFrame;
		}

		private static float num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
		private static string v(Vector2 p) { return "(" + f(p.x) + ", " + f(p.y) + ")"; }
		private static string v(Vector3 p) { return "(" + f(p.x) + ", " + f(p.y) + ", " + f(p.z) + ")"; }
	}
}
