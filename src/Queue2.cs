using System.Collections.Generic;

/// <summary>
/// A queue that can also be walked from the oldest element to the newest.
/// </summary>
public class Queue2<T> {
	Queue<T> queue = new Queue<T>();

	public int Count {
		get { return queue.Count; }
	}

	public void Enqueue(T item) {
		queue.Enqueue(item);
	}

	public T Dequeue() {
		return queue.Dequeue();
	}

	public ForwardIterator<T> forward() {
		return new ForwardIterator<T>(queue.GetEnumerator());
	}

	public class ForwardIterator<U> {
		IEnumerator<U> enumerator;

		internal ForwardIterator(IEnumerator<U> enumerator) {
			this.enumerator = enumerator;
			hasElement = enumerator.MoveNext();
		}

		public bool hasElement { get; private set; }

		public U getNext() {
			U current = enumerator.Current;
			hasElement = enumerator.MoveNext();
			return current;
		}
	}
}
