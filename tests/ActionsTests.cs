/*
 * Checks timed and timeless actions driven by the engine's frame loop: each test fires an action,
 * advances frames with Frames, and reads what its callbacks recorded. Timed adapters report
 * progress and raise onFinish once, stop silences both, WaitSec hands its Pocket to the finish
 * handler, and TurnAngleAxisTo moves an angle between two values; one test runs an ActionsScene
 * through Program.Execute instead.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ActionsTests : EngineTest
	{
		[Fact]
		public void AdapterProgressEndsAtExactlyOneAndFinishesOnce()
		{
			// Every progress value the update callback receives is kept, so the last one and the
			// number of exact 1s can be checked after the action ends.
			var progress = new List<float>();
			int finished = 0;
			var aa = new ActionEventAdapter(0.1f, (s, dt, p, pocket) => progress.Add(p));
			aa.onFinish += (s, e) => finished++;
			aa.fire();
			Frames(20);
			Assert.Equal(1f, progress[progress.Count - 1]);
			Assert.Equal(1, progress.FindAll(p => p == 1f).Count);
			// The first update already comes after some time has passed, so its progress is above
			// 0 but short of the end.
			Assert.True(progress[0] > 0 && progress[0] < 1);
			Assert.Equal(1, finished);
		}

		[Fact]
		public void StopCancelsBeforeTheEnd()
		{
			var scene = new ActionsScene();
			scene.Build(new[] { "0.5", "0.5", "0.25", "0.1" });
			int finished = 0;
			scene.Stoppable.onFinish += (s, e) => finished++;
			Program.Execute(scene, "frames", "120");
			Assert.True(scene.Stoppable.stopped);
			Assert.Equal(0, finished);
			Assert.Equal(90f, scene.Turned.localEulerAngles.z, 3);
		}

		[Fact]
		public void StoppedActionIsNeverUpdatedOrFinished()
		{
			int updates = 0, finished = 0;
			var aa = new ActionEventAdapter(1f, (s, dt, p, pocket) => updates++);
			aa.onFinish += (s, e) => finished++;
			aa.fire();
			Frames(3);
			// Three frames gave three updates; after stop no later frame may update or finish it,
			// even 100 frames on.
			aa.stop();
			Frames(100);
			Assert.Equal(3, updates);
			Assert.Equal(0, finished);
		}

		[Fact]
		public void WaitSecFinishesWhenItsTimeIsUpWithItsPocket()
		{
			object got = null;
			var ws = new WaitSec(0.05f) { Pocket = "p" };
			ws.onFinish += (s, e) => got = e.pocket;
			ws.fire();
			// The finish comes only once the wait's time is up: not within two frames, but by the
			// fourth.
			Frames(2);
			Assert.Null(got);
			Frames(2);
			Assert.Equal("p", got);
		}

		[Fact]
		public void TimelessActionAdapterFinishesWhenItsCallbackReturnsTrue()
		{
			int calls = 0, finished = 0;
			// The callback returns true on its third call, which ends the action, so no fourth
			// call follows.
			var t = new TimelessActionAdapter { onUpdate = (dt, pocket) => ++calls == 3 };
			t.onFinish += (s, e) => finished++;
			t.fire();
			Frames(10);
			Assert.Equal(3, calls);
			Assert.Equal(1, finished);
		}

		[Fact]
		public void TurnAngleAxisToReachesItsTargetAngle()
		{
			var go = new GameObject("t");
			// Turning about the forward axis shows up in localEulerAngles.z, which is partway
			// after 6 frames and rests on 120 after 16.
			new TurnAngleAxisTo(30, 120, Vector3.forward, go, 0.2f).fire();
			Frames(6);
			float mid = go.transform.localEulerAngles.z;
			Assert.True(mid > 30 && mid < 120);
			Frames(10);
			Assert.Equal(120f, go.transform.localEulerAngles.z, 3);
		}
	}
}
