using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The game's logic through its own classes: survival generator, saved progress,
	/// sound settings, premium purchase, powerup shop.</summary>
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

		private static T Child<T>(GameObject parent, string name) where T : Component
		{
			T c = new GameObject(name).AddComponent<T>();
			c.transform.parent = parent.transform;
			return c;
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

		[Fact]
		public void SoundSettingsPersistAndTintTheToggles()
		{
			GameObject go = new GameObject("options");
			TOOptions options = go.AddComponent<TOOptions>();
			options.widget = go.AddComponent<UIWidget>();
			options.soundButtonWidget = Child<UIButton>(go, "fx");
			options.musicButtonWidget = Child<UIButton>(go, "music");
			UIWidget music = options.musicButtonWidget.gameObject.AddComponent<UIWidget>();
			bool heard = false;
			TOSound.SoundChanged += s => heard = s.enabled;
			Assert.True(heard);

			options.musicToggle();
			Assert.False(heard);
			Assert.Equal(new Color(0.5f, 0.5f, 0.5f), music.color);
			Assert.True(TOSound.FxEnabled);

			FreshStart();
			Assert.False(TOSound.SoundEnabled);
			Assert.True(TOSound.FxEnabled);
			heard = true;
			TOSound.SoundChanged += s => heard = s.enabled;
			Assert.False(heard);
		}

		[Fact]
		public void PremiumPurchaseAndRestoreAnswerUnpaid()
		{
			RegisterValues();
			TOMainMenuPanel menu = new GameObject("main menu").AddComponent<TOMainMenuPanel>();
			menu.survivalButton = Child<UIButton>(menu.gameObject, "survival");
			menu.upgradeButton = Child<UIWidget>(menu.gameObject, "upgrade");
			UIButton upgrade = menu.upgradeButton.gameObject.AddComponent<UIButton>();
			UILabel label = Child<UILabel>(menu.upgradeButton.gameObject, "label");
			menu.upgradePopup = Child<TOPopup>(menu.gameObject, "upgrade popup");
			Frames(1);

			string output = Output(() => { menu.upgrade(); menu.restorePurchase(); });
			Assert.Contains("purchaseFailedEvent", output);
			Assert.Contains("[Android dialog] : You haven't purchased this item before.", output);
			Assert.DoesNotContain("premium account", output);
			Assert.False(TOProgress.PremiumMode);
			Assert.Equal("Upgrade", label.text);
			Assert.True(upgrade.isEnabled);
		}

		[Fact]
		public void PowerupIsRefusedWhenCoinsAreShort()
		{
			RegisterValues();
			GameObject types = new GameObject("powerup types");
			TOPowerupData data = types.AddComponent<TOPowerupData>();
			data.types = new TOPowerupData.PowerupTypeList();
			data.types.addElement(new TOPowerupData.PowerupType { name = "Double coins", price = 100, maxUsage = 1 });
			Resources.Register("Trioo/Shared/powerup types", types);

			GameObject hudGo = new GameObject("hud");
			hudGo.SetActive(false);
			TOGameHud hud = hudGo.AddComponent<TOGameHud>();
			hud.readyText = Child<UILabel>(hudGo, "ready");
			hud.totalGoldLabel = Child<UILabel>(hudGo, "gold");
			TOPowerupPopup popup = hud.powerupPopup = Child<TOPowerupPopup>(hudGo, "powerups");
			popup.widget = popup.gameObject.AddComponent<UIWidget>();
			popup.levelName = Child<UILabel>(popup.gameObject, "level name");
			popup.grid = Child<UIGrid>(popup.gameObject, "grid");
			TOMultyTextButton res = popup.buttonRes = Child<TOMultyTextButton>(popup.gameObject, "button");
			res.tr = res.transform;
			res.button = res.gameObject.AddComponent<UIButton>();
			res.label = Child<UILabel>(res.gameObject, "price");
			res.labels = new[] { Child<UILabel>(res.gameObject, "count"), Child<UILabel>(res.gameObject, "name") };
			hudGo.SetActive(true);
			Frames(1);

			TOProgress.Coin = 50;
			TOPowerupPopup.PowerupSelection chosen = null;
			popup.prepareForLevel(new TOLevelData { ballsInfos = new TOLevelData.BallSpawnInfo[0] }, s => chosen = s);
			Frames(1);
			TOMultyTextButton button = popup.grid.transform.GetChild(0).GetComponent<TOMultyTextButton>();
			Assert.Equal("Challenge: 1", popup.levelName.text);
			Assert.Equal("100", button.label.text);

			button.button.SendMessage("OnClick");
			Assert.Equal(50, TOProgress.Coin);
			Assert.Equal("", button.labels[0].text);

			TOProgress.Coin = 150;
			button.button.SendMessage("OnClick");
			button.button.SendMessage("OnClick");
			Assert.Equal(50, TOProgress.Coin);
			Assert.Equal("x1", button.labels[0].text);
			Assert.False(button.button.isEnabled);
			popup.play();
			Assert.Equal(1, chosen.usages[0].usedAmount);
		}
	}
}
