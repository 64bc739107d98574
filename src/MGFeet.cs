/*
 * Keeps a 2D body on the ground by casting a ray down from its feet in fixedUpdate, which must be
 * called each physics step. A ground hit tilts the body's up toward the ground normal and pulls
 * the body back when it drifts slowly away. OnCollisionStay2D sets a short ground grace time and
 * marks wall sides in touchedWalls, which fixedUpdate later clears.
 */
using UnityEngine;
public class MGFeet : MonoBehaviour {
    public float maxVelocity;
	public Vector2 feetPosition;
	public float checkDistance;
	public Rigidbody2D rb;
	public Transform tr;
	public float minGroundNormalY;
	public Vector2 groundNormal;
	public bool onGround;
	float groundTime;
	[System.NonSerialized]public TouchedWalls touchedWalls;
	Vector2 up= new Vector2(0,1);
	public Rigidbody2D groundBody;
	public Collider2D col;
	public int layerMask = int.MaxValue;
	public enum TouchedWalls{
		None = 0,Right=1,Left=2,
	}
	public void fixedUpdate(){
		groundTime-=Time.deltaTime;
		var pos = (Vector2)tr.TransformPoint(feetPosition);
		var dir = (Vector2)tr.up;
		var raycast = Physics2D.Raycast(pos,-dir,checkDistance,layerMask);
		groundNormal = new Vector2(0,1);
		onGround=false;
		if(raycast) {
			if(!raycast.collider.isTrigger) {
				if(minGroundNormalY < raycast.normal.y) {
					
					var diff = rb.velocity;
						var groundrb = raycast.rigidbody;
				    	if(groundrb) diff-=groundrb.velocity;
					// Speed away from the ground along its normal, measured relative to a moving
					// ground body.
					var velmag = Vector2.Dot(diff,raycast.normal);
					if(velmag<maxVelocity) {
						if(velmag>0) {
								var diffPos = raycast.point-pos;
							// The outward speed is cancelled only when the hit lies more than 20%
							// of checkDistance below the foot. For example, velmag 2 and mass 3
							// give an impulse of 6 along the negative normal.
							if(-diffPos.y>checkDistance*0.2f) {
								rb.AddForce(velmag*-raycast.normal*rb.mass,ForceMode2D.Impulse);
							}
						}
						groundBody = groundrb;
						// Moves up 10% of the way toward the normal each step, so the body tilts
						// gradually.
						dir += (raycast.normal-dir)*0.1f;
						tr.up = dir;		
						groundNormal = raycast.normal;
						onGround = true;
					}
				}
			}
		}
		if(groundTime>0) {
			onGround=true;
		}
		touchedWalls = TouchedWalls.None;
	}
	void OnCollisionStay2D(Collision2D col) {
		var cps = col.contacts;
		var pos = rb.position;
		var up = (Vector2)tr.up;
		for(int i=0;i<cps.Length;i++) {
			var cp = cps[i];
			var normal = correctNormal(cp);
			if(normal.y>minGroundNormalY) {
				// Keeps onGround true through 0.03 seconds of countdown after a ground contact.
				groundTime = 0.03f;
			} else if(Vector2.Dot(up,normal) < minGroundNormalY) {
				var diff = pos - cp.point;
				var cpRigidBody = cp.collider.attachedRigidbody;
                if (!cpRigidBody || cpRigidBody.isKinematic || cpRigidBody.gameObject.layer == 6) {
                        if (diff.x > 0) {
                            touchedWalls |= TouchedWalls.Left;
                        } else {
                            touchedWalls |= TouchedWalls.Right;
                        }
				}
			}
		}
	}
	/// <summary>
	/// Flips a downward normal whose contact lies more than 0.25 below the body, so the contact
	/// counts as ground.
	/// </summary>
	Vector2 correctNormal(ContactPoint2D cp) {
		if(cp.normal.y<0){
			if(cp.point.y<rb.position.y-0.25f) {
				return -cp.normal;
			}
		}
		return cp.normal;
	}
}
