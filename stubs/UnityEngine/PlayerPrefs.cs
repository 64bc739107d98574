// Stand-in for UnityEngine.PlayerPrefs: values kept in the file PlayerPrefs.txt under
// Application.persistentDataPath, written on every change and read again after a reset (a fresh
// start) or when persistentDataPath moves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		private static Dictionary<string, string> values;
		private static string loadedFrom;

		static PlayerPrefs()
		{
			Player.ResetHooks += () => values = null;
		}

		private static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		private static Dictionary<string, string> store()
		{
			if (values != null && loadedFrom == file) return values;
			values = new Dictionary<string, string>();
			loadedFrom = file;
			if (File.Exists(file)) {
				foreach (string line in File.ReadAllLines(file)) {
					string[] kv = line.Split('\t');
					if (kv.Length == 2) values[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv[1]);
				}
			}
			return values;
		}

		private static void set(string key, string value)
		{
			store()[key] = value;
			List<string> lines = new List<string>();
			foreach (var p in values) lines.Add(Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value));
			// The whole file is rewritten on every set. Unity keeps changes in memory until
			// PlayerPrefs.Save is called or the application quits.
			File.WriteAllLines(file, lines);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string s;
			int v;
			return store().TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value) { set(key, value.ToString(CultureInfo.InvariantCulture)); }
	}
}
