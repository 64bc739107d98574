/*
 * Finishes after totalTime seconds of summed deltaTime, setting stopped and raising onFinish with
 * Pocket. fire registers it with ActionManager.
 */
using System;
using UnityEngine;

public class WaitSec: IAction
{

	private float time;
	public float totalTime;
	public WaitSec(float totalTime)
	{
		time = totalTime;
		this.totalTime = totalTime;
	}

	public override event EventHandler<ActionEventArgs> onFinish;

	public override bool stopped {
		get;
		set;
	}

	public override void fire() {
		ActionManager.SharedInstance.addNewAction(this);
	}

	public override bool IsFinished{ get { return stopped; } }

	public override void UpdateAction(float deltaTime){
		time -= deltaTime; 
		if (time <= 0){
			stopped = true;
			if (onFinish != null){
				onFinish(this, new ActionEventArgs(Pocket));
			}
		}
	}

	public override object Pocket { get; set; }

	/// <summary>
	/// Lower-case alias for Pocket.
	/// </summary>
	public object pocket
	{
		get
		{
			return Pocket;
		}

		set
		{
			Pocket = value;
		}
	}

	/// <summary>
	/// Ends the wait without raising onFinish.
	/// </summary>
	public override void stop()
	{
		stopped = true;
	}
}
