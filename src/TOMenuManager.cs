/*
 * Owns every menu panel and switches between them. openMenu closes the current panel, opens the
 * next one and then swaps visibility in one of three ways: instantly, through a fade to black, or
 * by cross-fading the alpha of both widgets. A full-screen blackness widget is enabled at alpha
 * 0.01 for the whole transition and turned off when the switch completes. Start shows the main
 * menu with no animation, which makes it the first current menu.
 */
using UnityEngine;

public class TOMenuManager : MonoBehaviour {
    TOMenuPanel currentMenu;

    public UIWidget blackness;
    public TOMainMenuPanel mainMenu;
    public UIPanel widget;
    public TOGameHud gameMenu;
    public TOFailMenu failMenu;
    public TOChallengesMenu levelSelectMenu;
    public TOPauseMenu pauseMenu;
    public TOPopup warning;
    public int levelCount {get {return levelSelectMenu.levelCount;}}
    public Transform tr {get {return widget.cachedTransform;}}

    void Awake() {
        Application.targetFrameRate = 60;
        EvlalioPlugin.hideSoftwareButtons();
    }

    void OnApplicationPause(bool value) {
        // A false value means the app is resuming, so the system buttons are hidden again.
        if(!value) {
            EvlalioPlugin.hideSoftwareButtons();
        }
    }

    void Start() {
        setBlacknessEnabled(false);
        // Only direct children that carry a UIWidget are deactivated; openMenu reactivates the
        // chosen menu.
        for(int i=0; i<tr.childCount; i++) {
            var child = tr.GetChild(i);
            if(child.GetComponent<UIWidget>()) {
                child.gameObject.SetActive(false);
            }
        }

        gameMenu.platform.setBackgroundIndex(0, false);
        openMenu(mainMenu, TOMenuPanel.newAnimArgs(TOMenuPanel.Anim.None));

        failMenu.manager = this;
    }

    public void startGame() {

    }

    void openMenu(TOMenuPanel menu, TOMenuPanel.AnimArgs aa) {
        // Each panel receives its manager here, before opening runs, so panels can reach the
        // shared menus through it.
        menu.manager = this;
        blackness.alpha = 0.01f;
        setBlacknessEnabled(true);        

        // closing and opening both run before any animation starts, whatever the animation type.
        if(currentMenu) currentMenu.closing(aa);
        menu.opening(aa);
        switch(aa.anim){
            case TOMenuPanel.Anim.None:
            {
                if(currentMenu) currentMenu.Active = false;
                currentMenu = menu;
                currentMenu.Active = true;
                setBlacknessEnabled(false);
                break;
            }

            case TOMenuPanel.Anim.BlackFade:
            {
                menu.widget.alpha = 1f;
                currentMenu.widget.alpha = 1f;

                // The time is split evenly, so 0.3 gives 0.15 to darken and 0.15 to clear, and the
                // panels swap while the screen is fully black.
                blacknessAnim(aa.time * 0.5f, 0f, 1f, ()=> {
                    if(currentMenu) currentMenu.Active = false;
                    currentMenu = menu;
                    currentMenu.Active = true;                    
                    blacknessAnim(aa.time * 0.5f, 1f, 0f, ()=> {
                        setBlacknessEnabled(false);
                    });
                });
                break;
            }            

            case TOMenuPanel.Anim.Fade:
            {
                // The new panel starts at alpha 0, and currentMenu keeps pointing at the old panel
                // until the adapter finishes. At prog 0.25 the old panel is at 0.75 and the new
                // one at 0.25.
                menu.Active = true;
                menu.widget.alpha = 0f;
                var aap = new ActionEventAdapter(aa.time, (s,dt,prog,poc)=> {
                    if(currentMenu) currentMenu.widget.alpha = 1f - prog;
                    menu.widget.alpha = prog;                    
                });
                aap.onFinish += (s,args)=> {
                    currentMenu.Active = false;
                    currentMenu = menu;
                    setBlacknessEnabled(false);
                    
                };
                aap.fire();
                break;
            }
            case TOMenuPanel.Anim.Custom:
            {
                // Only closing and opening run here; currentMenu is not changed and the blackness
                // stays enabled.
                break;
            }
        }
    }

    public void openMenuWithCrossFade(TOMenuPanel menu) {
        var aa = new TOMenuPanel.AnimArgs();
        aa.anim = TOMenuPanel.Anim.Fade;
        aa.time = 0.3f;
        openMenu(menu, aa);
    }

    public void openMenuWithBlackfade(TOMenuPanel menu) {
        var aa = new TOMenuPanel.AnimArgs();
        aa.anim = TOMenuPanel.Anim.BlackFade;
        aa.time = 0.3f;
        openMenu(menu, aa);
    }

    void setBlacknessEnabled(bool value) {
        blackness.gameObject.SetActive(value);
    }

    IAction blacknessAnim(float time, float startAlpha, float endAlpha, System.Action onFinish = null) {
        blackness.alpha = startAlpha;
        var aap = new ActionEventAdapter(time, (s,dt,prog,poc)=> {
            // Linear blend, so going from 0 to 1 at prog 0.5 gives alpha 0.5.
            blackness.alpha = startAlpha + (endAlpha - startAlpha) * prog;
        });
        if(onFinish != null) aap.onFinish += (s,a) => {
            onFinish();
        };
        aap.fire();
        return aap;
    }
}
