using UnityEngine;

/// <summary>
/// Runs the in-game HUD around a TOPlatform. On opening it hooks the platform's fail, bounce,
/// finish and spawn callbacks, sets the music and background, and shows the powerup popup.
/// startGame applies the chosen powerups and enables the platform. Bounces earn coins and, in
/// survival, score. On a fail, if a life can be spent, "Life Lost" shows for 1.5 s before the held
/// ball is removed; if not, the fail menu opens. Success unlocks the next level outside survival,
/// and pause toggles the platform while remembering its earlier enabled state.
/// </summary>
public class TOGameHud : TOMenuPanel
{
    private const float HEARTH_ANIM_TIME = 1.5f;
    public UILabel ballCountLabel;
    public UILabel totalGoldLabel;
    public TOPlatform platform;
    bool previousEnabled;
    bool _paused;
    public TOPowerupPopup powerupPopup;
    public TOLeftLifeHud leftLifeHud;
    public UILabel readyText;
    /// <summary>
    /// _state tracks the round (waiting, playing, finished) and gates pause; _gameState tracks the
    /// life-lost phase that Update runs.
    /// </summary>
    State _state;

    bool _doubleCoin;
    GameState _gameState;
    private TOBall ballToDestroy;
    private float time;
    private int bounceCount;
    private bool doubleCoin
    {
        get { return _doubleCoin; }
        set { _doubleCoin = value; }
    }

    void Start()
    {
        readyText.text = string.Empty;
        // Popup purchases go through tryChangeMoney, so the coin balance and its label change
        // together.
        powerupPopup.tryChangeMoney = tryChangeMoney;
    }

    void fail(TOBall ball)
    {
        if (leftLifeHud.decreasOneWithAnim())
        {
            // The ball is held until Update's timer runs out and only then passed to killBall.
            ballToDestroy = ball;
            _gameState = GameState.ShowingHearthAnim;
            time = HEARTH_ANIM_TIME;
            readyText.gameObject.SetActive(true);
            readyText.text = "Life Lost";
            readyText.alpha = 1;
        }
        else
        {
            if (platform.CurrentLevel.isSurvival)
            {
                // In survival the bounce count is passed on as the score.
                manager.failMenu.prepareForSurvival(bounceCount);
            }
            else
            {
                manager.failMenu.prepareForFail();
            }
            openFailMenu();
        }
    }
    void success()
    {
        if (!platform.CurrentLevel.isSurvival)
        {
            int unlockedLevel = TOProgress.UnlockedLevel;
            // Only ever raises the unlocked level, e.g. unlocked 3 and finishing level 5 sets 6,
            // while finishing level 1 keeps 3.
            if (unlockedLevel < platform.CurrentLevel.levelID + 1)
                TOProgress.UnlockedLevel = platform.CurrentLevel.levelID + 1;
        }
        manager.failMenu.prepareForSuccess();
        openFailMenu();
    }
    void openFailMenu()
    {
        _state = State.Finished;
        manager.openMenuWithCrossFade(manager.failMenu);
    }
    void ballBounce(TOBall ball)
    {
        if (_doubleCoin)
        {
            TOProgress.Coin += 2;
        }
        else
        {
            TOProgress.Coin++;
        }
        refreshCointText();

        bounceCount++;
        if (platform.CurrentLevel.isSurvival)
        {
            refreshBallCount();
        }

    }
    void refreshCointText()
    {
        totalGoldLabel.text = "" + TOProgress.Coin;
    }

    enum State
    {
        WaitingForStart,
        Playing,
        Finished
    }
    public void handleTouch()
    {

        // Tells the platform whether the life-lost phase is showing.
        platform.handleLastTouch(_gameState == GameState.ShowingHearthAnim);
    }



    public void setLevel(TOLevelData tOLevelData)
    {
        platform.setLevel(tOLevelData, false, 0.6f);
        prepareLevel();
    }

    internal void restartLastLevel()
    {
        platform.restartLastLevel(false, 0.6f);
        prepareLevel();
    }

    private void prepareLevel()
    {
        bounceCount = 0;
        _paused = false;
        // A "Life Lost" phase left by a pause and restart must not resume in the new level.
        _gameState = GameState.Normal;
        readyText.gameObject.SetActive(false);
        refreshBallCount();
    }

    private void refreshBallCount()
    {
        if (platform.CurrentLevel.isSurvival)
        {
            ballCountLabel.text = "Score: " + (bounceCount);
        }
        else
        {
            ballCountLabel.text = "Balls: " + (platform.leftBallCount);
        }
    }
    public override void opening(AnimArgs args)
    {
        base.opening(args);
        platform.onFail = fail;
        // Callbacks are assigned with =, so they replace earlier handlers instead of adding to
        // them.
        platform.onBallBounce = ballBounce;
        platform.onFinishLevel = success;
        platform.onBallGenerate = ballGenerate;
        fireDelay();
        // Only non-survival levels pick the music group by level id; survival keeps the current
        // group.
        if (!platform.CurrentLevel.isSurvival)
            TOBackgroundMusic.Shared.setBackgroundForLevelIndex(platform.CurrentLevel.levelID);
        platform.setBackgroundIndex(1, true);
    }
    public override void closing(AnimArgs args)
    {
        base.closing(args);
        platform.clear();
    }
    public bool tryChangeMoney(int amount)
    {
        int money = TOProgress.Coin;
        money += amount;
        // A negative amount is a spend. If the result is below zero, nothing changes and false is
        // returned, e.g. coins 5 with -8 is rejected and with -5 leaves 0.
        if (money < 0)
        {
            playCoinFailAnim(amount);
            return false;
        }
        else
        {
            TOProgress.Coin = money;
            refreshCointText();
            playCoinChangeAnim(amount);
            return true;
        }
    }

    private void playCoinChangeAnim(int amount)
    {

    }

    private void playCoinFailAnim(int amount)
    {

    }

    private void ballGenerate(TOBall ball)
    {
        if (!platform.CurrentLevel.isSurvival)
            refreshBallCount();
    }

    enum GameState
    {
        Normal, ShowingHearthAnim
    }
    public void fireDelay()
    {
        // Powerups are reset before the popup opens, so the last round's choices never carry over.
        // startGame is the popup's confirm callback.
        resetPowerups();
        totalGoldLabel.text = "" + TOProgress.Coin;
        _state = State.WaitingForStart;
        powerupPopup.prepareForLevel(platform.CurrentLevel, startGame);
        powerupPopup.setVisible(true, true);
    }

    private void resetPowerups()
    {
        doubleCoin = false;
        leftLifeHud.setCount(0);
        platform.hardMode = false;
        platform.setStaticBoardHealth(0, 1);
    }

    void Update()
    {
        // While paused, the life-lost timer is frozen.
        if (_paused)
            return;
        switch (_gameState)
        {
            case GameState.ShowingHearthAnim:
                {
                    time -= Time.deltaTime;
                    const float heartTransparentTime = 0.5f;
                    // Fades over the last 0.5 s, e.g. 0.25 s left gives alpha 0.5.
                    if (time < heartTransparentTime)
                        readyText.alpha = time / heartTransparentTime;
                    if (time < 0)
                    {
                        platform.killBall(ballToDestroy);
                        platform.enabled = true;
                        readyText.gameObject.SetActive(false);
                        _gameState = GameState.Normal;
                    }
                    break;
                }
        }

    }

    private void startGame(TOPowerupPopup.PowerupSelection obj)
    {
        powerupPopup.setVisible(false, true);
        // Ids 0 to 3 map to double coins, static board health, lives and hard mode; any other id
        // is ignored.
        for (int i = 0; i < obj.usages.Count; i++)
        {
            TOPowerupPopup.PowerupUsage usage = obj.usages[i];
            switch (usage.powerupId)
            {
                case 0:
                    {
                        if (usage.usedAmount > 0)
                            doubleCoin = true;
                        break;
                    }
                case 1:
                    {
                        platform.setStaticBoardHealth(usage.usedAmount, usage.usedAmount);
                        break;
                    }
                case 2:
                    {
                        leftLifeHud.setCount(usage.usedAmount);
                        break;
                    }
                case 3:
                    {
                        if (usage.usedAmount > 0)
                            platform.hardMode = true;
                        break;
                    }
            }
        }
        // The platform runs only after every powerup has been applied.
        platform.enabled = true;
    }

    internal void restartDirect()
    {
        restartLastLevel();
        fireDelay();
    }

    void showStartText(object sender, ActionEventArgs e)
    {
        const int countDownCount = 3;
        readyText.text = string.Empty;
        readyText.gameObject.SetActive(true);
        // 3 s split into 4 phases of 0.75 s: phase 0 fades in "3", then "2", "1", "GO!". At prog
        // 0.6, phase = 2 and the text is 4-1-2 = "1". At prog 1.0, phase 4 is clamped to 3, which
        // shows "GO!".
        ActionEventAdapter aa = new ActionEventAdapter(3, (s, dt, prog, poc) =>
        {
            const int phaseCount = countDownCount + 1;
            float step = 1f / phaseCount;
            int phase = (int)(prog / step);
            prog = prog * phaseCount - phase;
            phase = Mathf.Min(phaseCount - 1, phase);
            if (phase == 0)
            {
                readyText.alpha = prog;
                readyText.text = "" + countDownCount;
            }
            else
            {
                readyText.alpha = 1;
                readyText.text = (phase == phaseCount - 1) ? "GO!" : "" + (phaseCount - 1 - phase);
            }

        });
        aa.onFinish += (s, a) =>
        {
            readyText.alpha = 0;
            platform.enabled = true;
            _state = State.Playing;
            _gameState = GameState.Normal;
            readyText.gameObject.SetActive(false);
        };
        aa.fire();
    }

    public void pause()
    {
        // Pausing and unpausing both do nothing once the round is Finished.
        if (_state != State.Playing && _state != State.WaitingForStart)
            return;

        if (!_paused)
        {
            previousEnabled = platform.enabled;
            platform.enabled = false;
            // Closing the pause menu calls pause again, which takes the else branch and restores
            // the earlier enabled state.
            manager.pauseMenu.open(manager, () =>
            {
                pause();

            });
        }
        else
        {
            platform.enabled = previousEnabled;

        }
        _paused = !_paused;
    }
}
