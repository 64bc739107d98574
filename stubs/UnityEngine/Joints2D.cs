// Stand-in for Unity's 2D joints (Box2D joints): they hold what is set. No solver holds bodies together, so
// reaction forces are zero; a slider's translation and speed are what the two bodies' positions and velocities
// give, and its motor drives the bodies along the slider (Physics2D step).
namespace UnityEngine
{
	public partial class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody;

		public Vector2 GetReactionForce(float timeStep) { return Vector2.zero; }
	}

	public partial class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor;
		public Vector2 connectedAnchor;
	}

	public partial class HingeJoint2D : AnchoredJoint2D { }

	public partial class DistanceJoint2D : AnchoredJoint2D
	{
		public float distance = 1f;
		public bool maxDistanceOnly;
	}

	public partial class SpringJoint2D : AnchoredJoint2D
	{
		public float distance = 1f;
		public float dampingRatio;
		public float frequency = 10f;
	}

	public partial struct JointMotor2D
	{
		public float motorSpeed;
		public float maxMotorTorque;
	}

	public partial class SliderJoint2D : AnchoredJoint2D
	{
		/// <summary>The slider's direction in degrees, in the frame of this joint's body.</summary>
		public float angle;
		public bool useMotor;
		public JointMotor2D motor;

		private Vector2 axis
		{
			get
			{
				float a = (angle + rigidbody2D.rotation) * Mathf.Deg2Rad;
				return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
			}
		}

		private Vector2 connectedPosition { get { return connectedBody == null ? Vector2.zero : connectedBody.position; } }
		private Vector2 connectedVelocity { get { return connectedBody == null ? Vector2.zero : connectedBody.velocity; } }

		/// <summary>How far the connected body lies along the slider from this joint's body.</summary>
		public float jointTranslation { get { return Vector2.Dot(connectedPosition - rigidbody2D.position, axis); } }

		public float jointSpeed { get { return Vector2.Dot(connectedVelocity - rigidbody2D.velocity, axis); } }

		/// <summary>Brings jointSpeed to the motor speed within the motor's force, sharing the change by inverse
		/// mass. The speed is read in degrees per second, as Unity 4 passes it to Box2D for every 2D motor.</summary>
		internal void driveMotor(Rigidbody2D body, float dt)
		{
			if (!enabled || !useMotor) return;
			float inverseA = body.dynamic ? 1f / body.mass : 0f;
			float inverseB = connectedBody != null && connectedBody.dynamic && connectedBody.simulated ? 1f / connectedBody.mass : 0f;
			if (inverseA + inverseB <= 0f) return;
			float limit = motor.maxMotorTorque * dt;
			float impulse = Mathf.Clamp((motor.motorSpeed * Mathf.Deg2Rad - jointSpeed) / (inverseA + inverseB), -limit, limit);
			Vector2 dir = axis;
			body.velocity -= dir * (impulse * inverseA);
			if (inverseB > 0f) connectedBody.velocity += dir * (impulse * inverseB);
		}
	}
}
