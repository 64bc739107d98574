// Stand-in for NGUI's UICamera: where the last touch was, in screen pixels (set by the host).
using UnityEngine;

public partial class UICamera : MonoBehaviour
{
	public static Vector2 lastTouchPosition;
}
