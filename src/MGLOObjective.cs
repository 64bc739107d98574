/*
 * Stores one objective target as a single float that can be read as an int or a float.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using UnityEngine;
using UObject = UnityEngine.Object;

[Serializable]
public class MGLOObjective {
	[SerializeField]
	private float value;
	public int typeID;

	public int intValue {
		// Adding 0.1 before truncating turns 2.9999 into 3. Truncation goes toward zero, so -1
		// reads as 0.
		get { return (int) (value + 0.1f); }
		set { this.value = value; }
	}

	public float floatValue {
		get { return value; }
		set { this.value = value; }
	}
}
