// Stand-in for Unity's 3D rigid body (PhysX): a body holds what is set, and each fixed step (Player.PhysicsStep)
// integrates its velocity from forces and gravity and moves it unless it is kinematic. Nothing collides; Collision
// and ContactPoint are the data OnCollision* messages carry.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1 }

	/// <summary>Held, not enforced.</summary>
	public enum RigidbodyConstraints { None = 0 }

	public partial class Rigidbody : Component
	{
		private static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public bool isKinematic;
		public bool useGravity = true;
		public RigidbodyConstraints constraints;
		[NonSerialized] private Vector3 force;

		static Rigidbody() { Player.PhysicsStep += step; }

		/// <summary>An impulse changes the velocity at once; a force acts over the next fixed step.</summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Impulse) velocity += force / mass; else this.force += force;
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

		private static void step(float dt)
		{
			foreach (GameObject g in GameObject.sceneObjects()) {
				if (!g.activeInHierarchy) continue;
				foreach (Rigidbody rb in g.GetComponents<Rigidbody>()) {
					if (!rb.isKinematic) {
						rb.velocity += ((rb.useGravity ? gravity : Vector3.zero) + rb.force / rb.mass) * dt;
						rb.transform.position += rb.velocity * dt;
					}
					rb.force = Vector3.zero;
				}
			}
		}
	}

	public partial class Collider
	{
		/// <summary>The body on this object or the nearest parent.</summary>
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
	}

	public partial class Collision
	{
		public ContactPoint[] contacts { get; private set; }
	}

	public partial struct ContactPoint
	{
		public Vector3 point { get; private set; }
		public Vector3 normal { get; private set; }
		public Collider otherCollider { get; private set; }
	}
}
