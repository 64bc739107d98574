/*
 * Calls static methods of a Java helper class on Android through AndroidJavaClass, passing the
 * current activity where the Java side needs it. SaveToPhotos writes a texture as PNG into a
 * directory that Java returns and records that path in lastPath. ShareLastImageVia later sends
 * that recorded path to Java, so it passes null until SaveToPhotos has run once.
 */
using UnityEngine;

	public class EvlalioPlugin {

	static string lastPath;
	static AndroidJavaObject getCurrentActivity(){
		AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		// currentActivity is the static field where UnityPlayer keeps the running Android
		// activity.
		return UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
	}
		static string getImagesPath(){
			AndroidJavaClass pluginClass = new AndroidJavaClass("com.evlalio.file.Paths");
			return pluginClass.CallStatic<string>("getImagesFile" );

		}

	public static void ShareLastImageVia(string name){
		AndroidJavaClass pluginClass = new AndroidJavaClass("com.evlalio.file.Paths");
		pluginClass.CallStatic("ShareView" ,getCurrentActivity() , lastPath , name);
	}

		public static string getKeyHash(){
			AndroidJavaClass pluginClass = new AndroidJavaClass("com.evlalio.file.Paths");
			return pluginClass.CallStatic<string>("getKeyHash" ,getCurrentActivity());
		}

		public static void hideSoftwareButtons(){
			AndroidJavaClass pluginClass = new AndroidJavaClass("com.evlalio.file.Paths");
			 pluginClass.CallStatic("hideSoftwareButtons" ,getCurrentActivity());

		}

		public static void showNativeDialog(string title , string body ){
			AndroidJavaClass pluginClass = new AndroidJavaClass("com.evlalio.file.Paths");
			 pluginClass.CallStatic("showWarning" ,getCurrentActivity() , title , body);
			
		}

		public static void SaveToPhotos(Texture2D t , string name){
			byte[] imgRaw= t.EncodeToPNG();
			// The name is used exactly as given, so any file extension must already be part of it.
			string path = getImagesPath()+"/"+name;
			// The path is recorded before the write, so if WriteAllBytes throws, lastPath still
			// names the file that was not written.
			lastPath = path;

			System.IO.File.WriteAllBytes( path , imgRaw);
			AndroidJavaClass pluginClass = new AndroidJavaClass("com.evlalio.file.Paths");
			pluginClass.CallStatic("ScaneMedia" ,getCurrentActivity() , path);

		}
	
	}
