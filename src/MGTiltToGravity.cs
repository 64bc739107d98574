/*
 * Pushes a 2D body sideways from device tilt, with the A and D keys as a fallback, and offers a
 * static helper that pushes along a ground surface. Both paths skip the push when the body already
 * moves faster than maxVel in the push direction. Both mirror forceOffset for leftward pushes and
 * scale force by mass, so maxForce acts as an acceleration.
 */
using UnityEngine;

public class MGTiltToGravity : MonoBehaviour
{
	public static MGTiltToGravity construct(Rigidbody2D rb, float maxTilt, float maxForce)
	{
		return construct(rb, maxTilt, maxForce, 0f);
	}
	
	public static MGTiltToGravity construct(Rigidbody2D rb, float maxTilt, float maxForce, float maxVel)
	{
		return construct(rb, maxTilt, maxForce, maxVel, Vector2.zero);
	}
	
	public static MGTiltToGravity construct(Rigidbody2D rb, float maxTilt, float maxForce, float maxVel, Vector2 forceOffset)
	{
		var tiltToGravity = rb.gameObject.AddComponent<MGTiltToGravity>();
		tiltToGravity.forceOffset = forceOffset;
		tiltToGravity.maxVel = maxVel;
		// Stored as a sine so it can be compared with a normalized acceleration x; 30 degrees
		// gives 0.5.
		tiltToGravity.maxTilt = Mathf.Sin(maxTilt*Mathf.Deg2Rad);
		tiltToGravity.maxForce = maxForce;
		tiltToGravity.rb = rb;
		
		return tiltToGravity;
	}
	
	float maxTilt;
	public float maxForce;
	Rigidbody2D rb;
	public float maxVel;
	public Vector2 forceOffset;
	
	void Update()
	{
		var acc = Input.acceleration;
		acc = acc.normalized;
		
		float dir = Mathf.Clamp(acc.x, -maxTilt, maxTilt);
		// Maps dir to -1..1: with maxTilt 0.5, an acc.x of 0.4 gives 0.8, and anything under 0.5
		// is then zeroed as a dead zone.
		dir /= maxTilt;
		
		if(Mathf.Abs(dir) < 0.5f)
		{
			dir = 0f;
		}
		
		if(Mathf.Abs(dir) < 0.01f)
		{
			if(Input.GetKey(KeyCode.D))
			{
				dir = 1;
			}
			else if(Input.GetKey(KeyCode.A))
			{
				dir = -1;
			}
		}
		
		float curVel = rb.velocity.x;
		if(curVel > maxVel)
		{
			if(dir > 0)
			{
				return;
			}
		}
		else if(curVel < -maxVel)
		{
			if(dir < 0)
			{
				return;
			}
		}
		
		Vector2 offset = forceOffset;
		if(dir < 0)
		{
			offset.x = -offset.x;
		}
		
		rb.AddForceAtPosition(new Vector2(maxForce * dir, 0f) * rb.mass, rb.position + offset);
	}

	public void addForceToTarget(float dir, Vector2 groundNormal, Rigidbody2D ground = null)
	{
		AddForceToTarget(this.rb, this.maxVel, this.forceOffset, this.maxForce, dir, groundNormal, ground);
	}
	
	public static void AddForceToTarget(Rigidbody2D rb, float maxVel, Vector2 forceOffset, float maxForce, float dir, Vector2 groundNormal, Rigidbody2D ground = null)
	{
		float groundVel = 0f;
		if(ground)
		{
			groundVel = ground.velocity.x;
		}
		
		float curVel = rb.velocity.x;
		// Speed limits are relative to the ground body's x velocity, so a moving platform shifts
		// the allowed range.
		if(curVel > maxVel + groundVel)
		{
			if(dir > 0)
			{
				return;
			}
		}
		else if(curVel < -maxVel + groundVel)
		{
			if(dir < 0)
			{
				return;
			}
		}
		
		Vector2 offset = forceOffset;
		if(dir < 0)
		{
			offset.x = -offset.x;
		}

		offset = rb.position + offset;

		// (normal.y, -normal.x) is the surface tangent: flat ground (0,1) gives (1,0), so a
		// positive dir pushes right. The ground receives the opposite force at the same point.
		Vector2 force = maxForce * dir * new Vector2(groundNormal.y, -groundNormal.x) * rb.mass;
		rb.AddForceAtPosition(force, offset);

		if (ground)
		{
			ground.AddForceAtPosition(-force, offset);
		}
	}
}
