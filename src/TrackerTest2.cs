/*
 * A test that tracks a capsule at (100, 50, 0), lines to it and destroys the tracker on a button
 * press.
 */
using UnityEngine;

public class TrackerTest2 : MonoBehaviour
{
	private OutScreenTracker track;

	// Use this for initialization
	void Start ()
	{
		track = new GameObject().AddComponent<OutScreenTracker>();
		GameObject go = MonoBehaviourExtension.instantiatePrefab("Prefabs/Test/Capsule");
		go.transform.localPosition = new Vector3(100, 50, 0);

		track.target = go.transform;
		// draw line

		LineRenderer line = gameObject.AddComponent<LineRenderer>();
		line.SetPosition(1, track.target.localPosition);

		// track.tr was set in Awake during AddComponent, so this object follows the marker.
		transform.parent = track.tr;
		transform.localPosition = Vector3.zero;
	}

	void OnGUI(){
		if (GUILayout.Button("delete")){
			if (track != null){
				this.DestroyObj(track.gameObject);
			}
		}
	}
}
