// Stand-in for UnityEngine.Object: names, the "destroyed equals null" rule, Destroy at the end
// of the frame, and Instantiate that deep-copies a GameObject hierarchy as Unity serialises it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		private static int nextId = 1;
		[NonSerialized] private readonly int instanceId = nextId++;
		[NonSerialized] internal bool destroyed;
		private string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null)) return;
			Player.scheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so any object is marked destroyed at once. Unity
		/// refuses to destroy an asset unless this argument is true and reports an error.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (ReferenceEquals(obj, null)) return;
			obj.destroyNow();
		}
		/// <summary>
		/// This does nothing in this stub. Unity keeps the object alive when another scene is
		/// loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal virtual void destroyNow() { destroyed = true; }

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> r = new List<Object>();
			foreach (GameObject go in GameObject.sceneObjects()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) r.Add(go);
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).enabled)) r.Add(c);
				}
			}
			return r.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original)
		{
			if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is Component) {
				GameObject copy = (GameObject)Instantiate(((Component)original).gameObject);
				return copy.GetComponent(original.GetType());
			}
			if (original is GameObject) return Cloner.cloneHierarchy((GameObject)original);
			return Cloner.cloneAsset(original);
		}
	}

	/// <summary>Copies objects the way Unity's serialiser does: public and [SerializeField] fields
	/// only, references into the copied hierarchy pointed at the copies.</summary>
	internal static class Cloner
	{
		internal static GameObject cloneHierarchy(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefEq());
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = createShells(original, null, map, pairs);
			root.name = original.name + "(Clone)";
			foreach (var p in pairs) copyFields(p.Key, p.Value, map);
			root.transform.parent = null;
			GameObject.attachNew(root);
			return root;
		}

		private static GameObject createShells(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.name, true);
			go.layer = src.layer;
			go.tag = src.tag;
			go.setActiveSilently(src.activeSelf);
			map[src] = go;
			Transform st = src.transform, tt = go.transform;
			map[st] = tt;
			if (parent != null) tt.setParentRaw(parent);
			tt.localPosition = st.localPosition;
			tt.localRotation = st.localRotation;
			tt.localScale = st.localScale;
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.attach(go);
				go.components.Add(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform child in st.children) createShells(child.gameObject, tt, map, pairs);
			return go;
		}

		internal static Object cloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			copyFields(original, copy, new Dictionary<Object, Object>(new RefEq()));
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject) ((ScriptableObject)copy).created();
			return copy;
		}

		internal static void copyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (engine ? f.IsNotSerialized : !serialized(f)) continue;
					f.SetValue(dst, copyValue(f.GetValue(src), map, engine));
				}
			}
		}

		private static bool serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			// Unity does not serialise delegates or plain object fields.
			if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(object)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		private static object copyValue(object v, Dictionary<Object, Object> map, bool engine)
		{
			if (v == null) return null;
			if (v is Object) {
				Object o;
				return map.TryGetValue((Object)v, out o) ? o : v;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
			if (t.IsArray) {
				Array a = (Array)v;
				// A multidimensional array is cloned shallowly here. Unity's serialiser does not
				// serialise such arrays at all, so a Unity copy does not take the original's
				// value.
				if (a.Rank != 1) return a.Clone();
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(copyValue(a.GetValue(i), map, engine), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) l.Add(copyValue(e, map, engine));
				return l;
			}
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
			if (engine) return v;
			if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract) {
				// Like Unity's serialiser, a class without a parameterless constructor is made without one.
				object n = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				if (t.IsValueType) return v;
				copyFields(v, n, map);
				return n;
			}
			// A value of a class without [Serializable] sets the copy's field to null. Unity skips
			// such a field, so the copy keeps what its own initialiser gave it.
			return null;
		}

		internal class RefEq : IEqualityComparer<Object>
		{
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
		}
	}
}
