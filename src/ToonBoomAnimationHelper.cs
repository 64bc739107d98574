/*
 * Starts a clip with a cross-fade while a timed move corrects the character's position. A WaitSec
 * covering preFrameCount frames runs first, and when it finishes the move action runs for
 * correctionFrameCount frames. Frame lengths follow the clip speed, and MoveX and MoveY
 * interpolate one local coordinate from its value at construction to a target.
 */
using UnityEngine;

public static class ToonBoomAnimationHelper{

	public static void playAnimationWithCorrectionY(
		this ToonBoomAnimation anim,
		int state,
		float speed,
		int preFrameCount, int correctionFrameCount,
		AbstractAction moveAction
		)
	{

		// Seconds per frame at this speed: speed 0.5 gives 1/30, so 6 pre frames wait 0.2 s, and
		// the cross-fade lasts as long as that wait.
		float frameTime=1/(anim.FrameRate*speed);
		WaitSec wait=new WaitSec(preFrameCount*frameTime);
		float moveTime=correctionFrameCount*frameTime;
		wait.onFinish+=(sender, args)=>{
			// The move's duration is set only here, replacing the 1 s given at construction.
			moveAction.totalTime=moveTime;
			moveAction.fire();
		};
		wait.fire();
		
		anim.crossFade(state, ToonBoomAnimation.Mode.Once, wait.totalTime).speed=speed;
		
	}

	public enum Axis{X=1, Y=2}


	public static AbstractAction playAnimationWithCorrectionY(
		this ToonBoomAnimation anim,
		Transform parent,
		int state,
		float speed,
		int preFrameCount, int correctionFrameCount,
		Axis axises,
		Vector3 targetDeltaPos
		)
	{
		// targetDeltaPos is added to the parent's current local position.
		Vector3 targetPos=targetDeltaPos+parent.localPosition;
		AbstractAction moveAction=null;
		if(parent){
			if((axises & Axis.X)!=0) moveAction=new MoveX(1, parent, targetPos.x);
			// With both axes set only the Y move is kept, since it overwrites moveAction.
			if((axises & Axis.Y)!=0) moveAction=new MoveY(1, parent, targetPos.y);
		}

		playAnimationWithCorrectionY(
			anim,
			state,
			speed,
			preFrameCount,correctionFrameCount,
			moveAction
			);

		return moveAction;
	}

	/// <summary>
	/// Expects the sequence's pocket to hold a teleportInfo and snaps that transform to its stored
	/// local position.
	/// </summary>
	static void aas_onFinish (object sender, System.EventArgs e)
	{

		teleportInfo info=(teleportInfo)((ActionSequence)sender).pocket;
		info.objToTeleport.localPosition=info.targetPos;

	}

	struct teleportInfo{
		public Transform objToTeleport;
		public Vector3 targetPos;
		public teleportInfo(Transform objToTeleport, Vector3 targetPos){
			this.objToTeleport=objToTeleport;
			this.targetPos=targetPos;
		}
	}

	public class MoveY : AbstractAction{
		public float targetY;
		public float dy;
		public Transform tr;
		public MoveY(float time, Transform tr, float targetY) : base(time){
			this.tr=tr;
			this.targetY=targetY;
			this.dy=targetY-tr.localPosition.y;
		}

		/// <summary>
		/// Progress 0 leaves the start position and 1 reaches targetY: with dy 4 and progress 0.25
		/// the y is targetY-3. The action stops itself once the transform is destroyed.
		/// </summary>
		public override void Update (float deltaTime, float progress)
		{
			if(tr){
				Vector3 pos=tr.localPosition;
				pos.y=targetY-(1-progress)*dy;
				tr.localPosition=pos;
			}
			else stop();
		}
	}
	public class MoveX : AbstractAction{
		public float targetX;
		public float dx;
		public Transform tr;
		public MoveX(float time, Transform tr, float targetX) : base(time){
			this.tr=tr;
			this.targetX=targetX;
			dx=targetX-tr.localPosition.x;
		}
		
		public override void Update (float deltaTime, float progress)
		{
			if(tr){
				Vector3 pos=tr.localPosition;
				pos.x=targetX-(1-progress)*dx;
				tr.localPosition=pos;
			}
			else stop();
		}
	}
}
