/*
 * Main menu that plays random challenge levels on the game HUD's platform as a background demo,
 * gates endless mode behind unlocked progress and shows the premium state. Opening wires the
 * platform so each finished level schedules another after a one second wait. Closing stops that
 * wait, unhooks the platform and disables it. The premium state comes from saved progress at Start
 * and from a purchase callback registered with TOIAP.
 */
using UnityEngine;

public class TOMainMenuPanel : TOMenuPanel {
    IAction lastAction;

    public string survivalLockedSprite;
    public string survivalEnabledSprite;
    bool survivalEnabled = false;
    public UIButton survivalButton;

    public UIWidget getFreeCoinButton;
    public UIWidget upgradeButton;

    public TOPopup upgradePopup;

    /// <summary>
    /// Reads through manager, so it works only after the menu manager has assigned itself, which it
    /// does before calling opening.
    /// </summary>
    public TOPlatform platform {get {return manager.gameMenu.platform;}}

    public void openEndless() {
        // Endless mode starts only when refreshSurvivalSprite has found enough unlocked
        // challenges; otherwise the shared warning popup explains the requirement.
        if(survivalEnabled) {
            manager.gameMenu.setLevel(TOLevelData.createSurvival());
            manager.openMenuWithCrossFade(manager.gameMenu);         
        }
        else {
            manager.warning.texts[0].text = "WARNING!";
            manager.warning.texts[1].text = "You need to beat "+TOGameValues.Shared.NecessaryLevelForSurvival+" challenges to unlock endless mode.";
            manager.warning.openWithAnimation();
        }
    }

    void stopLastAction() {
        if(lastAction != null) {
            lastAction.stop();
            lastAction = null;
        }
    }

    public override void opening(AnimArgs args)
    {
        base.opening(args);

        // Each finished level loops back into playBackgroundLevel, while the bounce, spawn and
        // fail handlers are cleared so none of them run during the demo.
        platform.onFinishLevel = playBackgroundLevel;
        platform.onBallBounce = null;
        platform.onBallGenerate = null;
        platform.onFail = null;
        platform.clear();

        playBackgroundLevel();
        manager.gameMenu.platform.setBackgroundIndex(0, true);

        refreshSurvivalSprite();
    }

    void Start()
    {
       
        refreshSurvivalSprite();
        setPremiumMode(TOProgress.PremiumMode);
        // Purchases that complete later call back into premiumModeEnabled.
        TOIAP.Shared.premiumModeEnabled = this.premiumModeEnabled;
    }

    void premiumModeEnabled() {
        setPremiumMode(true);
        TOProgress.PremiumMode = true;
        TOProgress.saveMain();
        if(upgradePopup.gameObject.activeSelf) {
            upgradePopup.closeWithAnimation();
        }
    }

    void refreshSurvivalSprite() {
        // For example, with 10 required and 10 unlocked, endless is enabled; with 9 unlocked it
        // stays locked.
        survivalEnabled = TOProgress.UnlockedLevel >= TOGameValues.Shared.NecessaryLevelForSurvival;
        survivalButton.normalSprite = survivalEnabled ? survivalEnabledSprite : survivalLockedSprite;
    }

    public override void closing(AnimArgs args)
    {
        base.closing(args);
        // Stops the pending one second wait so that no level is set after the menu has closed.
        stopLastAction();
        platform.onFinishLevel = null;
        platform.clear();
        platform.enabled = false;
    }

    void playBackgroundLevel() {
        WaitSec ws = new WaitSec(1f);
        ws.onFinish += (s,a) => {
            var levelList = TOGameValues.Shared.defaultChallenges;
            TOLevelData[] allLevels = levelList.levels;

            // Random.Range with ints excludes the upper bound, so five levels give an index from 0
            // to 4.
            platform.setLevel(allLevels[Random.Range(0, allLevels.Length)], true);
            platform.enabled = true;            
        };
        // Kept so that closing can stop a wait that has not fired yet.
        lastAction = ws;
        ws.fire();
    }

    public void upgrade() {
        TOIAP.Shared.purchaseItem("premium");
    }

    public void restorePurchase() {
        TOIAP.Shared.restoreItem("premium");
    }

    public void freeCoins() {
    }

    void setPremiumMode(bool premium) {
        upgradeButton.GetComponent<UIButton>().isEnabled = !premium;
        upgradeButton.cachedTransform.GetComponentInChildren<UILabel>().text = premium ? "Premium Active" : "Upgrade";

    }

    public void openSoundLogo() {
        Application.OpenURL("http://www.bensound.com/");
    }

    public void openSoundLogo2() {
        Application.OpenURL("http://incompetech.com/");
    }

}
