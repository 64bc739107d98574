/*
 * Forwards UIButton clicks to the onclick delegate, passing itself; pocket lets owners attach data
 * to each button.
 */
using UnityEngine;

public class TOTextButton : MonoBehaviour {
    public object pocket;
    public UILabel label;
    public Transform tr;
    public UIButton button;
    public UIWidget widget;
    public System.Action<TOTextButton> onclick;
    // Use this for initialization
    void Start () {
        // Removes any click handlers already on the button, so only this forwarder runs, and it
        // reads onclick at click time.
        button.onClick.Clear();
        EventDelegate ed = new EventDelegate(()=> {
            if(onclick != null) {
                onclick(this);
            }
        });
        button.onClick.Add(ed);
    }
}
