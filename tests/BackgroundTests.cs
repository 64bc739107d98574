/*
 * Checks how the background builder turns a sprite atlas and a layout file into a transform tree,
 * which sprite sheet each sprite joins by depth, and the layout data helpers. build loads both
 * data files into a BackgroundScene; most tests then read its Root hierarchy, its Sheets or its
 * Layout. Other tests cover the gradient quad, the unity-sprite path, the editor helper that
 * removes itself in play mode, and deep copies of groups.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class BackgroundTests : EngineTest
	{
		/// <summary>host/Data/background/layout.txt: group_0 at z 4 (gradient, hero.png, prefab at z -6),
		/// group_1 at (1,-1,0) turned 90, scale (2,1), colour (1,.5,.25,1) (white.png at z -3 and 3, prefab at z 2).</summary>
		static string data(string file) { return DataFile(file); }

		/// <summary>
		/// Every test but the unity-sprite one starts from this same tree, built from the atlas and
		/// the layout.
		/// </summary>
		static BackgroundScene build()
		{
			var scene = new BackgroundScene();
			scene.Build(new[] { data("sprites/atlas.plist"), data("background/layout.txt") });
			return scene;
		}

		/// <summary>
		/// Positions and angles come out of float arithmetic, so vectors are compared within a
		/// length of 1e-5.
		/// </summary>
		static void near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1e-5f, expected + " != " + actual); }

		[Fact]
		public void LayoutBecomesGroupsAndItemsWithLocalTransformsAndTheGroupColourTimesTheItemColour()
		{
			BackgroundScene scene = build();
			Transform g1 = scene.Root.GetChild(1);
			Assert.Equal(new[] { "root", "group_0", "group_1", "item_0", "item_2" },
				new[] { scene.Root.name, scene.Root.GetChild(0).name, g1.name, g1.GetChild(0).name, g1.GetChild(2).name });
			near(new Vector3(1, -1, 0), g1.localPosition);
			near(new Vector3(2, 1, 2), g1.localScale);
			near(new Vector3(0, 0, 90), g1.localEulerAngles);
			// The item's position is local to group_1, exactly as the layout gives it.
			near(new Vector3(0.5f, 0, -3), g1.GetChild(0).localPosition);
			Assert.Equal(new Color(1, 0.5f, 0.25f, 1), g1.GetChild(0).GetComponent<SBSprite>().color);
			// The third item's colour is the group colour (1,.5,.25,1) times an item colour of
			// (.5,.5,.5,1), giving (.5,.25,.125,1).
			Assert.Equal(new Color(0.5f, 0.25f, 0.125f, 1), g1.GetChild(2).GetComponent<SBSprite>().color);
		}

		[Fact]
		public void SpritesPickTheirSheetByWorldDepthAndDrawTheirFrames()
		{
			BackgroundScene scene = build();
			Program.Execute(scene, "frames", "1");
			Transform g0 = scene.Root.GetChild(0), g1 = scene.Root.GetChild(1);
			Func<Transform, int> sheet = t => t.GetComponent<SBSprite>().SheetIndex;
			// Selector: world z 4 middle, -6 near, 6 far. Prefab without one: -2 front sheet, 4 its own.
			Assert.Equal(new[] { 1, 2, 0, 2, 0 }, new[] { sheet(g0.GetChild(1)), sheet(g1.GetChild(0)), sheet(g1.GetChild(1)), sheet(g0.GetChild(2)), sheet(g1.GetChild(2)) });
			// From the indices above, sheet 0 holds two sprites, sheet 1 one and sheet 2 two,
			// hence counts 2, 1, 2.
			Assert.Equal(new[] { 2, 1, 2 }, Array.ConvertAll(scene.Sheets, s => s.Count));
			// Sheet 2 holds group_1's first item, so its group colour appears in that sheet's mesh
			// vertex colours.
			Assert.Equal(new Color(1, 0.5f, 0.25f, 1), scene.Sheets[2].mesh.colors[4]);
		}

		[Fact]
		public void AnUnknownBackgroundIdGivesNull()
		{
			BackgroundScene scene = build();
			// backgroundId 1 matches no known background, so generation returns null instead of
			// building anything.
			Assert.Null(SBData.generateBackground(new SBData.LevelBackground { backgroundId = 1, groups = scene.Layout.groups }));
		}

		[Fact]
		public void AnItemIdWithNoResourceStopsTheBuildInPlayMode()
		{
			BackgroundScene scene = build();
			// 1030 has no resource; in play mode generation throws ExecutionEngineException, an
			// obsolete type, so warning CS0618 is suppressed around it.
			scene.Layout.groups[0].items[0].id = 1030;
#pragma warning disable CS0618
			Assert.Throws<ExecutionEngineException>(() => SBData.generateBackground(scene.Layout));
#pragma warning restore CS0618
		}

		[Fact]
		public void GradientItemIsAQuadColouredFromBottomToTop()
		{
			BackgroundScene scene = build();
			Transform item = scene.Root.GetChild(0).GetChild(0);
			Mesh m = item.GetComponent<MeshFilter>().sharedMesh;
			Assert.Same(scene.Gradient.material, item.GetComponent<MeshRenderer>().sharedMaterial);
			// The quad is 4 wide and 3 tall with its base on y 0; vertices run top-left,
			// top-right, bottom-right, bottom-left, so the top colour goes on the first two and
			// triangles (0,1,2) and (0,2,3) cover it.
			Assert.Equal(new[] { new Vector3(-2, 3, 0), new Vector3(2, 3, 0), new Vector3(2, 0, 0), new Vector3(-2, 0, 0) }, m.vertices);
			Assert.Equal(new[] { scene.Gradient.topColor, scene.Gradient.topColor, scene.Gradient.bottomColor, scene.Gradient.bottomColor }, m.colors);
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, m.triangles);
		}

		[Fact]
		public void UnitySpriteItemsCutTheFrameFromTheAtlasAndTakeTheMaterialOfTheSheetForTheirDepth()
		{
			var scene = new BackgroundScene();
			// Only the atlas is loaded, with no layout tree; the shared data must still be set.
			scene.BuildData(data("sprites/atlas.plist"));
			Assert.NotNull(SBData.Shared);
			// With generateUnitySprite set, generateItem returns an SBUnitySprite; moved to z 3
			// and run for a frame, it takes sheet 1's material.
			scene.Frames.generateUnitySprite = true;
			scene.Frames.datas[0].initSprite(scene.Sheets[0]);
			var item = (SBUnitySprite)scene.Frames.generateItem(0);
			item.Tr.position = new Vector3(0, 0, 3);
			Frames(1);
			Assert.Same(scene.Sheets[1].material, item.sprite.sharedMaterial);
			// The rect's y is measured up from the bottom of the atlas, hence 256 - 36.
			Assert.Equal(new Rect(2, 256 - 36, 64, 32), item.sprite.sprite.rect);
		}

		[Fact]
		public void EditorHelperRebuildsUnderOneObjectAndRemovesItselfInPlayMode()
		{
			BackgroundScene scene = build();
			var at = new GameObject("level").transform;
			at.position = new Vector3(3, 2, 1);
			SBData.LevelBackground changed = null;
			// construct parents the background root under the helper, copies the level's position
			// and locks it; areaGrowRates.x comes from a 60 degree field of view: tan 30° × 16/9 ≈
			// 0.577 × 1.778 ≈ 1.026.
			var beh = SBBackgroundEditorBehaviour.construct(at, scene.Layout, b => changed = b, new Rect(0, 0, 10, 5), 60);
			Assert.Same(beh.transform, beh.backgrounRoot.parent);
			near(at.position, beh.transform.localPosition);
			Assert.True(beh.PositionLocked);
			Assert.Equal(Mathf.Tan(30 * Mathf.Deg2Rad) * 16 / 9, beh.areaGrowRates.x, 5);
			beh.notifyDataChanged();
			Assert.Same(scene.Layout, changed);
			// Constructing again with a null parent returns the same helper and unlocks it; one
			// frame later it has destroyed itself and compares equal to null.
			Assert.Same(beh, SBBackgroundEditorBehaviour.construct(null, scene.Layout, null));
			Assert.False(beh.PositionLocked);
			Frames(1);
			Assert.True(beh == null);
		}

		[Fact]
		public void SavedGroupsAndClonesAreDeepCopiesThatKeepTheirNames()
		{
			BackgroundScene scene = build();
			var back = new SBData.Background();
			SBData.ItemGroup g = scene.Layout.groups[1];
			// A name already saved is refused unless the last argument allows replacing it; the
			// saved group is a deep copy, so zeroing the source item's pos leaves the saved one at
			// (0.5,0,-3).
			Assert.True(back.addCopyOfGroup(g, "hills", false));
			Assert.False(back.addCopyOfGroup(scene.Layout.groups[0], "hills", false));
			g.items[0].pos = Vector3.zero;
			Assert.Equal(new Vector3(0.5f, 0, -3), back.savedGroups[0].group.items[0].pos);
			// Replacing keeps a single entry, now holding group_0's three items.
			Assert.True(back.addCopyOfGroup(scene.Layout.groups[0], "hills", true));
			Assert.Single(back.savedGroups);
			Assert.Equal(3, back.savedGroups[0].group.items.Length);
			SBData.LevelBackground copy = scene.Layout.clone();
			// clone keeps group names and copies the items instead of sharing them.
			Assert.Equal("group 1", copy.groups[1].name);
			Assert.NotSame(g.items[1], copy.groups[1].items[1]);
		}
	}
}
