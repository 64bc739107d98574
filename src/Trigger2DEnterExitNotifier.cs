/*
 * Relays 2D trigger enter and exit callbacks to assignable delegates; when a delegate is
 * unassigned, that callback does nothing.
 */
using System;
using UnityEngine;

public class Trigger2DEnterExitNotifier : MonoBehaviour
{
	public Action<Collider2D> TriggerEnterAction;
	public Action<Collider2D> TriggerExitAction;
	
	void OnTriggerEnter2D(Collider2D col)
	{
		if (this.TriggerEnterAction != null)
		{
			TriggerEnterAction(col);
		}
	}
	
	void OnTriggerExit2D(Collider2D col)
	{
		if (this.TriggerExitAction != null)
		{
			TriggerExitAction(col);
		}
	}
}
