/*
 * Tests for the rope host scene. They cover how a rope is built from anchor points into hinged,
 * skinned pieces, a climber moving along it, a river pushing floating bodies, look settings, end
 * fixes, a winch, and the layer collision matrix. A RopeScene is built from "x,y" anchor strings,
 * and is then driven through Program.Execute commands or through direct scene calls such as Touch,
 * BuildRiver, Fix and AddEngine.
 */
using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class RopeTests : EngineTest
	{
		private static RopeScene scene(params string[] anchors)
		{
			var s = new RopeScene();
			s.Build(anchors);
			return s;
		}

		[Fact]
		public void RopeHasHingedPiecesEveryPieceLengthAlongTheAnchorsAndFourVerticesAPiece()
		{
			// The anchors trace a path 2 units down and then 1 unit right, 3 units in all; pieces
			// of 0.5 make 6 pieces.
			MGRope rope = scene("0,0", "0,-2", "1,-2").Rope;
			Assert.Equal(6, rope.pieces.Length);
			for (int i = 0; i < 6; i++) {
				// Pieces 0–3 sit at y = 0, -0.5, -1 and -1.5 on the vertical leg, and pieces 4 and
				// 5 sit at x = 0 and 0.5 on y = -2.
				Vector2 expected = i < 4 ? new Vector2(0, -0.5f * i) : new Vector2(0.5f * (i - 4), -2);
				Assert.True((expected - (Vector2)rope.pieces[i].tr.position).magnitude < 1e-4f, "piece " + i);
				Assert.Equal(0.5f, rope.pieces[i].height, 4);
				HingeJoint2D hinge = rope.pieces[i].tr.GetComponent<HingeJoint2D>();
				// The first piece has no hinge; every other piece is hinged to the body of the
				// piece before it.
				if (i == 0) Assert.Null(hinge);
				else Assert.Same(rope.pieces[i - 1].rb, hinge.connectedBody);
			}
			Assert.Equal(new Vector2(1, -2), (Vector2)rope.getEndRealPos());
			var skin = rope.pieces[0].tr.GetComponent<SkinnedMeshRenderer>();
			// The skin shares one mesh with 4 vertices per piece (6 × 4 = 24) and one bone per
			// piece.
			Assert.Equal(24, skin.sharedMesh.vertexCount);
			Assert.Equal(6, skin.bones.Length);
			// The last bone's bind pose holds -2.5 in m13, the length of the five 0.5 pieces in
			// front of it.
			Assert.Equal(-2.5f, skin.sharedMesh.bindposes[5].m13, 4);
		}

		[Fact]
		public void ClimberGrabsOnTouchMovesAlongTheRopeWithInputAndLetsGoAtTheEnd()
		{
			RopeScene s = scene("0,0", "0,-3");
			// The climber already holds the rope at piece 3 after the build.
			Assert.True(s.Climber.climbing);
			Assert.Equal(3, s.Climber.CurrentPieceIndex);
			// With no input, the climber stays on piece 3 for 30 frames.
			Program.Execute(s, "frames", "30");
			Assert.Equal(3, s.Climber.CurrentPieceIndex);
			// Input 1 moves the climber toward higher piece indices. Within the next 30 frames it
			// passes the end and lets go.
			Program.Execute(s, "input", "1");
			Program.Execute(s, "frames", "10");
			Assert.Equal(4, s.Climber.CurrentPieceIndex);
			Program.Execute(s, "frames", "30");
			Assert.False(s.Climber.climbing);
			// After the climber has let go, a touch at piece 1 with input -1 does not make it
			// climb again.
			s.Touch(1);
			Program.Execute(s, "input", "-1");
			Program.Execute(s, "frames", "30");
			Assert.False(s.Climber.climbing);
		}

		[Fact]
		public void RiverPushesOnceAlongItsFlowAndAStillRiverNotAtAll()
		{
			RopeScene s = scene("0,0", "0,-3");
			s.BuildRiver(2f, 3f, 2);
			// The flow direction is minus the up axis of piece 2. One push must put exactly 3 of
			// force along that direction.
			Vector2 flow = -s.River.pieces[2].tr.up;
			Assert.Equal(3f, Vector2.Dot(s.Floating.totalForce, flow), 4);

			s.BuildRiver(0f, 3f, 2);
			// With a flow speed of 0 and a body moving against the flow, a trigger-stay message
			// must add no force.
			s.Floating.velocity = -flow;
			s.River.pieces[2].tr.gameObject.SendMessage("OnTriggerStay2D", s.Floating.GetComponent<BoxCollider2D>());
			Assert.Equal(Vector2.zero, s.Floating.totalForce);
		}

		[Fact]
		public void LookRebuildsTheSkinAtTheNewWidthAndTextureScaleAndSetsMassesAndColliderWidths()
		{
			RopeScene s = scene("0,0", "0,-1.5");
			// The look arguments rebuild the skin so that every vertex lies 0.3 from the centre
			// line. Masses become 0.5 and the box colliders 0.3 wide.
			Program.Execute(s, "look", "0.6", "2", "0.5", "0.3");
			Mesh mesh = s.Rope.pieces[0].tr.GetComponent<SkinnedMeshRenderer>().sharedMesh;
			Assert.All(mesh.vertices, v => Assert.Equal(0.3f, Math.Abs(v.x), 4));
			Assert.Equal(0.4f, mesh.uv[1].x, 4);
			Assert.All(s.Rope.pieces, p => { Assert.Equal(0.5f, p.rb.mass); Assert.Equal(0.3f, p.box.size.x, 4); });
		}

		[Fact]
		public void FixHingesEachEndToABodyWhereItLiesUnderAnOutwardCap()
		{
			RopeScene s = scene("0,0", "0,-1.5");
			// Each tuple pairs the hinge from Fix with the rope end it should hold: (0,0) for the
			// start and (0,-1.5) for the end. It also gives the expected minimum cap uv y.
			var ends = new[] { (hinge: s.Fix(true, new Vector2(1, 1)), at: Vector2.zero, uvY: 0.5f), (hinge: s.Fix(false, new Vector2(2, -4)), at: new Vector2(0, -1.5f), uvY: 0f) };
			foreach (var e in ends) {
				// Both the hinge anchor and the connected anchor must map to that rope end in
				// world space.
				Assert.True(((Vector2)e.hinge.transform.TransformPoint(e.hinge.anchor) - e.at).magnitude < 1e-4f);
				Assert.True(((Vector2)e.hinge.connectedBody.transform.TransformPoint(e.hinge.connectedAnchor) - e.at).magnitude < 1e-4f);
				var cap = e.hinge.connectedBody.GetComponentInChildren<MeshFilter>();
				Assert.True(((Vector2)cap.transform.position - e.at).magnitude < 1e-4f);
				// The cap's up axis must point away from the rope's middle at (0,-0.75), so each
				// cap faces outward.
				Assert.True(Vector2.Dot(cap.transform.up, e.at - new Vector2(0, -0.75f)) > 0);
				Assert.Equal(new Vector2(0.5f, e.uvY), new Vector2(cap.sharedMesh.uv.Min(u => u.x), cap.sharedMesh.uv.Min(u => u.y)));
			}
		}

		[Fact]
		public void RiverTextureScrollsByFlowSpeedEachSecond()
		{
			RopeScene s = scene("0,0", "0,-3");
			Program.Execute(s, "river", "2");
			Material material = s.River.pieces[0].tr.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
			float before = material.mainTextureOffset.y;
			Program.Execute(s, "frames", "30");
			// 30 frames is half a second at 60 frames per second, so a flow speed of 2 moves the
			// texture offset by 1.
			Assert.Equal(1f, material.mainTextureOffset.y - before, 3);
		}

		[Fact]
		public void WinchReelsInWhileNobodyClimbsAndOutWhileClimbed()
		{
			RopeScene s = scene("0,0", "0,-3");
			s.AddEngine(0f, 5);
			Program.Execute(s, "input", "1");
			Program.Execute(s, "frames", "60");
			Assert.False(s.Climber.climbing);
			var spring = s.Engine.GetComponent<SpringJoint2D>();
			int reeledTo = Array.FindIndex(s.Rope.pieces, p => p.rb == spring.connectedBody);
			// Once the climber has gone, the winch has pulled in at least two pieces. Every piece
			// before the held one stops simulating, and the held piece keeps a fixed angle.
			Assert.True(reeledTo >= 2);
			Assert.All(s.Rope.pieces.Take(reeledTo), p => Assert.False(p.rb.simulated));
			Assert.True(s.Rope.pieces[reeledTo].rb.fixedAngle);

			Program.Execute(s, "input", "0");
			// With a climber touching at piece 4, the winch pays out until it holds piece 0 again
			// and every piece simulates.
			s.Touch(4);
			Program.Execute(s, "frames", "60");
			Assert.Same(s.Rope.pieces[0].rb, spring.connectedBody);
			Assert.All(s.Rope.pieces, p => Assert.True(p.rb.simulated));
		}

		[Fact]
		public void LayerDataWritesAndReadsTheLayerCollisionMatrix()
		{
			var data = new GameObject("layers").AddComponent<LayerData>();
			data.initCollisionInfo();
			data.collisionInfo[4] = true;   // row 2, column 1
			// Writing the matrix marks that one pair of layers as ignored and leaves a layer's
			// collision with itself unchanged.
			data.writeCollisionData();
			Assert.True(Physics2D.GetIgnoreLayerCollision(1, 2));
			Assert.False(Physics2D.GetIgnoreLayerCollision(2, 2));
			data.initCollisionInfo();
			// The flags are cleared first, so reading back must restore only index 4.
			data.readCollisionData();
			Assert.Equal(new[] { 4 }, Enumerable.Range(0, data.collisionInfo.Length).Where(i => data.collisionInfo[i]));
		}
	}
}
