/*
 * Base popup that shows or hides its GameObject either instantly or with a 0.3 second alpha fade
 * on widget; subclasses extend setVisible.
 */
using UnityEngine;

public class TOPopup : MonoBehaviour {
    public UIWidget widget;
    public UIWidget mainWidget;
    public UILabel[] texts;

    IAction lastAction;

    void Awake() {
        
    }

    public virtual void setVisible(bool visible, bool animation) {
        // Stops the previous fade so that it does not compete with the new one.
        stopLastAction();        
        if(!animation) {
            // An instant change leaves alpha at 1, so a later instant show is fully opaque.
            widget.alpha = 1;
            gameObject.SetActive(visible);
        }
        else {
            // The object must be active for the fade to be seen, even when hiding; a hide runs
            // alpha from 1 to 0 and then deactivates the object.
            gameObject.SetActive(true);
            float start, end;
            if(visible) {
                start = 0;
                end = 1;
            }
            else {
                start = 1;
                end = 0;
            }
            widget.alpha = start;
            var aea = new ActionEventAdapter(0.3f, (s,dt,prog,pk)=> {
                widget.alpha = start + (end-start)*prog;
            });
            aea.onFinish += (s,a) => {
                gameObject.SetActive(visible);
            };
            lastAction = aea;
            aea.fire();
        }
    }

    void stopLastAction () {
        if(lastAction != null) {
            lastAction.stop();
            lastAction = null;
        }
    }

    public void closeWithAnimation() {
        setVisible(false, true);
    }

    public void openWithAnimation() {
        setVisible(true, true);
    }

}
