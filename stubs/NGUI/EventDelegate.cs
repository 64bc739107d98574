// Stand-in for NGUI's EventDelegate: a callback, given directly or bound to a target's public
// method by name as the Unity inspector does.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EventDelegate
{
	public delegate void Callback();

	private readonly Callback callback;

	public EventDelegate(Callback call) { callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		callback = (Callback)Delegate.CreateDelegate(typeof(Callback), target, methodName);
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) d.callback();
	}
}
