using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Host
{
	/// <summary>No objects: the frame loop alone.</summary>
	public class EmptyScene : Scene
	{
		public override void Build(string[] args) { }
		public override void AfterFrames(int frames) { Console.WriteLine("t=" + Time.time.ToString("F3")); }
	}

	/// <summary>Plays the Unity player's part: builds one scene in code, then reads commands
	/// from standard input and runs frames of 1/60 s.</summary>
	public static class Program
	{
		public const float FrameTime = 1f / 60f;

		public static Dictionary<string, Type> Scenes()
		{
			return typeof(Program).Assembly.GetTypes()
				.Where(t => t.GetCustomAttribute<SceneAttribute>() != null)
				.ToDictionary(t => t.GetCustomAttribute<SceneAttribute>().Name, t => t);
		}

		public static int Main(string[] args)
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			var scenes = Scenes();
			if (args.Length == 0 || !scenes.ContainsKey(args[0])) {
				if (args.Length > 0) Console.WriteLine("unknown scene: " + args[0]);
				Console.WriteLine("usage: dotnet run --project host -- <scene> [args]");
				Console.WriteLine("scenes:" + (scenes.Count == 0 ? " (none)" : ""));
				foreach (var s in scenes.OrderBy(p => p.Key))
					Console.WriteLine("  " + s.Value.GetCustomAttribute<SceneAttribute>().Usage);
				if (args.Length > 0) return 1;
			}
			Scene scene = args.Length == 0 ? new EmptyScene() : (Scene)Activator.CreateInstance(scenes[args[0]]);
			try {
				scene.Build(args.Skip(1).ToArray());
			} catch (Exception e) when (BadArguments(e)) {
				Console.WriteLine("usage: dotnet run --project host -- " + scene.GetType().GetCustomAttribute<SceneAttribute>().Usage);
				return 1;
			}
			Console.WriteLine("commands: frames N, quit" + (scene.Commands == "" ? "" : ", " + scene.Commands));
			Run(scene, Console.In);
			return 0;
		}

		/// <summary>Reads commands until `quit` or the end of input.</summary>
		public static void Run(Scene scene, System.IO.TextReader input)
		{
			string line;
			while ((line = input.ReadLine()) != null) {
				string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				Console.WriteLine("> " + line.Trim());
				if (words[0] == "quit") break;
				try {
					if (!Execute(scene, words)) Console.WriteLine("unknown command: " + words[0]);
				} catch (Exception e) when (BadArguments(e)) {
					Console.WriteLine("bad arguments: " + line.Trim());
				}
			}
		}

		/// <summary>What a wrong word, number or file name on the command line or in a command throws.</summary>
		private static bool BadArguments(Exception e)
		{
			return e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is System.IO.IOException;
		}

		/// <summary>Runs one command; false when neither the host nor the scene knows it.</summary>
		public static bool Execute(Scene scene, params string[] words)
		{
			if (words[0] == "frames") {
				int n = words.Length > 1 ? int.Parse(words[1]) : 1;
				Player.Run(n, FrameTime);
				scene.AfterFrames(n);
				return true;
			}
			return scene.Command(words);
		}
	}
}
