using System;
using UnityEngine;

/// <summary>
/// An action that lasts totalTime seconds. Each frame Update gets the frame's deltaTime and the
/// progress, elapsed/totalTime clamped to 1; the last update gets exactly 1, then onFinish is
/// raised once. After stop() neither happens.
/// </summary>
public abstract class AbstractAction : IAction
{
	public float totalTime;
	private float elapsed;

	protected AbstractAction(float totalTime)
	{
		this.totalTime = totalTime;
	}

	public abstract void Update(float deltaTime, float progress);

	public override event EventHandler<ActionEventArgs> onFinish;

	public override bool stopped { get; set; }

	public override void fire()
	{
		ActionManager.SharedInstance.addNewAction(this);
	}

	public override bool IsFinished { get { return stopped; } }

	public override void UpdateAction(float deltaTime)
	{
		elapsed += deltaTime;
		float progress = totalTime <= 0 ? 1f : Mathf.Clamp01(elapsed / totalTime);
		Update(deltaTime, progress);
		if (progress >= 1f && !stopped) {
			stopped = true;
			if (onFinish != null) {
				onFinish(this, new ActionEventArgs(Pocket));
			}
		}
	}

	public override object Pocket { get; set; }

	public override void stop()
	{
		stopped = true;
	}
}
