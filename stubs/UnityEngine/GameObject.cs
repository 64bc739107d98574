// Stand-in for UnityEngine.GameObject: components, activation, layers, tags and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		private static readonly List<GameObject> roots = new List<GameObject>();
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] private bool activeSelfValue = true;
		[NonSerialized] internal bool isAsset;
		private Transform tr;

		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool shell)
		{
			this.name = name;
			tr = new Transform();
			tr.attach(this);
			components.Add(tr);
			if (!shell) roots.Add(this);
		}

		internal static void attachNew(GameObject root)
		{
			roots.Add(root);
			root.transform.activationChanged();
		}

		internal static IEnumerable<GameObject> sceneObjects()
		{
			foreach (GameObject r in roots.ToArray()) {
				if (r.destroyed || r.isAsset || r.transform.parent != null) continue;
				foreach (GameObject g in r.hierarchy()) yield return g;
			}
		}

		internal IEnumerable<GameObject> hierarchy()
		{
			yield return this;
			foreach (Transform c in tr.children.ToArray())
				foreach (GameObject g in c.gameObject.hierarchy()) yield return g;
		}

		internal static void clearScene()
		{
			foreach (GameObject r in roots.ToArray()) if (!r.destroyed) r.destroyNow();
			roots.Clear();
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy
		{
			get { return activeSelfValue && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>True when this object belongs to the running scene, not to a prefab asset.</summary>
		internal bool inScene { get { return !tr.root.gameObject.isAsset && !destroyed; } }

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			activeSelfValue = value;
			tr.activationChanged();
		}
		internal void setActiveSilently(bool value) { activeSelfValue = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.attach(this);
			components.Add(c);
			foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				RequireComponent rc = (RequireComponent)a;
				foreach (Type t in new[] { rc.m_Type0, rc.m_Type1 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			}
			if (c is Behaviour) ((Behaviour)c).wake();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }
		public Component[] GetComponents(Type type)
		{
			return components.FindAll(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type)
		{
			foreach (GameObject g in hierarchy()) {
				if (!g.activeInHierarchy) continue;
				Component c = g.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> r = new List<Component>();
			foreach (GameObject g in hierarchy()) {
				if (!includeInactive && !g.activeInHierarchy) continue;
				r.AddRange(g.GetComponents(type));
			}
			return r.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			// This search does not check whether an object is active, so it can return a component
			// on an inactive object. Unity's GetComponentInParent, without an includeInactive
			// argument, skips components on inactive objects.
			for (Transform t = tr; t != null; t = t.parent) {
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray()) {
				if (c is MonoBehaviour && !c.destroyed) received |= Messages.invoke(c, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }

		internal override void destroyNow()
		{
			if (destroyed) return;
			if (activeInHierarchy) {
				foreach (Component c in components.ToArray()) if (c is Behaviour) ((Behaviour)c).disableIfLive();
			}
			foreach (Transform child in tr.children.ToArray()) child.gameObject.destroyNow();
			foreach (Component c in components.ToArray()) c.destroyComponent(false);
			if (tr.parent != null) tr.parent.children.Remove(tr);
			destroyed = true;
			roots.Remove(this);
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
