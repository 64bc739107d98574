/*
 * Tests the tile-map scene built from the fixture files in host/Data/tm2. The tests cover tile-set
 * frame names looked up in the plist, layer bounds and the middle child, bones animated along a
 * wave curve, and the custom mesh list. Each test builds a new scene with console output
 * redirected during Build, so missing-frame messages can be captured or dropped. Frames are then
 * advanced with "frames N" through Program.Execute.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class Tm2Tests : EngineTest
	{
		/// <summary>host/Data/tm2: data.txt (project "grass", north 1/3/1, south 1/2/1, west and east 0/1/0 images)
		/// and grass.plist, which lacks grass_north_middle_2.png and grass_east_middle_0.png.</summary>
		static Tm2Scene build(StringWriter log = null)
		{
			string dir = DataFile("tm2");
			var scene = new Tm2Scene();
			TextWriter stdout = Console.Out;
			Console.SetOut(log ?? new StringWriter());
			try {
				scene.Build(new[] { Path.Combine(dir, "data.txt"), Path.Combine(dir, "grass.plist") });
			} finally {
				// Restored in finally, so a throwing Build does not leave later tests writing into
				// a test's StringWriter.
				Console.SetOut(stdout);
			}
			return scene;
		}

		[Fact]
		public void ProjectFramesFollowTheGeneratorNamingAndMissingOnesAreLogged()
		{
			var log = new StringWriter();
			Tm2Scene scene = build(log);
			TM2Data.TileSet set = scene.Layer.TileSet;
			Assert.Same(scene.Set, set);
			// Start, middle and end totals per side: north 1+3+1=5, south 1+2+1=4, west and east
			// 0+1+0=1 each.
			Assert.Equal(new[] { 5, 4, 1, 1 }, Array.ConvertAll(set.sides, s => s.frameLists[0].frames.Length + s.frameLists[1].frames.Length + s.frameLists[2].frames.Length));
			// A name the plist lacks keeps its generated name with a null frame.
			TM2Data.FrameInfo start = set.sides[0].frameLists[0].frames[0], missing = set.sides[0].frameLists[1].frames[2];
			Assert.Equal("grass_north_start_0.png", start.frameName);
			Assert.NotNull(start.frame);
			Assert.Equal("grass_north_middle_2.png", missing.frameName);
			Assert.Null(missing.frame);
			Assert.Equal("grass_east_middle_0.png", set.sides[3].frameLists[1].frames[0].frameName);
			Assert.Contains("missing frame: grass_east_middle_0.png", log.ToString());
		}

		[Fact]
		public void LayerBoundsCoverItsPointsAndANullMiddleMaterialRemovesTheMiddleChild()
		{
			Tm2Scene scene = build();
			Assert.Equal(new Rect(0, 0, 3, 0.5f), scene.Layer.calculatePointsBounds());
			GameObject middle = scene.Layer.MRC.gameObject;
			Assert.Same(scene.Layer.transform, middle.transform.parent);
			// Clearing the material only takes effect on the next frame, which destroys the middle
			// child.
			scene.Layer.middleMaterial = null;
			Program.Execute(scene, "frames", "1");
			// Unity's == reports a destroyed object as null even though the C# reference is still
			// held.
			Assert.True(middle == null);
			Assert.Null(scene.Layer.middleMaterial);
		}

		[Fact]
		public void BonesFollowTheWaveCurveOverTime()
		{
			Tm2Scene scene = build();
			Program.Execute(scene, "frames", "30");
			Assert.True(scene.Wave.skin.enabled);
			Assert.Equal(3010, scene.Wave.skin.sharedMaterial.renderQueue);
			// t = 0.5: bone i evaluates the curve at 0.5 - 0.25 i (Hermite, flat keys 0 at t 0 and 0.5 at t 1).
			Transform bone0 = scene.Wave.bones[0].tr, bone1 = scene.Wave.bones[1].tr;
			// Bone i sits at x = i + curve value: bone 0 at s=0.5 gives 0.5·(3·0.25−2·0.125)=0.25,
			// bone 1 at s=0.25 gives 1+0.078125, and bone 2 at s=0 gives 2.
			Assert.Equal(0.25f, bone0.localPosition.x, 3);
			Assert.Equal(1.078125f, bone1.localPosition.x, 3);
			Assert.Equal(0.5f, bone1.localPosition.y, 5);
			Assert.Equal(2f, scene.Wave.bones[2].tr.localPosition.x, 3);
			// A quaternion's z is sin(angle/2), so bone 0 is turned 0.6 × 0.25 = 0.15 rad about z.
			Assert.Equal(Mathf.Sin(0.6f * 0.25f / 2), bone0.localRotation.z, 3);
			// At t=1 bone 0 reads the curve at 1 (0.5) and bone 2 reads it at 0.5 (0.25, so x
			// 2.25).
			Program.Execute(scene, "frames", "30");
			Assert.Equal(0.5f, bone0.localPosition.x, 3);
			Assert.Equal(2.25f, scene.Wave.bones[2].tr.localPosition.x, 3);
		}

		[Fact]
		public void CustomMeshesAreListedByTheirNameAfterThePrefixAndAnEmptyEntryPrintsOff()
		{
			Tm2Scene scene = build();
			CustomMeshData.MeshList meshes = CustomMeshData.Shared.meshList;
			Assert.Equal("rock", meshes[scene.Editor.meshId].ToString());
			Assert.Same(meshes[scene.Editor.meshId].getMesh(), scene.Editor.mf.sharedMesh);
			// addElement returns the index of the entry it adds.
			Assert.Equal("offf", meshes[meshes.addElement(new CustomMeshData.MeshData())].ToString());
		}
	}
}
