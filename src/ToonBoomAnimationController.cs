/*
 * Keeps a ToonBoomAnimation busy from groups of clip choices: whenever its queue is empty, it
 * plays a random entry of the idle group once. playOneTime cross-fades a random entry of another
 * group over 0.15 s; speeds come from the chosen AnimState and are set on the returned queued
 * copy.
 */
using UnityEngine;
using System;

public class ToonBoomAnimationController : MonoBehaviour
{
	public Transform tr;
	public ToonBoomAnimation anim;
	public AnimStateList[] stateGroups;
	public int idleAnimIndex;

	void Update () {
		// An idleAnimIndex below 0 turns the automatic idle off.
		if(anim.currentState==null && idleAnimIndex>=0){
			ToonBoomCharacterController.AnimState state=stateGroups[idleAnimIndex].randomState;
			anim.playAmination(state.index, ToonBoomAnimation.Mode.Once).speed=state.speed;
		}
	}


	[Serializable]
	public class AnimStateList{
		public ToonBoomCharacterController.AnimState[] states;
		public string name;

		public ToonBoomCharacterController.AnimState randomState{
			get{return states[UnityEngine.Random.Range(0, states.Length)];}
		}

		public override string ToString ()
		{
			return name;
		}
	}

	public float getCurrentAnimsFinishTimeFromNow ()
	{
		ToonBoomAnimation.State state=anim.currentState;
		if(state==null)return 0;
		// Whole clip length in seconds at the current speed, not the time left: 30 frames at speed
		// 0.5 give 30/(60*0.5) = 1.
		return state.frameCount/(anim.FrameRate*state.speed);
	}

	internal void stopAnim ()
	{
		anim.clearQueue();
	}

	public void playOneTime(int groupIndex){
		AnimStateList stateGroup=stateGroups[groupIndex];
		ToonBoomCharacterController.AnimState state=stateGroup.randomState;
		anim.crossFade(state.index, ToonBoomAnimation.Mode.Once, 0.15f).speed=state.speed;
	}
}
