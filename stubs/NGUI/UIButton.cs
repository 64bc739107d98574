// Stand-in for NGUI's UIButton: the OnClick message (sent by the UI camera, or by the host with
// SendMessage) runs the onClick delegates only while the button is enabled, both as a component
// and through isEnabled. The button tints its widget with defaultColor, or disabledColor when off.
using System.Collections.Generic;
using UnityEngine;

public partial class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public Color defaultColor = Color.white;
	public Color disabledColor = Color.grey;
	public string normalSprite;
	[SerializeField] private bool clickable = true;

	public bool isEnabled
	{
		get { return enabled && clickable; }
		set { clickable = value; UpdateColor(true); }
	}

	public void UpdateColor(bool instant)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null) return;
		Color c = isEnabled ? defaultColor : disabledColor;
		w.color = new Color(c.r, c.g, c.b, w.alpha);
	}

	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}
