/*
 * Options popup whose sound and music buttons toggle the saved TOSound flags, showing white when a
 * flag is on and grey when it is off.
 */
using UnityEngine;

public class TOOptions : TOPopup {

    public UIButton soundButtonWidget;
    public UIButton musicButtonWidget;

    public override void setVisible (bool visible, bool animation)
    {
        base.setVisible (visible, animation);
        if(visible) {
            refreshButton(soundButtonWidget, TOSound.FxEnabled);
            // The music button follows SoundEnabled and the sound button follows FxEnabled.
            refreshButton(musicButtonWidget, TOSound.SoundEnabled);
        }
    }

    void refreshButton(UIButton button, bool selected) {
        button.defaultColor = selected ? new Color(1,1,1) : new Color(0.5f,0.5f,0.5f);
        // Applies the new color immediately.
        button.UpdateColor(true);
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
