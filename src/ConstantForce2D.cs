/*
 * Pushes this object's 2D rigidbody by a fixed force each physics step, fetching the body lazily.
 */
using UnityEngine;

public class ConstantForce2D : MonoBehaviour {
    Rigidbody2D rb;
    public Vector3 force;
    void FixedUpdate() {
        if(rb == null) {
            rb = this.rigidbody2D;
        }
        if(rb) {
            rb.AddForce(force);

        }
    }
}
