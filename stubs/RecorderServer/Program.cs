// Starts the gameplay recorder server stand-in: dotnet run --project stubs/RecorderServer -- <port>
using System;
using System.Threading;

namespace RecorderServer
{
	/// <summary>
	/// Starts a Server on the port argument, then blocks forever; bad arguments return 1.
	/// </summary>
	internal static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port)) {
				Console.WriteLine("usage: dotnet run --project stubs/RecorderServer -- <port>");
				return 1;
			}
			var server = new Server(port);
			Console.WriteLine("recorder server listening on 127.0.0.1:" + server.Port + " (Ctrl+C ends it)");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
