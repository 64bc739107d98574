/*
 * Follows a target in FixedUpdate. The camera eases toward an offset point near the target, leads
 * in x by a smoothed target velocity, and is clamped to bounds at a fixed z of -distance. When
 * rotRate is not 0 it also turns toward a point 12 units ahead of the target. Every position goes
 * through Pos, whose setter adds a fading vertical shake that shake starts.
 */
using UnityEngine;

public class TargetCamera : MonoBehaviour {
	public Transform target;
	private Transform mtransform;
	public float distance = 5.0f;
	public float speedRate = 0.1f;
	public float rotRate = 0.1f;
	public Vector2 bottomLeft;
	public Vector2 topRight;
	
	private Vector3 charPos;
	
	private float vel = 0;
	
	private float velx {
		get {return vel;}
		set {vel = value;}
	}
	
	void Awake () {
		mtransform = transform;
	}
	
	// Use this for initialization
	void Start () {
		if (target) {
			charPos = target.transform.position;
		}
	}
	
	private Vector3 pos;
	private Vector3 Pos {
		get{return pos;}
		set {
			pos = value;
			Vector3 shakenPos = pos;
			if (shakeTime > 0) {
				// Triangle wave from -1 to 1 at 7 Hz, with an amplitude that falls linearly from
				// 5.5 to 0 over 0.4 s. Example: shakeTime 0.4 gives a fraction of 0.8, times 4 is
				// 3.2, folded to 0.8, less 1 is -0.2, so y moves by -1.1.
				float maxA = maxShakeAmplitude*shakeTime/SHAKE_TIME;
				float f = ((shakeTime*FREQUENCY)%1);
				f*=4;
				if (f>2) {
					f= 4-f;
				}
				f--;
				shakenPos.y+= maxA*f;
			}
			mtransform.localPosition = shakenPos;
		}
	}
	
	void OnEnable () {
		pos = transform.localPosition;
		// A camera at local z -10 gets distance 10, which followTarget then keeps.
		distance = -transform.localPosition.z;
		dis = new Vector3();
	}
	
	void Reset () {
		bottomLeft = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
		topRight = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
	}
	
	private const float maxShakeAmplitude = 5.5f;
	private const float FREQUENCY = 7.0f;
	private const float SHAKE_TIME = 0.4f;
	public void shake () {
		shakeTime = SHAKE_TIME;
	}
	
	private static Vector3 toVector3 (Quaternion q) {
		return new Vector3(q.x, q.y, q.z);
	}
	
	private float shakeTime = 0;
	
	public static float calculateRate (float percent) {
		return calculateRate(percent, Time.deltaTime*60);
	}
	
	/// <summary>
	/// At 60 fps dt is 1, so a rate of 0.1 stays 0.1; at 30 fps dt is 2, so it becomes 0.19, the
	/// same as two steps of 0.1.
	/// </summary>
	public static float calculateRate (float percent, float dt) {
		//I don't know what I multiplied deltaTime*60 to, but this is what makes frame rates that are
		//higher or lower than 60 to move the camera slower(or faster ) to account for the lower(or greater) amount of time passed
		//since the last update
		//this is the formula for finding rate...
		percent = 1-Mathf.Pow(1-percent, dt);
		return percent;
	}
	
	public Vector3 dis;
	
	public void goTargetImmediately () {
		if (target) {
			Vector3 lookPoint = target.transform.position+new Vector3(12, 0, 0);
			followTarget(1, target.transform.position+new Vector3(12, 0 ,0));
			lookAtTarget(1, lookPoint);
			// Resetting charPos keeps the jump out of the next velocity update.
			charPos = target.transform.position;
		}
	}
	
	void lookAtTarget (float percent, Vector3 target) {
		if (rotRate != 0) {
			percent = calculateRate(percent);
			Quaternion q = Quaternion.LookRotation(target-Pos+new Vector3(0, 0 ,0));
			mtransform.rotation = Quaternion.Lerp(mtransform.rotation, q, percent);
		}
	}
	
	void followTarget (float percent, Vector3 target) {
		Vector3 d = target-Pos;
		Vector3 newPos = Pos+d*percent;
		newPos.x+= velx;
		newPos.x = Mathf.Max(newPos.x, bottomLeft.x);
		newPos.x = Mathf.Min(newPos.x, topRight.x);
		newPos.y = Mathf.Max(newPos.y, bottomLeft.y);
		newPos.y = Mathf.Min(newPos.y, topRight.y);
		newPos.z = -distance;
		Pos = newPos;
	}
	
	void FixedUpdate () {
		shakeTime-=Time.deltaTime;
		if (target) {
			Vector3 lookPoint = target.position+new Vector3(12, 0, 0);
			followTarget(speedRate, target.position+new Vector3(dis.x, dis.y*0.3f-5, dis.z));
			lookAtTarget(rotRate, lookPoint);
			Vector3 targetPos = this.target.position;
			// Moves velx 10% toward the target's x change for this step; a target stepping 1 each
			// time from rest gives 0.1, then 0.19.
			velx+= (targetPos.x-charPos.x-velx)*0.1f;
			charPos = targetPos;
		}
	}
}
