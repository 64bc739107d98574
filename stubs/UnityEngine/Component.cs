// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: Awake/OnEnable/Start/OnDisable/
// OnDestroy as Unity calls them, coroutines, SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Component : Object
	{
		[NonSerialized] private GameObject go;

		internal void attach(GameObject g) { go = g; }

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; else base.name = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }

		public Renderer renderer { get { return go.renderer; } }
		public Collider2D collider2D { get { return go.collider2D; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
		public Rigidbody2D rigidbody2D { get { return go.rigidbody2D; } }

		internal override void destroyNow()
		{
			if (destroyed) return;
			// In this stub, destroying the Transform destroys its whole GameObject, whereas Unity
			// refuses to destroy a Transform component and logs an error telling the caller to
			// destroy the GameObject instead.
			if (this is Transform) { go.destroyNow(); return; }
			destroyComponent(true);
		}

		internal virtual void destroyComponent(bool alone)
		{
			if (alone) go.components.Remove(this);
			destroyed = true;
		}
	}

	public partial class Behaviour : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] private bool liveEnabled;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (value) wake(); else disableIfLive();
			}
		}

		/// <summary>Live: awake, enabled, and in an active part of the scene.</summary>
		internal bool isLive { get { return liveEnabled && !destroyed; } }

		internal void wake()
		{
			if (destroyed || !gameObject.activeInHierarchy || !gameObject.inScene) return;
			if (!awoken) {
				awoken = true;
				Player.register(this);
				Messages.invoke(this, "Awake", null);
				if (destroyed || !gameObject.activeInHierarchy) return;
			}
			if (m_Enabled && !liveEnabled) {
				liveEnabled = true;
				Messages.invoke(this, "OnEnable", null);
			}
		}

		internal void disableIfLive()
		{
			if (!liveEnabled) return;
			liveEnabled = false;
			Messages.invoke(this, "OnDisable", null);
		}

		internal virtual void deactivated() { }

		internal override void destroyComponent(bool alone)
		{
			if (destroyed) return;
			disableIfLive();
			if (awoken) Messages.invoke(this, "OnDestroy", null);
			deactivated();
			base.destroyComponent(alone);
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			c.advance();
			return c;
		}
		public void StopCoroutine(Coroutine c)
		{
			if (c == null) return;
			c.finished = true;
			coroutines.Remove(c);
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray()) StopCoroutine(c);
		}

		internal override void deactivated() { StopAllCoroutines(); }
	}

	/// <summary>Finds Unity's messages by name on a class and its base classes, private ones
	/// included; the most derived declaration wins.</summary>
	internal static class Messages
	{
		private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static MethodInfo find(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			if (cache.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition && !mi.IsAbstract) {
						m = mi;
						break;
					}
				}
				if (m != null) break;
			}
			cache[key] = m;
			return m;
		}

		/// <summary>Calls the message if the class has it; returns whether it had it.</summary>
		internal static bool invoke(Component target, string name, object arg)
		{
			MethodInfo m = find(target.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
			object r;
			try {
				r = m.Invoke(m.IsStatic ? null : target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return true;
			}
			if (r is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)r);
			return true;
		}
	}
}
