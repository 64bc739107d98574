/*
 * Plays Toon Boom clip data on a hierarchy of ToonBoomNode children built from TBData.shared, one
 * clip at a time from a queue of State copies. Each Update on a visible top-level instance runs
 * update(Matrix4x4), which asks getUpdateInfo to turn clipTime into a whole frame plus a fraction
 * for the head State. The same call fires sorted AnimEvents crossed on the way, advances clipTime
 * by deltaTime*speed*60 and hands the result to ToonBoomNode.update. crossFade saves the current
 * pose through the base class and starts a fade timer that update turns into a progress value.
 * animID must be set first: it builds the child nodes, and the play and queue methods read the
 * clip table through it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;


public class ToonBoomAnimation : ToonBoomNode, ITBAnimation
{
	/// <summary>
	/// Head is the clip being played; a Once, Backward or PingPong clip leaves it when finished,
	/// while loop modes stay until the queue is cleared or replaced.
	/// </summary>
	private Queue<State> stateQueue=new Queue<State>();
	
	/// <summary>
	/// Time within the head clip, in frames: getUpdateInfo adds deltaTime*speed*60 each update and
	/// resets it to 0 when a clip ends.
	/// </summary>
	private float clipTime;
	/// <summary>
	/// Length of the running cross-fade and the time left of it, in seconds; fadeTime counts down
	/// in update, and a fade is active while it is above 0.
	/// </summary>
	float fadeTotalTime;
	float fadeTime;

	private bool visible;

	[SerializeField]
	public AnimEvent[] events;
	/// <summary>
	/// Frames of clip time per second of real time; FrameRate returns the same value.
	/// </summary>
	public const float FRAME_RATE = 60f;
	[SerializeField]
	private int _animID=-1;

	public int SheetIndex{get;set;}

	public int TotalFrameCount{get{
			return animInfo.frameCount;
		}}

	public Color Color{
		get{return color;}
		set{setColor(value);}
	}

	/// <summary>
	/// A new id clears the old children through RemoveAllChildren and builds one GameObject with a
	/// ToonBoomNode per entry of the clip's node table; the same id only refreshes root, nodeId and
	/// the cached transform. The first pass creates every node before the second assigns parents,
	/// because a parent index may point to a node later in the table; a negative parent attaches
	/// the node to this animation.
	/// </summary>
	public int animID{
		get{return _animID;}
		set{
			root=this;
			nodeId=-1;
			if(!Tr) thisTransform=transform;
			if(_animID!=value){
				_animID=value;
				Tr.RemoveAllChildren();
				TBData.AnimationInfo info=animInfo;
				SheetIndex=info.sheetIndex;

				ToonBoomNode[] childNodes=new ToonBoomNode[info.nodes.Length];
				int totalChildren=0;
				for(int i=0; i<info.nodes.Length; i++){
					TBData.NodeData node=info.nodes[i];
					childNodes[i]=new GameObject(node.name).AddComponent<ToonBoomNode>();
					childNodes[i].nodeId=i;
					childNodes[i].root=this;
					childNodes[i].children=new List<ToonBoomSprite>(node.childCount);
					totalChildren+=node.childCount;
					childNodes[i].SheetIndex=SheetIndex;
				}
				children=new List<ToonBoomSprite>(childNodes.Length -totalChildren);
				for(int i=0; i<info.nodes.Length; i++){
					TBData.NodeData node=info.nodes[i];
					if(node.parent<0){
						childNodes[i].Parent=this;
					}
					else{
						childNodes[i].Parent=childNodes[node.parent];
					}
				}

			}
		}
	}

	
	/// <summary>
	/// Reads the shared table on every access, so _animID must index TBData.shared.animations; the
	/// default of -1 is out of range.
	/// </summary>
	public TBData.AnimationInfo animInfo{
		get{return TBData.shared.animations[_animID];}
	}

	public void setTime(float value){
		clipTime=value;
	}

	private struct QueueItem{
		public State state;
		public Mode mode;
		public QueueItem(State state){
			this.state=state;
			mode=state.mode;
		}
		public QueueItem(State state, Mode mode){
			this.state=state;
			this.mode=mode;
		}
	}

	private List<ToonBoomSprite> roots{get{return children;}}

	private class NodeData{
		public ToonBoomNode node;
		public ToomBoomToUnity.SpriteData data;
		public NodeData(ToonBoomNode node, ToomBoomToUnity.SpriteData data){
			this.node=node;
			this.data=data;
		}
	}

	
	void OnDrawGizmos(){
		// Nothing to preview before an animation id is set.
		if(_animID<0) return;
		// Moves this node and every node in allHierarchy onto the clip's sprite sheet when the
		// data's sheet index differs from the cached one.
		if(animInfo !=null && animInfo.sheetIndex!=SheetIndex) {
			SheetIndex=animInfo.sheetIndex;
			foreach(ToonBoomSprite sprite in allHierarchy){
				sprite.SheetIndex=animInfo.sheetIndex;
			}
		}
		// Whole part of clipTime is the frame, the fraction the blend; e.g. 12.25 gives frame 12,
		// interpolate 0.25, mul 0.0625-0.25 = -0.1875.
		int frame=(int)clipTime;
		ToonBoomSprite.updateInfo ui=new ToonBoomSprite.updateInfo();
		ui.mat=transform.localToWorldMatrix;
		ui.frame=frame;
		float interpolation=clipTime-frame;
		ui.interpolate=interpolation;
		ui.mul=interpolation*interpolation-interpolation;
		editorUpdate(ui, ui.mat, Vector2.zero);
	}

	public float getTime(){
		return clipTime;
	}


	/// <summary>
	/// Clip range in absolute frames, both ends included, with a speed multiplier and play mode;
	/// addToQueue plays copies of these, so the table entries keep their values.
	/// </summary>
	[Serializable]
	public class State{
		public int startFrame;
		public int endFrame;
		public float speed;
		public string name;
		public Mode mode;

		public State(State state){
			startFrame=state.startFrame;
			endFrame=state.endFrame;
			speed=state.speed;
			mode=state.mode;
			name=state.name;
		}
		public State(){
		}

		/// <summary>
		/// Two states are equal when their frame ranges match, whatever their speed, mode and name,
		/// so a queued copy equals the table entry it came from; the hash uses the same two fields.
		/// == is not overloaded and still compares references.
		/// </summary>
		public override bool Equals (object obj)
		{
			if(obj is State){
				State s=(State)obj;


				return startFrame == s.startFrame && endFrame==s.endFrame;
			}
			return false;
		}

		public override int GetHashCode ()
		{
			return startFrame*10000 + endFrame;
		}

		/// <summary>
		/// Speed that plays the whole range in totalTime seconds: 60 frames over 2 s gives
		/// 60/(2*60) = 0.5.
		/// </summary>
		public void setSpeedByTotalTime(float totalTime, float frameRate){
			speed = frameCount/(totalTime*FRAME_RATE);
		}

		/// <summary>
		/// Inclusive count: start 10 and end 19 give 10.
		/// </summary>
		public float frameCount{
			get{return endFrame-startFrame+1;}
		}

		public override string ToString(){
			return name;
		}
	}

	[Serializable]
	public class AnimEvent : IComparable<AnimEvent>
	{
		public float keyFrame;
		public int eventID;

		#region IComparable[AnimEvent] implementation

		/// <summary>
		/// Orders by keyFrame only, for Array.Sort and BinarySearch over events.
		/// </summary>
		public int CompareTo (AnimEvent other)
		{
			return keyFrame>other.keyFrame? 1 :
				keyFrame<other.keyFrame? -1:0;
		}

		#endregion


	}

	public int StateCount{get{
			return CommonCollections.getLength(animInfo.animations);
		}}

	/// <summary>
	/// These edit the shared clip table and store the result back in animInfo.animations, so every
	/// animation using the same id sees the change.
	/// </summary>
	public void addState(State state){
		animInfo.animations=	animInfo.animations.add(state);
	}
	public void insertState(State state, int index){
		animInfo.animations=animInfo.animations.insert(index, state);
	}

	public void removeState(int index){
		animInfo.animations=animInfo.animations.delete(index);
	}
	
	public State this[int index]{
		get{
			return animAt(index);
		}
	}

	public State animAt(int index){
		return animInfo.animations[index];
	}

	/// <summary>
	/// Tests a 10-unit cube centred on the node's position against Camera.main's frustum; Update
	/// advances playback only while this finds it visible.
	/// </summary>
	private void calculateIsVisible(){
		Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
		Vector3 pos=this.Tr.position;

		Bounds bounds=new Bounds
			(
				pos,
				new Vector3(10, 10, 10));
		visible=GeometryUtility.TestPlanesAABB(frustumPlanes, bounds);
	}

	

	/// <summary>
	/// Null when the queue is empty; otherwise the head State, whose speed callers may change while
	/// it plays.
	/// </summary>
	public State currentState{
		get{
			if(stateQueue.Count<=0) return null;
			return stateQueue.Peek();
		}


	}

	public float FrameRate{get{return FRAME_RATE;} }
	
	public void EditorRefreshHierarcgy(){
		refreshHierarchy();
	}
	
	/// <summary>
	/// Poses the hierarchy at a fraction of a clip without touching the queue or clipTime: start
	/// 10, 10 frames and progress 0.55 give frame 15.5, so frame 15, interpolate 0.5, mul -0.25.
	/// </summary>
	public void setPose(int animIndex, float progress){
		State state=this[animIndex];
		float frame=state.startFrame + progress*state.frameCount;
		updateInfo ui=new updateInfo();
		ui.frame=(int)frame;
		ui.interpolate=frame-ui.frame;
		ui.mul=ui.interpolate*ui.interpolate-ui.interpolate;
		base.update(ui, Tr.localToWorldMatrix, new Vector2(0,0), 1.1f, extraZ, Vector2.zero);
	}
	
	/// <summary>
	/// Drops the finished head and restarts time at 0 for the next clip.
	/// </summary>
	void nextState(Queue<State> stateQueue, ref float time ){
		stateQueue.Dequeue();
		time=0;
	}
	

	void update(){
		this.update(Tr.localToWorldMatrix);
	}


	/// <summary>
	/// Ignores the passed frame data and drives playback from this animation's own queue with the
	/// given matrix.
	/// </summary>
	public override void update(updateInfo ui, Matrix4x4 parent, Vector2 parentPivot, float fadeProgress, float extraz, Vector2 currentPivot){
		this.update(parent);
	}

	/// <summary>
	/// Poses the nodes from ui directly and copies its whole frame number into clipTime.
	/// </summary>
	public virtual void editorUpdate(updateInfo ui, Matrix4x4 parent, Vector2 parentPivot){
		clipTime=ui.frame;
		base.update(ui, parent, parentPivot, 1.1f, extraZ, Vector2.zero);
	}

	/// <summary>
	/// Empty on this class, so virtual calls reaching it do nothing; crossFade and update call
	/// ToonBoomNode's versions through base.
	/// </summary>
	protected override void saveCoordinates(updateInfo ui, float fadeProgress){
	}

	protected override void deleteCoordinates(){
	}

	/// <summary>
	/// Reused frame data: getUpdateInfo returns it unchanged when the queue is empty, so the last
	/// computed frame is passed on again.
	/// </summary>
	[SerializeField]
	ToonBoomSprite.updateInfo ui1=new ToonBoomSprite.updateInfo();

	/// <summary>
	/// During a fade, progress runs from 0 to 1: with fadeTotalTime 0.3 and 0.1 s left it is
	/// 1-0.1/0.3 = 0.67. On the first update after the fade ends, base.deleteCoordinates drops the
	/// pose saved by crossFade; outside a fade 1.1f is passed as the progress.
	/// </summary>
	private void update(Matrix4x4 mat){
		float lastFadeTime=fadeTime;
		fadeTime-=Time.deltaTime;


		Matrix4x4 mat1=mat;
		if(fadeTime>0){
			float fadeProgress=(1-fadeTime/fadeTotalTime);
			
			ui1=getUpdateInfo(stateQueue, ui1, ref clipTime);

			base.update(ui1, mat1, new Vector2(0, 0), fadeProgress, extraZ, Vector2.zero);
		}
		else{
			if(lastFadeTime>0)base.deleteCoordinates();
			ui1=getUpdateInfo(stateQueue, ui1, ref clipTime);
			base.update(ui1, mat1, new Vector2(0, 0), 1.1f, extraZ, Vector2.zero);
		}
	}

	/// <summary>
	/// Maps time to a fractional frame per mode, then checks events and advances time. With
	/// startFrame 10 and endFrame 19 (maxFrame 9): Once at time 4.5 gives frame 14.5 and at time 9
	/// ends on frame 19; Backward at time 4 gives 19-4 = 15; Loop at 12.3 wraps time to 2.3, frame
	/// 12.3; PingPong at 12 gives 18-12 = 6, frame 16, and ends at time 18.
	/// </summary>
	private ToonBoomSprite.updateInfo getUpdateInfo(Queue<State> stateQueue, ToonBoomSprite.updateInfo ui, ref float time){
		if(stateQueue.Count>0){

			float frame=0;
	
			State currentState=stateQueue.Peek();
			State state=currentState;
			// A finished clip leaves the queue and resets time; its events are searched at the time it
			// ended.
			float lastTime=time;
			switch(currentState.mode){
			case Mode.OnceNoInterpolate:
				if(time>=state.frameCount-1){
					nextState(stateQueue, ref time);
					frame=state.endFrame;
				}
				else frame=(int)time+state.startFrame;
				break;
			case Mode.Once:
				if(time >=state.frameCount-1){
					nextState(stateQueue, ref time);
					frame=state.endFrame;
				}
				else
					frame=time+state.startFrame;
				break;
			case Mode.Backward:
				if(time >=state.frameCount-1){
					nextState(stateQueue, ref time);
					frame=state.startFrame;
				}
				else
					frame=state.endFrame-time;
				break;
				
			case Mode.Loop:
				
				time = time % state.frameCount ;
				
				frame=state.startFrame+time;
				
				break;
			case Mode.BackwardLoop:
				
				time = time % state.frameCount ;
				
				frame=state.endFrame-time;
				
				break;
			case Mode.LoopNoInterpolate:
				
				time = time % state.frameCount ;
				
				frame=state.startFrame+time;
				frame=(int)frame;
				break;
			case Mode.PingPong:
				float maxFrame=state.frameCount-1;
				if(time >= 2*maxFrame){
					nextState(stateQueue, ref time);
					frame=state.startFrame;
				}
				else{
					frame=time;

					if(frame>maxFrame){
						frame=2*maxFrame-frame;
					}
					frame+=state.startFrame;
				}
				break;
			case Mode.PingPongLoop:
				float maxFrame2=state.frameCount-1;
				// A single-frame clip makes maxFrame2 zero, and % 0 on floats would yield NaN.
				time = maxFrame2>0 ? time % (maxFrame2*2) : 0;
				frame=time;
				if(frame>maxFrame2){
					frame=2*maxFrame2-frame;
				}
				frame+=state.startFrame;
				break;
				
			}
			// Step in frames: deltaTime 0.016 at speed 1 gives 0.96 frames.
			float dt=Time.deltaTime*state.speed*FrameRate;
			float newTime=time+dt;
			if(events.getLength()>0){


				// Searches from the time used for this frame, or from the pre-reset time when the
				// clip just left the queue; the == compares references, so a newly peeked head
				// never counts as the same clip.
				animEventForSearch.keyFrame=(stateQueue.Count>0&&stateQueue.Peek()==state?time:lastTime)+state.startFrame;

				// An exact keyFrame hit fires that event; otherwise ~index is the first later
				// event, fired when this step's end passes it. With events at 10 and 20,
				// startFrame 0, time 8 and step 3, the search misses, points at 10, and 11 > 10
				// fires it. At most one event fires per update.
				int eventIndex=Array.BinarySearch(events, animEventForSearch);
				if(eventIndex>=0){
					fireEvent(eventIndex);
				}
				else{
					eventIndex=~eventIndex;
					if(eventIndex<events.Length){
						AnimEvent foundEvent=events[eventIndex];
						if(newTime+state.startFrame>foundEvent.keyFrame)fireEvent(eventIndex);
					}
				}
			}
			time=newTime;
			
			// Splits the frame for the nodes: 14.5 gives frame 14, interpolate 0.5, mul -0.25.
			int frame1=(int)frame;
			float interpolation=frame-frame1;
			ui.frame=frame1;
			ui.interpolate=interpolation;
			ui.mul=interpolation*interpolation-interpolation;
		}
		return ui;
	}
	/// <summary>
	/// One static probe for BinarySearch, shared by every instance.
	/// </summary>
	static AnimEvent animEventForSearch=new AnimEvent();

	public void sortEvents(){
		Array.Sort(events);
	}

	/// <summary>
	/// Receives the eventID of each event fired by getUpdateInfo.
	/// </summary>
	public event Action<int> onAnimEvent;

	void fireEvent(int index){
		if(onAnimEvent!=null)onAnimEvent(events[index].eventID);
	}

	// Update is called once per frame
	void Update () {
		calculateIsVisible();
		// Only a top-level instance in play mode advances here; instances with a parent are left
		// to the update override.
		if(visible  && Application.isPlaying && !parent){
			update();
		}


	}

	public bool isVisible(){
		return visible;
	}


	/// <summary>
	/// Fades from the current pose to clip index over time seconds, using the clip's own mode.
	/// </summary>
	public State crossFade(int index, float time=0.3f){
		State state=animInfo.animations[index];
		return crossFade(index, state.mode, time);
	}
	/// <summary>
	/// The pose is saved with the current fade progress when a fade is still running, or with 1
	/// otherwise; the timers then restart and the queue is replaced by the new clip.
	/// </summary>
	public State crossFade(int index, Mode mode, float time){
		if(fadeTime>0){
			
			float fadeProgress=(1-fadeTime/fadeTotalTime);
			base.saveCoordinates(ui1, fadeProgress);
		}
		else{
			base.saveCoordinates(ui1, 1);
		}
		fadeTime=time;
		fadeTotalTime=time;
		
		return playAmination(index, mode);
	}
	public State playAmination(int index){
		return playAmination(index, animInfo.animations[index].mode);
	}
	/// <summary>
	/// Replaces whatever is queued and restarts time at 0, without a fade.
	/// </summary>
	public State playAmination(int index, Mode mode){
		clearQueue();
		return addToQueue(index, mode);
	}
	public void clearQueue(){
		clipTime=0;
		stateQueue.Clear();
	}
	public State addToQueue(int index){
		return addToQueue(index, animInfo.animations[index].mode);
	}
	/// <summary>
	/// Copies range, speed and the given mode into a new State, so setting speed on the returned
	/// state leaves the clip table unchanged. visible is set so isVisible reports true before the
	/// next frustum test.
	/// </summary>
	public State addToQueue(int index, Mode mode){
		State cloneState=animInfo.animations[index];
		State state=new State();
		state.mode=mode;
		state.speed=cloneState.speed;
		state.startFrame=cloneState.startFrame;
		state.endFrame=cloneState.endFrame;
		
		visible=true;
		stateQueue.Enqueue(state);
		return state;

	}

	public State replaceNext(int index){
		Mode mode=this[index].mode;
		return replaceNext(index, mode);
	}


	/// <summary>
	/// Keeps the playing clip, drops anything queued after it and appends clip index; the queue
	/// must not be empty, since Queue.Peek throws InvalidOperationException then.
	/// </summary>
	public State replaceNext(int index, Mode mode){
		State currentState=stateQueue.Peek();

		stateQueue.Clear();
		stateQueue.Enqueue(currentState);
		return addToQueue(index, mode);
	}

	public enum Mode{
		Once, Loop, PingPong, Backward, PingPongLoop, OnceNoInterpolate, LoopNoInterpolate, BackwardLoop
	}

	/// <summary>
	/// Logs which of the 16 matrix elements equal the identity's in every matrix of every node, as
	/// indexes joined by '-', followed by the number of element comparisons made.
	/// </summary>
	public void detectRepeatingMatrixIndexes(){

		Matrix4x4 identity=Matrix4x4.identity;
		List<int> repeatingIndexes=new List<int>();
		for(int i=0; i<16; i++){
			repeatingIndexes.Add(i);
		}
		int totalFrameCount=0;
		foreach(ToonBoomNode node in allHierarchy){
			foreach(Matrix4x4 m in node.nodeData.matrices){
				for(int i=0; i<repeatingIndexes.Count; ){
					int index=repeatingIndexes[i];

					if(identity[index]!=m[index]){
						repeatingIndexes.FastRemoveAt(i);
					}
					else i++;
					totalFrameCount++;
				}
			}
		}
		StringBuilder sb=new StringBuilder();
		foreach(int i in repeatingIndexes){
			sb.Append(i);
			sb.Append("-");
		}
		sb.Append("\n"+totalFrameCount);
		Debug.Log(sb);

	}

}
