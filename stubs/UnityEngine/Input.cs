// Stand-in for UnityEngine.Input: holds the state the host or a test sets (keys, mouse,
// acceleration; there are no touches). A key or button set down counts as "Down" for the next
// frame only.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public partial struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		private class State { public bool held; public int downFrame = -1; }
		private static readonly Dictionary<KeyCode, State> keys = new Dictionary<KeyCode, State>();

		public static Vector3 mousePosition { get; private set; }
		public static Vector3 acceleration { get; private set; }
		public static Touch[] touches { get { return new Touch[0]; } }

		private static State state(KeyCode k)
		{
			State s;
			if (!keys.TryGetValue(k, out s)) keys[k] = s = new State();
			return s;
		}

		public static bool GetKey(KeyCode k) { return state(k).held; }
		public static bool GetKeyDown(KeyCode k) { return state(k).downFrame == Time.frameCount; }
		public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return GetKeyDown(KeyCode.Mouse0 + b); }

		// stand-in: the host and tests set the input state with these.
		public static void SetKey(KeyCode k, bool down)
		{
			State s = state(k);
			if (down && !s.held) s.downFrame = Time.frameCount + 1;
			s.held = down;
		}
		public static void SetMouse(Vector3 position, bool down) { mousePosition = position; SetKey(KeyCode.Mouse0, down); }
		public static void SetAcceleration(Vector3 a) { acceleration = a; }
		internal static void reset()
		{
			keys.Clear(); mousePosition = Vector3.zero; acceleration = Vector3.zero;
		}
	}
}
