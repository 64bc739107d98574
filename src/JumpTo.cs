using UnityEngine;

/// <summary>
/// Moves a transform's local position from where it is when fired to target over totalTime.
/// </summary>
public class JumpTo : AbstractAction
{
	private Transform tr;
	private Vector3 target;
	private Vector3 start;
	private bool started;

	public JumpTo(float totalTime, Transform tr, Vector3 target) : base(totalTime)
	{
		this.tr = tr;
		this.target = target;
	}

	public override void Update(float deltaTime, float progress)
	{
		if (!started) {
			start = tr.localPosition;
			started = true;
		}
		tr.localPosition = Vector3.Lerp(start, target, progress);
	}
}
