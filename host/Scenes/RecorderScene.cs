using System;
using System.Diagnostics;
using UnityEngine;

namespace Host
{
	/// <summary>The gameplay recorder against a recorder server on this machine: records games
	/// (time = Time.time, so `frames N` between events spaces them), sends them, and browses and
	/// fetches what the server stored. With a link, the server's address is first read from it.</summary>
	[Scene("recorder", "recorder <port> [link]")]
	public class RecorderScene : Scene
	{
		public const float AnswerSeconds = 10;

		public int Port;
		public string Link;
		public string Game = "demo";
		public GPRConnection Connection;
		public GPRecorder Recorder;
		public GPRConnection.DeviceInfoList Devices;
		public GPRConnection.GamePlayList Plays;
		public GPRConnection.GamePlayInfo Play;
		public bool Answered;

		public override string Commands
		{
			get { return "record <game>, event <key> <value>, end, devices [game], plays <device id> [game], fetch <id>"; }
		}

		public override void Build(string[] args)
		{
			Port = int.Parse(args[0]);
			Link = args.Length > 1 ? args[1] : null;
			connect(Game);
		}

		private void connect(string game)
		{
			if (Connection != null && game == Game) return;
			if (Recorder != null) Recorder.endRecording();
			Game = game;
			Connection = Link == null ? GPRConnection.constructWithServerIP("127.0.0.1", Port, game)
				: GPRConnection.constructWithIpLink(Link, Port, game);
			Recorder = GPRecorder.construct(Connection, () => Time.time);
			Console.WriteLine("recorder for " + game + " on port " + Port + (Link == null ? "" : " (address from " + Link + ")"));
		}

		public override bool Command(string[] w)
		{
			switch (w[0]) {
			case "record":
				connect(w[1]);
				Recorder.startNewRecording();
				Console.WriteLine("recording " + Game + " from t=" + Time.time.ToString("F3"));
				return true;
			case "event":
				Recorder.addEvent(w[1], string.Join(" ", w, 2, w.Length - 2));
				return true;
			case "end":
				Recorder.endRecording();
				// requests run one at a time in order: once this list is back, the record was sent
				Console.WriteLine("sent; the server's result:");
				Devices = wait<GPRConnection.DeviceInfoList>(Connection.fetchDeviceList);
				return true;
			case "devices":
				if (w.Length > 1) connect(w[1]);
				Devices = wait<GPRConnection.DeviceInfoList>(Connection.fetchDeviceList);
				Console.WriteLine(Devices == null ? "no device list (server not reached)" : Devices.devices.Length + " device(s) with " + Game);
				if (Devices != null)
					foreach (var d in Devices.devices) Console.WriteLine("  device " + d.Id + ": " + d.name + ", " + d.model + ", " + d.uniqueId);
				return true;
			case "plays":
				if (w.Length > 2) connect(w[2]);
				Plays = wait<GPRConnection.GamePlayList>(cb => Connection.fetchGamePlayList(int.Parse(w[1]), cb));
				Console.WriteLine(Plays == null ? "no gameplay list (server not reached)" : Plays.gamePlays.Length + " gameplay(s) of " + Game + " by device " + w[1]);
				if (Plays != null)
					foreach (var p in Plays.gamePlays)
						Console.WriteLine("  gameplay " + p.Id + ": " + p.time.ToString("u") + ", " + p.size + " bytes, " + p.totalTime.ToString("F3") + " s");
				return true;
			case "fetch":
				Play = wait<GPRConnection.GamePlayInfo>(cb => Connection.fetchGamePlay(int.Parse(w[1]), cb));
				if (Play.Id < 0 || Play.gameData == null) {
					Console.WriteLine("gameplay " + w[1] + ": not found (or server not reached)");
					return true;
				}
				Console.WriteLine("gameplay " + Play.Id + ": " + Play.time.ToString("u") + ", " + Play.gameData.totalTime.ToString("F3") + " s, "
					+ Play.gameData.events.Count + " event(s)");
				foreach (var e in Play.gameData.events) Console.WriteLine("  t=" + e.time.ToString("F3") + " " + e.key + " = " + e.data);
				return true;
			}
			return false;
		}

		/// <summary>Starts a request and runs frames (the answer comes back in an Update) until it
		/// answers, at most AnswerSeconds of real time.</summary>
		private T wait<T>(Action<Action<T>> request)
		{
			bool done = false;
			T got = default(T);
			request(r => { got = r; done = true; });
			var clock = Stopwatch.StartNew();
			while (!done && clock.Elapsed.TotalSeconds < AnswerSeconds) {
				Player.Step(Program.FrameTime);
				System.Threading.Thread.Sleep(1);
			}
			Answered = done;
			if (!done) Console.WriteLine("no answer in " + AnswerSeconds + " s");
			return got;
		}
	}
}
