/*
 * Talks to a recording server over short-lived TCP connections: it sends a finished game's
 * serialized record and fetches device lists, game-play lists and single game plays. Every request
 * runs on one background thread, which takes queued actions in FIFO order, one per semaphore
 * permit, so requests never overlap and keep their calling order. Results go back through
 * callbacks scheduled on the main thread via GPRPlatformDependentMethods. When the connection is
 * built from a link, the server address is first read from that URL, and any failing action sends
 * the connection back to re-reading it before the next request.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Collections;
using UnityEngine;
using System.Threading;
using UObject = UnityEngine.Object;

public class GPRConnection
{
    /// <summary>
    /// Command codes, each sent as the leading Int32 of a request; every reply handled here ends
    /// with an Int32 result read after its payload.
    /// </summary>
    public const int C_TEST = 1, C_GAME_RECORD = 2, C_DEVICE_LIST_REQUEST = 3, C_GAMEPLAY_LIST_REQUEST = 4, C_GAMEPLAY_REQUEST = 5, C_GAMEPLAY_LIST_REQUEST_2=6;
    public const int S_RESULT_SUCCESS = 1, S_RESULT_FAIL = 2;

    /// <summary>
    /// Host passed to TcpClient; for a link-based connection it holds the address read from the
    /// link, or the link itself after a failed read.
    /// </summary>
    string ip;
    string link;
    /// <summary>
    /// Decides whether doAsync must resolve the address before queuing work; set by the factories,
    /// by fetchIp's callback and by run's error handler.
    /// </summary>
    State _state;
    Queue<Action> actions;
    string game;
    Thread thread;
    /// <summary>
    /// Counts actions the worker may run: each permit lets run dequeue exactly one action.
    /// </summary>
    Semaphore sem;
    DeviceInfo deviceInfo;

    GamePlayList gamePlays;

    int PORT;

    enum State
    {
        fetchingIp,
        readyToSend,
        needToGetIPFromLink
    }

    /// <summary>
    /// The worker thread starts here, before the factories set ip, port and state, but it blocks on
    /// the zero-count semaphore until postInit queues the first action.
    /// </summary>
    private GPRConnection()
    {
        GPRPlatformDependentMethods.ensure();
        actions = new Queue<Action>();
        deviceInfo = new DeviceInfo();
        deviceInfo.uniqueId = SystemInfo.deviceUniqueIdentifier;
        deviceInfo.name = SystemInfo.deviceName;
        // The name is later written with BinaryWriter.Write(string), which rejects null.
        if (deviceInfo.name == null)
            deviceInfo.name = "unknown";
        deviceInfo.model = SystemInfo.deviceModel;
        sem = new Semaphore(0, int.MaxValue);
        thread = new Thread(new ThreadStart(run));
        thread.IsBackground = true;
        thread.Start();
    }

    public static GPRConnection constructWithServerIP(string ip, int port, String game)
    {
        GPRConnection c = new GPRConnection();
        c.PORT = port;
        c.game = game;
        c.ip = ip;
        c._state = State.readyToSend;
        c.postInit();
        return c;
    }

    public static GPRConnection constructWithIpLink(string link, int port, String game)
    {
        GPRConnection c = new GPRConnection();
        c.PORT = port;
        c.game = game;
        c.link = link;
        c._state = State.needToGetIPFromLink;
        c.postInit();
        return c;
    }

    /// <summary>
    /// Loops forever, dequeuing one action per permit. An exception from an action is logged and,
    /// for a link-based connection, resets the state so the next doAsync reads the link again.
    /// </summary>
    void run()
    {
        while (sem.WaitOne())
        {
            Action a;
            lock (actions)
            {
                a = actions.Dequeue();
            }
            try
            {
                a();
            }
            catch (Exception e)
            {
                if (link != null)
                    _state = State.needToGetIPFromLink;
                UnityEngine.Debug.Log(ip + " " + link);
                UnityEngine.Debug.Log(e);
            }
        }
    }

    private void postInit()
    {
        // The first queued action is a test exchange that connects and waits for an Int32 reply;
        // if it throws, run's handler marks a link-based connection for re-resolution.
        doAsync(sendTestData);
    }

    private void sendTestData()
    {
        TcpClient client = new TcpClient(ip, PORT);
        using(client)
        {
            BinaryWriter binW = new BinaryWriter(client.GetStream());
            BinaryReader binR = new BinaryReader(client.GetStream());
            binW.Write(C_TEST);
            binW.Write("wfe");
            binW.Flush();// write testing

            binR.ReadInt32();
        }
    }

    /// <summary>
    /// When the address is unresolved, it first queues a wait action without a permit, then starts
    /// fetchIp, whose callback supplies that permit. Because the queue is FIFO, the worker, woken
    /// by the real action's permit, dequeues the wait action first and sleeps until the state
    /// leaves fetchingIp; only the next permit runs the real action. Permits therefore always match
    /// queued actions.
    /// </summary>
    void doAsync(Action action, bool releaseOne = true)
    {
        if (_state == State.needToGetIPFromLink)
        {
            _state = State.fetchingIp;
            doAsync(() => { while (_state == State.fetchingIp) Thread.Sleep(10); }, false);
            fetchIp(link);
        }

        lock (actions)
        {
            actions.Enqueue(action);
        }
        if (releaseOne)
            sem.Release();
    }

    private void doOnMain(Action action)
    {
        GPRPlatformDependentMethods.doOnMain(action);
    }

    private void fetchIp(String link)
    {
        try
        {
            GPRPlatformDependentMethods.readUrlAsync(link, (ip) =>
            {
                // An empty, missing or over-17-character reply counts as failure: the state
                // returns to needing the link and ip is set to the link string, which queued
                // requests then use as host. The permit is released in both outcomes, so the
                // waiting action can end.
                if (ip == null || ip.Length == 0 || ip.Length > 17)
                {
                    _state = State.needToGetIPFromLink;
                    this.ip = link;
                }
                else
                {
                    this.ip = ip;
                    if (this.ip == "::1")
                    {
                        this.ip = "localhost";
                    }
                    _state = State.readyToSend;
                }
                sem.Release();
            });
        }
        catch (Exception e)
        {
            // If readUrlAsync throws before calling back, the permit is still released, so the
            // queued wait action does not block the worker forever.
            Debug.Log(e);
            _state = State.needToGetIPFromLink;
            sem.Release();
        }
    }

    public void sendGameRecord(GPRecorder.GameData currentGame, float totalTime)
    {
        doAsync(() => sendGameRecordSync(currentGame, totalTime));
    }

    /// <summary>
    /// resultsArrived receives null on any failure and is always invoked on the main thread.
    /// </summary>
    public void fetchGamePlayList(int deviceId, Action<GamePlayList> resultsArrived)
    {
        doAsync(() =>
        {
            GamePlayList gl = fetchGamePlayListSync(deviceId);
            doOnMain(() => resultsArrived(gl));
        });
    }

    public void fetchGamePlay(int gamePlayId, Action<GamePlayInfo> resultsArrived)
    {
        doAsync(() =>
        {
            GamePlayInfo gpi = fetchGamePlaySync(gamePlayId);
            doOnMain(() => resultsArrived(gpi));
        });
    }

    [Serializable]
    public class GamePlayList
    {
        public GamePlayInfo[] gamePlays;
    }

    /// <summary>
    /// Request: command, device id, then game name as a length-prefixed string. Reply: count, then
    /// Id, binary DateTime, size and totalTime for each entry, then a trailing result. gameData
    /// stays default, and any exception, including a stream that ends early, yields null.
    /// </summary>
    private GamePlayList fetchGamePlayListSync(int deviceId)
    {
        GamePlayList gpl = null;
        TcpClient client = new TcpClient();
        try
        {
            client.Connect(ip, PORT);
            BinaryWriter binW = new BinaryWriter(client.GetStream());
            BinaryReader binR = new BinaryReader(client.GetStream());
            binW.Write(C_GAMEPLAY_LIST_REQUEST_2);
            binW.Write(deviceId);
            binW.Write(game);
            binW.Flush();

            int len = binR.ReadInt32();
            gpl = new GamePlayList();
            gpl.gamePlays = new GamePlayInfo[len];
            for (int i = 0; i < len; i++)
            {
                var gp = new GamePlayInfo();
                gp.Id = binR.ReadInt32();
                gp.time = DateTime.FromBinary(binR.ReadInt64());
                gp.size = binR.ReadInt64();
                gp.totalTime = binR.ReadSingle();
                gpl.gamePlays[i] = gp;
            }
            int result = binR.ReadInt32();
        }catch(Exception e)
        {
            Debug.Log(e);
            gpl = null;
        }
        finally
        {
            client.Close();
        }
        return gpl;
    }

    [Serializable]
    public struct GamePlayInfo
    {
        public int Id;
        public DateTime time;
        public GPRecorder.GameData gameData;
        public long size;
        public float totalTime;
    }

    /// <summary>
    /// Reply: Id, binary DateTime, a length-prefixed byte block, then the result Int32. The block
    /// is always read so the stream stays aligned, but it is deserialized only when Id is
    /// non-negative. A negative Id means failure, and any exception sets it to -1; size and
    /// totalTime stay zero.
    /// </summary>
    private GamePlayInfo fetchGamePlaySync(int gamePlayId)
    {
        GamePlayInfo gpi = new GamePlayInfo();
        gpi.Id = -1;
        TcpClient client = new TcpClient();
        try
        {
            client.Connect(ip, PORT);
            BinaryWriter binW = new BinaryWriter(client.GetStream());
            BinaryReader binR = new BinaryReader(client.GetStream());
            binW.Write(C_GAMEPLAY_REQUEST);
            binW.Write(gamePlayId);
            binW.Flush();

            gpi = new GamePlayInfo();
            gpi.Id = binR.ReadInt32();
                gpi.time = DateTime.FromBinary(binR.ReadInt64());
            
            var arrGameData = readBytesData(binR);
            if (gpi.Id >= 0)
                gpi.gameData = ByteArrayToObject<GPRecorder.GameData>(arrGameData);
            int result = binR.ReadInt32();
        }
        catch (Exception e)
        {
            Debug.Log(e);
            gpi.Id = -1;
        }
        finally
        {
            client.Close();
        }

        return gpi;
    }
    
    [Serializable]
    public class DeviceInfoList
    {
        public DeviceInfo[] devices;
    }

    public void fetchDeviceList(Action<DeviceInfoList> resultArrived)
    {
        doAsync(() =>
        {
            DeviceInfoList dl = fetchDeviceListSync();
            doOnMain(() => resultArrived(dl));
        });
    }

    /// <summary>
    /// Request: command and game name. Reply: count, then Id, uniqueId, model and name for each
    /// device in that order, then the result. Errors are swallowed without logging and give null.
    /// </summary>
    private DeviceInfoList fetchDeviceListSync()
    {
        DeviceInfoList list = null;
        TcpClient client = new TcpClient();
        try
        {
            client.Connect(ip, PORT);
            BinaryWriter binW = new BinaryWriter(client.GetStream());
            BinaryReader binR = new BinaryReader(client.GetStream());
            binW.Write(C_DEVICE_LIST_REQUEST);
            binW.Write(game);
            binW.Flush();

            int len = binR.ReadInt32();
            list = new DeviceInfoList();
            list.devices = new DeviceInfo[len];
            for (int i = 0; i < len; i++)
            {
                var di = new DeviceInfo();
                di.Id = binR.ReadInt32();
                di.uniqueId = binR.ReadString();
                di.model = binR.ReadString();
                di.name = binR.ReadString();
                list.devices[i] = di;
            }
            int result = binR.ReadInt32();
            return list;
        }
        catch
        {
            list = null;
        }
        finally
        {
            client.Close();
        }
        return list;
    }

    /// <summary>
    /// Header order: command, game, unique id, model, name, totalTime, then the serialized record
    /// as a length plus bytes; the reply Int32 is only logged. A connection failure is not caught
    /// here and reaches run's handler.
    /// </summary>
    private void sendGameRecordSync<T>(T currentGame, float totalTime)
    {
        TcpClient client = new TcpClient(ip, PORT);
        using(client)
        { 
            BinaryWriter binW = new BinaryWriter(client.GetStream());
            BinaryReader binR = new BinaryReader(client.GetStream());
            binW.Write(C_GAME_RECORD);
            binW.Write(game);
            binW.Write(DeviceUniqueId);
            binW.Write(deviceInfo.model);
            binW.Write(deviceInfo.name);
            binW.Write(totalTime);
            byte[] arrayData = null;
            try
            {
                // A null record yields a null array, so the Length access throws; like any
                // serialization error, it is logged and ends the exchange before a reply is read.
                arrayData = ObjectToByteArray(currentGame);
                binW.Write(arrayData.Length);
                binW.Write(arrayData);// write data
                binW.Flush();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return;
            }

            int result = binR.ReadInt32();
            Debug.Log(result);
        }
    }
    /// <summary>
    /// Reads an Int32 length followed by that many bytes.
    /// </summary>
    byte[] readBytesData(BinaryReader br)
    {
        int len = br.ReadInt32();
        return br.ReadBytes(len);
    }

    public string DeviceUniqueId
    {
        get
        {
            return deviceInfo.uniqueId;
        }
    }

    byte[] ObjectToByteArray<T>(T obj)
    {
        // Null input gives null rather than an empty array.
        if (obj == null)
            return null;
        BinaryFormatter bf = new BinaryFormatter();
        MemoryStream ms = new MemoryStream();
        Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        bf.Serialize(ms, obj);
        return ms.ToArray();
    }

    T ByteArrayToObject<T>(byte[] arrBytes)
    {
        MemoryStream memStream = new MemoryStream();
        memStream.Write(arrBytes, 0, arrBytes.Length);
        // Writing leaves the position at the end, so the stream is rewound before deserializing.
        memStream.Seek(0, SeekOrigin.Begin);
        BinaryFormatter binForm = new BinaryFormatter();
        // Any type the binder rejects throws, which fetchGamePlaySync turns into Id -1.
        binForm.Binder = new GamePlayBinder();
        Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        object obj = binForm.Deserialize(memStream);
        return (T)obj;
    }

    // The bytes come from the network: only the record types that sendGameRecord writes may be built
    // from them (event values that are strings, primitives or arrays of them need no binding).
    sealed class GamePlayBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Types are matched by full name only; the assembly name is ignored.
        /// </summary>
        static readonly Type[] allowed = { typeof(GPRecorder.GameData), typeof(GPRecorder.Event), typeof(List<GPRecorder.Event>) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type t in allowed)
                if (t.FullName == typeName)
                    return t;
            throw new System.Runtime.Serialization.SerializationException("not a game-play record type: " + typeName);
        }
    }

    [Serializable]
    public struct DeviceInfo
    {
        public int Id;
        public string uniqueId;
        public string name;
        public string model;
    }
}
