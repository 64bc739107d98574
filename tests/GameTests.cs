using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The game's logic through its own classes: survival generator, saved progress.</summary>
	public class GameTests : EngineTest
	{
		public GameTests() { FreshStart(); }

		/// <summary>What a new process starts with: no engine state, no game singletons.</summary>
		internal static void FreshStart()
		{
			Player.Reset();
			foreach (Type t in new[] { typeof(TOProgress), typeof(TOIAP), typeof(TOSound) })
				t.GetField("_shared", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>The values prefab: 50 starting coins; one survival base level, balls at 0 s
		/// and 1 s with a 2 s period.</summary>
		private static void RegisterValues()
		{
			GameObject go = new GameObject("values");
			TOGameValues v = go.AddComponent<TOGameValues>();
			v.initialCoinCount = 50;
			v.slotCount = 3;
			v.survivalParameters = new TOGameValues.SurvivalParameters();
			v.survivalBaseChallenges = go.AddComponent<TOLevelListData>();
			v.survivalBaseChallenges.levels = new[] { new TOLevelData {
				ballsInfos = new[] { new TOLevelData.BallSpawnInfo { time = 0 }, new TOLevelData.BallSpawnInfo { time = 1 } } } };
			Resources.Register("Trioo/Shared/values", go);
		}

		internal static string Output(Action a)
		{
			TextWriter old = Console.Out;
			StringWriter w = new StringWriter();
			Console.SetOut(w);
			try { a(); } finally { Console.SetOut(old); }
			return w.ToString();
		}

		[Fact]
		public void SurvivalQueueSpeedsUpWithTimeAndHardMode()
		{
			RegisterValues();
			TOLevelData level = TOLevelData.createSurvival(7);
			Assert.Equal(int.MaxValue, level.levelCount);
			var first = level.getBallInfo(0, 0f, false);
			Assert.Same(first, level.getBallInfo(0, 9f, false));
			var second = level.getBallInfo(1, 0f, false);
			// The next chunk is built when the queue runs dry, at the time then given: 40 s.
			var third = level.getBallInfo(2, 40f, false);

			Assert.Equal(2 / (Mathf.Log10(6) * 0.9f + 0.29f), first.practicalPeriod, 3);
			Assert.Equal(2 / 1.19f, third.practicalPeriod, 3);
			Assert.Equal(first.isReversed, second.isReversed);
			Assert.Equal(first.time + 1 / (Mathf.Log10(6) * 0.9f + 0.29f), second.time, 3);
			// Too close to the last ball: pushed back so its half period lands 0.3 s after that
			// ball's spare period and a half.
			Assert.Equal(second.time + 2.5f * second.practicalPeriod + 0.3f, third.time + 0.5f * third.practicalPeriod, 3);

			// Hard mode plays as if 60 s later: -20 s counts as 40 s.
			Assert.Equal(2 / 1.19f, TOLevelData.createSurvival(7).getBallInfo(0, -20f, true).practicalPeriod, 3);
		}

		[Fact]
		public void ProgressIsSavedUnderPersistentDataPathAndReadBackInAFreshStart()
		{
			RegisterValues();
			Assert.Equal(50, TOProgress.Coin);
			Assert.Equal(13, new FileInfo(Path.Combine(DataPath, "TOProgress", "IO")).Length);
			TOProgress.Coin = 120;
			TOProgress.UnlockedLevel = 4;
			TOProgress.HighScore = 77;
			TOProgress.saveMain();
			TOProgress.Coin = 999;

			FreshStart();
			Assert.Equal(120, TOProgress.Coin);
			Assert.Equal(4, TOProgress.UnlockedLevel);
			Assert.Equal(77, TOProgress.HighScore);
			Assert.False(TOProgress.PremiumMode);
		}
	}
}
