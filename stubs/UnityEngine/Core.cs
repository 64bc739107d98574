// Stand-in for UnityEngine's Time, Debug, Application, Random, Resources, ScriptableObject and
// the attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public static partial class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static float frameDelta;
		internal static bool inFixedStep;

		public static float time { get; private set; }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float fixedTime { get { return time; } }

		internal static void beginFrame(float dt)
		{
			unscaledDeltaTime = dt;
			frameDelta = dt * timeScale;
			time += frameDelta;
			frameCount++;
		}

		internal static void reset()
		{
			time = 0; frameDelta = 0; unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
		}
	}

	public static partial class Debug
	{
		public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
		public static void Break() { }
		public static bool isDebugBuild { get { return true; } }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static partial class Application
	{
		private static string dataPath;

		/// <summary>A folder kept between runs: $PERSISTENT_DATA_PATH, else ./persistent under the
		/// working folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null) {
					string env = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
					dataPath = string.IsNullOrEmpty(env) ? Path.Combine(Environment.CurrentDirectory, "persistent") : env;
				}
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
		}
		// stand-in: points persistentDataPath at another folder (tests use a temporary one).
		public static void SetPersistentDataPath(string path) { dataPath = path; }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string loadedLevelName { get { return "Main"; } }

		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
		public static void Quit() { Console.WriteLine("[Application.Quit]"); }
	}

	public static partial class Random
	{
		private static System.Random rng = new System.Random(1);

		public static int seed { set { rng = new System.Random(value); } }
		public static float value { get { return (float)rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = value * Mathf.PI * 2f, r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
			}
		}
	}

	public static partial class Resources
	{
		private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		// stand-in: what Unity finds in a Resources folder is registered here by the host or a test.
		// A registered GameObject becomes a prefab: it leaves the scene and runs no scripts.
		public static void Register(string path, Object asset)
		{
			assets[path] = asset;
			GameObject go = asset as GameObject;
			if (go != null) {
				go.isAsset = true;
				go.transform.activationChanged();
			}
		}

		internal static void clear()
		{
			// A reset scene forgets its assets, and whatever still holds one sees it destroyed.
			foreach (Object o in assets.Values) if (!ReferenceEquals(o, null)) o.destroyNow();
			assets.Clear();
		}

		public static Object Load(string path)
		{
			Object o;
			return assets.TryGetValue(path, out o) && o ? o : null;
		}
		public static Object Load(string path, Type type)
		{
			Object o = Load(path);
			if (o == null) return null;
			if (type.IsInstanceOfType(o)) return o;
			if (o is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
			return null;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object[] LoadAll(string path, Type type)
		{
			List<Object> r = new List<Object>();
			foreach (var p in assets) if (p.Key.StartsWith(path) && type.IsInstanceOfType(p.Value)) r.Add(p.Value);
			return r.ToArray();
		}
		public static void UnloadUnusedAssets() { }
	}

	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			o.created();
			return o;
		}

		internal void created()
		{
			invoke("Awake");
			invoke("OnEnable");
		}

		private void invoke(string message)
		{
			for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType) {
				var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) { m.Invoke(this, null); return; }
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct)]
	public sealed partial class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed partial class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed partial class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
		public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
	}
}
