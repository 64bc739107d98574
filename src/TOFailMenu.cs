/*
 * Shows the end-of-round screen for fail, success and survival, and handles the interstitial ad
 * and the leaderboard around it. One of the prepare methods sets the title and which buttons show;
 * opening saves progress, shows the coin count and decides whether to show an ad. openCount counts
 * openings since the last ad shown, and survival results add two more. Leaderboard calls go
 * through executeAfterAuth, which queues actions while the social user authenticates and runs them
 * once that succeeds.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

public class TOFailMenu : TOMenuPanel
{
    public UILabel highScoreLabel, coinCount;
    public ParticleSystem newHighScoreEffect;
    public UILabel title;
    public UIWidget nextLevelButtonWidget, leaderBoardsButtonWidget, goMenuButton, goHomeButton;
    /// <summary>
    /// Marks an authentication request in flight, so further calls only queue instead of starting
    /// another.
    /// </summary>
    AuthState _authState;
    /// <summary>
    /// Actions waiting for authentication; created on first use and emptied after each result.
    /// </summary>
    List<Action> executeAfterAuthList;
    /// <summary>
    /// Raised by one per opening and by two per survival result, and reset to zero only when an ad
    /// was actually shown.
    /// </summary>
    public int openCount;
    private GoogleMobileAds.Api.InterstitialAd interstitial;
    void Awake()
    {
        loadInterstitial();
        // Render queue 3001 draws the particles after objects in the default transparent queue of
        // 3000.
        newHighScoreEffect.renderer.material.renderQueue = 3001;
    }

    /// <summary>
    /// Activates the Play Games platform, which becomes Social.Active for the leaderboard calls,
    /// then creates a fresh interstitial whose handlers only log, and starts loading it; showAd
    /// displays it later.
    /// </summary>
    private void loadInterstitial()
    {
        PlayGamesPlatform.Activate();
        interstitial = new GoogleMobileAds.Api.InterstitialAd("YOUR_AD_UNIT_ID");
        interstitial.AdClosed += (s, a) =>
        {
            Debug.Log("AdClosed");
            return;
        };
        interstitial.AdClosing += (s, a) =>
        {
            Debug.Log("AdClosing");
            return;
        };
        interstitial.AdFailedToLoad += (s, a) =>
        {
            Debug.Log("AdFailedToLoad");
            return;
        };
        interstitial.AdLeftApplication += (s, a) =>
        {
            Debug.Log("AdLeftApplication");
            return;
        };
        interstitial.AdLoaded += (s, a) =>
        {
            Debug.Log("AdLoaded");
            return;
        };
        interstitial.AdOpened += (s, a) =>
        {
            Debug.Log("AdOpened");
            return;
        };

        var request = new GoogleMobileAds.Api.AdRequest.Builder()
                                .Build();
        interstitial.LoadAd(request);

    }

    public override void opening(AnimArgs args)
    {
        base.opening(args);
        TOProgress.saveMain();
        coinCount.text = "" + TOProgress.Coin;
        this.openCount++;
        if (!TOProgress.PremiumMode)
        {
            // openCount is already incremented, so the + 1 makes the ad come one opening before
            // the threshold; with threshold 3 it shows on the second opening after a reset. If
            // showAd returns false the counter keeps growing and the next opening tries again.
            if (this.openCount + 1 >= TOGameValues.Shared.ShowAddOnceInGameOvers && showAd())
            {
                this.openCount = 0;
            }
        }

    }

    /// <summary>
    /// Returns true only when a loaded ad was shown. An ad not yet loaded is destroyed and a new
    /// load is started, so the next call checks a fresh request.
    /// </summary>
    private bool showAd()
    {
        if (interstitial == null)
        {
            loadInterstitial();
            return false;
        }
        var isLoaded = interstitial.IsLoaded();
        Debug.Log("interstitial.IsLoaded: " + isLoaded);
        if (isLoaded)
        {
            interstitial.Show();
        }
        else
        {
            if (interstitial != null)
            {
                interstitial.Destroy();
                interstitial = null;
            }
            loadInterstitial();
        }
        return isLoaded;
    }

    public void refresh()
    {
        manager.gameMenu.restartLastLevel();
        manager.openMenuWithCrossFade(manager.gameMenu);
    }


    public void goMenu()
    {
        manager.openMenuWithBlackfade(manager.levelSelectMenu);
    }

    public void goHome()
    {
        manager.openMenuWithBlackfade(manager.mainMenu);
    }

    public void nextLevel()
    {
        // levelID is used as the position in the default challenge list; prepareForSuccess dims
        // this button on the last level.
        manager.gameMenu.setLevel(TOGameValues.Shared.defaultChallenges.levels[currentLevelID + 1]);
        manager.openMenuWithCrossFade(manager.gameMenu);
    }

    public void openLeaderBoards()
    {
        var social = Social.Active;
        executeAfterAuth(() =>
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI("YOUR_LEADERBOARD_ID");
        });
    }


    internal void prepareForFail()
    {
        title.text = "FAIL!";
        nextLevelButtonWidget.gameObject.SetActive(true);
        setNextButtonVisuallyEnabled(false);
        leaderBoardsButtonWidget.gameObject.SetActive(false);
        setIsSurvival(false);
    }

    private void setNextButtonVisuallyEnabled(bool flag)
    {
        nextLevelButtonWidget.alpha = flag ? 1 : 0.5f;
        // Disabling the UIButton component stops clicks while the widget stays visible at half
        // alpha.
        nextLevelButtonWidget.GetComponent<UIButton>().enabled = flag;
    }

    internal void prepareForSuccess()
    {
        title.text = "SUCCESS!";

        nextLevelButtonWidget.gameObject.SetActive(true);
        // Next is clickable only while currentLevelID is below manager.levelCount - 1; with 20
        // levels that means IDs 0 to 18.
        setNextButtonVisuallyEnabled(currentLevelID < manager.levelCount - 1);
        leaderBoardsButtonWidget.gameObject.SetActive(false);
        setIsSurvival(false);
    }

    int currentLevelID { get { return manager.gameMenu.platform.CurrentLevel.levelID; } }

    /// <summary>
    /// Survival shows Home instead of Menu and adds two to openCount, so an ad comes sooner; other
    /// modes stop and clear the high-score effect and empty its label.
    /// </summary>
    private void setIsSurvival(bool survival)
    {
        goHomeButton.gameObject.SetActive(survival);
        goMenuButton.gameObject.SetActive(!survival);
        if (survival)
        {
            this.openCount += 2;
        }
        else
        {
            newHighScoreEffect.Clear(true);
            highScoreLabel.text = "";
        }
    }

    internal void prepareForSurvival(int score)
    {
        setIsSurvival(true);
        title.text = "Score: " + score;
        leaderBoardsButtonWidget.gameObject.SetActive(true);
        nextLevelButtonWidget.gameObject.SetActive(false);
        var highScore = TOProgress.HighScore;
        
        // A tie is not a new best. A new best is stored at once and the particle effect starts
        // after a 0.1 second WaitSec; otherwise the stored best is shown.
        if (score > highScore)
        {
            highScoreLabel.text = "New High Score: " + score;
            TOProgress.HighScore = score;
            var wait = new WaitSec(0.1f);
            wait.onFinish += (s, a) =>
            {
                newHighScoreEffect.Play(true);
            };
            wait.fire();
        }
        else
        {
            highScoreLabel.text = "High Score: " + highScore;
        }


        // The score is reported whether or not it beat the best, once authentication allows.
        executeAfterAuth(() =>
        {
            Social.Active.ReportScore(score, "YOUR_LEADERBOARD_ID", (v) =>
            {
                Debug.Log("score report: " + v);
            });
        });
    }



    /// <summary>
    /// In Normal state an authenticated user runs the action at once; otherwise the action is
    /// queued, the state becomes Authanticating and a single Authenticate call starts, and later
    /// calls only queue. On success each queued action runs in order; on failure the queue is
    /// dropped and those actions never run. Either way the state returns to Normal, so the next
    /// call tries again.
    /// </summary>
    private void executeAfterAuth(Action action)
    {
        if (executeAfterAuthList == null)
        {
            executeAfterAuthList = new List<Action>();
        }
        var social = Social.Active;
        switch (_authState)
        {
            case AuthState.Normal:
                if (Social.Active.localUser.authenticated)
                {
                    action();
                }
                else
                {
                    _authState = AuthState.Authanticating;
                    executeAfterAuthList.Add(action);
                    social.localUser.Authenticate((value) =>
                    {
                        _authState = AuthState.Normal;

                        if (value)
                        {
                            for (int i = 0; i < executeAfterAuthList.Count; i++)
                            {
                                executeAfterAuthList[i]();
                            }
                            executeAfterAuthList.Clear();
                        }
                        else
                        {
                            executeAfterAuthList.Clear();
                        }
                    });
                }
                break;
            case AuthState.Authanticating:
                executeAfterAuthList.Add(action);
                break;
        }
    }

    enum AuthState
    {
        Normal,
        Authanticating
    }
}
