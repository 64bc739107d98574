/*
 * A timed action that sets local rotation to start + progress × diff degrees about axis: 0 to 90
 * at progress 0.5 gives 45. setParams changes the angles but leaves the duration.
 */
using UnityEngine;

public class TurnAngleAxisTo: AbstractAction
{
	private float start;
	private float diff;
	private GameObject go;
	private Vector3 axis;

	public TurnAngleAxisTo(float angleStart, float angleTarget, Vector3 axis, GameObject go, float totalTime):base(totalTime)
	{
		this.go = go;
		start = angleStart;
		diff = angleTarget - angleStart;
		this.axis = axis;
	}

	public void setParams(float angleStart, float angleTarget){
		start = angleStart;
		diff = angleTarget - angleStart;
	}

	public override void Update(float deltaTime, float progress){
		go.transform.localRotation = Quaternion.AngleAxis(start + progress * diff, axis);
	}
}
