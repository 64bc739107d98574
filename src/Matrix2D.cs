/*
 * Declares an extension method on Vector3 arrays that takes a start index.
 */
using UnityEngine;

public static class Matrix2D {

	public static void Identity(this Vector3[] list,int startIndex)
	{
	}
}
