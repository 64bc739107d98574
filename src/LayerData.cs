/*
 * Saves and restores Physics2D's ignore-collision matrix for all 32 layers as a flat bool array.
 * initCollisionInfo must run before the array is read or written.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using UnityEngine;
using UObject = UnityEngine.Object;

public class LayerData : MonoBehaviour {
	public const int LayerCount = 32;
	public bool [] collisionInfo; 
    public LayerData() {
    }

	public void readCollisionData() {
		int index = 0;
		for (int i = 0; i < LayerCount; i++) {
			for (int j = 0; j <= i; j++) {
				collisionInfo[index] = Physics2D.GetIgnoreLayerCollision (i, j);
				index++;
			}
		}
	}

	public void writeCollisionData() {
		int index = 0;
		for (int i = 0; i < LayerCount; i++) {
			for (int j = 0; j <= i; j++) {
				Physics2D.IgnoreLayerCollision (i, j, collisionInfo[index]);
				index++;
			}
		}
	}

	public void initCollisionInfo() {
		// Only the lower triangle, diagonal included, is stored because the matrix is symmetric.
		// That gives 32*33/2 = 528 entries, laid out row by row.
		this.collisionInfo = new bool[LayerCount * (LayerCount + 1) / 2]; 
	}
}
