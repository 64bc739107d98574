/*
 * A Sprite subclass that holds a source and a target object; its Start does nothing.
 */
using UnityEngine;

public class FlowSprite : Sprite {
    public GameObject source;
    public GameObject target;

    void Start() {
    }
}
