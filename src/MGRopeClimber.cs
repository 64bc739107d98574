/*
 * Lets a rigidbody character climb an MGRope by hanging it from a child "hand" rigidbody. The hand
 * is tied to the body by a distance joint and, while climbing, to one rope piece by a motorised
 * slider joint whose speed comes from input. MGRope's piece triggers call ropeEnter, and
 * FixedUpdate moves the hand to the neighbouring piece when the slider translation leaves the
 * current one, dropping the rope past either end. cancelClimb lets go and, while cancelTime stays
 * positive, keeps the same rope from being grabbed again.
 */
using System;
using UnityEngine;

public class MGRopeClimber : MonoBehaviour
{
    public Rigidbody2D rb;
    private Rigidbody2D handRb;
    private State _state = State.idle;
    private int currentPieceIndex = 0;
    private MGRope currentRope;
    private SliderJoint2D joint;
    private DistanceJoint2D bodyJoint;
    /// <summary>
    /// Counts down every FixedUpdate; while positive the last rope cannot be re-entered.
    /// </summary>
    private float cancelTime;
    private Transform tr;


    private float scl;
    private Transform handtr;

    public Func<bool> shouldWalk;

    private enum State
    {
        idle,
        climbing,
    }

    void Start()
    {
        tr = transform;


        // initHandRb must run first because initJoint puts the slider on the hand's object.
        initHandRb();
        initJoint();

        // A fresh slider starts enabled, so this assignment does run and turns all hand joints off
        // until a piece is grabbed.
        handEnabled = false;
        scl = rb.transform.localScale.x;
        if (shouldWalk == null)
        {
            shouldWalk = () => true;
        }
    }

    private void initHandRb()
    {
        handRb = new GameObject("hand").AddComponent<Rigidbody2D>();
        handtr = handRb.transform;
        handtr.parent = tr;
        handRb.drag = 0.5f;
        handRb.mass = rb.mass * 0.2f;

        bodyJoint = handRb.gameObject.AddComponent<DistanceJoint2D>();
        bodyJoint.connectedBody = rb;
        // With maxDistanceOnly and distance 0 the joint only tethers the hand to the point (0,0.4)
        // on rb, never pushing it away.
        bodyJoint.distance = 0;
        bodyJoint.connectedAnchor = new Vector2(0, 0.4f);
        bodyJoint.maxDistanceOnly = true;
    }

    public Transform HandTr { get { return handtr; } }

    public Vector2 direction
    {
        get
        {
            if (climbing)
            {
                return currentPiece.tr.up;
            }
            else
            {
                return new Vector2(1, 0);
            }
        }
    }

    private void setHandEnabled(bool enabled)
    {
        handRb.isKinematic = !enabled;
        joint.enabled = enabled;
    }

    public MGRope CurrentRope
    {
        get
        {
            return currentRope;
        }
    }

    public MGRope.Piece CurrentPiece
    {
        get { return currentPiece; }
    }

    bool handEnabled
    {
        get { return joint.enabled; }
        set {
            // Only a real change acts: slider and distance joints switch together, the hand
            // returns to local (0,0.4) and turns kinematic while off, and on enabling it takes the
            // body's velocity so the grab starts without a jerk.
            if (value!=handEnabled)
            {
                joint.enabled = value;
                handtr.localPosition = new Vector3(0, 0.4f);
                handRb.isKinematic = !value;
                this.bodyJoint.enabled = value;
                if (value)
                {
                    handRb.velocity=rb.velocity;
                }
            }
       
        }

    }

    public bool climbing
    {
        get
        {
            return _state == State.climbing;
        }
    }

    void initJoint()
    {
        joint = handRb.gameObject.AddComponent<SliderJoint2D>();
        joint.angle = 90;

        joint.useMotor = true;

        setMotorForce(300000);
    }

    private void setMotorForce(float force)
    {
        var motor = joint.motor;
        motor.maxMotorTorque = force;
        joint.motor = motor;
    }
    private void setMotorVelocity(float velocity)
    {
        var motor = joint.motor;
        motor.motorSpeed = velocity;
        joint.motor = motor;
    }

    internal void ropeEnter(MGRope rope,int pieceIndex)
    {
        // Only an idle climber whose shouldWalk allows it can grab; the rope last left is refused
        // while cancelTime is positive, while any other rope is accepted at once.
        if (_state == State.idle && shouldWalk.Invoke())
        {
            if (cancelTime<0 || rope!=currentRope)
            {
                _state = State.climbing;
                this.connectToPiece(rope, pieceIndex);
            }
        }
    }

    internal void ropeExit(MGRope rope, int pieceIndex)
    {
    }

    private void connectToPiece(MGRope rope,int pieceIndex)
    {

        var piece = rope.pieces[pieceIndex];

        this.handRb.rotation = piece.rb.rotation;
        currentPieceIndex = pieceIndex;
        joint.connectedBody = piece.rb;
        handEnabled = true;

        currentRope = rope;
    }

    private void disconnectFromRope()
    {
        handEnabled = false;
        _state = State.idle;
    }

    /// <summary>
    /// Valid only while currentRope is set.
    /// </summary>
    private MGRope.Piece currentPiece
    {
        get { return this.currentRope.pieces[currentPieceIndex]; }
    }

    public int CurrentPieceIndex
    {
        get { return currentPieceIndex; }
    }

    private float previousTranslation;

    /// <summary>
    /// Moves the hand straight to the point trans along the piece, where 0 is its origin and
    /// -height its far end, and records trans as previousTranslation.
    /// </summary>
    private void setTranslation(float trans)
    {
        this.previousTranslation = trans;
		Vector2 piecePos = currentPiece.rb.position;
		Vector2 up = currentPiece.tr.up;
		var realpos = piecePos - up * trans;
        Vector2 dif = realpos - handRb.position;
        handRb.position += dif;
    }

    public float velocity
    {
        get { return joint.jointSpeed; }
    }

	public int input;

	void FixedUpdate()
	{
        cancelTime -= Time.deltaTime;
		if (_state == State.climbing)
		{


			currentRope.setIsClimbed();
			updateControl();

			// With no input and less than 0.015 movement since the last step, the hand is put back
			// at the previous translation so it holds still.
			if (input == 0 && Mathf.Abs(previousTranslation - joint.jointTranslation) < 0.015f)
			{
				setTranslation (previousTranslation);
			}
			previousTranslation = joint.jointTranslation;
			float currentTranslation = joint.jointTranslation;






			float height = currentPiece.height;
			// A positive translation means the hand has passed the piece origin toward the
			// previous piece; the overshoot is re-expressed there. Example: 0.1 on a new piece of
			// height 0.5 becomes -0.4.
			if (currentTranslation > 0)
			{
				if (currentPieceIndex <= 0)
				{
					disconnectFromRope();
				}
				else
				{
					this.connectToPiece(currentRope, currentPieceIndex-1);
					setTranslation(currentTranslation - currentPiece.height);
				}
			}
			else
			{
				// Below -height the hand is past the far end; -0.6 on a 0.5 piece becomes -0.1 on
				// the next one. Passing the first piece's origin or the last piece's far end drops
				// the rope.
				if (currentTranslation < -height)
				{
					if (currentPieceIndex + 1 >= currentRope.pieces.Length)
					{
						disconnectFromRope();
					}
					else
					{
						this.connectToPiece(currentRope, currentPieceIndex+1);
						setTranslation(currentTranslation + height);
					}
				}
			}
		}
		else
		{
            // Once the cancel window has run out, currentRope is cleared.
            if (cancelTime<0)
            {
                currentRope = null;

            }
		}
	}

	void updateControl()
	{

		// Input 1 sets motor speed -250; input 0 commands zero speed, which the 300000 maximum
		// torque holds against.
		setMotorVelocity(this.input * -250);
	}

	void updateTestControl()
	{
        float input=0;
        if (Input.GetKey(KeyCode.W))
        {
            input+=1;
        }
        if (Input.GetKey(KeyCode.S))
        {
            input-=1;
        }
	}

    internal void cancelClimb(float time)
    {
        // Keeps the longer of the requested and the remaining cancel time.
        cancelTime = Mathf.Max(time, cancelTime);
        if (_state == State.climbing)
        {
            this.disconnectFromRope();

        }
    }
}
