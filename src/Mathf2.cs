/*
 * Helpers for fixed-angle ballistic launch velocity, segment intersection with lines and
 * rectangles, angle wrapping, snapping, random sampling and clamped stepping.
 */
using UnityEngine;

public static class Mathf2
{
	/*
		for projectile presented in parametric equation
			x(t) = a*t
			z(t) = b*t
			y(t) = c*t - g*t*t / 2

		and a given target point (x, y, z),
		this function returns the initial velocity (a, c, b)
		and gives its magnitude and the flight time t (by reference)
	*/
	public static Vector3 projectilePower(Vector3 target, float angle, float g, out float magnitude, out float time)
	{
		// angle is in radians, as Mathf.Sin and Mathf.Cos take.
		float sinAng = Mathf.Sin(angle);
		float cosAng = Mathf.Cos(angle);
		return projectilePower(target, sinAng, cosAng, g, out magnitude, out time);
	}

	public static Vector3 projectilePower(Vector3 target, float sinAng, float cosAng, float g, out float magnitude, out float time)
	{
		float distToTargetSquared = target.x * target.x +target.z * target.z;
		float distToTarget = Mathf.Sqrt(distToTargetSquared);
		float height = target.y;
		float tangAng = sinAng / cosAng;

		// Solves height = tan·d + g·d²/(2v²) for the horizontal speed v, so a downward g is
		// negative. A target at or above the launch line makes this non-positive, so the square
		// root is not finite. Zero horizontal distance divides by zero below.
		float velocitySquared = (distToTargetSquared * 0.5f * g / (height - tangAng * distToTarget));
		float velocity = Mathf.Sqrt(velocitySquared);
		magnitude = velocity / cosAng;
		time = distToTarget / velocity;
		// Example: target (10,0,0), 45 degrees, g -10 gives velocitySquared 50, velocity 7.07, magnitude
		// 10, time 1.41, result (7.07, 7.07, 0).
		return new Vector3(target.x * velocity / distToTarget, velocity * tangAng, target.z * velocity / distToTarget);
	}

	public static bool LineIntersectsRect(Vector2 p1, Vector2 p2, Rect r, out Vector2 intpoint){
		float t, s;
		// True when segment p1→p2 crosses any of the four edges.
		bool ret = LineIntersectsLine ( p1, p2, new Vector2(r.x,r.y), new Vector2(r.x+r.width,r.y), out t, out s) ||
			LineIntersectsLine ( p1, p2, new Vector2(r.x+r.width,r.y), new Vector2(r.x+r.width,r.y+r.height), out t, out s) ||
				LineIntersectsLine ( p1, p2, new Vector2(r.x+r.width,r.y+r.height), new Vector2(r.x,r.y+r.height), out t, out s) ||
				LineIntersectsLine ( p1, p2, new Vector2(r.x, r.y+r.height), new Vector2(r.x,r.y), out t, out s);


		// Edges are retried in a fixed order: x = right, y = r.y, y = top, then x = r.x. The first
		// hit sets intpoint, so a segment crossing two edges reports the earlier one in that
		// order.
		if (LineIntersectsLine ( p1, p2, new Vector2(r.x+r.width,r.y), new Vector2(r.x+r.width,r.y+r.height), out t, out s)){
			intpoint = p1 * (1 - t) + p2 * t;
			return ret;
		}
			

		if (LineIntersectsLine ( p1, p2, new Vector2(r.x, r.y), new Vector2(r.x+r.width,r.y), out t, out s)){
			intpoint = p1 * (1 - t) + p2 * t;
			return ret;
		}

		if (LineIntersectsLine ( p1, p2, new Vector2(r.x+r.width,r.y+r.height), new Vector2(r.x,r.y+r.height), out t, out s)){
			intpoint = p1 * (1 - t) + p2 * t;
			return ret;
		}

		if (LineIntersectsLine ( p1, p2, new Vector2(r.x, r.y+r.height), new Vector2(r.x,r.y), out t, out s)){
			intpoint = p1 * (1 - t) + p2 * t;
			return ret;
		}
		
		// Reached only when no edge is hit; t is what the last call left, so intpoint is not a
		// crossing.
		intpoint = p1 * (1 - t) + p2 * t;
		return ret;
	}

	/// <summary>
	/// r is the parameter along the first segment and s along the second. Parallel or collinear
	/// segments return false with both set to 0. For (0,0)-(2,0) against (1,-1)-(1,1), r = s = 0.5.
	/// </summary>
	public static bool LineIntersectsLine(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2, out float r, out float s)
	{
		float denominator = ((l2p2.x - l2p1.x) * (l1p1.y - l1p2.y) - (l1p1.x - l1p2.x) * (l2p2.y - l2p1.y));
		
		r = 0;
		s = 0;
		if (denominator == 0){
			return false;
		}
		r = ((l1p1.y - l2p1.y) * (l2p2.x - l2p1.x) - (l1p1.x - l2p1.x) * (l2p2.y - l2p1.y)) / denominator;
		s = ((l1p1.y - l2p1.y) * (l1p2.x - l1p1.x) - (l1p1.x - l2p1.x) * (l1p2.y - l1p1.y)) / denominator;
		
		return (s >=0 && s <= 1 && r >= 0 && r <= 1);
	}
	
	public static float Distance(Vector2 p1, Vector2 p2)
	{
		return (p1 - p2).magnitude;
	}
	
	/// <summary>
	/// Maps to (-π, π]: 3π/2 becomes -π/2. normalizeDegree maps 270 to -90 and keeps 180.
	/// </summary>
	public static float normalizeRad(float rad)
	{
		float res = Mathf.Repeat(rad, Mathf.PI * 2);
		if (res > Mathf.PI){
			res -= Mathf.PI * 2;
		}
		return res;
	}
	
	public static float normalizeDegree(float deg)
	{
		float res = Mathf.Repeat(deg, 360);
		if (res > 180){
			res -= 360;
		}
		return res;
	}
	
	/// <summary>
	/// Goes the short way: a = 0.1 and b = 2π - 0.1 give diff -0.2. The result is not wrapped.
	/// </summary>
	public static float LerpRad(float a, float b, float t)
	{
		float diff = normalizeRad(b - a);
		return a + diff * Mathf.Clamp01(t);
	}
	
	public static Vector3 snap(Vector3 v, float snapValue)
	{
		return new Vector3(snap(v.x,snapValue), snap(v.y,snapValue), snap(v.z,snapValue));
	}
	
	public static Vector2 snap(Vector2 v, float snapValue)
	{
		return new Vector2(snap(v.x,snapValue), snap(v.y,snapValue));
	}
	
	/// <summary>
	/// snap(7, 5) is round(1.4) × 5 = 5. Mathf.Round sends exact halves to the even integer.
	/// </summary>
	public static float snap(float f, float snapValue)
	{
		return Mathf.Round (f/snapValue) * snapValue;
	}
	
	/// <summary>
	/// For p in (0, 1), the result is non-negative and P(result ≥ k) = (1 - p)^k.
	/// </summary>
	public static float geometricRandomValue( float p )
	{
		return Mathf.Log(1 - UnityEngine.Random.value, 1-p);
	}

	/// <summary>
	/// Steps by at most amount without overshoot: from 2 to 5 by 2 gives 4, then 5.
	/// </summary>
	public static float moveBy(float from, float to, float amount){
		float dif = to - from;
		if (dif < 0){
			return Mathf.Max(to, from - amount);
		} else {
			return Mathf.Min(to, from + amount);
		}
	}
	public static Vector2 moveByV2(Vector2 from, Vector2 to, Vector2 amount){
		return new Vector2(moveBy(from.x, to.x, amount.x), moveBy(from.y, to.y, amount.y));
	}
}
