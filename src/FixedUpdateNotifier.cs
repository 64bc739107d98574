/*
 * Relays each FixedUpdate to onFixedUpdate, which must be assigned first.
 */
using System;
using UnityEngine;

public class FixedUpdateNotifier : MonoBehaviour
{
	public Action onFixedUpdate;

	protected void FixedUpdate(){
		onFixedUpdate.Invoke();
	}
}
