/*
 * Keeps elements in slots whose indices never shift, so an index works as a lasting handle. The
 * parallel lists data and exists hold each slot's value and whether it is live. removeAt frees a
 * slot and lowers nextIndex to it, and addElement fills the lowest free slot or appends.
 * Enumeration yields index/value pairs for live slots only.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace Collections
{
	[Serializable]
	public class ConstantIndexedList<T> : IEnumerable, IEnumerable<KeyValuePair<int, T>>
	{
		[SerializeField] private List<T> data;
		[SerializeField] private List<bool> exists;
		[SerializeField] private int nextIndex;
		
		public ConstantIndexedList()
		{
			data = new List<T>();
			exists = new List<bool>();
			nextIndex = 0;
		}

		IEnumerator<KeyValuePair<int, T>> IEnumerable<KeyValuePair<int, T>>.GetEnumerator()
		{
			int index = 0;
			foreach(T v in data){
				if (exists[index]){
					yield return new KeyValuePair<int, T>(index, v);
				}
				index++;
			}
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			int index = 0;
			foreach(T v in data){
				if (exists[index]){
					yield return new KeyValuePair<int, T>(index, v);
				}
				index++;
			}
		}
		
		/// <summary>
		/// With exists [true, false, true] and nextIndex 1, the element fills slot 1. The loop then
		/// steps past live slot 2 and stops at 3, the length, and 1 is returned.
		/// </summary>
		public int addElement(T element){
			int index = nextIndex;
			if (nextIndex == data.Count){
				data.Add(element);
				exists.Add(true);
			} else {
				data[nextIndex] = element;
				exists[nextIndex] = true;
			}
			do {
				nextIndex++;
			}
			while(nextIndex < data.Count && exists[nextIndex]);
			return index;
		}
		
		/// <summary>
		/// The getter ignores exists, so a freed slot reads as default(T), while the setter
		/// requires a live slot.
		/// </summary>
		public T this[int index] {
			get {
				return data[index];
			}
			set {
				if (exists[index]){
					data[index] = value;
				} else {
					throw new InvalidOperationException("set only works if there is already an element at given index");
				}
			}
		}
		
		/// <summary>
		/// When defaultValue is omitted, [Optional] supplies default(T); negative, past-the-end and
		/// freed ids return false with it.
		/// </summary>
		public bool tryGetElement(int id, out T element, [Optional] T defaultValue){
			if (!(id < 0 || data.Count <= id || !exists[id])){
				element = data[id];
				return true;
			} else {
				element = defaultValue;
				return false;
			}
		}
		
		/// <summary>
		/// Only free slots after the last live one are removed, then capacities shrink to fit:
		/// exists [true, false, false] ends with length and capacity 1.
		/// </summary>
		public void trim(){
			int emptyCount = 0;
			for (int i = exists.Count - 1; i >= 0; i --){
				if (!exists[i]){
					emptyCount++;
				} else {
					break;
				}
			}
			if (emptyCount > 0){
				while(emptyCount > 0){
					emptyCount--;
					exists.RemoveAt(exists.Count -1);
					data.RemoveAt(data.Count - 1);
				}
			}
			
			
			exists.Capacity = exists.Count;
			data.Capacity = exists.Count;
		}
		
		public void printSizeCapacity(){
			Debug.Log(exists.Count + " " + data.Count + " " +  exists.Capacity + " " +  data.Capacity);
		}

		/// <summary>
		/// Counts freed slots as well as live ones.
		/// </summary>
		public int count {
			get {
				return data.Count;
			}
		}

		public void removeAt(int index){
			data[index] = default(T);
			exists[index] = false;

			if (index < nextIndex){
				nextIndex = index;
			}
		}

		public void clear(){
			nextIndex = 0;
			exists.Clear();
			data.Clear();
		}
	}
}
