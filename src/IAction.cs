using System;
using UnityEngine;

/// <summary>
/// A timed action run by ActionManager: fired once, updated every frame until it is finished or
/// stopped. A stopped action is never updated again.
/// </summary>
public abstract class IAction
{
	public abstract event EventHandler<ActionEventArgs> onFinish;

	public abstract bool stopped { get; set; }

	public abstract void fire();

	public abstract bool IsFinished { get; }

	public abstract void UpdateAction(float deltaTime);

	public abstract object Pocket { get; set; }

	public abstract void stop();
}

/// <summary>
/// Passed to onFinish: the caller's data that rode on the action.
/// </summary>
public class ActionEventArgs : EventArgs
{
	public object pocket;

	public ActionEventArgs(object pocket)
	{
		this.pocket = pocket;
	}
}
