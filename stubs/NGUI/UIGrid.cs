// Stand-in for NGUI's UIGrid: on the frame after repositionNow is set it lays its active
// children out in cells, left to right and then downwards, maxPerLine to a row (0: one row).
// Children go in name order, which is why callers prefix their names with an index.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool repositionNow;

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) children.Add(t);
		}
		children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < children.Count; i++) {
			int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
			children[i].localPosition = new Vector3(cellWidth * x, -cellHeight * y, children[i].localPosition.z);
		}
	}
}
