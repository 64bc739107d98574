/*
 * Picks animation states from groups and plays them on an ITBAnimation. Each group lists states
 * with an index, a speed and a weight, and its play mode chooses uniform or weighted picking and
 * looping or one-shot playback. Update restarts the idle group whenever the animation has no
 * current state and the idle index is not negative. setCurrentGroup switches or stops that idle
 * group, and playOneTime cross-fades one uniformly picked state once.
 */
using System;
using UnityEngine;
using Collections;
using Debug = UnityEngine.Debug;

public class TBAnimationController : MonoBehaviour, ITBAnimationOwner {
	
	public enum PlayMode {
		FullRandom, Weighted, FullRandomOnce, WeightedOnce, 
	}
	
	[Serializable]
	public class AnimStateList {
		
		public PlayMode playMode;
		public AnimState[] states;
		public string name;
		
		public AnimState randomState {
			get {return states[UnityEngine.Random.Range(0, states.Length)];}
		}
		
		public override string ToString () {
			return name;
		}
	}
	
	[Serializable]
	public class AnimState : IComparable<AnimState> {
		public int index;
		public float speed;
		public float weight = 1;
		
		public AnimState () {}
		
		public AnimState (float weight) {
			this.weight = weight;
		}
		
		/// <summary>
		/// Never returns 0, so a binary search never finds an exact match; a state sorts above the
		/// probe only when its weight is larger.
		/// </summary>
		public int CompareTo (AnimState other) {
			return other.weight < weight ? 1 : -1;
		}
	}
	
	[SerializeField]
	Transform _tr;
	public Transform tr {
		get {return _tr;}
		set {
			if (!value || value.gameObject != gameObject) {
				throw new Exception("The Transform instance is null or isn't attached to the same GameObject.");
			}
			_tr = value;
		}
	}
	
	[SerializeField]
	UnityEngine.Object _anim;
	public int idleAnimIndex;
	public AnimStateList[] stateGroups;
	
	public ITBAnimation anim
	{
		get
		{
			if (_anim == null) {
				return null;
			}
			return (ITBAnimation)_anim;
		}
		set 
		{
			_anim = (UnityEngine.Object)value;
		}
	}
	
	void Update () {
		if (anim.currentState == null && idleAnimIndex >= 0) {
			var g = stateGroups[idleAnimIndex];
			playAnim(g);
		}
	}
	
	void playAnim (AnimStateList g, bool crossFade = false) {
		ToonBoomAnimation.Mode mode = isOnce(g.playMode) ? ToonBoomAnimation.Mode.Once : ToonBoomAnimation.Mode.Loop;
		AnimState state;
		if (isWeighted(g.playMode)) {
			// Weights must be cumulative and ascending, with the last one as the total. With
			// weights 1, 3, 6, a draw of 2.5 finds no exact match, and the complement of the
			// search result is 1, the first state whose weight is above the draw.
			float totalWeight = g.states[g.states.Length-1].weight;
			totalWeight = UnityEngine.Random.Range(0, totalWeight);
			var index =Array.BinarySearch(g.states, new AnimState(totalWeight));
			index = ~index;
			state = g.states[index];
		} else {
			state = g.randomState;
		}
		if (crossFade) {
			anim.crossFade(state.index, mode, 0.15f).speed = state.speed;
		} else {
			anim.playAmination(state.index, mode).speed = state.speed;
		}
	}
	
	public float getCurrentAnimsFinishTimeFromNow () {
		var state = anim.currentState;
		if (state == null) {
			return 0;
		}
		// This is the full length of the current state at its speed, not the part still remaining:
		// 30 frames at 15 fps and speed 2 give 1 second.
		return (state.frameCount/(anim.FrameRate*state.speed));
	}
	
	public void playOneTime (int groupIndex) {
		var g = stateGroups[groupIndex];
		var state = g.randomState;
		anim.crossFade(state.index, ToonBoomAnimation.Mode.Once, 0.15f).speed = state.speed;
	}
	
	internal void stopAnim() {
		anim.clearQueue();
	}
	
	public static bool isWeighted (PlayMode mode) {
		return mode == PlayMode.Weighted || mode == PlayMode.WeightedOnce;
	}
	
	public static bool isOnce (PlayMode mode) {
		return mode == PlayMode.FullRandomOnce || mode == PlayMode.WeightedOnce;
	}
	
	internal void setCurrentGroup(int animIndex) {
		if (animIndex != idleAnimIndex) {
			this.idleAnimIndex = animIndex;
			// A negative group disables idle: the queue is stopped and Update restarts nothing.
			if (idleAnimIndex < 0) {
				stopAnim();
			} else {
				playAnim(stateGroups[idleAnimIndex], true);
			}
		}
	}
}
