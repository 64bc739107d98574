/*
 * Unit tests for the core helpers, run on the engine test base: polygon triangulation, state
 * removal in a state machine, a list with stable ids, a component pool, a file-backed data list,
 * an evicting cache, array helpers and deferred destruction. Each test builds its object directly
 * and checks the results. Some tests advance frames with Frames, because that behaviour only shows
 * once a frame has ended.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Collections;
using StateMachine;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class CoreTests : EngineTest
	{
		[Fact]
		public void TriangulatorCutsAConcavePolygonIntoTrianglesCoveringItsArea()
		{
			// An L shape (area 3) with a reflex corner at (1,1).
			var pts = new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) };
			// Triangulate returns indices into pts, three per triangle. A simple polygon with n
			// corners splits into n - 2 triangles, so these six corners give 4 triangles and 12
			// indices.
			int[] tris = new Triangulator(pts).Triangulate();
			Assert.Equal(12, tris.Length);
			float area = 0;
			for (int i = 0; i < tris.Length; i += 3) {
				Vector2 a = pts[tris[i]], b = pts[tris[i + 1]], c = pts[tris[i + 2]];
				// The 2D cross product of ab and ac is twice the signed area of the triangle. A
				// negative value means clockwise winding, so each triangle adds -cross / 2 to the
				// total.
				float cross = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
				Assert.True(cross < 0, "clockwise");
				area += -cross / 2;
				Vector2 centre = (a + b + c) / 3;
				// A centroid with both coordinates above 1 would lie in the missing square of the
				// L, which is outside the polygon.
				Assert.False(centre.x > 1 && centre.y > 1, "no triangle over the notch");
			}
			// The summed triangle areas must match the L's area of 3 to four decimals.
			Assert.Equal(3f, area, 4);
		}

		[Fact]
		public void RemovingAStateDropsItsConnectionsAndRenumbersTheOthersTargets()
		{
			var m = new StateMachineData<State<Connection>, Connection>();
			for (int i = 0; i < 4; i++) m.addState(new State<Connection>());
			// The links run 0→2, 0→3, 1→3, 3→0 and 3→2. Removing state 2 should drop 0→2 and 3→2
			// and shift old state 3 down to index 2. That leaves state 0 with target "2", state 1
			// with "2", and the moved state with "0".
			int[][] links = { new[] { 0, 2 }, new[] { 0, 3 }, new[] { 1, 3 }, new[] { 3, 0 }, new[] { 3, 2 } };
			foreach (int[] l in links) Assert.True(m.addConnection(new Connection(), l[0], l[1]));
			m.removeState(2);
			// Each state is turned into a comma-joined list of its connections' target indices.
			var targets = Enumerable.Range(0, m.Count).Select(s => string.Join(",", Enumerable.Range(0, m[s].Count).Select(c => m[s][c].targetStateIndex)));
			Assert.Equal(new[] { "2", "2", "0" }, targets);
		}

		[Fact]
		public void ConstantIndexedListKeepsIdsAcrossRemovalsAndReusesHoles()
		{
			var l = new ConstantIndexedList<string>();
			int a = l.addElement("a"), b = l.addElement("b"), c = l.addElement("c");
			// Removing b leaves a hole, but a and c keep their ids.
			l.removeAt(b);
			Assert.Equal("c", l[c]);
			string s;
			Assert.False(l.tryGetElement(b, out s));
			// Enumeration yields key/value pairs and skips the freed id.
			Assert.Equal(new[] { a, c }, l.Select(p => p.Key).ToArray());
			// The next add fills the hole left by b instead of taking a new id.
			Assert.Equal(b, l.addElement("d"));
			Assert.Equal("d", l[b]);
		}

		[Fact]
		public void IndexedComponentCashReusesPooledObjectsAndDestroysPastItsLimit()
		{
			int made = 0;
			// The factory counts how many objects it creates. Both calls on the next line must
			// create objects because the pool starts empty.
			var cash = new IndexedComponentCash(id => { made++; return new GameObject("pooled").transform; });
			Component first = cash.generateObject(0), second = cash.generateObject(0);
			// The second argument is the pool limit for the id. With limit 1 the first object is
			// deactivated and kept, and the second one, past the limit, is destroyed.
			cash.deleteObject(0, 1, first);
			Assert.False(first.gameObject.activeSelf);
			cash.deleteObject(0, 1, second);
			Frames(1);
			// A destroyed Unity object compares equal to null, but only after the frame has ended.
			Assert.True(second == null, "past the limit it is destroyed");
			Component again = cash.generateObject(0);
			Assert.Same(first, again);
			Assert.True(again.gameObject.activeSelf);
			// The third generateObject took the pooled object, so the factory ran only twice.
			Assert.Equal(2, made);
		}

		[Fact]
		public void IndexedComponentCashWithLimitZeroStillGeneratesForThatId()
		{
			var cash = new IndexedComponentCash(id => new GameObject("pooled").transform);
			Component first = cash.generateObject(3);
			// A limit of 0 keeps nothing, so the next request for id 3 must create a new object.
			cash.deleteObject(3, 0, first);
			Component next = cash.generateObject(3);
			Assert.NotSame(first, next);
			Assert.True(next.gameObject.activeSelf);
		}

		/// <summary>A list of texts, one file each.</summary>
		private class TextList : DataList<string>
		{
			protected override string read(Stream s) { return new StreamReader(s).ReadToEnd(); }
			/// <summary>
			/// StreamWriter buffers its text, so Flush is what moves it into the stream before the
			/// writer goes out of use.
			/// </summary>
			protected override void write(Stream s, string t) { var w = new StreamWriter(s); w.Write(t); w.Flush(); }
		}

		[Fact]
		public void DataListReadsBackTheLastSaveAndTheDefaultForAnUnknownName()
		{
			var list = ScriptableObject.CreateInstance<TextList>();
			list.setPath("texts");
			list.saveObject("a", "a longer text");
			// Saving a shorter text over a longer one checks that the stored file is replaced,
			// with no tail of the old text left behind.
			list.saveObject("a", "short");
			Assert.Equal("short", list.getObject("a"));
			// The second argument is the value returned for a name that was never saved.
			Assert.Equal("none", list.getObject("b", "none"));
			Assert.Equal(new[] { "a" }, list.getAllObjects());
		}

		[Fact]
		public void MGCashEvictsTheOldestAndCanAddAPoppedKeyAgain()
		{
			var evicted = new List<object>();
			// Capacity is 2, and each evicted item is passed to the callback.
			var cash = new MGCash<int>(2, evicted.Add);
			cash.addItem(1);
			cash.addItem(2);
			// pop returns and removes the newest item, so key 2 can be added again.
			Assert.Equal(2, cash.pop());
			cash.addItem(2);
			// A third item goes past the capacity and evicts the oldest one, 1.
			cash.addItem(3);
			Assert.Equal(new object[] { 1 }, evicted.ToArray());
			// itemEnumerable lists the newest item first.
			Assert.Equal(new object[] { 3, 2 }, cash.itemEnumerable.ToArray());
		}

		[Fact]
		public void CommonCollectionsArrayHelpersServeExtensionAndStaticCalls()
		{
			// add appends and insert(0, …) prepends; each returns the resulting array, so the
			// calls chain.
			int[] a = new[] { 1, 2 }.add(3).insert(0, 0);
			Assert.Equal(new[] { 0, 1, 2, 3 }, a);
			Assert.Equal(new[] { 0, 2, 3 }, CommonCollections.delete(a, 1));
			// Deleting the only element gives null, not an empty array.
			Assert.Null(new[] { 7 }.delete(0));
			// getLength treats a null array as having length 0.
			Assert.Equal(0, ((int[])null).getLength());
			Assert.Equal(4, CommonCollections.getLength<int>(a));
		}

		[Fact]
		public void DestroyObjOnAGameObjectDestroysItAtTheEndOfTheFrame()
		{
			var go = new GameObject("x");
			go.DestroyObj();
			// Destruction is deferred, so the reference stays non-null until the frame ends.
			Assert.True(go != null);
			Frames(1);
			Assert.True(go == null);
		}
	}
}
