/*
 * Plays a clip from the shared TBData on a tree of TBSNode game objects. Setting animID builds
 * that tree from the clip's nodes; playing, queueing or cross-fading pushes copies of the clip's
 * states into a queue. Each Update, if a 10-unit box around the object is inside the main camera's
 * view, getUpdateInfo turns the head state's time into a frame and an interpolation weight, fires
 * at most one event, and update hands the result down the node tree. A cross fade first saves the
 * current pose in the nodes, then blends from it to the new state over the fade time.
 */
using UnityEngine;
using System.Collections.Generic;
using static ToonBoomNode;
using Extensions;
using System;

public class TBSAnimation : TBSNode, ITBAnimation
{
	/// <summary>
	/// Raised with the eventID of an event whose key frame is reached during getUpdateInfo.
	/// </summary>
	public event Action<int> onAnimEvent;

	/// <summary>
	/// Must be sorted by key frame (sortEvents), because getUpdateInfo binary-searches it.
	/// </summary>
	[SerializeField] public ToonBoomAnimation.AnimEvent[] events;

	/// <summary>
	/// Frames advanced per second at speed 1.
	/// </summary>
	public const float FRAME_RATE = 60.0f;

	private Queue<ToonBoomAnimation.State> stateQueue = new Queue<ToonBoomAnimation.State>();

	[SerializeField] int _animID = -1;

	[SerializeField] Color _color;

	/// <summary>
	/// Time in frames since the head state started; it is reset by clearQueue and whenever a state
	/// finishes.
	/// </summary>
	float clipTime;

	/// <summary>
	/// fadeTime counts down in seconds from fadeTotalTime; while it is above zero, update blends
	/// from the saved pose.
	/// </summary>
	float fadeTotalTime;

	float fadeTime;

	bool visible;

	/// <summary>
	/// Reused between calls; when the queue is empty it keeps the last frame shown.
	/// </summary>
	updateInfo ui1 = new updateInfo();

	/// <summary>
	/// Shared search key for Array.BinarySearch over events.
	/// </summary>
	static ToonBoomAnimation.AnimEvent animEventForSearch = new ToonBoomAnimation.AnimEvent();

	public int TotalFrameCount {
		get {
			return animInfo.frameCount;
		}
	}


	/// <summary>
	/// Looked up in the shared asset on every access, so node data and state edits are shared by
	/// all players with the same animID.
	/// </summary>
	public TBData.AnimationInfo animInfo {
		get {
			return TBData.shared.animations[_animID];
		}
	}
	
	private void Awake()
	{
		if (tr == null)
		{
			tr = transform;
		}
	}

	public Color Color {
		get {
			return _color;
		}
		set {
			_color = value;
			setColor(value);
		}
	}

	public Transform Tr {
		get {
			return tr;
		}
	}

	public int animID {
		get {
			return _animID;
		}
		set {
			// The player itself is the root node and has no coordinates of its own (nodeId -1).
			root = this;
			nodeId = -1;

			if (tr == null)
			{
				tr = transform;
			}

			// Rebuilds only when the id changes: removes all existing child objects and creates
			// one game object per node, with a SpriteRenderer using the sheet's material for
			// drawable nodes.
			if (_animID!=value) {
				_animID = value;
				Tr.RemoveAllChildren();
				var a = animInfo;

				
				int sheetIndex = a.sheetIndex;

				var ss = SpriteSheetManager.Singelton.getSheet(sheetIndex);
				TBSNode[] nodes = new TBSNode[a.nodes.Length];


				int sumChilds = 0;
				for (int i=0;i<a.nodes.Length;i++)
				{
					var tbnd = a.nodes[i];
					nodes[i] = new GameObject(tbnd.name).AddComponent<TBSNode>();
					nodes[i].nodeId = i;
					nodes[i].root = this;
					nodes[i].children = new List<TBSNode>(tbnd.childCount);
					nodes[i].tr = nodes[i].transform;
					sumChilds += tbnd.childCount;
					
					if (tbnd.drawable) {
						nodes[i].sprite = nodes[i].gameObject.AddComponent<SpriteRenderer>();
						nodes[i].sprite.color = new Color(0.5f,0.5f,0.5f,0.5f);
						nodes[i].sprite.sharedMaterial = ss.material;
					
					}
				}

				// Each parented node adds one to its parent's childCount, so subtracting the sum
				// leaves the number of roots: 5 nodes with 3 parented leave room for 2.
				children = new List<TBSNode>(nodes.Length-sumChilds);

				// Parents are assigned in a second pass because the Parent setter needs the
				// parent's tr and children list, which the first pass creates.
				for (int i=0;i<a.nodes.Length;i++) 
				{
					var nd = a.nodes[i];
					if (nd.parent<0) {
						nodes[i].Parent = this;
					} else {
						nodes[i].Parent = nodes[nd.parent];
					}
				}
			}
		}
	}

	public int StateCount {
		get {
			return animInfo.animations.getLength();
		}
	}

	/// <summary>
	/// Shows state animIndex at progress 0..1 without touching the queue: startFrame 10, frameCount
	/// 20 and progress 0.25 give frame 15 with weight 0. Passing 1.1 as the fade progress skips
	/// blending with a saved pose.
	/// </summary>
	public void setPose(int animIndex, float progress)
	{
		var state = this[animIndex];
		var perfectFrame = state.startFrame + progress*state.frameCount;
		var ui = new updateInfo();
		ui.frame = (int)perfectFrame;
		ui.interpolate = perfectFrame-ui.frame;
		// mul is i*i - i, for example -0.25 at weight 0.5, computed the same way as in
		// getUpdateInfo.
		ui.mul = ui.interpolate*ui.interpolate - ui.interpolate;
		update(ui, new Vector2(0,0), 1.1f, 0, default(Vector2));
	}

	/// <summary>
	/// Treats the object as a 10-unit cube at its position and tests that cube against the frustum
	/// of Camera.main.
	/// </summary>
	private void calculateIsVisible() 
	{
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
		Vector3 pos = Tr.position;
		float boundingsize = 10;
		Bounds bounds = new Bounds(pos,  new Vector3(boundingsize,boundingsize,boundingsize));
		visible = GeometryUtility.TestPlanesAABB(planes, bounds);
	}

	public bool isVisible() {
		return visible;
	}

	private void Update() 
	{
		calculateIsVisible();
		if (visible) {
			update ();
		}
	
	}


	/// <summary>
	/// State edits replace the array on the shared AnimationInfo.
	/// </summary>
	public void addState(ToonBoomAnimation.State state) 
	{	
		animInfo.animations = CommonCollections.add(animInfo.animations, state);
	}	

	public void insertState(ToonBoomAnimation.State state, int index) 
	{	
		animInfo.animations = CommonCollections.insert(animInfo.animations,index,state);
	}	

	public void removeState(int index) 
	{	
		animInfo.animations = CommonCollections.delete(animInfo.animations,index);
	}

	public ToonBoomAnimation.State this[int index] 
	{
		get {
			return animAt(index);
		}
	}

	public ToonBoomAnimation.State animAt(int index) 
	{
		return animInfo.animations[index];
	}

	/// <summary>
	/// Head of the queue, or null when nothing is queued.
	/// </summary>
	public ToonBoomAnimation.State currentState 
	{
		get {
			if (stateQueue.Count > 0) 
			{
				return stateQueue.Peek();
			} 
			else 
			{
				return null;
			}
		}
	}

	public float FrameRate {
		get {
			return FRAME_RATE;
		}
	}



	/// <summary>
	/// Drops the head state and restarts time at zero for the next one.
	/// </summary>
	void nextState (Queue<ToonBoomAnimation.State> stateQueue, ref float time)
	{
		stateQueue.Dequeue();
		time = 0;
	}


	/// <summary>
	/// During a fade the blend weight rises from 0 to 1; fadeTotalTime 0.3 with 0.2 left gives
	/// 0.333. On the first call after the fade ends, the saved poses are cleared through the base
	/// method, which resets every node in the tree.
	/// </summary>
	void update ()
	{
		float lastFadeTime = fadeTime;
		fadeTime -= Time.deltaTime;
		if (fadeTime > 0f)
		{
			float f01 = 1f - fadeTime / fadeTotalTime;
			ui1 = getUpdateInfo(stateQueue, ui1, ref clipTime);
			update(ui1, default(Vector2), f01, 0	, default(Vector2));
		} else {
			if (lastFadeTime > 0f)
			{
				base.deleteCoordinates();
			}
			ui1 = getUpdateInfo(stateQueue, ui1, ref clipTime);
			update(ui1, new Vector2(0,0), 1.1f, 0, default(Vector2));
		}
		
	}

	/// <summary>
	/// These empty overrides make the calls do nothing when made virtually on the player; it
	/// reaches the node-tree versions only through the base calls in update and crossFade.
	/// </summary>
	protected override void deleteCoordinates ()
	{
	}

	protected override void saveCoordinates(updateInfo ui, float fadeProgress)
	{
	}



	/// <summary>
	/// Maps time to a frame of the head state by mode, fires events, advances time and writes
	/// frame, weight and mul into ui; with an empty queue ui comes back unchanged. Once modes end
	/// at frameCount-1: with startFrame 10 and frameCount 20, time 5.5 shows frame 15.5, and time
	/// 19 dequeues the state and shows frame 29.
	/// </summary>
	updateInfo getUpdateInfo (Queue<ToonBoomAnimation.State> stateQueue, updateInfo ui, ref float time)
	{
		if (stateQueue.Count > 0) 
		{
			float myFrame= 0;
			var state = stateQueue.Peek();
			ToonBoomAnimation.State currentState = state;
			// A finished clip leaves the queue and resets time; its events are searched at the time it ended.
			float lastTime = time;

			switch (state.mode) 
			{
				case ToonBoomAnimation.Mode.OnceNoInterpolate: 
				{
					if (time >= currentState.frameCount-1f)
					{						
						nextState(stateQueue, ref time);
						myFrame = currentState.endFrame; 
					} 
					else 
					{
						myFrame = (int)time + currentState.startFrame; 
					}
				}
				break;
				case ToonBoomAnimation.Mode.Once:
				{
					if (time >= currentState.frameCount-1f) 
					{
						nextState(stateQueue, ref time);
						myFrame = currentState.endFrame; 
						break;
					} else {
						myFrame = time + currentState.startFrame; 
					}
				
				}
				break;

				case ToonBoomAnimation.Mode.Backward:
					if (time >= currentState.frameCount-1f) 
					{
						nextState(stateQueue, ref time);
						myFrame = currentState.startFrame;
						break;
					} else {
						// Runs down from endFrame: time 3 with endFrame 29 shows 26.
						myFrame = currentState.endFrame - time; 
					}
					break;

				case ToonBoomAnimation.Mode.Loop:
					// Wraps time: frameCount 20 and time 23 give 3.
					time = (time%currentState.frameCount);
					myFrame = currentState.startFrame + time;
					break;

				case ToonBoomAnimation.Mode.BackwardLoop:
					time = (time%currentState.frameCount);
					myFrame = currentState.endFrame - time;
					break;

				case ToonBoomAnimation.Mode.LoopNoInterpolate:
					time = (time%currentState.frameCount);
					myFrame = currentState.startFrame + time;
					// Truncation drops the interpolation between frames.
					myFrame = (int)myFrame;
					break;

				case ToonBoomAnimation.Mode.PingPong:
					// Goes up to maxFrame and back down, finishing at twice maxFrame: with
					// frameCount 11, time 14 shows frame 6 past startFrame, and time 20 dequeues
					// the state.
					float maxFrame = currentState.frameCount-1f;
					if (time >= maxFrame*2f)
					{
						nextState(stateQueue, ref time);
						myFrame = currentState.startFrame;
					}
					else 
					{
						myFrame = time;
						if (myFrame>maxFrame) {
							myFrame = 2f*maxFrame-myFrame;
						}
						myFrame = myFrame + currentState.startFrame;
					}
					break;

				case ToonBoomAnimation.Mode.PingPongLoop:
					maxFrame = currentState.frameCount - 1f;
					// A single-frame clip has no round trip; % 0 would yield NaN.
					time = maxFrame>0 ? time%(maxFrame*2f) : 0;
					myFrame = time;
					if (myFrame>maxFrame) 
					{
						myFrame = 2f*maxFrame-myFrame;
					}
					myFrame = myFrame + currentState.startFrame;
					break;

					default:
					break;
				}
				

				// The time added is in frames: 1/60 s at speed 1 adds 1.
				float frameDelta = Time.deltaTime*currentState.speed*FrameRate;
				float newTime = time + frameDelta;
				if (events.getLength()>0) {
					
					// An exact key-frame match fires its event; otherwise the next later event
					// fires only if newTime crosses it, so at most one event fires per call.
					animEventForSearch.keyFrame = (stateQueue.Count > 0 && stateQueue.Peek() == state ? time : lastTime) + currentState.startFrame;
					int animEventIdx = Array.BinarySearch(events, animEventForSearch);

					if (animEventIdx >= 0) 
					{
						fireEvent(animEventIdx);
					}
					else 
					{
						animEventIdx = ~animEventIdx;

						if (animEventIdx < events.Length && (newTime+currentState.startFrame) > events[animEventIdx].keyFrame) 
						{
							fireEvent(animEventIdx);
						}
					}
				}
				// A state dequeued in this call still passes newTime on, so the next state starts
				// at frameDelta rather than zero.
				time = newTime;

				int frame = (int)myFrame;
				float interpolate = myFrame-frame;
				ui.frame = frame;
				ui.interpolate = interpolate;
				ui.mul = interpolate*interpolate - interpolate;

		}
		return ui;
		
	}



	/// <summary>
	/// Uses the stored state's own mode.
	/// </summary>
	public ToonBoomAnimation.State crossFade(int index,float time = .3f) 
	{
		//crossfading from 0 to 1
		var state = animInfo.animations[index];
		return crossFade(index, state.mode, time);
	}

	public void sortEvents()
	{
		Array.Sort(events);
	}

	void fireEvent(int index) 
	{
		if (onAnimEvent != null)
		{
			onAnimEvent(events[index].eventID);
		}
	}

	/// <summary>
	/// Snapshots the pose shown now: mid-fade, the blend at its current progress; otherwise the
	/// full current pose. The new fade then starts at full length.
	/// </summary>
	public ToonBoomAnimation.State crossFade(int index, ToonBoomAnimation.Mode mode, float time)
	{	
		if (fadeTime > 0)
		{
			float f01 = 1f-fadeTime/fadeTotalTime;
			base.saveCoordinates(ui1, f01);
		} else {
			base.saveCoordinates(ui1, 1f);
		}
		fadeTime = time;
		fadeTotalTime = time;
		return playAmination(index, mode);
	}

	public ToonBoomAnimation.State playAmination(int index)
	{
		return playAmination(index, animInfo.animations[index].mode);
	}

	/// <summary>
	/// Clears the queue and the time before queueing the state.
	/// </summary>
	public ToonBoomAnimation.State playAmination(int index, ToonBoomAnimation.Mode mode)
	{
		clearQueue();
		return addToQueue(index, mode);
	}

	public void clearQueue() 
	{
		clipTime = 0f;
		stateQueue.Clear();		
	}

	public ToonBoomAnimation.State addToQueue(int index) 
	{
		return addToQueue(index, animInfo.animations[index].mode);
	}

	/// <summary>
	/// Queues a copy of the stored state's speed and frame range with the given mode, leaving the
	/// stored state unchanged. visible is set so that isVisible reports true until the next
	/// visibility check.
	/// </summary>
	public ToonBoomAnimation.State addToQueue(int index, ToonBoomAnimation.Mode mode)
	{
		ToonBoomAnimation.State info = animInfo.animations[index];
		ToonBoomAnimation.State state = new ToonBoomAnimation.State();
		state.mode = mode;
		state.speed = info.speed;
		state.startFrame = info.startFrame;
		state.endFrame = info.endFrame;

		stateQueue.Enqueue(state);
		visible = true;
		return state;
	}
	
	public ToonBoomAnimation.State replaceNext(int index) {
		ToonBoomAnimation.Mode mode = this[index].mode;

		return replaceNext(index,mode);
	}
	
	/// <summary>
	/// Keeps only the head, then appends; Peek throws InvalidOperationException on an empty queue.
	/// </summary>
	public ToonBoomAnimation.State replaceNext(int index, ToonBoomAnimation.Mode mode) {
		var head = stateQueue.Peek();
		stateQueue.Clear();
		stateQueue.Enqueue(head);
		return addToQueue(index,mode);
	}

	//editor
	public void EditorRefreshHierarcgy() {
		refreshHierarchy();
	}

	public virtual void editorUpdate(updateInfo ui, Vector2 parentPivot)
	{
		update(ui, parentPivot, 1.1f, 0, default(Vector2));
	}
	
	/// <summary>
	/// Reassigns the sheet's material to every sprite in the tree.
	/// </summary>
	public void refreshMaterials()
	{
		var sheet = SpriteSheetManager.Singelton.getSheet(animInfo.SheetIndex);
		setMaterial(sheet.material);
	}
	
	private void OnDrawGizmos() 
	{
		// While playing, Update already advances the animation.
		if (!Application.isPlaying) update();
	}
}
