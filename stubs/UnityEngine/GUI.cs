// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout) and the legacy GUIText: nothing is
// drawn. Each control records what it shows in this frame's GUI pass (the frame loop calls OnGUI),
// and a button answers true once when the host or a test has clicked it.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class GUI
	{
		private static readonly List<KeyValuePair<string, string>> shown = new List<KeyValuePair<string, string>>();
		private static readonly List<string> clicks = new List<string>();
		private static int shownFrame = -1;

		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		static GUI()
		{
			Player.ResetHooks += () => { shown.Clear(); clicks.Clear(); shownFrame = -1; matrix = Matrix4x4.identity; };
		}

		public static string TextField(Rect position, string text)
		{
			Vector3 min = matrix.MultiplyPoint(new Vector3(position.x, position.y, 0));
			Vector3 max = matrix.MultiplyPoint(new Vector3(position.xMax, position.yMax, 0));
			show("TextField at " + new Rect(min.x, min.y, max.x - min.x, max.y - min.y), text);
			return text;
		}

		/// <summary>stand-in: the controls shown in this frame's GUI pass: the control (with its
		/// screen rect through matrix, for a text field) and its text.</summary>
		public static List<KeyValuePair<string, string>> Shown
		{
			get { return shownFrame == Time.frameCount ? shown : new List<KeyValuePair<string, string>>(); }
		}

		// stand-in: the next button laid out with this text reports a click.
		public static void Click(string text) { clicks.Add(text); }

		internal static void show(string control, string text)
		{
			if (shownFrame != Time.frameCount) {
				shown.Clear();
				shownFrame = Time.frameCount;
			}
			shown.Add(new KeyValuePair<string, string>(control, text));
		}

		internal static bool clicked(string text) { return clicks.Remove(text); }
	}

	public static partial class GUILayout
	{
		public static bool Button(string text)
		{
			GUI.show("Button", text);
			return GUI.clicked(text);
		}
	}

	public partial class GUIElement : Behaviour { }

	public partial class GUIText : GUIElement { }
}
