using UnityEngine;

/// <summary>
/// A timed action that hands each step to a callback (sender, deltaTime, progress, pocket).
/// </summary>
public class ActionEventAdapter : AbstractAction
{
	public delegate void UpdateCallback(object sender, float deltaTime, float progress, object pocket);

	private UpdateCallback onUpdate;

	public ActionEventAdapter(float time, UpdateCallback onUpdate) : base(time)
	{
		this.onUpdate = onUpdate;
	}

	public override void Update(float deltaTime, float progress)
	{
		if (onUpdate != null) {
			onUpdate(this, deltaTime, progress, Pocket);
		}
	}
}
