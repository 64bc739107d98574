// Stand-in for Unity's 2D physics (Box2D): bodies hold what is set, and each fixed step (Player.PhysicsStep)
// integrates velocity from forces, gravity and drag and moves the simulated, non-kinematic bodies; MovePosition
// moves a body at the next step (a dynamic one gets the velocity that takes it there). Joints and colliders
// (Joints2D.cs, Colliders2D.cs) are data, except that a slider motor drives its body along the slider. Physics2D
// keeps the gravity and the layer collision matrix. Trigger and collision messages are sent by the host scene or a
// test.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float mass = 1f;
		public float drag;
		public bool isKinematic;
		public bool simulated = true;
		/// <summary>Unity 4's name for freezing the rotation (this stand-in turns no body on its own).</summary>
		public bool fixedAngle;
		[NonSerialized] private Vector2 force;
		[NonSerialized] private Vector2 moveTarget;
		[NonSerialized] private bool moving;
		[NonSerialized] private Vector2 stepStart;

		static Rigidbody2D() { Physics2D.hook(); }

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		/// <summary>Degrees about z.</summary>
		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set { transform.rotation = Quaternion.Euler(0, 0, value); }
		}

		/// <summary>The force added since the last fixed step.</summary>
		public Vector2 totalForce { get { return force; } }

		public void AddForce(Vector2 force) { this.force += force; }

		public void MovePosition(Vector2 position)
		{
			moveTarget = position;
			moving = true;
		}

		internal bool dynamic { get { return !isKinematic; } }

		internal void integrateVelocity(float dt)
		{
			stepStart = position;
			if (moving && dynamic) velocity = (moveTarget - stepStart) / dt;
			else if (dynamic) {
				velocity += (Physics2D.gravity + force / mass) * dt;
				velocity *= 1f / (1f + dt * drag);
			}
			force = Vector2.zero;
		}

		internal void move(float dt)
		{
			if (moving) position = moveTarget;
			else if (dynamic) position = stepStart + velocity * dt;
			moving = false;
		}

		internal void skipStep()
		{
			force = Vector2.zero;
			moving = false;
		}
	}

	public static partial class Physics2D
	{
		private static readonly Vector2 defaultGravity = new Vector2(0, -9.81f);
		private static readonly uint[] ignoredLayers = new uint[32];

		public static Vector2 gravity = defaultGravity;

		static Physics2D()
		{
			Player.PhysicsStep += step;
			Player.ResetHooks += reset;
		}

		/// <summary>Touching the class subscribes it to the fixed step (a body's type does so).</summary>
		internal static void hook() { }

		private static void reset()
		{
			gravity = defaultGravity;
			Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			setBit(layer1, layer2, ignore);
			setBit(layer2, layer1, ignore);
		}

		private static void setBit(int row, int column, bool value)
		{
			if (value) ignoredLayers[row] |= 1u << column; else ignoredLayers[row] &= ~(1u << column);
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return (ignoredLayers[layer1] & (1u << layer2)) != 0;
		}

		/// <summary>One fixed step: velocities from forces and gravity, then slider motors, then positions. Parents
		/// are moved before their children, and each body goes to where its own motion takes it.</summary>
		private static void step(float dt)
		{
			List<Rigidbody2D> bodies = new List<Rigidbody2D>();
			foreach (GameObject g in GameObject.sceneObjects()) {
				if (!g.activeInHierarchy) continue;
				foreach (Rigidbody2D rb in g.GetComponents<Rigidbody2D>()) {
					if (rb.simulated) bodies.Add(rb); else rb.skipStep();
				}
			}
			foreach (Rigidbody2D rb in bodies) rb.integrateVelocity(dt);
			foreach (Rigidbody2D rb in bodies) {
				foreach (SliderJoint2D j in rb.GetComponents<SliderJoint2D>()) j.driveMotor(rb, dt);
			}
			foreach (Rigidbody2D rb in bodies) rb.move(dt);
		}
	}
}
