/*
 * Plays the whole game through the host: each test builds a GameScene, presses buttons and
 * advances frames by command, then checks screens, coins, lives, unlocks and the printed text. The
 * constructor calls FreshStart before building, and saved settings and premium survive a later
 * FreshStart with a new build, which tests use to act as a new launch. Run captures all output of
 * a batch of commands, and PlayWell steers the board by touch so that balls bounce and levels can
 * be won.
 */
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The game as the host builds it, played by the host's commands (host/Data/game: challenge 1 has
	/// balls at 0 s and 1.5 s, period 2; 100 coins to start; endless after 10 challenges).</summary>
	public class GameStartTests : EngineTest
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test has its own scene.
		/// </summary>
		private readonly GameScene scene = new GameScene();

		public GameStartTests()
		{
			// FreshStart comes before the build so the scene starts from reset state; the build's
			// printed output is captured and dropped.
			GameTests.FreshStart();
			GameTests.Output(() => scene.Build(new string[0]));
		}

		/// <summary>Runs host commands, one a string; returns what they printed.</summary>
		private string Run(params string[] commands)
		{
			// Each command string is split on spaces into host words, and the whole batch's output
			// comes back as one string.
			return GameTests.Output(() => { foreach (string c in commands) Program.Execute(scene, c.Split(' ')); });
		}

		/// <summary>Plays well: each frame the board goes under the slot the lowest falling ball lands on, unless a
		/// standing static board covers that slot.</summary>
		private void PlayWell(float seconds)
		{
			// Each second is 60 steps of Program.FrameTime.
			for (int i = 0; i < seconds * 60; i++) {
				// The lowest falling ball is the one that lands next.
				TOBall next = scene.Balls().Where(GameScene.Falling).OrderBy(b => b.tr.position.y).FirstOrDefault();
				if (next != null) {
					int slot = GameScene.NextSlot(next);
					// When a standing static board already covers that slot it catches the ball,
					// so the moving board goes to the next slot, wrapping from 2 to 0.
					if (scene.StaticBoard.gameObject.activeSelf && slot == scene.StaticBoard.slotIndex) slot = (slot + 1) % 3;
					// Touches the centre of the slot: slot 1 on a 1200-wide screen is at x (1 +
					// 0.5) × 1200 / 3 = 600.
					scene.Touch((slot + 0.5f) * Screen.width / 3);
				}
				Player.Step(Program.FrameTime);
			}
		}

		[Fact]
		public void AttractModePlaysLevelsInTurnAndEveryBallMovesEveryFrame()
		{
			Assert.True(scene.MainMenu.Active);
			Assert.False(scene.Hud.Active || scene.Challenges.Active || scene.Result.Active || scene.Pause.gameObject.activeSelf);
			int started = 0, kills = 0;
			// 25 s of attract mode: a level starts when the ball list goes from empty to
			// non-empty; a kill is a drop in count with balls left, and every surviving ball must
			// have moved in that frame.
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
	
		[Fact]
		public void ChallengeListEnablesLevelsUpToTheUnlockedOneAndOpensTheShopForIt()
		{
			// UnlockedLevel is one less than the highest playable challenge: 2 enables 1 to 3 and
			// highlights 3.
			TOProgress.UnlockedLevel = 2;
			Assert.Contains("buttons: 1 | 2 | 3 (highlighted) | 4 (off) | 5 (off)", Run("press Challenges"));
			// A disabled button only prints that it does not respond and leaves the list open.
			Assert.Contains("4 (off) does not respond", Run("press 4"));
			Assert.True(scene.Challenges.Active);
			Run("press Back");
			Assert.True(scene.MainMenu.Active && !scene.Challenges.Active);

			Run("press Challenges", "press 3");
			// Choosing a level opens the HUD with the power-up shop; the platform stays off until
			// Play.
			Assert.True(scene.Hud.Active && scene.Hud.powerupPopup.gameObject.activeSelf && !scene.Challenges.Active);
			Assert.Equal("Challenge: 3", scene.Hud.powerupPopup.levelName.text);
			Assert.False(scene.Platform.enabled);
		}

		[Fact]
		public void ShopChargesRefusesAndLimitsThenPlayStartsWithTheBoughtPowerups()
		{
			Run("press Challenges", "press 1");
			// From 100 coins, Double Coins (50) and Extra Life (40) leave 10, too few for a second
			// Extra Life; Double Coins turns off after one purchase, and Hard Mode is not offered
			// in challenges.
			string bought = Run("press Double Coins", "press Extra Life", "press Extra Life");
			Assert.Equal(10, TOProgress.Coin);
			Assert.Contains("Double Coins 50 x1 [double coins] (off) | Static Board 30 [static board] | Extra Life 40 x1 [heart] | Play", bought);
			Assert.DoesNotContain("Hard Mode", bought);
			// With 200 coins, two more Extra Lives (80) and the Static Board (30) leave 90, and
			// Extra Life stops at x3.
			TOProgress.Coin = 200;
			Assert.Contains("Extra Life 40 x3 [heart] (off)", Run("press Extra Life", "press Extra Life", "press Static Board"));
			Assert.Contains("Extra Life 40 x3 [heart] (off) does not respond", Run("press Extra Life"));
			Assert.Equal(90, TOProgress.Coin);

			Run("press Play");
			Assert.False(scene.Hud.powerupPopup.gameObject.activeSelf);
			Assert.True(scene.Platform.enabled);
			// Each bought Extra Life adds one life, so three give 3.
			Assert.Equal(3, scene.Lives);
			Assert.True(scene.StaticBoard.hasHealth);
			// Double coins: the first bounce (on slot 0, where the board starts) gives 2.
			Run("frames 90");
			Assert.Equal(92, TOProgress.Coin);
		}

		[Fact]
		public void BallsSpawnOnScheduleBounceOnTheBoardOrTheStaticBoardAndFallElsewhere()
		{
			Run("press Challenges", "press 1", "press Static Board", "press Play");
			Assert.Empty(scene.Balls());
			// The ball due at 0 s appears within 20 frames and the one due at 1.5 s by frame 110.
			Run("frames 20");
			Assert.Single(scene.Balls());
			Run("frames 90");
			Assert.Equal(2, scene.Balls().Count);
			// Touching at x 1000 moves the board to slot 2.
			Run("touch 1000");
			Assert.Equal(2, scene.Platform.board.currentSlot);

			// Six bounces, one of them on the static board.
			PlayWell(8);
			Assert.False(scene.StaticBoard.hasHealth);
			// 100 - 30 for the static board + 1 coin for each of six bounces = 76; its one hit
			// used up the static board's health.
			Assert.Equal(100 - 30 + 6, TOProgress.Coin);
			Run("frames 20");
			Assert.Equal("SUCCESS!", scene.Result.title.text);

			// Back to level 1 with the board away from the first landing slot: the ball falls.
			Run("press Retry", "press Play", "touch 1000", "frames 120");
			Assert.True(scene.Result.Active);
			Assert.Equal("FAIL!", scene.Result.title.text);
		}

		[Fact]
		public void AMissCostsALifeOrEndsTheLevelAndWinningUnlocksTheNext()
		{
			// With one extra life, missing the first ball spends it: lives drop to 0, Life Lost
			// shows, and the platform stops.
			Run("press Challenges", "press 1", "press Extra Life", "press Play", "touch 1000", "frames 90");
			Assert.Equal("Life Lost", scene.Hud.readyText.text);
			Assert.True(scene.Hud.readyText.gameObject.activeSelf);
			Assert.Equal(0, scene.Lives);
			Assert.False(scene.Platform.enabled);
			// After 90 more frames the message is gone and play resumes.
			Run("frames 90");
			Assert.False(scene.Hud.readyText.gameObject.activeSelf);
			Assert.True(scene.Platform.enabled);
			// The next miss, with no lives left, ends the level as a fail, so Next stays off.
			Run("frames 240");
			Assert.True(scene.Result.Active && !scene.Hud.Active);
			Assert.Equal("FAIL!", scene.Result.title.text);
			Assert.Contains("Next (off) does not respond", Run("press Next"));

			Run("press Retry");
			Assert.Equal("Challenge: 1", scene.Hud.powerupPopup.levelName.text);
			Run("press Play");
			PlayWell(9);
			Assert.Equal("SUCCESS!", scene.Result.title.text);
			// Winning level 1 sets UnlockedLevel to 1, which makes level 2 playable.
			Assert.Equal(1, TOProgress.UnlockedLevel);

			Run("press Next");
			Assert.Equal("Challenge: 2", scene.Hud.powerupPopup.levelName.text);
			Run("press Play", "touch 1000", "frames 120");
			Assert.Equal("FAIL!", scene.Result.title.text);
			// Going to the menu from the result opens the challenge list with 2 now highlighted.
			Assert.Contains("buttons: 1 | 2 (highlighted) | 3 (off)", Run("press Menu"));
			Assert.True(scene.Challenges.Active);
		}

		[Fact]
		public void EndlessIsRefusedUntilEnoughChallengesThenScoresKeepsTheHighScoreAndReportsIt()
		{
			// Endless needs 10 challenges beaten; the warning's second text says so and OK closes
			// it.
			Run("press Endless");
			Assert.True(scene.Warning.gameObject.activeSelf);
			Assert.Equal("You need to beat 10 challenges to unlock endless mode.", scene.Warning.texts[1].text);
			Run("press OK");
			Assert.False(scene.Warning.gameObject.activeSelf);
			Assert.True(scene.MainMenu.Active);

			// UnlockedLevel 9 makes challenge 10 playable; winning it removes the locked mark from
			// Endless.
			TOProgress.UnlockedLevel = 9;
			Run("press Challenges", "press 10", "press Play");
			PlayWell(9);
			Assert.Contains("Endless [endless]", Run("press Menu", "press Back"));
			Run("press Endless");
			Assert.Equal("Endless", scene.Hud.powerupPopup.levelName.text);
			// Hard Mode is bought in the endless shop; the HUD label reads "Score: " and a number,
			// parsed from index 7, the length of that prefix.
			Run("press Hard Mode", "press Play");
			Assert.True(scene.Platform.hardMode);
			PlayWell(10);
			Assert.StartsWith("Score: ", scene.Hud.ballCountLabel.text);
			Assert.True(int.Parse(scene.Hud.ballCountLabel.text.Substring(7)) >= 5, scene.Hud.ballCountLabel.text);

			// 600 idle frames end the run; the result title repeats the score label, and the new
			// high score is shown, kept and reported through the leaderboard calls whose log lines
			// are checked.
			string over = Run("frames 600");
			Assert.True(scene.Result.Active);
			Assert.Equal(scene.Hud.ballCountLabel.text, scene.Result.title.text);
			int score = TOProgress.HighScore;
			Assert.Equal("New High Score: " + score, scene.Result.highScoreLabel.text);
			Assert.Contains("[PlayGames] score " + score + " to YOUR_LEADERBOARD_ID kept", over);
			Assert.Contains("[PlayGames] leaderboard YOUR_LEADERBOARD_ID, best " + score, Run("press Leaderboard"));
			Run("press Home");
			Assert.True(scene.MainMenu.Active);
		}

		[Fact]
		public void PauseStopsTheBallsAndResumeRestartHomeAndTheSoundTogglesWork()
		{
			Run("press Challenges", "press 1", "press Play", "frames 40");
			TOBall ball = scene.Balls().Single();
			Vector3 at = ball.tr.localPosition;
			// 60 paused frames leave the ball where it was.
			Run("press Pause", "frames 60");
			Assert.True(scene.Pause.gameObject.activeSelf);
			// The pause menu covers the HUD: its Pause button cannot be pressed again.
			Assert.Contains("no button \"Pause\" on the screen", Run("press Pause"));
			Assert.Equal(at, ball.tr.localPosition);
			// Turning music and sound off greys both toggles and stops the music, so after Resume
			// no bounce sound plays.
			string toggled = Run("press Music", "press Sound");
			Assert.Contains("Music (grey) | Sound (grey)", toggled);
			Assert.False(scene.Music.Audio.isPlaying);

			Run("press Resume", "frames 1");
			Assert.False(scene.Pause.gameObject.activeSelf);
			Assert.NotEqual(at, ball.tr.localPosition);
			Assert.DoesNotContain("[Audio] play bounce", Run("frames 60"));

			// Restart goes back to the shop with no balls left.
			Run("press Pause", "press Restart");
			Assert.True(scene.Hud.powerupPopup.gameObject.activeSelf);
			Assert.Empty(scene.Balls());
			Run("press Play", "press Pause", "press Home");
			Assert.True(scene.MainMenu.Active && !scene.Hud.Active);

			// The settings are kept for the next start.
			GameTests.FreshStart();
			GameTests.Output(() => new GameScene().Build(new string[0]));
			Assert.False(TOSound.SoundEnabled || TOSound.FxEnabled);
		}

		[Fact]
		public void OptionsToggleTheSoundLinkTheCreditsAndEachLevelGroupHasItsTheme()
		{
			// The options panel turns only music off, the two credit buttons open their links, and
			// Close hides the panel.
			string options = Run("press Options", "press Music", "press Bensound", "press Incompetech", "press Close");
			Assert.Contains("Music (grey) | Sound | Bensound", options);
			Assert.Contains("[OpenURL] http://www.bensound.com/", options);
			Assert.Contains("[OpenURL] http://incompetech.com/", options);
			Assert.False(scene.Options.gameObject.activeSelf);
			Assert.False(TOSound.SoundEnabled);
			Assert.True(TOSound.FxEnabled);

			// Level 5 belongs to the second theme group: its music is set but stopped while music
			// is off, and background index 1 is saved; level 1 uses the first theme and plays once
			// music is back on.
			TOProgress.UnlockedLevel = 4;
			Assert.Contains("music \"theme 2\" stopped, music off, fx on; backdrop \"backdrop 2\", board \"board2.png\"", Run("press Challenges", "press 5"));
			Assert.Equal(1, PlayerPrefs.GetInt(TOBackgroundMusic.BACKGROUND_INDEX, 0));
			Run("press Pause", "press Home", "press Options", "press Music", "press Close", "press Challenges");
			Assert.Contains("music \"theme 1\" playing, music on, fx on; backdrop \"backdrop 1\", board \"board1.png\"", Run("press 1"));
		}

		[Fact]
		public void PremiumAnswersUnpaidAndResultScreensShowAnAdAsTheFailMenuDecides()
		{
			// Billing is unavailable, so the purchase fails and restore reports nothing bought;
			// premium stays off and Endless stays locked.
			string billing = Run("press Upgrade", "press Buy", "press Restore", "press Close");
			Assert.Contains("[OpenIAB] purchase premium: billing unavailable", billing);
			Assert.Contains("[Android dialog] : You haven't purchased this item before.", billing);
			Assert.False(TOProgress.PremiumMode);
			Assert.Contains("buttons: Challenges | Endless [endless locked] | Upgrade |", billing);

			// Of three fails in a row, only the second shows an interstitial ad; the fail menu
			// makes that choice.
			Assert.DoesNotContain("[Ads]", Run("press Challenges", "press 1", "press Play", "touch 1000", "frames 120"));
			Assert.Equal("FAIL!", scene.Result.title.text);
			Assert.Contains("[Ads] interstitial YOUR_AD_UNIT_ID shown", Run("press Retry", "press Play", "touch 1000", "frames 120"));
			Assert.DoesNotContain("[Ads]", Run("press Retry", "press Play", "touch 1000", "frames 120"));
		}

		[Fact]
		public void APurchaseGrantsPremiumAndAFreshStartStartsPremium()
		{
			Run("press Upgrade");
			// Raising the purchase success event by hand grants premium; within 30 frames the
			// Upgrade panel closes.
			Assert.Contains("[Android dialog] Success: You have a premium account now.", GameTests.Output(() => OpenIABEventManager.purchaseSucceeded("premium")));
			string granted = Run("frames 30");
			Assert.False(scene.Upgrade.gameObject.activeSelf);
			Assert.Contains("Premium Active (off) | Free Coins", granted);

			// Premium is saved, so a fresh start with a new scene starts in premium mode.
			GameTests.FreshStart();
			Assert.Contains("Premium Active (off) | Free Coins", GameTests.Output(() => new GameScene().Build(new string[0])));
			Assert.True(TOProgress.PremiumMode);
		}

		[Fact]
		public void RestartDuringLifeLostStartsCleanAndWaitsForPlay()
		{
			// Restart during the Life Lost pause must cancel it: 120 frames later the shop is up,
			// the message is hidden, the platform is off and there are no balls.
			Run("press Challenges", "press 1", "press Extra Life", "press Play", "touch 1000", "frames 100");
			Assert.Equal("Life Lost", scene.Hud.readyText.text);
			Run("press Pause", "press Restart", "frames 120");
			Assert.True(scene.Hud.powerupPopup.gameObject.activeSelf);
			Assert.False(scene.Hud.readyText.gameObject.activeSelf);
			Assert.False(scene.Platform.enabled);
			Assert.Empty(scene.Balls());

			// Playing again spawns both scheduled balls as two distinct objects.
			Run("press Play", "touch 100", "frames 120");
			Assert.Equal(2, scene.Balls().Distinct().Count());
		}
	}
}
