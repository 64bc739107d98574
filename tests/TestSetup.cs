using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Base of every test class: a fresh scene and a temporary persistentDataPath.</summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string DataPath;

		protected EngineTest()
		{
			Player.Reset();
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Application.SetPersistentDataPath(DataPath);
		}

		/// <summary>A file of host/Data, as copied beside the tests.</summary>
		protected static string DataFile(string path) { return Path.Combine(AppContext.BaseDirectory, "Data", path); }

		/// <summary>Runs N frames of 1/60 s.</summary>
		protected static void Frames(int n) { Player.Run(n, 1f / 60f); }

		public void Dispose()
		{
			Player.Reset();
			if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
		}
	}
}
