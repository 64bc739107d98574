/*
 * Places each piece at y = -positionRate × length, keeping its z; rate 0.5 and length 4 give -2.
 */
using System;
using UnityEngine;

public class Lengthener : MonoBehaviour
{
	public Piece[] pieces;

	public void setLength(float length){
		for (int i = 0; i < CommonCollections.getLength(pieces); i++){
			Piece p = pieces[i];
			float y = -p.positionRate * length;
			p.tr.localPosition = new Vector3(0, y, p.z);
		}
	}

	[Serializable]
	public class Piece{
		public float z;
		public Transform tr;
		public float positionRate;
	}
}
