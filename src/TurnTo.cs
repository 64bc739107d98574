/*
 * A timed action that lerps a transform's local rotation from start to targetq, with progress
 * clamped to [0, 1].
 */
using UnityEngine;

public class TurnTo: AbstractAction
{
	public Quaternion start;
	public Quaternion targetq;
	private Transform tr;

	public TurnTo(float totalTime, Transform tr, Quaternion target, Quaternion start): base(totalTime)
	{
		this.start = start;
		this.targetq = target;
		this.tr = tr;
	}

	/// <summary>
	/// Captures the rotation at construction, not at start.
	/// </summary>
	public TurnTo(float totalTime, Transform tr, Quaternion target): this(totalTime, tr, target, tr.localRotation){}

	public override void Update(float deltaTime, float progress){
		tr.localRotation = Quaternion.Lerp(start, targetq, progress);
	}
}
