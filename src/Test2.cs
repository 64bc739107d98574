/*
 * Logs the manager singleton in both Awake and Start; Update is empty.
 */
using UnityEngine;

public class Test2 : MonoBehaviour {

    void Awake() {
        Debug.Log(SpriteSheetManager.Singelton);
    }

    void Start() {
        Debug.Log(SpriteSheetManager.Singelton);
    }

    void Update() {
    }
}
