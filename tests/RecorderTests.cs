/*
 * Integration tests for the recorder host scene against a local recorder server. Gameplays are
 * recorded through text commands, uploaded, then listed by device and fetched back. The helpers
 * build a RecorderScene for a port, pass space-split commands to Program.Execute, and run a server
 * on port 0 that is always stopped afterwards. Further tests cover link mode, the answers given
 * when no server listens, and the host process ending when its input closes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Host;
using Server = RecorderServer.Server;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class RecorderTests : EngineTest
	{
		private static RecorderScene scene(int port, params string[] commands)
		{
			var s = new RecorderScene();
			// The only build argument is the server port, given as text.
			s.Build(new[] { port.ToString() });
			run(s, commands);
			return s;
		}

		private static void run(Scene s, params string[] commands)
		{
			foreach (string c in commands) Program.Execute(s, c.Split(' '));
		}

		private static void withServer(System.Action<Server> test)
		{
			// Port 0 lets the server take any free port, which the tests read back through Port.
			var server = new Server(0);
			try {
				test(server);
			} finally {
				// Stopping in finally frees the port even when an assertion inside the test
				// throws.
				server.Stop();
			}
		}

		private static int freePort()
		{
			// Binding to port 0 and then stopping yields a port that nothing is listening on.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		[Fact]
		public void TwoRecordingsAreListedUnderThisDeviceAndFetchedBack()
		{
			withServer(server => {
				var s = scene(server.Port, "record demo", "event start 1", "frames 30", "event score 120", "frames 15", "end",
					"record demo", "event start 2", "end", "devices");
				Assert.Single(s.Devices.devices);
				Assert.Equal(SystemInfo.deviceUniqueIdentifier, s.Devices.devices[0].uniqueId);
				run(s, "plays " + s.Devices.devices[0].Id, "fetch 1");
				Assert.Equal(2, s.Plays.gamePlays.Length);
				// The first gameplay spans 30 + 15 frames and lasts 0.75 s, so frames run at 60
				// per second; the score event after 30 frames is therefore at 0.5 s.
				Assert.Equal(0.75f, s.Plays.gamePlays[0].totalTime, 3);
				var events = s.Play.gameData.events;
				Assert.Equal(new[] { "start", "score" }, events.ConvertAll(e => e.key).ToArray());
				Assert.Equal("120", events[1].data);
				Assert.Equal(0.5f, events[1].time, 3);
				// Fetching an unknown id still sets Answered, but it leaves a negative Id and no
				// data.
				run(s, "fetch 99");
				Assert.True(s.Answered);
				Assert.True(s.Play.Id < 0);
				Assert.Null(s.Play.gameData);
			});
		}

		[Fact]
		public void AFetchedGameplayBuildsNoTypeButTheRecordsOwn()
		{
			withServer(server => {
				var s = scene(server.Port, "record demo", "event start 1");
				// Gameplay 1 now holds an event whose value is no record type, so fetching it
				// yields no data, while gameplay 2 comes back whole.
				s.Recorder.addEvent("version", new System.Version(1, 2)); // a framework type, not a record type
				run(s, "end", "record demo", "event start 2", "end", "fetch 1");
				Assert.True(s.Answered);
				Assert.Null(s.Play.gameData);
				run(s, "fetch 2");
				Assert.Equal("2", s.Play.gameData.events[0].data);
			});
		}

		[Theory]
		[InlineData("http://127.0.0.1:{0}/address")] // the address is read over HTTP first
		[InlineData("127.0.0.1")] // a link that is no URL is taken as the host
		public void LinkModeSendsOnceTheAddressIsKnown(string link)
		{
			withServer(server => {
				var s = new RecorderScene();
				// The second build argument is the link. It is either a URL that the address is
				// read from, or a plain host.
				s.Build(new[] { server.Port.ToString(), string.Format(link, server.Port) });
				run(s, "record demo", "event a 1", "end", "devices");
				Assert.Single(s.Devices.devices);
			});
		}

		[Fact]
		public void WithoutServerTheFetchesAnswerEmptyAndALaterServerIsReached()
		{
			int port = freePort();
			// A port is found, but no server is started on it until later in the test.
			var s = scene(port, "record demo", "end", "devices");
			Assert.True(s.Answered);
			Assert.Null(s.Devices);
			run(s, "plays 1");
			Assert.True(s.Answered);
			Assert.Null(s.Plays);
			run(s, "fetch 1");
			Assert.True(s.Answered);
			Assert.True(s.Play.Id < 0);

			// The server opens on the same port the scene was built with, so the scene reaches it
			// without being rebuilt.
			var server = new Server(port);
			try {
				run(s, "record demo", "end", "devices");
				Assert.Single(s.Devices.devices);
			} finally {
				server.Stop();
			}
		}

		[Fact]
		public void HostEndsWithItsInputWhileConnected()
		{
			withServer(server => {
				// The test assembly's entry point is started as a child process in recorder mode,
				// with its standard input and output redirected.
				var info = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\" recorder " + server.Port) {
					RedirectStandardInput = true, RedirectStandardOutput = true
				};
				using (var p = Process.Start(info)) {
					p.StandardInput.WriteLine("devices");
					p.StandardInput.Close();
					// Reading output asynchronously keeps the child from blocking on a full output
					// pipe.
					p.StandardOutput.ReadToEndAsync();
					bool ended = p.WaitForExit(20000);
					// Killing the process tree after 20 s stops a hung host from outliving the
					// test.
					if (!ended) p.Kill(true);
					Assert.True(ended);
				}
			});
		}
	}
}
