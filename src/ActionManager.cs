using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the fired actions: each frame every running action is updated once with the frame's
/// deltaTime, and finished or stopped ones are dropped. Created on first use.
/// </summary>
public class ActionManager : MonoBehaviour
{
	private static ActionManager shared;

	private List<IAction> actions = new List<IAction>();

	public static ActionManager SharedInstance {
		get {
			if (!shared) {
				GameObject go = new GameObject("ActionManager");
				DontDestroyOnLoad(go);
				shared = go.AddComponent<ActionManager>();
			}
			return shared;
		}
	}

	public void addNewAction(IAction action)
	{
		actions.Add(action);
	}

	void Update()
	{
		float dt = Time.deltaTime;
		// Actions fired during this loop start on the next frame.
		IAction[] running = actions.ToArray();
		foreach (IAction a in running) {
			if (!a.stopped && !a.IsFinished) {
				a.UpdateAction(dt);
			}
		}
		actions.RemoveAll(a => a.stopped || a.IsFinished);
	}
}
