/*
 * Supplies the building blocks of an input/output node diagram: an empty node stub, named and
 * typed output and input slots, and a serializable link from an input to an output on a Unity
 * object.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using UnityEngine;

namespace IODiagram
{
	[Serializable]
	public class NodeAdapter : INode
	{
		public NodeAdapter ()
		{
		}

		public int outputCount {
			get {
				return 0;
			}
		}

		/// <summary>
		/// The adapter has no slots, so every index returns null.
		/// </summary>
		public IOutput getOutput (int index)
		{
			return null;
		}

		public int inputCount {
			get {
				return 0;
			}
		}

		public IInput getInput (int index)
		{
			return null;
		}

		public Rect editorArea {
			get {
				// The setter ignores its value, so the area stays at 200 by 50 from the origin.
				return new Rect (0, 0, 200, 50);
			}

			set {
			}
		}

		public System.Object getData (int outputIndex)
		{
			return null;
		}
	}

	public class Output : ISlot, IOutput {

		public Output(string name, int type) {
			this.name = name;
			this.Type = type;

		}
		// properties
		public String name { get; set; }

		public int Type { get; set; }

	}


	public class Input : ISlot, IInput
	{
		private Action<UnityObjectConnection> setter;
		private Func<UnityObjectConnection> getter;

		/// <summary>
		/// The input stores no source of its own. Reads and writes of source go through the
		/// supplied getter and setter, so the owner holds the actual link.
		/// </summary>
		public Input (String name, int type, Func<UnityObjectConnection > getter, Action<UnityObjectConnection> setter )
		{
			this.name = name;
			this.Type = type;
			this.getter = getter;
			this.setter = setter;
		}

		public UnityObjectConnection source {
			get {
				return getter ();
			}
			set {
				setter (value);
			}
		}

		public int sourceOutputSlotIndex {
			get;
			set;
		}

		// properties
		public String name { get; set; }

		public int Type { get; set; }

	}


	[Serializable]
	public class UnityObjectConnection
	{
		public UnityEngine.Object Node;
		public int outputIndex;


		public INode iNode {
			get {
				// These are direct casts. Node must implement INode, and a value assigned here
				// must be a UnityEngine.Object, or an InvalidCastException is thrown.
				return (INode)Node;
			}
			set {
				Node = (UnityEngine.Object)value;
			}
		}

	}
}
