using System;
using UnityEngine;

namespace IODiagram
{
	/// <summary>
	/// A node of an IO diagram: numbered output and input slots, an area in the editor, and the
	/// data each output gives.
	/// </summary>
	public interface INode
	{
		int outputCount { get; }
		IOutput getOutput(int index);
		int inputCount { get; }
		IInput getInput(int index);
		Rect editorArea { get; set; }
		System.Object getData(int outputIndex);
	}

	/// <summary>
	/// A named, typed connection point of a node.
	/// </summary>
	public interface ISlot
	{
		String name { get; set; }
		int Type { get; set; }
	}

	public interface IOutput : ISlot
	{
	}

	/// <summary>
	/// An input slot, connected to one output of another node.
	/// </summary>
	public interface IInput : ISlot
	{
		UnityObjectConnection source { get; set; }
		int sourceOutputSlotIndex { get; set; }
	}
}
