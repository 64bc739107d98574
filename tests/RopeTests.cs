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
			MGRope rope = scene("0,0", "0,-2", "1,-2").Rope;
			Assert.Equal(6, rope.pieces.Length);
			for (int i = 0; i < 6; i++) {
				Vector2 expected = i < 4 ? new Vector2(0, -0.5f * i) : new Vector2(0.5f * (i - 4), -2);
				Assert.True((expected - (Vector2)rope.pieces[i].tr.position).magnitude < 1e-4f, "piece " + i);
				Assert.Equal(0.5f, rope.pieces[i].height, 4);
				HingeJoint2D hinge = rope.pieces[i].tr.GetComponent<HingeJoint2D>();
				if (i == 0) Assert.Null(hinge);
				else Assert.Same(rope.pieces[i - 1].rb, hinge.connectedBody);
			}
			Assert.Equal(new Vector2(1, -2), (Vector2)rope.getEndRealPos());
			var skin = rope.pieces[0].tr.GetComponent<SkinnedMeshRenderer>();
			Assert.Equal(24, skin.sharedMesh.vertexCount);
			Assert.Equal(6, skin.bones.Length);
			Assert.Equal(-2.5f, skin.sharedMesh.bindposes[5].m13, 4);
		}

		[Fact]
		public void ClimberGrabsOnTouchMovesAlongTheRopeWithInputAndLetsGoAtTheEnd()
		{
			RopeScene s = scene("0,0", "0,-3");
			Assert.True(s.Climber.climbing);
			Assert.Equal(3, s.Climber.CurrentPieceIndex);
			Program.Execute(s, "frames", "30");
			Assert.Equal(3, s.Climber.CurrentPieceIndex);
			Program.Execute(s, "input", "1");
			Program.Execute(s, "frames", "10");
			Assert.Equal(4, s.Climber.CurrentPieceIndex);
			Program.Execute(s, "frames", "30");
			Assert.False(s.Climber.climbing);
			s.Touch(1);
			Program.Execute(s, "input", "-1");
			Program.Execute(s, "frames", "30");
			Assert.False(s.Climber.climbing);
		}

		[Fact]
		public void RiverPushesOnceAlongItsFlow()
		{
			RopeScene s = scene("0,0", "0,-3");
			s.BuildRiver(2f, 3f, 2);
			Vector2 flow = -s.River.pieces[2].tr.up;
			Assert.Equal(3f, Vector2.Dot(s.Floating.totalForce, flow), 4);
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
			Assert.True(reeledTo >= 2);
			Assert.All(s.Rope.pieces.Take(reeledTo), p => Assert.False(p.rb.simulated));
			Assert.True(s.Rope.pieces[reeledTo].rb.fixedAngle);

			Program.Execute(s, "input", "0");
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
			data.writeCollisionData();
			Assert.True(Physics2D.GetIgnoreLayerCollision(1, 2));
			Assert.False(Physics2D.GetIgnoreLayerCollision(2, 2));
			data.initCollisionInfo();
			data.readCollisionData();
			Assert.Equal(new[] { 4 }, Enumerable.Range(0, data.collisionInfo.Length).Where(i => data.collisionInfo[i]));
		}
	}
}
