/*
 * Relays every OnTriggerStay2D call to TriggerStayAction when one is set.
 */
using System;
using UnityEngine;

public class Trigger2DNotifier : MonoBehaviour
{
	public Action<Collider2D> TriggerStayAction;

	void OnTriggerStay2D(Collider2D col)
	{
		if (this.TriggerStayAction != null)
		{
			TriggerStayAction(col);
		}
	}
}
