// Stand-in for Unity's Android JNI bridge (AndroidJavaClass/AndroidJavaObject) together with the
// device side of the Java calls the game makes: the Unity activity, and the studio's
// com.evlalio.file.Paths helper (a dialog is printed, the pictures folder is a folder under
// persistentDataPath). Any other class or method is missing, as on a device without it.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace UnityEngine
{
	public partial class AndroidJavaObject
	{
		protected readonly string className;

		internal AndroidJavaObject(string className) { this.className = className; }
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T GetStatic<T>(string fieldName) { return (T)call(fieldName, new object[0]); }
		public void CallStatic(string methodName, params object[] args) { call(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return (T)call(methodName, args); }

		private object call(string member, object[] a)
		{
			switch (className + "." + member) {
				case "com.unity3d.player.UnityPlayer.currentActivity":
					return new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
				case "com.evlalio.file.Paths.showWarning":
					Console.WriteLine("[Android dialog] " + a[1] + ": " + a[2]);
					return null;
				case "com.evlalio.file.Paths.hideSoftwareButtons":
					Console.WriteLine("[Android] navigation buttons hidden");
					return null;
				case "com.evlalio.file.Paths.getImagesFile":
					return Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Pictures")).FullName;
				case "com.evlalio.file.Paths.ScaneMedia":
					Console.WriteLine("[Android] media scan of " + a[1]);
					return null;
				case "com.evlalio.file.Paths.ShareView":
					Console.WriteLine("[Android] share " + a[1] + " as " + a[2]);
					return null;
				case "com.evlalio.file.Paths.getKeyHash":
					// The hash of what signed the app: here the running program's own file.
					Assembly app = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
					return Convert.ToBase64String(SHA1.HashData(File.ReadAllBytes(app.Location)));
			}
			throw new Exception("java.lang.NoSuchMethodError: " + className + "." + member);
		}
	}
}
