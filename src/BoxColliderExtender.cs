/*
 * Stretches a box collider along its rigidbody's motion each physics step. construct adds the
 * component and records the box's starting size and center, and FixedUpdate either stretches the
 * box from those values or restores them.
 */
using UnityEngine;

public class BoxColliderExtender : MonoBehaviour {
	Rigidbody rb;	
	BoxCollider bc;
	float oneOverScl;
	Vector3 startSize;
	Vector3 colliderOffset;
	
	public static BoxColliderExtender construct(Rigidbody rb,BoxCollider bc,float scl) {
		BoxColliderExtender ext = bc.gameObject.AddComponent<BoxColliderExtender>();
		ext.bc = bc;
		ext.rb = rb;
		ext.oneOverScl = 1/scl;
		ext.startSize = bc.size;
		ext.colliderOffset = ext.bc.center;
		return ext;
	}
	void FixedUpdate() {
		var vel = rb.velocity * oneOverScl;
		var diffsize = new Vector3(Mathf.Abs(vel.x),Mathf.Abs(vel.y),Mathf.Abs(vel.z));
		diffsize *= Time.deltaTime;
		var collider = bc;
		// Only x and y travel are tested. For example, startSize.x 1, vel.x 40 and a 0.02 step
		// give 0.8, which is more than 0.5, so size.x becomes 1.8 and the center shifts by 0.4.
		if(diffsize.x>startSize.x*0.5f || diffsize.y>startSize.y*0.5f){
			collider.size = startSize+diffsize;
			collider.center = vel*Time.deltaTime/2+colliderOffset;
		}
		else {
			collider.size = startSize;
			collider.center=colliderOffset;
		}
	}
}
