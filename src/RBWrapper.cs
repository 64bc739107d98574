/*
 * Wraps a 3D Rigidbody and passes each call and property straight through; the vector AddForce
 * splits into components for the float overload. The implicit conversion builds a new wrapper on
 * each use, so a Rigidbody can be passed wherever an RBWrapper is expected.
 */
using UnityEngine;

public class RBWrapper
{
	private Rigidbody rb;

	public RBWrapper(Rigidbody rb)
	{
		this.rb = rb;
	}

	public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
	{
		AddForce(force.x, force.y, force.z, mode);
	}

	public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
	{
		rb.AddForce(x, y, z, mode);
	}

	public Vector3 velocity
	{
		get
		{
			return rb.velocity;
		}
		set
		{
			rb.velocity = value;
		}
	}

	public float mass
	{
		get
		{
			return rb.mass;
		}
		set
		{
			rb.mass = value;
		}
	}

	public bool isKinematic
	{
		get
		{
			return rb.isKinematic;
		}
		set
		{
			rb.isKinematic = value;
		}
	}

	public Vector3 angularVelocity
	{
		get
		{
			return rb.angularVelocity;
		}
		set
		{
			rb.angularVelocity = value;
		}
	}

	public RigidbodyConstraints constraints
	{
		get
		{
			return rb.constraints;
		}

		set
		{
			rb.constraints = value;
		}
	}

	public Rigidbody getRB()
	{
		return rb;
	}

	public static implicit operator RBWrapper(Rigidbody rb)
	{
		return new RBWrapper(rb);
	}
}
