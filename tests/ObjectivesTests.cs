/*
 * Tests the objectives scene end to end. Each test writes pipe-separated objective lines to a
 * level file in the temporary data path, builds the scene from that file, and drives it with
 * space-split commands through Program.Execute, each of which must return true. Results are read
 * from the per-objective flags of the last game and from saved progress, keyed by level id and
 * objective index. Because DataPath lasts for the whole test, a second build reads back what
 * earlier games saved.
 */
using System.IO;
using Host;
using Xunit;

namespace Tests
{
	public class ObjectivesTests : EngineTest
	{
		private ObjectivesScene build(params string[] lines)
		{
			// The base class only sets the path, so the directory is created here; every call
			// overwrites the same level.txt.
			Directory.CreateDirectory(DataPath);
			string file = Path.Combine(DataPath, "level.txt");
			File.WriteAllLines(file, lines);
			var scene = new ObjectivesScene();
			scene.Build(new[] { file });
			return scene;
		}

		private static void run(ObjectivesScene scene, params string[] commands)
		{
			foreach (string c in commands) Assert.True(Program.Execute(scene, c.Split(' ')));
		}

		/// <summary>
		/// The second column is the key that add commands update; the last three give value type,
		/// comparison and target.
		/// </summary>
		private static readonly string[] level = {
			"coins | coins | Integer | GreaterThanOrEqualTo | 10",
			"few coins | coins | Integer | LessThan | 10",
			"time | time | Float | EqualTo | 0.75",
			"falls | falls | Integer | NotEqualTo | 0",
			"exit | exit | NoValue | DoesNotMatter | 0",
		};

		[Fact]
		public void EndReportsEachObjectiveAsItsComparisonSays()
		{
			var scene = build(level);
			// Totals per key: coins 6+4=10 meets >= 10 but fails < 10, time 0.5+0.25 equals 0.75,
			// falls stays 0 and fails != 0, and exit has no value and passes. A plain start is
			// saved under level "1".
			run(scene, "start", "add coins 6", "add coins 4", "add time 0.5", "add time 0.25", "add 9 3", "end");
			Assert.Equal(new[] { true, false, true, false, true }, scene.List.completedObjectiveIndexesInLastGame);
			Assert.True(scene.Progress.isCompleted("1", 0));
			Assert.False(scene.Progress.isCompleted("1", 1));
		}

		[Fact]
		public void CompletionSurvivesARestartAndIsReportedOnlyOnce()
		{
			run(build(level), "start 7", "add falls 1", "end");
			var again = build(level);
			Assert.True(again.Progress.isCompleted("7", 3));
			Assert.False(again.Progress.isCompleted("7", 0));
			Assert.False(again.Progress.isCompleted("1", 3));
			// Falls 2 would pass, but index 3 is already saved for level 7, so only the newly met
			// coins objective is flagged and saved.
			run(again, "start 7", "add falls 2", "add coins 10", "end");
			Assert.Equal(new[] { true, false, false, false, false }, again.List.completedObjectiveIndexesInLastGame);
			Assert.True(build(level).Progress.isCompleted("7", 0));
		}

		[Fact]
		public void UpdatesOutsideALevelAreLoggedAndNotCounted()
		{
			var scene = build(level);
			// The add before the first start and the one after an end fall outside a level, so
			// every game sees falls 0.
			run(scene, "add falls 1", "end", "start", "end", "add falls 1", "start", "end");
			Assert.False(scene.List.completedObjectiveIndexesInLastGame[3]);
			Assert.False(scene.Progress.isCompleted("1", 3));
		}
	}
}
