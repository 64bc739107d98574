/*
 * Starts four timed actions and one stopper as soon as the scene is built, then after each `frames
 * N` prints the clock, the turned transform's z angle and the stoppable adapter's stopped flag.
 * Build reads up to four optional seconds and fires every action at once. It keeps the transform
 * and the stoppable adapter in fields so AfterFrames can read them. The stopper is a WaitSec whose
 * onFinish calls stop() on the long adapter, so the order in which these actions finish depends
 * only on their durations.
 */
using System;
using UnityEngine;

namespace Host
{
	/// <summary>Fires a WaitSec, a TurnTo (to 90 degrees about z), an ActionEventAdapter that
	/// prints its progress, and a second adapter that is stopped midway.</summary>
	[Scene("actions", "actions [waitSeconds=0.5] [turnSeconds=0.5] [adapterSeconds=0.25] [stopAfterSeconds=0.1]")]
	public class ActionsScene : Scene
	{
		public Transform Turned;
		public float StopAt;
		public IAction Stoppable;

		public override void Build(string[] args)
		{
			// Arguments go by position: 0 wait, 1 turn, 2 adapter, 3 stop time; any missing one
			// takes its default.
			float wait = arg(args, 0, 0.5f), turn = arg(args, 1, 0.5f), adapter = arg(args, 2, 0.25f);
			StopAt = arg(args, 3, 0.1f);

			var ws = new WaitSec(wait);
			ws.onFinish += (s, e) => Console.WriteLine("onFinish: WaitSec(" + wait + ") at t=" + Time.time.ToString("F3"));
			ws.fire();

			Turned = new GameObject("turned").transform;
			var tt = new TurnTo(turn, Turned, Quaternion.AngleAxis(90, Vector3.forward));
			tt.onFinish += (s, e) => Console.WriteLine("onFinish: TurnTo(" + turn + ") at t=" + Time.time.ToString("F3"));
			tt.fire();

			var aa = new ActionEventAdapter(adapter, (s, dt, prog, pocket) =>
				Console.WriteLine("adapter progress " + prog.ToString("F3")));
			aa.onFinish += (s, e) => Console.WriteLine("onFinish: adapter(" + adapter + ") at t=" + Time.time.ToString("F3"));
			aa.fire();

			// One second longer than the stop, so only stop() can keep it from finishing.
			var stopped = new ActionEventAdapter(StopAt + 1f, (s, dt, prog, pocket) =>
				Console.WriteLine("stoppable progress " + prog.ToString("F3")));
			stopped.onFinish += (s, e) => Console.WriteLine("onFinish: stoppable (must not happen)");
			stopped.fire();
			// Kept so AfterFrames can print its stopped flag.
			Stoppable = stopped;

			// With the defaults the stopper finishes near t=0.1 and the stoppable adapter would
			// finish at 1.1.
			var stopper = new WaitSec(StopAt);
			stopper.onFinish += (s, e) => {
				stopped.stop();
				Console.WriteLine("stopped the stoppable adapter at t=" + Time.time.ToString("F3"));
			};
			stopper.fire();
		}

		/// <summary>
		/// A word that is not a number throws FormatException, which the host reports as a usage
		/// line.
		/// </summary>
		private static float arg(string[] args, int i, float def)
		{
			return args.Length > i ? float.Parse(args[i], System.Globalization.CultureInfo.InvariantCulture) : def;
		}

		public override void AfterFrames(int frames)
		{
			// Only z is read, the axis the TurnTo rotates about here.
			Console.WriteLine("t=" + Time.time.ToString("F3") + " rotation z=" + Turned.localEulerAngles.z.ToString("F2")
				+ " stoppable stopped=" + Stoppable.stopped);
		}
	}
}
