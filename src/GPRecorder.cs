/*
 * Records a timed list of keyed events for one game session and sends it through a GPRConnection
 * when the session ends. Times come from the injected clock function and are stored relative to
 * the session start. A session must be started with startNewRecording, and events added while idle
 * are dropped.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Net.Sockets;

using UObject = UnityEngine.Object;


public class GPRecorder
{
    GPRConnection _connection;

    State _state;
    GameData currentGame;

    Func<float> currentTimeFunc;
    float startTime;

    public GPRecorder()
    {
    }

    /// <summary>
    /// Use this instead of the parameterless constructor, which leaves the clock and the connection
    /// unset.
    /// </summary>
    public static GPRecorder construct(GPRConnection connection, Func<float> getCurrentTime)
    {
        var r = new GPRecorder();
        r.currentTimeFunc = getCurrentTime;
        r._state = State.idle;
        r._connection = connection;
        return r;
    }
    public GPRConnection connection { get { return _connection; } }

    public void startNewRecording()
    {
        // Starting while a session is already recording sends that session first, so its events
        // are not discarded.
        if (_state == State.recording)
        {
            endRecording();
        }

        _state = State.recording;
        startTime = currentTimeFunc();
        currentGame = new GameData();
    }

    public void endRecording()
    {
        if (_state == State.recording)
        {
            // A session started at 10.0 and ended at 42.5 gives a totalTime of 32.5. That value is
            // also passed separately to sendGameRecord.
            currentGame.totalTime = currentTimeFunc() - this.startTime;
            _connection.sendGameRecord(currentGame, currentGame.totalTime);
            currentGame = null;
            _state = State.idle;
        }
    }

    public void addEvent(String key, object data)
    {
        switch (_state)
        {
            case State.idle:
                break;
            case State.recording:
                // The event time is measured from the session start, so an event added at clock
                // 12.0 in a session started at 10.0 is stored at 2.0.
                var time = currentTimeFunc() - this.startTime;
                currentGame.events.Add(new Event(key, data, time));
                break;
        }
    }

    enum State
    {
        idle, recording
    }

    [Serializable]
    public class GameData
    {
        public List<Event> events;
        public float totalTime;

        public GameData()
        {
            events = new List<Event>();
        }
    }
    [Serializable]
    public class Event
    {
        public String key;
        public System.Object data;
        public float time;

        public Event(string key, System.Object data, float time)
        {
            this.key = key; this.data = data; this.time = time;
        }
        public Event()
        {
        }

    }
}
