/*
 * Pools Unity components per integer id. deleteObject deactivates a component and stacks it under
 * its id up to a limit, and generateObject reactivates the most recently stacked one before
 * falling back to a generator. Ids whose stacks empty are dropped from storage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Collections
{
	public class IndexedComponentCash
	{
		
		private int limit;
		
		private Func<int, Component> generateMethod;
		
		private Dictionary<int, Set> storage;
		
		public IndexedComponentCash(Func<int, Component> generateMethod = null)
		{
			this.generateMethod = generateMethod;
			storage = new Dictionary<int, Set>();
		}
		
		public Component generateObject(int id)
		{
			return generateObject(id, () => generateMethod(id));
		}
		
		public Component generateObject(int id, Func<Component> generateMethod)
		{
			Set set;
			if (storage.TryGetValue(id, out set)){
				Component c = set.comps.Pop();
				c.gameObject.SetActive(true);
				if (set.comps.Count == 0){
					storage.Remove(id);
				}
				return c;
			} else {
				Component c = generateMethod();
				return c;
			}
		}
		
		/// <summary>
		/// The latest limit replaces the stored one: with limit 2 and two pooled components, a
		/// third is destroyed rather than kept.
		/// </summary>
		public void deleteObject(int id, int limit, Component c){
			c.gameObject.SetActive(false);
			Set set;
			if (!storage.TryGetValue(id, out set)){
				set = new Set(limit);
                storage[id] = set;
			}
			set.limit = limit;
			if (set.limit > set.comps.Count){
				set.comps.Push(c);
			} else {
				MonoBehaviourExtension.DestroyObj(c.gameObject);
				if (set.comps.Count == 0){
					storage.Remove(id);
				}
			}
		}
	}
	class Set
	{
		public Stack<Component> comps;
		public int limit;
		public Set(int limit){
			this.limit = limit;
			comps = new Stack<Component>();
		}
	}
}
