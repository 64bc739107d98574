using UnityEngine;

public class TurnTo: AbstractAction
{
	public Quaternion start;
	public Quaternion targetq;
	private Transform target;

	public TurnTo(float totalTime, Transform go, Quaternion target, Quaternion start): base(totalTime)
	{
		this.start = start;
		this.targetq = target;
		this.target = go;
	}

	/// <summary>
	/// The start rotation is read when the action is built, not when it is fired.
	/// </summary>
	public TurnTo(float totalTime, Transform go, Quaternion target): this(totalTime, go, target, go.localRotation){}

	public override void Update(float deltaTime, float progress){
		target.localRotation = Quaternion.Lerp(start, targetq, progress);
	}
}
