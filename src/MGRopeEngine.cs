/*
 * Moves along an MGRope using a fractional piece position: the integer part picks the piece and
 * the fraction picks the spot along it. Start adds a kinematic body and a spring joint attached to
 * the first piece. Each FixedUpdate then compares a target force with a measured reaction force
 * and moves the position up or down. It also pins the current piece's x to tr, and on a piece
 * change it updates which pieces simulate and reconnects the joint. maxPiece must not exceed
 * rope.pieces.Length.
 */
using UnityEngine;

public class MGRopeEngine : MonoBehaviour
{
	public Transform tr;
	public MGRope rope;
	public float limitForce = 5;
	public int maxPiece = 5;
	public float velocity = 2.5f;

	float position;
	Rigidbody2D rb;
	SpringJoint2D joint;
	public HingeJoint2D controlJoint;

	float smoothForce = 0f;

	void Awake()
	{
		if (tr == null)
		{
			tr = transform;
		}
		
		position = 0f;
	}

	public void setPosition(float pos)
	{
		// Writes limitForce; when maxPiece is zero or less, FixedUpdate copies it straight into
		// position.
		limitForce = pos;
	}

	int pieceIndex
	{
		get
		{
			return (int)position;
		}
	}

	void Start()
	{
		rb = gameObject.AddComponent<Rigidbody2D>();
		joint = gameObject.AddComponent<SpringJoint2D>();

		rb.isKinematic = true;

		joint.connectedBody = rope.pieces[0].rb;
		joint.frequency = 0f;
		joint.distance = 0.01f;
		joint.dampingRatio = 0.2f;
		// The callback sets frequency to prog * 5, so stiffness follows the action's progress; the
		// check skips it once the joint is destroyed.
		var action = new ActionEventAdapter(2f, (object sender, float dt, float prog, object poc) =>
		{
			if (joint)
			{
				joint.frequency = prog * 5f;
			}
		});
		action.fire();
	}

	void FixedUpdate()
	{
		int previousPieceIndex = this.pieceIndex;
		{
			var _position = this.position;

			int pieceIndex = previousPieceIndex;
			MGRope.Piece piece = this.rope.pieces[pieceIndex];

			if (maxPiece > 0)
			{
				if (this.limitForce > 0)
				{
					float target;
					float curForce;
					
					if(controlJoint)
					{
						target = this.limitForce;
						curForce = controlJoint.GetReactionForce(Time.deltaTime).magnitude;
					}
					else
					{
						// The target is the weight of the pieces from the current one to the end,
						// plus limitForce. For example, 10 pieces at index 2 with PieceMass 0.1,
						// gravity -9.81 and limitForce 5 give 8 * 0.1 * 9.81 + 5 = 12.85.
						target = (rope.pieces.Length - this.pieceIndex) * rope.PieceMass * -Physics2D.gravity.y + this.limitForce;
						curForce = joint.GetReactionForce(Time.deltaTime).magnitude;
					}

					{
						float diff = (target - curForce);
						if(diff < 0 != smoothForce < 0)
						{
							// smoothForce closes 5% of the gap to the force deficit each step;
							// only its sign is used below.
							smoothForce += (diff - smoothForce)*0.05f;
						}
						else
						{
							smoothForce += (diff - smoothForce)*0.05f;
						}
					}
				}
				else
				{
					if(this.rope.isClimbed())
					{
						// Without a positive limitForce, the position falls while the rope is
						// climbed and rises otherwise.
						smoothForce = -1;
					}
					else
					{
						smoothForce = 1;
					}
				}
				
				{
					var tp = this.tr.position;
					
					Vector2 pos = piece.rb.position;
					pos.x = tp.x;
					
					piece.rb.MovePosition(pos);
				}

				if (smoothForce > 0)
				{
					// Converts velocity from world units per second into pieces: dt 0.02, velocity
					// 2.5 and height 0.5 move 0.1 piece per step.
					_position += Time.deltaTime * velocity / piece.height;
				}
				else
				{
					_position -= Time.deltaTime * velocity / piece.height;
				}

				if (_position < 0.001f)
				{
					_position = 0.001f;
				}
				else if (_position > maxPiece - 0.001f)
				{
					_position = maxPiece - 0.001f;
				}
			}
			else
			{
				_position = limitForce;
			}

			position = _position;
		}
		{
			var pieceIndex = this.pieceIndex;
			MGRope.Piece cur = this.rope.pieces[pieceIndex];

			MGRope.Piece pieceBefore = this.rope.pieces[previousPieceIndex];

			// Moving to a higher index stops simulating the pieces passed, and moving back resumes
			// them; at most one of the two loops runs.
			if (pieceIndex != previousPieceIndex)
			{
				for (int i = previousPieceIndex; i < pieceIndex; ++i)
				{
					var piece = this.rope.pieces[i];
					piece.rb.simulated = false;
				}

				for (int i = pieceIndex; i < previousPieceIndex; ++i)
				{
					var piece = this.rope.pieces[i];
					piece.rb.simulated = true;
				}

				pieceBefore.rb.fixedAngle = false;
				cur.rb.fixedAngle = true;
				cur.rb.rotation = 180f;

				joint.connectedBody = cur.rb;
			}

			// The fraction places the anchor along the piece: position 2.4 with height 0.5 gives
			// piece 2 and anchor y 0.2.
			float pos = Mathf.Repeat(this.position, 1);
			joint.anchor = new Vector2(0f, pos * cur.height);
		}
	}

	void FixedUpdate2()
	{
		MGRope.Piece piece = this.rope.pieces[pieceIndex];

		Vector2 thisPos = tr.position;
		Vector2 curPos = piece.rb.position;
		
		Vector2 dir = thisPos - curPos;
		float dist = dir.magnitude;

		float frameForce = (rope.pieces.Length - this.pieceIndex) * rope.PieceMass * -Physics2D.gravity.y + this.limitForce;

		Vector2 unitDir = dir / dist;

		piece.rb.AddForce(unitDir * frameForce);

		piece.rb.velocity *= 0.9f;
	}

	internal float getPosition()
	{
		return this.position;
	}
}
