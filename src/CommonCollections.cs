/*
 * Helpers for lists and arrays: resizing, rotation, nearest-element binary search, top-n
 * selection, and copy-based array insert and delete that read null as empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class CommonCollections
{
	public delegate int Compare<T>(T obj);

	/// <summary>
	/// Resizes the sub-list l[start..start+count) at its end: five items, start 1, count 2 and
	/// newSize 4 insert generated values at indices 3 and 4.
	/// </summary>
	public static void setSize<T>(int newSize, List<T> l, Func<T> generateDefault, int start = 0, int count = -1){
		if (count == -1){
			count = l.Count;
		}
		for (; count < newSize; count++){
			l.Insert(start + count, generateDefault());
		}
		
		for (; count > newSize; count--){
			l.RemoveAt(start + count-1);
		}
	}

	public static object RandomElement(this IList l){
		return l[UnityEngine.Random.Range(0, l.Count)];
	}

	/// <summary>
	/// The last element moves into the gap, so order is lost.
	/// </summary>
	public static void FastRemoveAt(this IList l, int index){
		l[index] = l[l.Count - 1];
		l.RemoveAt(l.Count - 1);
	}

	public static void Swap(this IList l, int index1, int index2){
		object e = l[index1];
		l[index1] = l[index2];
		l[index2] = e;
	}

	/// <summary>
	/// Rotates right through swap cycles, so [a,b,c,d] with amount 1 becomes [d,a,b,c]. Each cycle
	/// adds its length to lenJ. An empty list with a nonzero amount throws DivideByZeroException at
	/// the modulo.
	/// </summary>
	public static void Slide(this IList l, int amount){
		if (amount == 0){
			return;
		}
		int len = l.Count;
		amount %= len;
		int lenJ = 0;
		int j = 0;
		while(lenJ < len){
			int i = (j + len - amount) % len;
			while(true){
				int nextI = (i + amount) % len;
				l.Swap(nextI, i);
				lenJ++;
				i = (i + len - amount) % len;
				if (i == j){
					++lenJ;
					++j;
					break;
				}
			}
		}
	}

	/// <summary>
	/// compareFunc must be negative before the target and positive after it. For [1,4,6,9] and v -
	/// 5, the search narrows to indices 1 and 2; their sum, 0, picks 1. Empty lists return 0.
	/// </summary>
	public static int FindNearest<T>(this IList l, Compare<T> compareFunc){
		return findNearest<T>(l, compareFunc, 0, l.Count - 1);
	}

	public static string[] toStringArray(this IList l){
		string[] result = new string[l.Count];
		for (int i =0; i < result.Length; i++){
			result[i] = l[i].ToString();
		}
		return result;
	}
	private static int findNearest<T>(IList l, Compare<T> compareFunc, int start, int end){
		if (start >= end){
			return start;
		}
		if (start + 1 >= end){
			int t = compareFunc((T)l[start]) + compareFunc((T)l[end]);
			if (t >= 0){
				return start;
			} else {
				return end;
			}
		}
		int middle = (start + end) / 2;
		int compResult = compareFunc((T)l[middle]);
		if (compResult == 0){
			return middle;
		}
		if (compResult < 0){
			return findNearest(l, compareFunc, middle, end);
		} else {
			return findNearest(l, compareFunc, start, middle);
		}
		
	}

	public static T[] insert<T>(this T[] a, int index, T element){
		// A null array allows only index 0. For [a,b], index 1 and x, the result is [a,x,b].
		T[] result = new T[a != null ? a.Length + 1 : 1];
		result[index] = element;
		for (int i = 0; i < index; i++){
			result[i] = a[i];
		}
		for (int i = index; i < result.Length - 1; i++){
			result[i+1] = a[i];
		}
		return result;
	}

	public static T[] add<T>(this T[] a, T element){
		return insert(a, a == null ? 0 : a.Length, element);
	}

	public static T[] delete<T>(this T[] a, int index){
		T[] result = new T[a.Length - 1];
		
		for (int i = 0; i < index; i++){
			result[i] = a[i];
		}
		for (int i = index; i < result.Length; i++){
			result[i] = a[i+1];
		}
		// Null instead of an empty array, matching getLength and insert.
		if (result.Length == 0){
			return null;
		}
		return result;
	}

	public static int getLength<T>(this T[] a){
		return a != null ? a.Length : 0;
	}
	
	/// <summary>
	/// Keeps the n largest under func, unsorted, by replacing the smallest kept entry whenever a
	/// later item beats it. With n or fewer items, all of them return in order.
	/// </summary>
	public static KeyValuePair<int, T>[] findTop<T>(IList<T> a, int n, Comparison<T> func){
		if (a.Count <= n){
			KeyValuePair<int, T>[] result0 = new KeyValuePair<int, T>[a.Count];
			for (int i = 0; i < a.Count; i++){
				result0[i] = new KeyValuePair<int, T>(i, a[i]);
			}
			return result0;
		}
		
		KeyValuePair<int, T>[] result = new KeyValuePair<int, T>[n];
		int j = 0;
		for (; j < n; j++){
			result[j] = new KeyValuePair<int, T>(j, a[j]);
		}
		for (; j < a.Count; j++){
			T t = a[j];
			int maxIndex = findMaxIndex(result, (KeyValuePair<int, T> x, KeyValuePair<int, T> y) => -func(x.Value, y.Value));
			var max = result[maxIndex];
			if (func(max.Value, t) < 0){
				result[maxIndex] = new KeyValuePair<int, T>(j, t);
			}
		}
		return result;
	}

	/// <summary>
	/// Needs at least one element; ties keep the first maximum.
	/// </summary>
	public static int findMaxIndex<T>(IList<T> a, Comparison<T> func){
		int index = 0;
		T max = a[index];
		for (int i = 1; i < a.Count; i++){
			if (func(max, a[i]) < 0){
				index = i;
				max = a[i];
			}
		}
		return index;
	}

	public static T[] resizeArray<T>(T[] arr, int size){
		return resizeArray(arr, size, null);
	}
	/// <summary>
	/// Equal length returns arr and size 0 returns null. Otherwise the prefix is copied and newT
	/// fills the tail: [a,b,c] resized to 5 gives [a,b,c,newT(3),newT(4)].
	/// </summary>
	public static T[] resizeArray<T>(T[] arr, int size, Func<int, T> newT){
		if (getLength(arr) != size){
			if (size == 0){
				return null;
			}
			T[] oldArr = arr;
			arr = new T[size];

			int i;
			int overlapping = UnityEngine.Mathf.Min(getLength(oldArr), size);
			for (i = 0; i < overlapping; i++){
				arr[i] = oldArr[i];
			}
			if (newT != null){
				for (; i < size; i++){
					arr[i] = newT(i);
				}
			}
		}
		return arr;
	}
}
