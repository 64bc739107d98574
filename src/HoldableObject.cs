using UnityEngine;

/// <summary>
/// Follows the mouse while obj is pressed and, on the first frame after release, throws itself with
/// an impulse.
/// </summary>
public class HoldableObject : MonoBehaviour {
	
	private Transform tr;
	public Button4 obj;
	bool readyToRelease;
	Vector2 prevPos;
	Vector2 pos;
			// Use this for initialization
	void Start () {
		tr = transform;
	}
	
		// Update is called once per frame
	void Update () {
		if (obj.state==ButtonState.pressed) {
			var mpos = Input.mousePosition;
			// Z 10 sets the depth from the camera at which the mouse point is placed in the world.
			mpos.z = 10;
			tr.localPosition = Camera.main.ScreenToWorldPoint(mpos);
			prevPos = pos;
			pos = new Vector2(tr.localPosition.x, tr.localPosition.y);
			// A hold starts with no movement, whatever the last hold left.
			if (!readyToRelease) prevPos = pos;
			readyToRelease = true;
			Debug.Log("x speed = "+(pos.x-prevPos.x)+"   y Speed = "+(pos.y-prevPos.y));
		}
		
		if (obj.state!=ButtonState.pressed&&readyToRelease) {
			readyToRelease = false;
			// The throw uses the last per-frame movement times 3, so it depends on frame rate.
			Vector3 force = new Vector3((pos.x-prevPos.x)*3, (pos.y-prevPos.y)*3);
			rigidbody.AddForce(force, ForceMode.Impulse);
		}
	}
}
