// stand-in: Unity's player loop. Player.Step runs one frame as Unity orders it: pending Starts,
// FixedUpdate with the physics step (fixed 0.02 s steps), Update, coroutines,
// LateUpdate, OnGUI, then the end-of-frame destroys. Only the host (and tests) call it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Player
	{
		/// <summary>
		/// Runs frames in Unity's order for registered behaviours: Start before first use, then
		/// FixedUpdate and the PhysicsStep handlers once per whole fixed step the accumulated time
		/// covers, then Update, one tick of each active object's coroutines, LateUpdate, OnGUI and
		/// the destroys now due; Reset clears this shared state.
		/// </summary>
		private static readonly List<Behaviour> behaviours = new List<Behaviour>();
		private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		private static float fixedAccumulator;

		/// <summary>Physics engines stand-ins hook their fixed step here (argument: the step's length).</summary>
		public static event Action<float> PhysicsStep;

		internal static void register(Behaviour b) { behaviours.Add(b); }

		internal static void scheduleDestroy(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		public static void Step(float deltaTime)
		{
			Time.beginFrame(deltaTime);
			Graphics.drawn.Clear();
			runStarts();
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0) {
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				call("FixedUpdate");
				if (PhysicsStep != null) PhysicsStep(Time.fixedDeltaTime);
				Time.inFixedStep = false;
			}
			call("Update");
			runStarts();
			// Coroutines run on while their object is active, even with the script disabled.
			foreach (Behaviour b in behaviours.ToArray()) {
				MonoBehaviour mb = b as MonoBehaviour;
				if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
				foreach (Coroutine c in mb.coroutines.ToArray()) c.tick();
			}
			call("LateUpdate");
			call("OnGUI");
			endOfFrame();
		}

		/// <summary>Runs N frames of the given length.</summary>
		public static void Run(int frames, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < frames; i++) Step(deltaTime);
		}

		private static void runStarts()
		{
			foreach (Behaviour b in live()) {
				if (b.started || !b.isLive) continue;
				b.started = true;
				Messages.invoke(b, "Start", null);
			}
		}

		private static List<Behaviour> live()
		{
			behaviours.RemoveAll(b => b.destroyed);
			return behaviours.FindAll(b => b.isLive);
		}

		private static void call(string message)
		{
			foreach (Behaviour b in live()) {
				if (!b.isLive || (!b.started && message != "OnGUI")) continue;
				Messages.invoke(b, message, null);
			}
		}

		private static void endOfFrame()
		{
			foreach (var p in pendingDestroys.ToArray()) {
				if (p.Value > Time.time) continue;
				pendingDestroys.Remove(p);
				if (!p.Key.destroyed) p.Key.destroyNow();
			}
		}

		/// <summary>Clears the scene, time, registered resources and hooks (for tests).</summary>
		public static void Reset()
		{
			GameObject.clearScene();
			behaviours.Clear();
			pendingDestroys.Clear();
			fixedAccumulator = 0;
			Time.reset();
			Resources.clear();
			Input.reset();
			Random.seed = 1;
			Graphics.drawn.Clear();
			if (ResetHooks != null) ResetHooks();
		}

		/// <summary>Stand-in parts with static state of their own clear it here on Reset.</summary>
		public static event Action ResetHooks;
	}

	public partial class YieldInstruction { }

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed partial class Coroutine : YieldInstruction
	{
		internal readonly IEnumerator routine;
		private readonly MonoBehaviour owner;
		internal bool finished;
		private object waitingFor;
		private float resumeAt;
		private int lastFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal void tick()
		{
			if (finished || lastFrame == Time.frameCount) return;
			// Only WaitForSeconds, Coroutine and custom instructions hold a coroutine here, so
			// WaitForEndOfFrame and WaitForFixedUpdate resume at the next frame's coroutine pass,
			// unlike Unity, which resumes them at the frame's end and after a fixed step.
			if (waitingFor is WaitForSeconds && Time.time < resumeAt) return;
			if (waitingFor is Coroutine && !((Coroutine)waitingFor).finished) return;
			if (waitingFor is CustomYieldInstruction && ((CustomYieldInstruction)waitingFor).keepWaiting) return;
			advance();
		}

		internal void advance()
		{
			bool more;
			lastFrame = Time.frameCount;
			try {
				more = routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (!more) {
				finished = true;
				owner.coroutines.Remove(this);
				return;
			}
			waitingFor = routine.Current;
			if (waitingFor is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)waitingFor).seconds;
			if (waitingFor is IEnumerator && !(waitingFor is CustomYieldInstruction)) waitingFor = owner.StartCoroutine((IEnumerator)waitingFor);
		}
	}
}
