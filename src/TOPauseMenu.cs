/*
 * Pause overlay that fades in over 0.3 seconds. When the player resumes, goes home or restarts, it
 * fades out and then runs a stored callback. lastAction doubles as a busy flag: while a fade runs,
 * resume, home and restart return without doing anything.
 */
using UnityEngine;

public class TOPauseMenu : MonoBehaviour {
    public UIButton soundButtonWidget;
    public UIButton musicButtonWidget;

    IAction lastAction;
    System.Action onResume;
    TOMenuManager manager;

    public UIWidget widget;

	public void open(TOMenuManager manager, System.Action onResume) {
        this.manager = manager;
        // resume calls this after the fade out; home and restart overwrite it with their own
        // navigation.
        this.onResume = onResume;
        gameObject.SetActive(true);
        widget.alpha = 0;
        var ad = new ActionEventAdapter(0.3f, (s, dt, prog, poc)=> {
            widget.alpha = prog;
        });
        ad.onFinish += (s,a)=> {
            // Clearing this once the fade in ends makes the buttons usable.
            lastAction = null;
        };
        lastAction = ad;
        ad.fire();
        refreshButton(soundButtonWidget, TOSound.FxEnabled);
        refreshButton(musicButtonWidget, TOSound.SoundEnabled);        
    }

    void refreshButton(UIButton button, bool selected) {
        button.defaultColor = selected ? new Color(1,1,1) : new Color(0.5f,0.5f,0.5f);
        button.UpdateColor(true);
    }

    void stopLastAction () {
        if(lastAction != null) lastAction.stop();
    }

    public void resume() {
        if(lastAction != null) return;
        var a = new ActionEventAdapter(0.3f, (s, dt, prog, poc)=> {
            widget.alpha = 1f - prog;
        });
        lastAction = a;
        a.onFinish += (s,ae)=> {
            gameObject.SetActive(false);
            if(onResume != null) {
                // Runs after the overlay has been deactivated.
                onResume();
                lastAction = null;
            }
        };
        a.fire();
    }

    public void home() {
        if(lastAction != null) return;
        // Replaces the callback given to open, so only the black fade to the main menu runs after
        // the fade out.
        onResume = ()=> {
            manager.openMenuWithBlackfade(manager.mainMenu);
        };
        resume();
    }

    public void restart() {
        if(lastAction != null) return;
        onResume = ()=> {
            manager.gameMenu.restartDirect();
        };
        resume();
    }

    public void musicToggle() {
        TOSound.SoundEnabled = !TOSound.SoundEnabled;
        refreshButton(musicButtonWidget, TOSound.SoundEnabled);
    }
    
    public void fxToggle() {
        TOSound.FxEnabled = !TOSound.FxEnabled;
        refreshButton(soundButtonWidget, TOSound.FxEnabled);
    }
}
