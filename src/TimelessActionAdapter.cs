/*
 * Turns a per-frame callback into an untimed action that fire registers with ActionManager. It
 * finishes when onUpdate returns true, raising onFinish with Pocket.
 */
using UnityEngine;

public class TimelessActionAdapter : IAction {
	public delegate bool Update(float deltaTime, object pocket);

	public Update onUpdate;

	public override event System.EventHandler<ActionEventArgs> onFinish;

	public override bool stopped {
		get;
		set;
	}

	public override void fire() {
		ActionManager.SharedInstance.addNewAction(this);
	}

	public override bool IsFinished{ get { return stopped; } }

	public override void UpdateAction(float deltaTime){
		// Without a callback it stops without raising onFinish, and so does stop().
		if (onUpdate == null){
			stopped = true;
		} else {
			stopped = onUpdate(deltaTime, Pocket);
			if (stopped && onFinish != null){
				onFinish(this, new ActionEventArgs(Pocket));
			}
		}
	}

	public override object Pocket { get;  set; }

	public TimelessActionAdapter()
	{
	}

	public override void stop(){
		stopped = true;
	}
}
