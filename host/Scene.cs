using System;

namespace Host
{
	/// <summary>Names a scene the host can start: `dotnet run --project host -- NAME [args]`.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SceneAttribute : Attribute
	{
		public readonly string Name;
		public readonly string Usage;
		public SceneAttribute(string name, string usage) { Name = name; Usage = usage; }
	}

	/// <summary>A scene builds, in code, the objects a Unity scene would hold, then answers the
	/// commands typed after it (the host itself handles `frames N` and `quit`).</summary>
	public abstract class Scene
	{
		/// <summary>Builds the scene's objects from the command-line arguments.</summary>
		public abstract void Build(string[] args);

		/// <summary>Handles one command; returns false when the scene does not know it.</summary>
		public virtual bool Command(string[] words) { return false; }

		/// <summary>Printed after `frames N` (and after each command the scene handles).</summary>
		public virtual void AfterFrames(int frames) { }

		/// <summary>A number as the scenes print it: up to 3 decimals, with a decimal point.</summary>
		protected static string f(float x) { return x.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture); }

		/// <summary>The scene's own commands, for the help line.</summary>
		public virtual string Commands { get { return ""; } }
	}
}
