/*
 * Counts frames in half-second windows of real time and draws the average frame rate above the
 * rate implied by the window's slowest frame; OnGUI only draws what Update last computed.
 */
using UnityEngine;

public class FPSDisplayer : MonoBehaviour {
	private GUIText text;
	private float time;
	private int frame;
	private float prevRealTime;
	private float maxInterval = 0;
	private int frameRate;
	private int minRate;
		
		// Use this for initialization
	void Start () {
		prevRealTime = Time.realtimeSinceStartup;
		useGUILayout = false;
	}
		
	void Update () {
		frame++;
		float realTime = Time.realtimeSinceStartup;
		float delta = realTime-prevRealTime;
		prevRealTime = realTime;
		time+=delta;
		maxInterval = Mathf.Max(delta, maxInterval);
		if ((time)>=0.5f) {

			// Adding 0.5 before the int cast rounds the result: 30 frames in a window gives 60.5,
			// which is shown as 60.
			frameRate = (int)(frame/0.5f+0.5f);
			minRate = (int)(1.0f/maxInterval+0.5f);
			maxInterval = 0;
			time-= 0.5f;
			frame = 0;
		}
	}
	
	void OnGUI () {
		GUI.matrix = Matrix4x4.Scale(new Vector3(2.0f, 2.0f, 2.0f));
		GUI.TextField(new Rect(10, Screen.height*0.1f, 30, 40), ""+frameRate+"\n"+minRate);
	}
}
