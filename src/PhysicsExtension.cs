/*
 * Extension methods that turn a 2D body back toward an angle. addCorrectAngleTorque scales torque
 * with the error inside 70 degrees; an error of -35 degrees gives half the torque. correctAngle
 * rotates toward zero by at most amountRad and snaps to zero when closer. Both return the
 * normalized error.
 */
using UnityEngine;

public static class PhysicsExtension
{
	public static float addCorrectAngleTorque(this Rigidbody2D rb, float torque, float targetRad = 0)
	{
		var angle = rb.rotation;
		var rad = angle*Mathf.Deg2Rad;
		
		rad -= targetRad;
		rad = Mathf2.normalizeRad(rad);
		
		float threshold = 70f*Mathf.Deg2Rad;
		
		float fixedTorque = torque;
		
		if(rad < 0)
		{
			if(rad > -threshold)
			{
				fixedTorque *= rad/-threshold;
			}
		}
		else
		{
			if(rad < threshold)
			{
				fixedTorque *= rad/-threshold;
			}
			else
			{
				fixedTorque = -fixedTorque;
			}
		}
		
		rb.AddTorque(fixedTorque);
		
		return rad;
	}
	
	public static float correctAngle(this Rigidbody2D rb, float amountRad)
	{
		var angle = rb.rotation;
		var rad = angle*Mathf.Deg2Rad;
		rad = Mathf2.normalizeRad(rad);

		float threshold = amountRad;
		
		float fixedAmount = amountRad;
		
		if(rad < 0)
		{
			if(rad > -threshold)
			{
				fixedAmount = -rad;
			}
		}
		else
		{
			if(rad < threshold)
			{
				fixedAmount = -rad;
			}
			else
			{
				fixedAmount = -fixedAmount;
			}
		}

		rb.rotation += fixedAmount*Mathf.Rad2Deg;
		
		return rad;
	}
}
