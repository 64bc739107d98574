/*
 * Runs the game inside the host. Build creates the camera, sprite sheet, prefabs, platform, music
 * and UI, wakes them, and steps one frame. After that, each command drives the UI and then prints
 * the state. Press and Touch send the same OnClick message a real click would, and Buttons limits
 * them to what the topmost open popup, or else the whole UI, exposes. Several private members of
 * the game classes (the action list, balls, a ball's slot and vertical speed, the static board,
 * the automatic flag, the board's health) are read by reflection, so renaming them breaks this
 * scene at run time rather than at compile time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	/// <summary>The game: what its scene holds (main camera, platform, background music, billing event manager, the
	/// NGUI root with the menu manager and its screens) and the prefabs Cash.cs loads, then played by commands. Progress
	/// and settings are kept under persistentDataPath, so the next run starts where this one left off.</summary>
	[Scene("game", "game [data folder, default Data/game beside the host: levels.txt, atlas.plist]")]
	public partial class GameScene : Scene
	{
		public TOPlatform Platform;
		public TOBackgroundMusic Music;
		public GameObject UI;
		/// <summary>
		/// Binding flags used for every private instance field read by reflection below.
		/// </summary>
		private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

		public override string Commands { get { return "press <button>, touch <screen x>, state"; } }

		public override void Build(string[] args)
		{
			// Defaults to Data/game under the host's base directory. A folder given instead must
			// hold atlas.plist and whatever RegisterPrefabs reads.
			string dataDir = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Data", "game");
			// Tagged MainCamera so that Camera.main finds it when PrintState converts ball
			// positions.
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			SpritesScene.BuildSheet(Path.Combine(dataDir, "atlas.plist"));
			RegisterPrefabs(dataDir);

			GameObject platform = Prefab("platform");
			Platform = platform.AddComponent<TOPlatform>();
			GameObject music = Prefab("background music");
			Music = music.AddComponent<TOBackgroundMusic>();
			Music.Audio = music.AddComponent<AudioSource>();
			Music.Audio.loop = true;
			Music.platform = Platform;
			// Two music groups, one starting at level 0 and one at level 4, each with its own
			// clip, backdrop and board frame name.
			Music.groups = new[] {
				new TOBackgroundMusic.BackgroundGroup { clip = AudioClip.Create("theme 1", 120), background = Placeholder("backdrop 1"), startLevel = 0, boardFrameName = "board1.png" },
				new TOBackgroundMusic.BackgroundGroup { clip = AudioClip.Create("theme 2", 120), background = Placeholder("backdrop 2"), startLevel = 4, boardFrameName = "board2.png" } };
			new GameObject("OpenIABEventManager").AddComponent<OpenIABEventManager>();
			// BuildUI hands Platform to the HUD, so it must run after the platform exists.
			UI = BuildUI();
			// The scene loads: every object wakes, then the first frame starts them.
			foreach (GameObject go in new[] { platform, music, UI }) go.SetActive(true);
			// One frame step, so that the objects have started before the first state is printed.
			Player.Step(Program.FrameTime);
			PrintState();
		}

		public override bool Command(string[] words)
		{
			// An unknown first word returns false and leaves the command to the caller. Every
			// known one prints the state afterwards, so "state" on its own only prints.
			switch (words[0]) {
				case "press":
					// Button names may contain spaces, so the remaining words are joined back
					// together.
					Press(string.Join(" ", words.Skip(1)));
					break;
				case "touch":
					// Parsed with the invariant culture, so "12.5" reads the same under any
					// locale.
					Touch(float.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "state":
					break;
				default:
					return false;
			}
			PrintState();
			return true;
		}

		public override void AfterFrames(int frames) { PrintState(); }

		/// <summary>Clicks the reachable button with that name or label (the topmost if several), then runs frames
		/// until the screen settles: every screen change and popup fade is an ActionEventAdapter.</summary>
		public void Press(string name)
		{
			// A button matches by GameObject name or by any non-empty label text, ignoring case;
			// "upgrade" matches the Upgrade button both ways. LastOrDefault takes the last match
			// in hierarchy order as the topmost.
			UIButton b = Buttons().LastOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase)
				|| Texts(x).Any(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase)));
			if (b == null) {
				Console.WriteLine("no button \"" + name + "\" on the screen");
			} else if (!b.isEnabled) {
				Console.WriteLine(Describe(b) + " does not respond");
			} else {
				// OnClick is the message NGUI sends to a clicked button.
				b.SendMessage("OnClick");
				// The manager's private action list, read after the click so it already holds
				// whatever the click queued.
				var actions = (List<IAction>)typeof(ActionManager).GetField("actions", Private).GetValue(ActionManager.SharedInstance);
				// At least one frame always runs. Frames then continue while any
				// ActionEventAdapter remains queued, up to 120 frames in all.
				for (int i = 0; i == 0 || i < 120 && actions.Any(a => a is ActionEventAdapter); i++) Player.Step(Program.FrameTime);
			}
		}

		/// <summary>A tap at that screen x, on the HUD's full-screen touch area.</summary>
		public void Touch(float x)
		{
			// The position is stored where NGUI keeps the last touch, at mid-screen height, before
			// the click is sent.
			UICamera.lastTouchPosition = new Vector2(x, UnityEngine.Screen.height * 0.5f);
			// Only when the touch area is active in the hierarchy, that is, while the HUD is
			// showing.
			if (TouchArea.gameObject.activeInHierarchy) TouchArea.SendMessage("OnClick");
			else Console.WriteLine("nothing on the screen takes the touch");
		}

		/// <summary>The buttons a touch can reach: those of the open popup, which covers the screen under it, else the screen's.</summary>
		public IEnumerable<UIButton> Buttons()
		{
			// When several popups are open, the last active one in this array wins: Upgrade over
			// Options, over Warning, over Pause.
			Component popup = new Component[] { Pause, Warning, Options, Upgrade }.LastOrDefault(p => p.gameObject.activeSelf);
			// With no popup open, this returns every active button under the root.
			return (popup == null ? UI : popup.gameObject).GetComponentsInChildren<UIButton>();
		}

		private static IEnumerable<string> Texts(UIButton b)
		{
			// Empty texts are skipped, so labels built with "" that the game has not filled
			// neither match nor describe a button.
			return b.GetComponentsInChildren<UILabel>().Where(l => l.text != "").Select(l => l.text);
		}

		private static string Describe(UIButton b)
		{
			// A button without label text is described by its GameObject name.
			string text = Texts(b).Any() ? string.Join(" ", Texts(b)) : b.name;
			if (!string.IsNullOrEmpty(b.normalSprite)) text += " [" + b.normalSprite + "]";
			Color c = b.GetComponent<UIWidget>().color;
			// Being disabled takes precedence over any colour note.
			if (!b.isEnabled) return text + " (off)";
			// A non-white colour whose three channels are equal, such as (0.5, 0.5, 0.5), counts
			// as grey; any other non-white colour counts as highlighted. Alpha is not checked.
			if (c.r != 1 || c.g != 1 || c.b != 1) return text + (c.r == c.g && c.g == c.b ? " (grey)" : " (highlighted)");
			return text;
		}

		/// <summary>The balls in flight: screen position, whether falling, the slot each will land on.</summary>
		public List<TOBall> Balls()
		{
			// The field is null until the platform creates its list, in which case an empty list
			// is returned.
			var balls = (List<TOBall>)typeof(TOPlatform).GetField("balls", Private).GetValue(Platform);
			return balls == null ? new List<TOBall>() : balls;
		}

		public static int NextSlot(TOBall b) { return (int)typeof(TOBall).GetField("nextSlot", Private).GetValue(b); }
		/// <summary>
		/// A negative vertical speed means the ball is falling.
		/// </summary>
		public static bool Falling(TOBall b) { return (float)typeof(TOBall).GetField("vely", Private).GetValue(b) < 0; }
		public TOStaticBoard StaticBoard { get { return (TOStaticBoard)typeof(TOPlatform).GetField("staticBoard", Private).GetValue(Platform); } }
		/// <summary>
		/// Lives are the heart sprites currently inside the grid.
		/// </summary>
		public int Lives { get { return Hud.leftLifeHud.grid.GetComponentsInChildren<UISprite>().Length; } }

		public void PrintState()
		{
			// Lists only the screens active in the hierarchy, so the powerup popup, which sits
			// inside the HUD, shows only while the HUD is active too.
			var screens = new Component[] { MainMenu, Challenges, Hud, Hud.powerupPopup, Result, Pause, Warning, Options, Upgrade };
			Console.WriteLine("t=" + Time.time.ToString("F2") + " screen: " + string.Join(", ", screens.Where(s => s.gameObject.activeInHierarchy).Select(s => s.name))
				+ (Manager.blackness.gameObject.activeSelf ? " (fading)" : ""));
			// Labels inside buttons are left out here; they appear with their button instead.
			var labels = UI.GetComponentsInChildren<UILabel>().Where(l => l.text != "" && l.GetComponentInParent<UIButton>() == null);
			Console.WriteLine("  labels: " + string.Join(", ", labels.Select(l => l.name + " \"" + l.text + "\"")));
			// The touch area is left out because it is reached with touch, not press.
			Console.WriteLine("  buttons: " + string.Join(" | ", Buttons().Where(b => b != TouchArea).Select(Describe)));
			Console.WriteLine("  progress: coins " + TOProgress.Coin + ", challenges beaten " + TOProgress.UnlockedLevel + ", high score " + TOProgress.HighScore
				+ ", premium " + (TOProgress.PremiumMode ? "on" : "off"));
			TOLevelData level = Platform.CurrentLevel;
			// With a level, levelID is shown one-based, so 0 prints as "challenge 1". Because +
			// binds inside the else branch, "no level" gets neither the automatic nor the running
			// suffix.
			string play = level == null ? "no level" : (level.isSurvival ? "endless" : "challenge " + (level.levelID + 1))
				+ ((bool)typeof(TOPlatform).GetField("automatic", Private).GetValue(Platform) ? " (automatic)" : "") + (Platform.enabled ? ", running" : ", stopped");
			TOStaticBoard sb = StaticBoard;
			Console.WriteLine("  play: " + play + "; board on slot " + Platform.board.currentSlot + "; lives " + Lives
				+ (sb.gameObject.activeSelf ? "; static board on slot " + sb.slotIndex + " (health " + typeof(TOStaticBoard).GetField("health", Private).GetValue(sb) + ")" : ""));
			foreach (TOBall b in Balls()) {
				// Converted to screen pixels through the main camera, the same x that the touch
				// command takes.
				Vector3 p = Camera.main.WorldToScreenPoint(b.tr.position);
				Console.WriteLine("  ball at " + p.x.ToString("F0") + "," + p.y.ToString("F0") + (Falling(b) ? " falling" : " rising") + ", lands on slot " + NextSlot(b));
			}
			// The board's name is found by searching the sheet for the frame it currently shows.
			Frame frame = Platform.board.sprite.Frame;
			Console.WriteLine("  sound: music \"" + Music.Audio.clip.name + "\" " + (Music.Audio.isPlaying ? "playing" : "stopped") + ", music " + onOff(TOSound.SoundEnabled)
				+ ", fx " + onOff(TOSound.FxEnabled) + "; backdrop \"" + Platform.getBackground().renderer.sharedMaterial.mainTexture.name
				+ "\", board \"" + Platform.board.sprite.Sheet.FrameData.FirstOrDefault(f => f.Value == frame).Key + "\"");
		}

		private static string onOff(bool on) { return on ? "on" : "off"; }
	}
}
