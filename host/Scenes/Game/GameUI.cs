/*
 * Builds the scene's whole NGUI hierarchy in code: an inactive root holding a UICamera and a
 * TOMenuManager, one panel, and under the panel a node for each screen and popup. Each of those
 * nodes pairs a UIWidget with the screen's component. BuildUI creates every screen first and
 * stores each one both in the manager and in this class's fields. The Build* methods then fill the
 * screens with labels, sprites and buttons, so they can only run once those fields are set. A
 * button is a UISprite node with a UIButton whose onClick holds either a lambda or a
 * target-and-method EventDelegate.
 */
using UnityEngine;

namespace Host
{
	/// <summary>The scene's NGUI part: the menu manager's panel and its screens, each button wired to the handler
	/// the scene names (by target and method name, as the inspector stores it).</summary>
	public partial class GameScene
	{
		/// <summary>
		/// Set by BuildUI. The screen fields below are the same objects the manager holds, except
		/// Options and Upgrade, which only this class (and the main menu, for Upgrade) keeps.
		/// </summary>
		public TOMenuManager Manager;
		public TOMainMenuPanel MainMenu;
		public TOChallengesMenu Challenges;
		public TOGameHud Hud;
		public TOFailMenu Result;
		public TOPauseMenu Pause;
		public TOPopup Warning, Upgrade;
		public TOOptions Options;
		/// <summary>
		/// Kept so GameScene can click it directly for touches and leave it out of the listed
		/// buttons.
		/// </summary>
		public UIButton TouchArea;

		/// <summary>
		/// Creates an empty named GameObject under parent. Every builder here goes through it, so
		/// the hierarchy mirrors how the calls nest.
		/// </summary>
		private static GameObject Node(Transform parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			return go;
		}

		/// <summary>
		/// Returns the component added to the fresh child, not the GameObject.
		/// </summary>
		private static T Node<T>(Transform parent, string name) where T : Component { return Node(parent, name).AddComponent<T>(); }

		/// <summary>
		/// GameScene ignores labels with empty text, so the many labels created here with "" stay
		/// out of its listings until the game writes them.
		/// </summary>
		private static UILabel Label(Component parent, string name, string text)
		{
			UILabel l = Node<UILabel>(parent.transform, name);
			l.text = text;
			return l;
		}

		/// <summary>A button: a sprite widget with a UIButton whose onClick runs the handler.</summary>
		private static UIButton Button(Component parent, string name, EventDelegate onClick)
		{
			// Because the sprite is a UIWidget, it is what GetComponent<UIWidget>() returns on
			// every button below. A null handler leaves onClick empty.
			UIButton b = Node<UISprite>(parent.transform, name).gameObject.AddComponent<UIButton>();
			if (onClick != null) b.onClick.Add(onClick);
			return b;
		}

		/// <summary>
		/// The click is wired by name, as an inspector-set button would be. The method is only
		/// looked up on the target at run time.
		/// </summary>
		private static UIButton Button(Component parent, string name, MonoBehaviour target, string method)
		{
			return Button(parent, name, new EventDelegate(target, method));
		}

		/// <summary>A screen under the panel: a widget with the screen's component beside it.</summary>
		private static T AddScreen<T>(Component panel, string name) where T : Component
		{
			// Each screen gets its own UIWidget beside T. BuildUI and BuildPopups later read it
			// back as that screen's widget.
			GameObject go = Node(panel.transform, name);
			go.AddComponent<UIWidget>();
			return go.AddComponent<T>();
		}

		private GameObject BuildUI()
		{
			// Deactivated first, so that nothing added below wakes before GameScene.Build
			// activates the root with everything wired.
			GameObject root = new GameObject("UI Root");
			root.SetActive(false);
			root.AddComponent<UICamera>();
			Manager = root.AddComponent<TOMenuManager>();
			UIPanel panel = Node<UIPanel>(root.transform, "panel");
			// The panel is the manager's widget and the parent of every screen.
			Manager.widget = panel;
			Manager.mainMenu = MainMenu = AddScreen<TOMainMenuPanel>(panel, "main menu");
			Manager.levelSelectMenu = Challenges = AddScreen<TOChallengesMenu>(panel, "challenges");
			Manager.gameMenu = Hud = AddScreen<TOGameHud>(panel, "hud");
			Manager.failMenu = Result = AddScreen<TOFailMenu>(panel, "result");
			Manager.pauseMenu = Pause = AddScreen<TOPauseMenu>(panel, "pause");
			Manager.warning = Warning = AddScreen<TOPopup>(panel, "warning");
			// Options and Upgrade are not handed to the manager; only buttons built below open
			// them.
			Options = AddScreen<TOOptions>(panel, "options");
			Upgrade = AddScreen<TOPopup>(panel, "upgrade");
			// A black sprite over the panel for the manager's fades. GameScene reports "(fading)"
			// while it is active.
			Manager.blackness = Node<UISprite>(panel.transform, "blackness");
			Manager.blackness.color = Color.black;
			// These four screens are reached through the TOMenuPanel cast to set their widget.
			// Pause gets its widget on the next line.
			foreach (MonoBehaviour m in new MonoBehaviour[] { MainMenu, Challenges, Hud, Result })
				((TOMenuPanel)m).widget = m.GetComponent<UIWidget>();
			Pause.widget = Pause.GetComponent<UIWidget>();

			// Each step reads screen fields set above. For example, BuildMainMenu wires buttons to
			// Challenges, Upgrade and Options, so those must already exist.
			BuildMainMenu();
			BuildChallenges();
			BuildHud();
			BuildResult();
			BuildPopups();
			return root;
		}

		private void BuildMainMenu()
		{
			// A lambda rather than a named method, so that switching screens goes through the
			// manager with its black fade.
			Button(MainMenu, "Challenges", new EventDelegate(() => Manager.openMenuWithBlackfade(Challenges)));
			MainMenu.survivalButton = Button(MainMenu, "Endless", MainMenu, "openEndless");
			// The two sprite names the main menu chooses between for the endless button, locked or
			// enabled.
			MainMenu.survivalLockedSprite = "endless locked";
			MainMenu.survivalEnabledSprite = "endless";
			// Opens the Upgrade popup directly. Its label gives Press a text to match besides the
			// node name.
			UIButton upgrade = Button(MainMenu, "Upgrade", Upgrade, "openWithAnimation");
			Label(upgrade, "label", "Upgrade");
			MainMenu.upgradeButton = upgrade.GetComponent<UIWidget>();
			MainMenu.upgradePopup = Upgrade;
			MainMenu.getFreeCoinButton = Button(MainMenu, "Free Coins", MainMenu, "freeCoins").GetComponent<UIWidget>();
			Button(MainMenu, "Options", Options, "openWithAnimation");
		}

		private void BuildChallenges()
		{
			// The level button handed to the challenges screen as buttonRes, with its transform,
			// sprite, button and empty label already linked.
			TOTextButton level = Node<TOTextButton>(Challenges.transform, "level button");
			level.tr = level.transform;
			level.widget = level.gameObject.AddComponent<UISprite>();
			level.button = level.gameObject.AddComponent<UIButton>();
			level.label = Label(level, "label", "");
			Challenges.buttonRes = level;
			Challenges.levelsParent = Node<UIPanel>(Challenges.transform, "levels");
			// The levels panel clips to a 600 by 300 region centred on itself. The pages grid sits
			// inside it, while the single-page grid innerGridRes sits outside it.
			Challenges.levelsParent.baseClipRegion = new Vector4(0, 0, 600, 300);
			Challenges.grid = Node<UIGrid>(Challenges.levelsParent.transform, "pages");
			Challenges.innerGridRes = Node<UIGrid>(Challenges.transform, "page");
			Challenges.leftButton = Button(Challenges, "Left", Challenges, "leftAction").GetComponent<UISprite>();
			Challenges.rightButton = Button(Challenges, "Right", Challenges, "rightAction").GetComponent<UISprite>();
			Button(Challenges, "Back", new EventDelegate(() => Manager.openMenuWithBlackfade(MainMenu)));
		}

		private void BuildHud()
		{
			// Platform is set in GameScene.Build before BuildUI runs, so the HUD gets the real
			// platform.
			Hud.platform = Platform;
			Hud.ballCountLabel = Label(Hud, "balls", "");
			Hud.totalGoldLabel = Label(Hud, "gold", "");
			Hud.readyText = Label(Hud, "ready", "");
			// The full-screen touch area, under everything else of the HUD.
			TouchArea = Button(Hud, "Touch Area", Hud, "handleTouch");
			Button(Hud, "Pause", Hud, "pause");

			// Hearts go into the grid. The heart template sits beside the grid, not inside it, so
			// GameScene's count of the grid's sprites does not include it.
			TOLeftLifeHud lives = Hud.leftLifeHud = Node<TOLeftLifeHud>(Hud.transform, "lives");
			lives.widget = lives.gameObject.AddComponent<UIWidget>();
			lives.grid = Node<UIGrid>(lives.transform, "hearts");
			lives.hearthWidgetRes = Node<UISprite>(lives.transform, "heart");

			TOPowerupPopup shop = Hud.powerupPopup = Node<TOPowerupPopup>(Hud.transform, "powerups");
			shop.widget = shop.gameObject.AddComponent<UIWidget>();
			shop.levelName = Label(shop, "level", "");
			shop.grid = Node<UIGrid>(shop.transform, "powerup grid");
			// The powerup button template. Its label is the price, and labels holds count then
			// name, although the name label is created first.
			TOMultyTextButton res = shop.buttonRes = Node<TOMultyTextButton>(shop.transform, "powerup button");
			res.tr = res.transform;
			res.widget = res.gameObject.AddComponent<UISprite>();
			res.button = res.gameObject.AddComponent<UIButton>();
			UILabel name = Label(res, "name", "");
			res.label = Label(res, "price", "");
			res.labels = new[] { Label(res, "count", ""), name };
			Button(shop, "Play", shop, "play");
		}

		private void BuildResult()
		{
			// Title, coins and high score start empty. Next, Menu, Home and Leaderboard keep only
			// their widgets, while Retry is wired to refresh and not kept.
			Result.title = Label(Result, "title", "");
			Result.coinCount = Label(Result, "coins", "");
			Result.highScoreLabel = Label(Result, "high score", "");
			Result.newHighScoreEffect = Node<ParticleSystem>(Result.transform, "high score effect");
			Result.nextLevelButtonWidget = Button(Result, "Next", Result, "nextLevel").GetComponent<UIWidget>();
			Button(Result, "Retry", Result, "refresh");
			Result.goMenuButton = Button(Result, "Menu", Result, "goMenu").GetComponent<UIWidget>();
			Result.goHomeButton = Button(Result, "Home", Result, "goHome").GetComponent<UIWidget>();
			Result.leaderBoardsButtonWidget = Button(Result, "Leaderboard", Result, "openLeaderBoards").GetComponent<UIWidget>();
		}

		private void BuildPopups()
		{
			// Pause's buttons resume, restart or go home. Every other popup below closes through
			// its own closeWithAnimation.
			Button(Pause, "Resume", Pause, "resume");
			Button(Pause, "Restart", Pause, "restart");
			Button(Pause, "Home", Pause, "home");
			Pause.musicButtonWidget = Button(Pause, "Music", Pause, "musicToggle");
			Pause.soundButtonWidget = Button(Pause, "Sound", Pause, "fxToggle");

			// Each popup gets its widget and texts here. Options gets an empty array rather than
			// null.
			Warning.widget = Warning.GetComponent<UIWidget>();
			Warning.texts = new[] { Label(Warning, "title", ""), Label(Warning, "message", "") };
			Button(Warning, "OK", Warning, "closeWithAnimation");

			Options.widget = Options.GetComponent<UIWidget>();
			Options.texts = new UILabel[0];
			Options.musicButtonWidget = Button(Options, "Music", Options, "musicToggle");
			Options.soundButtonWidget = Button(Options, "Sound", Options, "fxToggle");
			// Both credit buttons call methods on the main menu, not on the options popup.
			Button(Options, "Bensound", MainMenu, "openSoundLogo");
			Button(Options, "Incompetech", MainMenu, "openSoundLogo2");
			Button(Options, "Close", Options, "closeWithAnimation");

			Upgrade.widget = Upgrade.GetComponent<UIWidget>();
			// Upgrade's one text is fixed here, unlike the empty labels elsewhere, so it appears
			// in state listings while the popup is open.
			Upgrade.texts = new[] { Label(Upgrade, "text", "Premium: no ads, and double coins free in every level.") };
			// Buying and restoring are handled by the main menu; only Close belongs to the popup.
			Button(Upgrade, "Buy", MainMenu, "upgrade");
			Button(Upgrade, "Restore", MainMenu, "restorePurchase");
			Button(Upgrade, "Close", Upgrade, "closeWithAnimation");
		}
	}
}
