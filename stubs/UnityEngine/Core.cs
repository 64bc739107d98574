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
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void beginFrame(float dt)
		{
			frameDelta = dt;
			time += frameDelta;
			frameCount++;
		}

		internal static void reset()
		{
			time = 0; frameDelta = 0; frameCount = 0; fixedDeltaTime = 0.02f;
		}
	}

	public static partial class Debug
	{
		public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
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
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
	}

	public static partial class Random
	{
		private static System.Random rng = new System.Random(1);

		public static int seed { set { rng = new System.Random(value); } }
		public static float value { get { return (float)rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
	}

	public static partial class Resources
	{
		private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		private static readonly List<KeyValuePair<string, Object>> subAssets = new List<KeyValuePair<string, Object>>();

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

		// stand-in: an asset stored inside the one registered at path (e.g. the sprite of a texture
		// imported as a sprite): an untyped Load returns the main asset, a typed Load finds this one.
		public static void RegisterSubAsset(string path, Object asset)
		{
			subAssets.Add(new KeyValuePair<string, Object>(path, asset));
		}

		internal static void clear()
		{
			// A reset scene forgets its assets, and whatever still holds one sees it destroyed.
			foreach (Object o in assets.Values) if (!ReferenceEquals(o, null)) o.destroyNow();
			assets.Clear();
			subAssets.Clear();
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
			return subAssets.Find(a => a.Key == path && type.IsInstanceOfType(a.Value)).Value;
		}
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
	public sealed partial class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed partial class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
	}
}
