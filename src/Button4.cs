using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A touch receiver. A touch (or the mouse) that begins inside bounds goes to the enabled button
/// under it with the highest Priority, which stays pressed while that touch is held.
/// </summary>
public class Button4 : MonoBehaviour
{
	const int MOUSE_ID = -1;
	static List<Button4> buttons = new List<Button4>();
	static int dispatchedFrame = -1;

	/// <summary>
	/// The touch area in local space, on the local z = 0 plane.
	/// </summary>
	public Rect bounds;
	public ButtonState state = ButtonState.idle;
	int fingerId;

	public int Priority { get; set; }
	public Transform tr { get; private set; }

	protected virtual void Awake()
	{
		tr = transform;
	}

	protected virtual void Start()
	{
	}

	void OnEnable()
	{
		buttons.Add(this);
	}

	void OnDisable()
	{
		buttons.Remove(this);
		state = ButtonState.idle;
	}

	/// <summary>
	/// Every button's Update dispatches, but only the first one in a frame does the work.
	/// </summary>
	void Update()
	{
		if (dispatchedFrame == Time.frameCount)
			return;
		dispatchedFrame = Time.frameCount;

		var held = new List<int>();
		var began = new List<Touch>();
		foreach (var t in Input.touches) {
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				continue;
			held.Add(t.fingerId);
			if (t.phase == TouchPhase.Began)
				began.Add(t);
		}
		if (Input.GetMouseButton(0))
			held.Add(MOUSE_ID);
		if (Input.GetMouseButtonDown(0))
			began.Add(new Touch { fingerId = MOUSE_ID, position = Input.mousePosition });

		foreach (var b in buttons.ToArray()) {
			if (b.state == ButtonState.pressed && !held.Contains(b.fingerId))
				b.state = ButtonState.idle;
		}
		foreach (var t in began) {
			Button4 best = null;
			foreach (var b in buttons) {
				if (b.state != ButtonState.pressed && b.isUnder(t.position) && (best == null || b.Priority > best.Priority))
					best = b;
			}
			if (best != null) {
				best.state = ButtonState.pressed;
				best.fingerId = t.fingerId;
			}
		}
	}

	bool isUnder(Vector2 screenPos)
	{
		Camera cam = Camera.main;
		if (cam == null)
			return false;
		Ray ray = cam.ScreenPointToRay(screenPos);
		float enter;
		if (!new Plane(tr.forward, tr.position).Raycast(ray, out enter))
			return false;
		return bounds.Contains(tr.InverseTransformPoint(ray.GetPoint(enter)));
	}
}
