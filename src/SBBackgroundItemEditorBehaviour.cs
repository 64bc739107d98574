/*
 * Logic-free component that carries an edited Movable, a change callback, a transform, two indices
 * and a color.
 */
using Object = UnityEngine.Object;
using UnityEngine;
using System;

public class SBBackgroundItemEditorBehaviour : MonoBehaviour {

    public SBData.Movable movable;
    public Action<SBBackgroundItemEditorBehaviour> onChange;

	public Transform tr;
	public int index;
	public int index2;

	public Color color;


}
