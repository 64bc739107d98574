/*
 * A bounded list of distinct items, newest first. addItem evicts from the oldest end until the
 * count is below maxSize, reporting each eviction to itemRemoved, then adds at the front. pop
 * takes the newest. removeItem uses the node dictionary and skips itemRemoved.
 */
using System;
using System.Collections.Generic;
public class MGCash<K>
{
	private Dictionary<object, LinkedListNode<object>> hash;
	private LinkedList<object> linkedList;
	private Action<object> itemRemoved;
	private int maxSize;
	public MGCash(int maxSize, Action<object> itemRemoved = null)
	{
		this.maxSize = maxSize;
		this.itemRemoved = itemRemoved;
		
		linkedList = new LinkedList<object>();
		hash = new Dictionary<object, LinkedListNode<object>>();
	}

	public void addItem(K item){
		while (maxSize <= hash.Count) {
			LinkedListNode<object> n = linkedList.Last;
			linkedList.RemoveLast ();
			hash.Remove (n.Value);
			if (itemRemoved != null){
				itemRemoved((K)n.Value);
			}
		}
		
		var node = new LinkedListNode<object>(item);
		linkedList.AddFirst (node);
		// An item that is already present throws ArgumentException here.
		hash.Add (item, node);
	}

	public IEnumerable<object> itemEnumerable{
		get{
			return linkedList;
		}
	}

	public bool removeItem(K item){
		LinkedListNode<object> n;
		if (hash.TryGetValue (item, out n)){
			hash.Remove (item);
			linkedList.Remove (n);
			return true;
		}
		return false;
	}

	public int count {
		get {
			return linkedList.Count;
		}
	}

	public K pop(){
		LinkedListNode<object> tmp = linkedList.First;
		linkedList.RemoveFirst();
		hash.Remove(tmp.Value);
		return (K)tmp.Value;
	}
}
