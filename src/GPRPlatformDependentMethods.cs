/*
 * Provides a persistent GameObject, created lazily, that runs coroutines and executes queued
 * actions on Unity's main thread. readUrlAsync downloads a URL in a coroutine and passes the text,
 * or null on error, to its callback. doOnMain enqueues an action under a lock, and Update drains
 * the queue every frame. doOnMain reads _shared directly, so shared or ensure must have been
 * called first.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Collections;
using UnityEngine;
using UObject = UnityEngine.Object;

[ExecuteInEditMode]
public class GPRPlatformDependentMethods : MonoBehaviour
{
    Queue<Action> actionQueue;

    static GPRPlatformDependentMethods _shared;

    public static GPRPlatformDependentMethods shared
    {
        get
        {
            if (!_shared)
            {
                _shared = new GameObject("GPR").AddComponent<GPRPlatformDependentMethods>();
                _shared.actionQueue = new Queue<Action>();
                // Keeps the host alive across scene loads, so queued actions and running downloads
                // carry on.
                DontDestroyOnLoad(shared.gameObject);
            }
            return _shared;
        }
    }

    public static void readUrlAsync(string url, Action<string> onfinish)
    {
        WWW www = new WWW(url);
        shared.StartCoroutine(wwwenum(www, onfinish));
    }

    private static IEnumerator wwwenum(WWW w, Action<string> onfinish)
    {
        yield return w;
        // A null or empty error means success. Any other error gives the callback null.
        if (w.error == null || w.error == string.Empty)
        {
            onfinish(w.text);
        }
        else
        {
            onfinish(null);
        }
    }

    internal static void doOnMain(Action action)
    {
        lock (_shared.actionQueue)
            _shared.actionQueue.Enqueue(action);
    }

    private void Update()
    {
        lock (actionQueue)
        {
            while (actionQueue.Count > 0)
            {
                // Actions run while the lock is held. The lock is reentrant, so an action that
                // calls doOnMain enqueues work that runs in this same drain.
                actionQueue.Dequeue()();
            }
        }
    }

    internal static void ensure()
    {
        _shared = shared;
    }

    public static void desroyShared()
    {
        if (_shared)
        {
            _shared.gameObject.DestroyObj();
        }
    }
}
