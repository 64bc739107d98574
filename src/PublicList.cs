using System;

/// <summary>
/// A list whose backing array is public, so it can be handed on as it is. The capacity is a
/// multiple of multipleOf; it grows to fit Size and shrinks once more than maxUnusedElements (a
/// fraction) of it is unused. The indexer does not check Size.
/// </summary>
public class PublicList<T> {
	public T[] data;
	int size;
	int multipleOf;
	float maxUnusedElements;

	public PublicList(int multipleOf, float maxUnusedElements, int capacity) {
		this.multipleOf = multipleOf;
		this.maxUnusedElements = maxUnusedElements;
		data = new T[roundUp(capacity)];
	}

	int roundUp(int n) {
		return (n + multipleOf - 1) / multipleOf * multipleOf;
	}

	public int Size {
		get { return size; }
		set {
			size = value;
			if (value > data.Length || data.Length - value > data.Length * maxUnusedElements) {
				Array.Resize(ref data, roundUp(value));
			}
		}
	}

	public T this[int index] {
		get { return data[index]; }
		set { data[index] = value; }
	}
}
