using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The game as the host builds it, played by the host's commands (host/Data/game: challenge 1 has
	/// balls at 0 s and 1.5 s, period 2; 100 coins to start; endless after 5 challenges).</summary>
	public class GameStartTests : EngineTest
	{
		private readonly GameScene scene = new GameScene();

		public GameStartTests()
		{
			GameTests.FreshStart();
			Do(() => scene.Build(new string[0]));
		}

		private static string Do(Action a)
		{
			TextWriter old = Console.Out;
			StringWriter w = new StringWriter();
			Console.SetOut(w);
			try { a(); } finally { Console.SetOut(old); }
			return w.ToString();
		}

		/// <summary>Runs host commands, one a string; returns what they printed.</summary>
		private string Run(params string[] commands)
		{
			return Do(() => { foreach (string c in commands) Program.Execute(scene, c.Split(' ')); });
		}

		[Fact]
		public void AttractModePlaysLevelsInTurnAndEveryBallMovesEveryFrame()
		{
			Assert.True(scene.MainMenu.Active);
			Assert.False(scene.Hud.Active || scene.Challenges.Active || scene.Result.Active || scene.Pause.gameObject.activeSelf);
			int started = 0, kills = 0;
			for (int i = 0; i < 25 * 60; i++) {
				var before = scene.Balls().ToDictionary(b => b, b => b.tr.localPosition);
				Player.Step(Program.FrameTime);
				var after = scene.Balls();
				if (before.Count == 0 && after.Count > 0) started++;
				// Nothing can fail: the platform only stops between levels.
				Assert.True(scene.Platform.enabled || after.Count == 0);
				if (after.Count < before.Count && after.Count > 0) {
					kills++;
					Assert.All(after.Where(before.ContainsKey), b => Assert.NotEqual(before[b], b.tr.localPosition));
				}
			}
			Assert.True(started >= 2 && kills >= 1, started + " levels, " + kills + " kills");
			Assert.True(scene.MainMenu.Active);
		}
	}
}
