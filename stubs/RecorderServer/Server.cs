// Stand-in for the gameplay recorder server that src/GPRConnection.cs talks to: a TCP server on
// 127.0.0.1 that speaks its protocol (one request per connection, BinaryReader/BinaryWriter
// encodings). It keeps in memory the devices (an id per unique id) and each game record's blob
// (an id per record), and answers the device list, the gameplay list and the gameplay fetch from
// them. An HTTP GET on the same port answers the server's address, for the client's link mode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RecorderServer
{
	public class Server
	{
		public const int C_TEST = 1, C_GAME_RECORD = 2, C_DEVICE_LIST_REQUEST = 3, C_GAMEPLAY_REQUEST = 5, C_GAMEPLAY_LIST_REQUEST_2 = 6;
		public const int S_RESULT_SUCCESS = 1, S_RESULT_FAIL = 2;

		class Device { public int id; public string uniqueId, model, name; }
		class Record { public int id, deviceId; public string game; public DateTime time; public float totalTime; public byte[] data; }

		readonly List<Device> devices = new List<Device>();
		readonly List<Record> records = new List<Record>();
		readonly TcpListener listener;

		/// <summary>Listens on 127.0.0.1:port (0 = a free port, see Port).</summary>
		public Server(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(accept) { IsBackground = true }.Start();
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void Stop() { listener.Stop(); }

		void accept()
		{
			try {
				while (true) {
					TcpClient c = listener.AcceptTcpClient();
					new Thread(() => serve(c)) { IsBackground = true }.Start();
				}
			} catch (Exception) {
				// Stop() ends the listener
			}
		}

		void serve(TcpClient client)
		{
			using (client) {
				try {
					NetworkStream s = client.GetStream();
					s.ReadTimeout = 30000;
					var r = new BinaryReader(s);
					var w = new BinaryWriter(s);
					byte[] first = r.ReadBytes(4);
					if (first.Length < 4) return;
					if (Encoding.ASCII.GetString(first) == "GET ")
						answerAddress(client, r, w);
					else
						answer(BitConverter.ToInt32(first, 0), r, w);
					w.Flush();
				} catch (Exception e) {
					log("request dropped: " + e.Message);
				}
			}
		}

		void answer(int cmd, BinaryReader r, BinaryWriter w)
		{
			switch (cmd) {
			case C_TEST:
				log("test from a client: " + r.ReadString());
				w.Write(S_RESULT_SUCCESS);
				break;
			case C_GAME_RECORD: {
				string game = r.ReadString(), uniqueId = r.ReadString(), model = r.ReadString(), name = r.ReadString();
				float totalTime = r.ReadSingle();
				byte[] data = r.ReadBytes(r.ReadInt32());
				Device d;
				Record rec;
				lock (records) {
					d = devices.Find(x => x.uniqueId == uniqueId);
					if (d == null) {
						d = new Device { id = devices.Count + 1, uniqueId = uniqueId };
						devices.Add(d);
					}
					d.model = model;
					d.name = name;
					rec = new Record { id = records.Count + 1, deviceId = d.id, game = game, time = DateTime.UtcNow, totalTime = totalTime, data = data };
					records.Add(rec);
				}
				log("gameplay " + rec.id + " of " + game + " from device " + d.id + " (" + name + "): " + totalTime + " s, " + data.Length + " bytes");
				w.Write(S_RESULT_SUCCESS);
				break;
			}
			case C_DEVICE_LIST_REQUEST: {
				string game = r.ReadString();
				List<Device> list;
				lock (records) list = devices.FindAll(d => records.Exists(x => x.deviceId == d.id && x.game == game));
				log("device list of " + game + ": " + list.Count);
				w.Write(list.Count);
				foreach (Device d in list) {
					w.Write(d.id);
					w.Write(d.uniqueId);
					w.Write(d.model);
					w.Write(d.name);
				}
				w.Write(S_RESULT_SUCCESS);
				break;
			}
			case C_GAMEPLAY_LIST_REQUEST_2: {
				int deviceId = r.ReadInt32();
				string game = r.ReadString();
				List<Record> list;
				lock (records) list = records.FindAll(x => x.deviceId == deviceId && x.game == game);
				log("gameplay list of device " + deviceId + ", " + game + ": " + list.Count);
				w.Write(list.Count);
				foreach (Record x in list) {
					w.Write(x.id);
					w.Write(x.time.ToBinary());
					w.Write((long)x.data.Length);
					w.Write(x.totalTime);
				}
				w.Write(S_RESULT_SUCCESS);
				break;
			}
			case C_GAMEPLAY_REQUEST: {
				int id = r.ReadInt32();
				Record x;
				lock (records) x = records.Find(g => g.id == id);
				log("gameplay " + id + (x == null ? ": not found" : ": " + x.data.Length + " bytes"));
				w.Write(x == null ? -1 : x.id);
				w.Write(x == null ? 0L : x.time.ToBinary());
				w.Write(x == null ? 0 : x.data.Length);
				if (x != null) w.Write(x.data);
				w.Write(x == null ? S_RESULT_FAIL : S_RESULT_SUCCESS);
				break;
			}
			default:
				log("unknown request " + cmd);
				w.Write(S_RESULT_FAIL);
				break;
			}
		}

		/// <summary>Answers an HTTP GET with the address this server is reached at.</summary>
		void answerAddress(TcpClient client, BinaryReader r, BinaryWriter w)
		{
			var reader = new StreamReader(r.BaseStream, Encoding.ASCII);
			string line;
			while (!string.IsNullOrEmpty(line = reader.ReadLine())) { }
			string address = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
			log("address asked by link: " + address);
			w.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + address.Length
				+ "\r\nConnection: close\r\n\r\n" + address));
		}

		static void log(string s) { Console.WriteLine("[server] " + s); }
	}
}
