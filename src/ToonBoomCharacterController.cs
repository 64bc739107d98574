/*
 * Walks a 2D physics character by pushing its Rigidbody2D at a point, and picks walk, jump-start
 * and idle clips to match. OnCollisionStay2D and FixedUpdate maintain groundTime, a countdown
 * whose sign gives onGround. FixedUpdate then runs updateWalk or updateIdle by the private state;
 * walk, stopWalk and stopAutoBehaviour switch between walking, idle and custom, and custom runs
 * neither. Facing is set by flipping the sign of localScale.x. Clips are played in Once mode, so
 * an empty queue is what prompts picking the next one.
 */
using UnityEngine;
using System;

public class ToonBoomCharacterController:MonoBehaviour{

	public ToonBoomAnimation anim;
	public Transform tr;
	public AnimState[] walkAnims;
	public AnimState[] idleAnims;
	public AnimState walkStartAnim;
	public AnimState jumpStartAnim;
	public AnimState[] jumpAnims;
	/// <summary>
	/// Local point where the walk force is applied and the edge ray starts.
	/// </summary>
	public Vector2 walkForcePoint;
	/// <summary>
	/// Whether a positive localScale.x faces left; walkInternal flips the scale against it.
	/// </summary>
	public bool lookingLeft;
	/// <summary>
	/// Threshold on a contact normal's y, and on the body's up.y, for a contact to count as ground.
	/// </summary>
	public float minGroundNormalY;
	public Rigidbody2D rb;
	public float power;


	void Start () {
		if(setCenterOfMass && rb){
			rb.centerOfMass=centerOfMass;
		}
	}
	private bool prevOnGround;

	public Collider2D col;
	public Vector2 centerOfMass;

	public bool setCenterOfMass;
	public bool returnIfEmpty;

	void OnDrawGizmos(){
		if(!tr) tr=transform;
		if(!col) col=collider2D;
		if(!rb) rb=rigidbody2D;
		Gizmos.color=Color.white;
		Gizmos.DrawSphere(tr.TransformPoint(walkForcePoint), 0.2f);
		if(rb){
			Gizmos.color=Color.red;
			Gizmos.DrawSphere(rb.worldCenterOfMass, 0.2f);
		}
	}
	/// <summary>
	/// Seconds a ground contact keeps onGround true, and also the minimum gap between automatic
	/// turns.
	/// </summary>
	public const float GROUND_TALERANCE_TIME=0.15f;
	public const float CHANGE_DIRECTION_DELAY=0.07f;




	[Serializable]
	public class AnimState{
		public int index;
		public float speed;


	}
	private enum State:byte{idle, walking, custom}
	private State _state;

	public bool isCurrentlyLookingRight{
		get{
			return walkSpeed>0;
		}
	}
	public void walk(){
		walk(walkSpeed);
	}

	/// <summary>
	/// Entering the walking state clears the queue so updateWalk starts a clip at once: on the
	/// ground it picks a walk clip, and in the air it passes groundChanged true so the jump-start
	/// clip plays.
	/// </summary>
	public void walk(float xSpeed){

		if(_state!=State.walking){
			anim.clearQueue();
			lastTurnTime=UnityEngine.Time.time;
			updateWalk(!onGround);
		}
		else updateWalk(false);
		walkInternal(xSpeed);
	}

	/// <summary>
	/// Flips localScale.x when the speed's sign disagrees with the facing: with lookingLeft false
	/// and scale 1, xSpeed -2 flips it to -1 and xSpeed 2 leaves it.
	/// </summary>
	private void walkInternal(float xSpeed)
	{
		bool rightDirection;
		if(lookingLeft){
			rightDirection=tr.localScale.x>0;
		}
		else rightDirection=tr.localScale.x<0;
		if((xSpeed<0) != rightDirection){
			Vector3 scale=tr.localScale;
			scale.x=-scale.x;
			tr.localScale=scale;

		}
		_state=State.walking;
		walkSpeed=xSpeed;
	}

	private float walkSpeed;

	void OnCollisionStay2D(Collision2D col){

		// After the sign flip normal.y already exceeds minGroundNormalY, so the else branch is
		// taken only when the body's up.y is at or below it, that is when the body is tilted. An
		// upright body touching such a contact is grounded, and the loop ends without the tilted
		// bonus.
		ContactPoint2D[] cps=col.contacts;
		bool hasGroundContact=false;

		for(int i=0; i<cps.Length; i++){
			ContactPoint2D cp=cps[i];
			Vector2 normal=cp.normal;
			
			if(normal.y > minGroundNormalY || normal.y < -minGroundNormalY){
				if(normal.y<0)normal.y=-normal.y;
				
				Vector3 up=tr.up;
				if(normal.y>minGroundNormalY && up.y>minGroundNormalY){
					
					trySetOnGround();
					hasGroundContact=false;
					break;
				}
				else {
					hasGroundContact=true;
				}
			}
		}

		// A tilted contact adds back half a step per colliding body, slowing the drain that
		// FixedUpdate applies.
		if(hasGroundContact)groundTime+=UnityEngine.Time.deltaTime*0.5f;
	}

	/// <summary>
	/// Refreshes the countdown to 0.15 s while grounded. Once onGround is false, a contact counts
	/// again only after groundTime has fallen below -0.15, that is 0.3 s after the last refresh.
	/// </summary>
	void trySetOnGround ()
	{
		if(onGround || groundTime<-GROUND_TALERANCE_TIME){
			groundTime=GROUND_TALERANCE_TIME;
		}
	}

	private float groundTime;
	void FixedUpdate(){
		// A sleeping body is treated as touching ground.
		if(rb.IsSleeping()){
			trySetOnGround ();
		}
		groundTime-=UnityEngine.Time.deltaTime;

		bool onGround=this.onGround;

		switch(_state){
		case State.walking:
			// groundChanged is true on the step where onGround flips, so the walk-start or
			// jump-start clip plays once.
			updateWalk(prevOnGround!=onGround);
			break;
		case State.idle:
			updateIdle ();
			break;
		}


		prevOnGround = onGround;
	}
	
	private float lastTurnTime;

	private float lastAnimDefaultSpeed;
	/// <summary>
	/// On the ground the clip speed follows |velocity.x| times the chosen clip's default speed, at
	/// least 0.01, except while the walk-start clip plays; State.Equals recognises that clip by its
	/// frame range. Force only pushes toward walkSpeed: with walkSpeed 3, velocity 1 adds +power
	/// and velocity 4 adds nothing, so the walk never brakes.
	/// </summary>
	void updateWalk (bool groundChanged)
	{
		if(onGround){


			float walkAnimSpeed=rb.velocity.x;
			if(walkAnimSpeed<0)walkAnimSpeed=-walkAnimSpeed;

			if(groundChanged){
				if(walkStartAnim.index>=0) playAnim(new AnimState[]{walkStartAnim}, 1);
			}
			else if(anim.currentState==null){
				playAnim(walkAnims, walkAnimSpeed);
			}
			else if(walkStartAnim.index<0 || !anim.currentState.Equals(anim[walkStartAnim.index])){
				anim.currentState.speed=Mathf.Max(0.01f, walkAnimSpeed*lastAnimDefaultSpeed);
			}


			float xSpeedDiff=walkSpeed-rb.velocity.x;
			Vector3 force=new Vector3(0, 0, 0);
			if(xSpeedDiff<0){
				if(walkSpeed<0)force=new Vector3(-(power), 0, 0);
			}
			else {
				if(walkSpeed>0)force=new Vector3((power), 0, 0);

			}

			Vector3 pos=tr.TransformPoint(walkForcePoint);
			rb.AddForceAtPosition(force, pos);

			float curTime=UnityEngine.Time.time;
			// Turns around when stalled below a third of target speed or when nothing is below the
			// force point, at most once per tolerance time, and not within it after a walk starts or
			// the body lands (the first push has not moved it yet).
			if(returnIfEmpty && curTime -lastTurnTime>GROUND_TALERANCE_TIME){
				bool turn;
				if(walkSpeed<0){
					turn=rb.velocity.x>walkSpeed*0.333f;
				}
				else turn=rb.velocity.x<walkSpeed*0.333f;
				if(!turn){
					// The ray goes straight down from the force point, as long as
					// |walkForcePoint.x|.
					RaycastHit2D hitInfo=Physics2D.Raycast(pos, new Vector2(0, -1), Mathf.Abs(walkForcePoint.x)*1);
					turn=!hitInfo && hitInfo.normal.y<minGroundNormalY;
				}
				if(turn){
					walkInternal(-walkSpeed);
					lastTurnTime=curTime;
				}
			}
	
		}
		else {
			// In the air the turn timer keeps restarting, so no turn happens until 0.15 s after
			// landing.
			lastTurnTime=UnityEngine.Time.time;
			if(groundChanged && jumpStartAnim.index>=0) playAnim(new AnimState[]{jumpStartAnim}, 1);
		}
	}

	void updateIdle ()
	{
		if(anim.currentState==null && idleAnims!=null && idleAnims.Length>0){
			playAnim(idleAnims, 1, true);

		}
	}

	/// <summary>
	/// Picks one state at random; its speed, scaled and floored at 0.01, goes on the queued copy,
	/// and its default speed is kept for updateWalk's scaling.
	/// </summary>
	public void playAnim(AnimState[] states, float speedMultiplier=1f, bool crossFade=false){
		AnimState state=(AnimState)states.RandomElement();
		ToonBoomAnimation.State animBoomState;
		if(crossFade){
			animBoomState = anim.crossFade(state.index, ToonBoomAnimation.Mode.Once, GROUND_TALERANCE_TIME);
		}
		else animBoomState = anim.playAmination(state.index, ToonBoomAnimation.Mode.Once);

		animBoomState.speed=Mathf.Max(0.01f, speedMultiplier*state.speed);

		lastAnimDefaultSpeed=state.speed;
	}
	

	
	public bool onGround{
		get{
			return groundTime>=0;
		}
	}

	/// <summary>
	/// Custom makes FixedUpdate skip both updateWalk and updateIdle.
	/// </summary>
	internal void stopAutoBehaviour ()
	{
		_state=State.custom;
	}

	internal bool isWalking ()
	{
		return _state==State.walking;
	}


	internal void stopWalk ()
	{
		_state=State.idle;
	}

	/// <summary>
	/// Same calculation as in ToonBoomAnimationController: whole clip length at the current speed,
	/// or 0 when nothing is queued.
	/// </summary>
	public float getCurrentAnimsFinishTimeFromNow ()
	{
		ToonBoomAnimation.State state=anim.currentState;
		if(state==null)return 0;
		return state.frameCount/(anim.FrameRate*state.speed);
	}
}
