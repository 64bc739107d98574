/*
 * Exercises a 2D character rig: feet that raycast for the floor, a ground-state calculator, tilt
 * and key input, a mouse-held object that can be thrown, a walker with animation clips, and small
 * helpers for angle correction, lengthening and trigger notices. scene builds from an exported
 * animation XML and an atlas; run splits one command on spaces for Program.Execute. The contact
 * command sets the contact normal the scene reports, or removes it with off.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The character scene: floor top at y -0.5 from x -5 to 5; the body (unit box) at x 2 with feet, a
	/// lift of 2 and tilt push up to 2 units/s; the walker at x -2 with power 25; the held object at (0, 2).</summary>
	public class CharacterTests : EngineTest
	{
		/// <summary>
		/// Each test gets a fresh scene from the same two data files.
		/// </summary>
		static CharacterScene scene()
		{
			var s = new CharacterScene();
			s.Build(new[] { DataFile("toonboom/export.xml"), DataFile("toonboom/atlas.plist") });
			return s;
		}

		static void run(CharacterScene s, string command) { Program.Execute(s, command.Split(' ')); }

		[Fact]
		public void FeetFindTheFloorByRaycastAndHoldTheLiftedBodyDown()
		{
			CharacterScene s = scene();
			Frames(60);
			Assert.True(s.Feet.onGround);
			Assert.Equal(new Vector2(0, 1), s.Feet.groundNormal);
			// The lift of 2 does not carry the body away: the feet hold it between y 0.1 and 0.2.
			Assert.InRange(s.Body.position.y, 0.1f, 0.2f);
			Assert.True(s.Owner.isOnGround);
			// With contacts off and the body moved to x 6, past the floor's end at 5, the raycast
			// finds nothing, so both feet and owner report being off the ground.
			run(s, "contact off");
			s.Body.position = new Vector2(6, 0.1f);
			Frames(3);
			Assert.False(s.Feet.onGround);
			Assert.False(s.Owner.isOnGround);
		}

		[Fact]
		public void GroundStateAndWallsFollowTheContacts()
		{
			CharacterScene s = scene();
			// A normal of (-1,0) points left, so the touched wall is on the right and the body
			// counts as BottomOnAir.
			run(s, "contact -1 0");
			Frames(3);
			Assert.Equal(IsOnGroundCalculater.State.BottomOnAir, s.Ground.OnGround);
			Assert.Equal(MGFeet.TouchedWalls.Right, s.Feet.touchedWalls);
			// (0.6,0.8) is tilted about 37° from straight up, still steep enough to count as
			// ground, with no wall.
			run(s, "contact 0.6 0.8");
			Frames(3);
			Assert.Equal(IsOnGroundCalculater.State.OnGround, s.Ground.OnGround);
			Assert.Equal(new Vector2(0.6f, 0.8f), s.Ground.Normal);
			Assert.Equal(MGFeet.TouchedWalls.None, s.Feet.touchedWalls);
			// banGround forces GroundBan at once; with contacts off, nine frames later the 0.1 s
			// ban has ended and the state is OnAir.
			s.Ground.banGround(0.1f);
			Assert.Equal(IsOnGroundCalculater.State.GroundBan, s.Ground.OnGround);
			run(s, "contact off");
			Frames(9);
			Assert.Equal(IsOnGroundCalculater.State.OnAir, s.Ground.OnGround);
		}

		[Fact]
		public void TiltPushesSidewaysUpToTheSpeedLimitAndKeysActInTheDeadZone()
		{
			CharacterScene s = scene();
			// Tilt 0.5 pushes up to the 2 units/s cap, with a band up to 2.2 for overshoot; tilt
			// 0.2 lies in the dead zone, so the a key drives the body left.
			run(s, "tilt 0.5");
			Frames(90);
			Assert.InRange(s.Body.velocity.x, 1.9f, 2.2f);
			run(s, "tilt 0.2");
			run(s, "key a");
			Frames(60);
			Assert.True(s.Body.velocity.x < -1);
		}

		[Fact]
		public void HeldObjectFollowsTheMouseAndIsThrownOnRelease()
		{
			CharacterScene s = scene();
			Vector3 p = Camera.main.WorldToScreenPoint(s.Held.transform.position);
			// The press lands on the held object's own screen point, so the button counts as
			// pressed.
			run(s, "mouse " + p.x + " " + p.y + " down");
			Frames(1);
			Assert.Equal(ButtonState.pressed, s.Button.state);
			Vector3 from = s.Held.transform.position;
			// Dragging 60 px right puts the object at that screen point unprojected at depth 10.
			run(s, "mouse " + (p.x + 60) + " " + p.y + " down");
			Frames(1);
			Vector3 to = Camera.main.ScreenToWorldPoint(new Vector3(p.x + 60, p.y, 10));
			Assert.True((s.Held.transform.position - to).magnitude < 1e-4f);
			run(s, "mouse " + (p.x + 60) + " " + p.y + " up");
			Frames(1);
			// The throw velocity is 3 times the distance moved in the last dragged frame.
			Assert.Equal(3 * (to.x - from.x), s.Held.rigidbody.velocity.x, 3);
			Frames(5);
			Assert.True(s.HeldBox.size.x > 0.1f && s.HeldBox.center.x > 0);
		}

		[Fact]
		public void StillClickDoesNotThrowTheHeldObject()
		{
			CharacterScene s = scene();
			// Press and release at one point give no movement, hence no throw velocity.
			run(s, "mouse 640 485 down");
			Frames(1);
			run(s, "mouse 640 485 up");
			Frames(1);
			Assert.Equal(Vector3.zero, s.Held.rigidbody.velocity);
		}

		[Fact]
		public void CorrectionTurnsTheShortWayToTheTarget()
		{
			var rb = new GameObject("b").AddComponent<Rigidbody2D>();
			rb.rotation = 170;
			// 170 - (-170) = 340° wraps to -20°, which is returned, while the added torque turns
			// the body positive, the short way through 180.
			Assert.Equal(-20 * Mathf.Deg2Rad, rb.addCorrectAngleTorque(10, -170 * Mathf.Deg2Rad), 4);
			Frames(2);
			Assert.True(rb.angularVelocity > 0);
			rb.rotation = 30;
			// correctAngle takes 0.1 rad ≈ 5.73° off the rotation: 30 becomes about 24.27.
			rb.correctAngle(0.1f);
			Assert.Equal(30 - 0.1f * Mathf.Rad2Deg, rb.rotation, 3);
		}

		[Fact]
		public void WalkerWalksTurnsAtTheLedgeAndPlaysIdleClipsWhenStopped()
		{
			CharacterScene s = scene();
			Frames(60);
			// Walking right gives scale x 1; the loop runs until the walker turns at the ledge
			// (scale x -1), and its furthest x must lie between 4.3 and the floor's end at 5.
			run(s, "walk 2");
			Frames(40);
			Assert.Equal(1, s.Walker.tr.localScale.x);
			Assert.True(s.Walker.rb.velocity.x > 1.5f);
			float maxX = 0;
			for (int i = 0; i < 240 && s.Walker.tr.localScale.x > 0; i++) {
				Frames(1);
				maxX = Mathf.Max(maxX, s.Walker.rb.position.x);
			}
			Assert.Equal(-1, s.Walker.tr.localScale.x);
			Assert.InRange(maxX, 4.3f, 5);
			run(s, "walk 0");
			Frames(30);
			// Once stopped, the loop waits up to 60 frames for an idle clip and accepts state 3 or
			// 4.
			for (int i = 0; i < 60 && s.Anim.currentState == null; i++) Frames(1);
			Assert.True(s.Anim.currentState.Equals(s.Anim[3]) || s.Anim.currentState.Equals(s.Anim[4]));
		}

		[Fact]
		public void WalkStartClipKeepsItsOwnSpeedOnLanding()
		{
			CharacterScene s = scene();
			// The walker starts walking left in the air; on landing the walk-start clip (state 1)
			// plays at its own 0.5 speed and the walker faces left.
			run(s, "contact off");
			run(s, "walk -2");
			Frames(12);
			Assert.False(s.Walker.onGround);
			run(s, "contact 0 1");
			Frames(5);
			Assert.True(s.Anim.currentState.Equals(s.Anim[1]));
			Assert.Equal(0.5f, s.Anim.currentState.speed);
			Assert.Equal(-1, s.Walker.tr.localScale.x);
		}

		[Fact]
		public void IdleControllerPlaysItsIdleGroupWhenTheQueueIsEmpty()
		{
			CharacterScene s = scene();
			// Auto behaviour is stopped so the new controller alone picks clips; with an empty
			// queue it plays its single group's state 4 at speed 0.25.
			s.Walker.stopAutoBehaviour();
			var c = s.Anim.gameObject.AddComponent<ToonBoomAnimationController>();
			c.anim = s.Anim;
			c.stateGroups = new[] { new ToonBoomAnimationController.AnimStateList { states = new[] { new ToonBoomCharacterController.AnimState { index = 4, speed = 0.25f } } } };
			Frames(1);
			Assert.True(s.Anim.currentState.Equals(s.Anim[4]));
			Assert.Equal(0.25f, s.Anim.currentState.speed);
		}

		[Fact]
		public void LengthenerMovesEachPieceDownByItsRate()
		{
			var piece = new Lengthener.Piece { z = 1, tr = new GameObject("p").transform, positionRate = 0.5f };
			var l = new GameObject("l").AddComponent<Lengthener>();
			l.pieces = new[] { piece };
			// With positionRate 0.5, length 4 moves the piece down by 4 × 0.5 = 2 while its z of 1
			// stays.
			l.setLength(4);
			Assert.Equal(new Vector3(0, -2, 1), piece.tr.localPosition);
		}

		[Fact]
		public void TriggerEnterAndExitReachTheirActions()
		{
			var n = new GameObject("n").AddComponent<Trigger2DEnterExitNotifier>();
			var col = new GameObject("c").AddComponent<BoxCollider2D>();
			string seen = "";
			n.TriggerEnterAction = c => seen += "enter " + c.name;
			n.TriggerExitAction = c => seen += ", exit " + c.name;
			// SendMessage calls the notifier's trigger handlers directly, without any physics
			// contact.
			n.SendMessage("OnTriggerEnter2D", col);
			n.SendMessage("OnTriggerExit2D", col);
			Assert.Equal("enter c, exit c", seen);
		}
	}
}
