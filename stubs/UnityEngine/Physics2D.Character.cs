// Stand-in for the parts of Unity's 2D physics (Box2D) the character helpers call: impulses, forces at a point and
// torque (turned into angular velocity and rotation in the fixed step), the centre of mass, sleeping,
// Physics2D.Raycast against the 2D box colliders' world boxes, and the Collision2D/ContactPoint2D data that the host
// scene or a test sends with OnCollisionStay2D.
using System;

namespace UnityEngine
{
	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public partial class Rigidbody2D
	{
		/// <summary>Degrees per second.</summary>
		public float angularVelocity;
		/// <summary>In the body's own (unscaled) frame, as Unity's; the body's origin by default.</summary>
		public Vector2 centerOfMass;
		[NonSerialized] private float torque;
		[NonSerialized] private float restTime;

		public Vector2 worldCenterOfMass { get { return position + (Vector2)(transform.rotation * (Vector3)centerOfMass); } }

		/// <summary>Box2D adds an impulse to the velocity at once.</summary>
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse) velocity += force / mass; else AddForce(force);
		}

		public void AddForceAtPosition(Vector2 force, Vector2 position)
		{
			AddForce(force);
			Vector2 r = position - worldCenterOfMass;
			AddTorque(r.x * force.y - r.y * force.x);
		}

		public void AddTorque(float torque) { this.torque += torque; }

		/// <summary>Box2D puts a body to sleep once it has stayed under 0.01 units/s and 2 degrees/s for 0.5 s.</summary>
		public bool IsSleeping() { return restTime >= 0.5f; }

		/// <summary>The fixed step's turn: torque over the moment of inertia of the body's box (a unit box without
		/// one) changes the angular velocity, damped by Unity's default angular drag 0.05, and turns the body.</summary>
		private void spin(float dt)
		{
			if (fixedAngle) angularVelocity = 0;
			else if (dynamic) {
				BoxCollider2D box = GetComponent<BoxCollider2D>();
				Vector2 s = box ? Vector2.Scale(box.size, transform.lossyScale) : Vector2.one;
				float inertia = mass * (s.x * s.x + s.y * s.y) / 12f;
				angularVelocity = (angularVelocity + torque / inertia * Mathf.Rad2Deg * dt) / (1f + dt * 0.05f);
			}
			if (angularVelocity != 0) rotation += angularVelocity * dt;
			torque = 0;
			restTime = velocity.magnitude < 0.01f && Mathf.Abs(angularVelocity) < 2f ? restTime + dt : 0;
		}
	}

	public partial struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public Vector2 normal;
		public float distance;

		public Rigidbody2D rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static partial class Physics2D
	{
		/// <summary>Unity's default mask: every layer but "Ignore Raycast" (2).</summary>
		private const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>The nearest enabled box collider on the masked layers (triggers included) that the ray meets within
		/// distance; a ray that starts inside a box hits it at the origin, with the normal against the ray, as Unity's
		/// queriesStartInColliders does.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			Vector2 dir = direction.normalized;
			RaycastHit2D best = new RaycastHit2D();
			foreach (GameObject g in GameObject.sceneObjects()) {
				if (!g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
				foreach (BoxCollider2D box in g.GetComponents<BoxCollider2D>()) {
					RaycastHit2D hit;
					if (box.enabled && box.raycast(origin, dir, distance, out hit) && (!best || hit.distance < best.distance)) best = hit;
				}
			}
			return best;
		}
	}

	public partial class BoxCollider2D
	{
		/// <summary>Slab test in the box's own frame; distances stay in world units along the unit direction.</summary>
		internal bool raycast(Vector2 origin, Vector2 dir, float distance, out RaycastHit2D hit)
		{
			hit = new RaycastHit2D();
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Vector2 o = (Vector2)toLocal.MultiplyPoint3x4(origin) - center;
			Vector2 d = toLocal.MultiplyVector(dir);
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector2 n = Vector2.zero;
			for (int a = 0; a < 2; a++) {
				float half = size[a] * 0.5f;
				if (Mathf.Abs(d[a]) < 1e-9f) {
					if (Mathf.Abs(o[a]) > half) return false;
					continue;
				}
				float s = Mathf.Sign(d[a]);
				float t1 = (-s * half - o[a]) / d[a];
				if (t1 > near) {
					near = t1;
					n = Vector2.zero;
					n[a] = -s;
				}
				far = Mathf.Min(far, (s * half - o[a]) / d[a]);
			}
			if (near > far || far <= 0 || near > distance) return false;
			hit.collider = this;
			if (near < 0) {
				hit.point = origin;
				hit.normal = -dir;
			} else {
				hit.distance = near;
				hit.point = origin + dir * near;
				hit.normal = ((Vector2)toLocal.transpose.MultiplyVector(n)).normalized;
			}
			return true;
		}
	}

	/// <summary>What Box2D hands to OnCollision*2D.</summary>
	public partial class Collision2D
	{
		public ContactPoint2D[] contacts { get; private set; }

		// stand-in: the host scene or a test builds the message Box2D would send.
		public Collision2D(params ContactPoint2D[] contacts) { this.contacts = contacts; }
	}

	/// <summary>One contact: collider is the other object's collider, normal points from it toward this body.</summary>
	public partial struct ContactPoint2D
	{
		public Vector2 point { get; private set; }
		public Vector2 normal { get; private set; }
		public Collider2D collider { get; private set; }

		// stand-in: see Collision2D.
		public ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider) : this()
		{
			this.point = point;
			this.normal = normal;
			this.collider = collider;
		}
	}
}
