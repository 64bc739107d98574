/*
 * Tests for the ToonBoom importer and its two playback paths: a sprite-sheet path, where
 * ToonBoomNode components draw through the sheet, and a simple path, where Transforms and
 * SpriteRenderers are used. A scene is built from the export, the atlas and clip triples of start
 * frame, end frame and mode, and is driven by Program.Execute commands and Frames. Most tests
 * assert the same pose on both paths: the sheet node's matrix translation and the simple node's
 * local position. Other tests cover parsing, the node table, the shared data asset, events,
 * sounds, modify nodes, attached parts, test scripts, the idle controller and the helper action.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>host/Data/toonboom/export.xml: frames 1..5; Top (no drawing) at x = 0.5 per frame,
	/// turning 10 degrees a frame; Arm under it at x 1, turning 30 degrees a frame, drawing arm-1
	/// from frame 0 and arm-2 (pivot 30 px left of its centre) from frame 3.</summary>
	public class ToonBoomTests : EngineTest
	{
		/// <summary>
		/// Resolves a file under the toonboom test data folder.
		/// </summary>
		static string data(string file) { return DataFile("toonboom/" + file); }

		/// <summary>
		/// Clip arguments come in threes: start frame, end frame and mode name.
		/// </summary>
		static ToonBoomScene scene(params string[] clips)
		{
			var s = new ToonBoomScene();
			s.Build(new[] { data("export.xml"), data("atlas.plist") }.Concat(clips).ToArray());
			return s;
		}

		/// <summary>
		/// Finds the node on the sheet path by its hierarchy path.
		/// </summary>
		static ToonBoomNode sheetNode(ToonBoomScene s, string path) { return s.Anim.transform.Find(path).GetComponent<ToonBoomNode>(); }
		/// <summary>
		/// Finds the matching Transform on the simple path.
		/// </summary>
		static Transform simpleNode(ToonBoomScene s, string path) { return s.Simple.transform.Find(path); }

		[Fact]
		public void ParserReadsNodesDrawingsKeysAndCoordinatesAndClosesTheReader()
		{
			var reader = new StringReader(File.ReadAllText(data("export.xml")));
			// The parser must dispose the reader, so reading from it afterwards throws
			// ObjectDisposedException.
			ToomBoomToUnity.ToomBoomData d = ToomBoomToUnity.ToomBoomParser.parse(reader);
			Assert.Equal(new[] { "Top", "Arm" }, d.sprites.Select(x => x.name).ToArray());
			ToomBoomToUnity.SpriteData arm = d.sprites[1];
			Assert.Equal("Top", arm.parent);
			Assert.Equal(new Vector2(20, 20), arm.frames[1].pivot);
			Assert.Equal(4, arm.frameKeys[1].time);
			// Arm turns 30° per frame from 0, so its fourth coordinate entry is at 90°.
			Assert.Equal(90f, arm.coordinates[3].Angle_z);
			Assert.Throws<ObjectDisposedException>(() => reader.ReadToEnd());
		}

		[Fact]
		public void ImportBuildsTheNodeTableAgainstTheSheet()
		{
			TBData.AnimationInfo info = scene().Anim.animInfo;
			Assert.Equal(5, info.frameCount);
			TBData.NodeData top = info.nodes[0], arm = info.nodes[1];
			// Top is a root, so its parent is -1; Arm's parent is node 0.
			Assert.Equal(new[] { -1, 0 }, new[] { top.parent, arm.parent });
			Assert.Equal(1, top.childCount);
			Assert.False(top.drawable);
			Assert.Equal(new[] { 0, 3 }, arm.keyFrames.Select(k => k.frame).ToArray());
			// Arm's keys show drawing 1 from frame 0 and drawing 2 from frame 3, as indices into
			// its frames table.
			Assert.Equal(new[] { 1, 2 }, arm.keyFrames.Select(k => k.index).ToArray());
			Assert.Equal(new[] { Vector2.zero, new Vector2(-30, 0) }, arm.pivots);
			// The pivot 30 px left of centre appears as an anchor of +30 on arm-2's frame.
			Assert.Equal(new Vector2(30, 0), arm.frames[2].anchor);
			Assert.Equal(new Vector2(0, 50), arm.frames[2].topLeft);
			Assert.Equal(6, arm.coordinates.Length);
			// Five frames are stored plus one extra entry that is the same object as the first, so
			// blending from the last frame wraps to frame 0.
			Assert.Same(arm.coordinates[0], arm.coordinates[5]);
			// The wrap from 120 back to 0 degrees is too large to blend baked matrices.
			Assert.Equal(-1f, arm.multiplayers[4]);
			Assert.True(arm.multiplayers[3] >= 0);
			// ensurePivots returns true and keeps the pivot that is already there.
			Assert.True(info.ensurePivots());
			Assert.Equal(new Vector2(-30, 0), arm.pivots[1]);
		}

		[Fact]
		public void SharedDataIsNullWithoutTheAssetAndRebuildsFramesOnLoad()
		{
			TBData.AnimationInfo info = scene().Anim.animInfo;
			// With the asset destroyed, shared reports null until a TBData is registered under
			// "ToonBoom/cash".
			UnityEngine.Object.DestroyImmediate(TBData.shared);
			Assert.Null(TBData.shared);
			TBData data = TBData.construct();
			info.nodes[1].frames = null;
			data.animations.addElement(info);
			Resources.Register("ToonBoom/cash", data);
			Assert.Same(data, TBData.shared);
			// Loading the registered data rebuilds the cleared frames table, with 3 entries for
			// Arm.
			Assert.Equal(3, info.nodes[1].frames.Length);
		}

		[Fact]
		public void ClipsAddedOnOneAnimationAreSeenByTheOther()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			// Both animations share one clip list. A clip inserted at 0 on Simple shows on Anim,
			// and removing it through Anim leaves the 0..4 clip first again.
			s.Simple.insertState(new ToonBoomAnimation.State { startFrame = 1, endFrame = 2 }, 0);
			Assert.Equal(2, s.Anim.StateCount);
			Assert.Equal(1, s.Anim[0].startFrame);
			s.Anim.removeState(0);
			Assert.Equal(4, s.Simple[0].endFrame);
		}

		[Fact]
		public void BothPathsBuildOneChildPerNodeUnderItsParent()
		{
			ToonBoomScene s = scene();
			Assert.NotNull(sheetNode(s, "Top/Arm"));
			// Top has no drawing, so the simple path gives it no renderer.
			Assert.Null(simpleNode(s, "Top").GetComponent<SpriteRenderer>());
			SpriteRenderer r = simpleNode(s, "Top/Arm").GetComponent<SpriteRenderer>();
			Assert.Same(s.Sheet.material, r.sharedMaterial);
			Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), r.color);
		}

		/// <summary>Top's x after each frame at speed 0.75 (it shows the frame before time advances),
		/// the same on both paths; finite modes leave the queue.</summary>
		[Theory]
		[InlineData("Once", "0 .375 .75 1.125 1.5 1.875 2 2 2 2 2 2", true)]
		[InlineData("OnceNoInterpolate", "0 0 .5 1 1.5 1.5 2 2 2 2 2 2", true)]
		[InlineData("Backward", "2 1.625 1.25 .875 .5 .125 0 0 0 0 0 0", true)]
		[InlineData("Loop", "0 .375 .75 1.125 1.5 1.875 1 .125 .5 .875 1.25 1.625", false)]
		[InlineData("LoopNoInterpolate", "0 0 .5 1 1.5 1.5 2 0 .5 .5 1 1.5", false)]
		[InlineData("BackwardLoop", "2 1.625 1.25 .875 .5 .125 -.25 1.875 1.5 1.125 .75 .375", false)]
		[InlineData("PingPong", "0 .375 .75 1.125 1.5 1.875 1.75 1.375 1 .625 .25 0", true)]
		[InlineData("PingPongLoop", "0 .375 .75 1.125 1.5 1.875 1.75 1.375 1 .625 .25 .125", false)]
		public void EachModePlaysAsNamedOnBothPaths(string mode, string xs, bool dequeued)
		{
			// At speed 0.75 each frame advances 0.75 frames, and Top moves 0.5 per frame. Loop
			// therefore shows 0, 0.375, 0.75 and so on; at time 4.5 it blends halfway from frame 4
			// (x = 2) toward frame 0, giving 1.
			ToonBoomScene s = scene("0", "4", mode);
			s.Anim.playAmination(0).speed = 0.75f;
			s.Simple.playAmination(0).speed = 0.75f;
			foreach (string x in xs.Split(' ')) {
				Frames(1);
				// m03 is the x translation of the sheet node's matrix.
				Assert.Equal(float.Parse(x, System.Globalization.CultureInfo.InvariantCulture), sheetNode(s, "Top").CurrentMatrix.m03, 4);
				Assert.Equal(float.Parse(x, System.Globalization.CultureInfo.InvariantCulture), simpleNode(s, "Top").localPosition.x, 4);
			}
			// Finite modes end with no current state; looping modes keep theirs.
			Assert.Equal(dequeued, s.Anim.currentState == null);
			Assert.Equal(dequeued, s.Simple.currentState == null);
		}

		[Fact]
		public void CrossFadeBlendsFromTheShownPose()
		{
			// Clip 0 is a PingPong over 0..4 and clip 1 a Loop over the same frames.
			ToonBoomScene s = scene("0", "4", "PingPong", "0", "4", "Loop");
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "2");
			// The crossfade saves the pose shown at that moment and blends from it toward clip 1.
			Program.Execute(s, "crossfade", "1");
			Program.Execute(s, "frames", "5");
			// Saved at frame 1 (x 0.5), now at frame 4 (x 2), 5 of 18 frames into the fade.
			Assert.Equal(0.5f + 1.5f * 5 / 18, sheetNode(s, "Top").CurrentMatrix.m03, 4);
			Assert.Equal(0.5f + 1.5f * 5 / 18, simpleNode(s, "Top").localPosition.x, 4);
			// After 20 frames in all, the fade is over and Top shows clip 1's own pose.
			Program.Execute(s, "frames", "15");
			Assert.Equal(2f, sheetNode(s, "Top").CurrentMatrix.m03, 4);
			Assert.Equal(2f, simpleNode(s, "Top").localPosition.x, 4);
		}

		[Fact]
		public void PoseShowsTheAskedFrameWithoutPlaying()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "3");
			Program.Execute(s, "pose", "0", "0.5");
			// pose sets the nodes directly to x = 1.25 for the requested clip.
			Assert.Equal(1.25f, sheetNode(s, "Top").CurrentMatrix.m03, 4);
			Assert.Equal(1.25f, simpleNode(s, "Top").localPosition.x, 4);
			// Playback time stays at 3, the three frames already played, so posing does not move
			// it.
			Assert.Equal(3f, s.Anim.getTime(), 4);
		}

		[Fact]
		public void EventsFireOnceAsTheirFrameIsPassedAndPlayTheirSound()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			int sheet = 0, simple = 0;
			s.Anim.onAnimEvent += id => sheet += id;
			s.Simple.onAnimEvent += id => simple += id;
			Program.Execute(s, "event", "2.5", "7");
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "4");
			// The event at 2.5 fires once on each path during the four frames, so each sum is 7.
			Assert.Equal(new[] { 7, 7 }, new[] { sheet, simple });
			// Firing the event plays the sound named after its id.
			Assert.Equal("sound-7", s.Sound.audioSource.clip.name);
			Assert.True(s.SimpleSound.audioSource.isPlaying);
		}

		[Fact]
		public void SheetDrawsEachDrawingAsAQuadAtItsNode()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "1");
			// Top has no drawing, so only Arm's quad is on the sheet.
			Assert.Equal(1, s.Sheet.Count);
			Vector3[] v = s.Sheet.mesh.vertices;
			Assert.True((v[0] - new Vector3(0.5f, 0.2f, 0)).magnitude < 1e-5f);
			// Opposite corners (0.5, 0.2) and (1.5, -0.2) form a 1 × 0.4 quad centred on Arm at x
			// = 1, which is 100 × 40 px at 100 px per unit.
			Assert.True((v[2] - new Vector3(1.5f, -0.2f, 0)).magnitude < 1e-5f);
			Program.Execute(s, "frames", "3");
			// From frame 3 arm-2 is shown, and its top edge at 50 px of the 128 px texture gives a
			// uv y of -50/128.
			Assert.Equal(-50f / 128, s.Sheet.mesh.uv[0].y, 4);
		}

		[Fact]
		public void SimplePathShowsTheDrawingAsAUnitySprite()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "4");
			UnityEngine.Sprite shown = simpleNode(s, "Top/Arm").GetComponent<SpriteRenderer>().sprite;
			Assert.Same(s.Anim.animInfo.nodes[1].unitySprites[2], shown);
			// The Unity sprite rect counts from the bottom of the texture: 128 - 50 - 40 = 38.
			Assert.Equal(new Rect(0, 38, 100, 40), shown.rect);
		}

		[Fact]
		public void OneShotClipFiresItsLastFrameEventOnceOnBothPaths()
		{
			ToonBoomScene s = scene("1", "4", "Once");
			string sheet = "", simple = "";
			s.Anim.onAnimEvent += id => sheet += id + " ";
			s.Simple.onAnimEvent += id => simple += id + " ";
			// The event at frame 1 has id 4 and the one at frame 4, the clip's last frame, has id
			// 8.
			Program.Execute(s, "event", "1", "4");
			Program.Execute(s, "event", "4", "8");
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "6");
			// Over six frames each event fires exactly once, in order, on both paths.
			Assert.Equal("4 8 ", sheet);
			Assert.Equal("4 8 ", simple);
		}

		[Fact]
		public void ModifyNodeMovesTheNodeAndDrawsItsImageOnce()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Program.Execute(s, "play", "0");
			// The modify node moves Arm by (0, 1) on the sheet path.
			Program.Execute(s, "modify", "Arm", "0", "1");
			Program.Execute(s, "frames", "2");
			// The moved image is drawn once, not also at the original place.
			Assert.Equal(1, s.Sheet.Count);
			Vector3 moved = sheetNode(s, "Top/Arm").CurrentMatrix.MultiplyPoint3x4(new Vector3(0, 1, 0));
			Vector3[] v = s.Sheet.mesh.vertices;
			// The quad's centre, the mean of two opposite corners, must sit at the point the
			// node's matrix maps from (0, 1, 0).
			Assert.True(((v[0] + v[2]) / 2 - moved).magnitude < 1e-4f);
		}

		/// <summary>Under a modify node that lifts Top's subtree by 1 (and Arm's Transform with it): a part
		/// on Arm, one under an absolute node on Arm, and a mesh part on Top.</summary>
		[Fact]
		public void AttachedPartsFollowTheirNodeOrTheAbsoluteNodeAndMeshesAreDrawn()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Program.Execute(s, "modify", "Top", "0", "1", "noimage");
			Program.Execute(s, "attach", "Arm", "arm-2.png");
			Program.Execute(s, "attach", "Arm", "arm-1.png", "absolute");
			Program.Execute(s, "attach", "Top", "box", "mesh");
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "2");
			Assert.Equal(3, s.Sheet.Count);
			// The part on Arm takes the translation of Arm as it now sits under the modify node.
			Assert.Equal(sheetNode(s, "Top/modify/Arm").CurrentMatrix.GetColumn(3), s.Parts[1].CurrentMatrix.GetColumn(3));
			// The part under the absolute node keeps the lift of 1 but does not follow Arm's
			// motion.
			Assert.Equal(new Vector4(0, 1, 0, 1), s.Parts[2].CurrentMatrix.GetColumn(3));
			// The mesh part is drawn through Graphics at Top's translation.
			Assert.Equal(sheetNode(s, "Top").CurrentMatrix.GetColumn(3), Graphics.drawn.Find(d => d.mesh.name == "box").matrix.GetColumn(3));
		}

		/// <summary>host/Data/toonboom/matrices.txt: the identity, then a quarter turn moved to (2, 0.5).</summary>
		[Fact]
		public void TestScriptsPlayHalfSpeedWithoutInterpolationAndReadTheMatrices()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Program.Execute(s, "test", "0", data("matrices.txt"));
			// At half speed without interpolation, each frame holds for two updates: x = 0, 0,
			// 0.5, 0.5, 1.
			foreach (float x in new[] { 0, 0, 0.5f, 0.5f, 1 }) {
				Frames(1);
				Assert.Equal(x, sheetNode(s, "Top").CurrentMatrix.m03, 4);
				Assert.Equal(x, simpleNode(s, "Top").localPosition.x, 4);
			}
			ToonBoomTest t = s.Anim.GetComponent<ToonBoomTest>();
			Assert.Equal(2, t.matrices.Count);
			// Row 0 of the second matrix holds the quarter turn and the x translation of 2.
			Assert.Equal(new Vector4(0, -1, 0, 2), t.matrices[1].GetRow(0));
		}

		[Fact]
		public void WeightedControllerPicksIdleClipsByCumulativeWeight()
		{
			// Three Once clips start at 0, 1 and 2, so picks can be counted by start frame. The
			// third clip has weight 10 against 1 and 1.
			ToonBoomScene s = scene("0", "1", "Once", "1", "2", "Once", "2", "4", "Once");
			var c = s.Simple.gameObject.AddComponent<TBAnimationController>();
			c.anim = s.Simple;
			c.stateGroups = new[] { new TBAnimationController.AnimStateList {
				playMode = TBAnimationController.PlayMode.Weighted,
				states = new[] { new TBAnimationController.AnimState(1) { index = 0, speed = 1 },
					new TBAnimationController.AnimState(1) { index = 1, speed = 1 },
					new TBAnimationController.AnimState(10) { index = 2, speed = 2 } } } };
			// A fixed seed makes the 60 weighted draws repeatable.
			UnityEngine.Random.seed = 1;
			int[] picks = new int[5];
			for (int i = 0; i < 60; i++) {
				// Clearing the queue each frame makes the controller pick again.
				s.Simple.clearQueue();
				Frames(1);
				picks[s.Simple.currentState.startFrame]++;
				// The controller plays whichever clip it picks in Loop mode.
				Assert.Equal(ToonBoomAnimation.Mode.Loop, s.Simple.currentState.mode);
			}
			Assert.Equal(0, picks[1]);
			// The heavy clip takes most of the picks, and the clip starting at 1 is never chosen.
			Assert.InRange(picks[2], 45, 59);
		}

		[Fact]
		public void ANegativeGroupStopsTheIdleControllerAndAGroupRestartsIt()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Program.Execute(s, "idle");
			TBAnimationController c = s.Simple.GetComponent<TBAnimationController>();
			Frames(2);
			Assert.NotNull(s.Simple.currentState);
			// Group -1 stops the controller, so the queue empties within three frames.
			c.setCurrentGroup(-1);
			Frames(3);
			Assert.Null(s.Simple.currentState);
			// Setting a group starts a clip at once, without waiting for a frame.
			c.setCurrentGroup(0);
			Assert.NotNull(s.Simple.currentState);
		}

		/// <summary>The export with Arm's first drawing key at frame 3 instead of 1.</summary>
		[Fact]
		public void ANodeShowsNoDrawingBeforeItsFirstKeyFrameOnBothPaths()
		{
			Directory.CreateDirectory(DataPath);
			string export = Path.Combine(DataPath, "late.xml");
			// Replacing the time 1 key with 3 delays Arm's first drawing.
			File.WriteAllText(export, File.ReadAllText(data("export.xml")).Replace("<time>1</time>", "<time>3</time>"));
			var s = new ToonBoomScene();
			s.Build(new[] { export, data("atlas.plist"), "0", "4", "Loop" });
			Program.Execute(s, "play", "0");
			Program.Execute(s, "frames", "1");
			TBData.NodeData arm = s.Anim.animInfo.nodes[1];
			// Before its first key, the sheet path shows frames[0], the empty entry.
			Assert.Same(arm.frames[0], sheetNode(s, "Top/Arm").Frame);
			Assert.Null(simpleNode(s, "Top/Arm").GetComponent<SpriteRenderer>().sprite);
			// The simple path shows no sprite, but it still places Arm at x = 1.
			Assert.Equal(1f, simpleNode(s, "Top/Arm").localPosition.x, 4);
			Program.Execute(s, "frames", "2");
			Assert.Same(arm.frames[1], sheetNode(s, "Top/Arm").Frame);
			Assert.Same(arm.unitySprites[1], simpleNode(s, "Top/Arm").GetComponent<SpriteRenderer>().sprite);
		}

		[Fact]
		public void HelperCrossFadesAndMovesTheObjectAfterThePreFrames()
		{
			ToonBoomScene s = scene("0", "4", "Loop");
			Transform holder = new GameObject("holder").transform;
			// The clip is played in Once mode, and a move of the holder by (0, 1) on Y is returned
			// as an action.
			AbstractAction move = s.Anim.playAnimationWithCorrectionY(holder, 0, 1, 6, 6, ToonBoomAnimationHelper.Axis.Y, new Vector3(0, 1, 0));
			Assert.Equal(ToonBoomAnimation.Mode.Once, s.Anim.currentState.mode);
			Frames(5);
			// The holder does not move during the first five frames.
			Assert.Equal(0f, holder.localPosition.y);
			Frames(4);
			Assert.InRange(holder.localPosition.y, 0.1f, 0.9f);
			Frames(6);
			// After 15 frames in all, the holder has moved the full 1 and the action reports
			// finished.
			Assert.Equal(1f, holder.localPosition.y, 4);
			Assert.True(move.IsFinished);
		}
	}
}
