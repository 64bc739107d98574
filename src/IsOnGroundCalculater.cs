/*
 * Decides each physics step whether a body stands on ground, using the contacts it is fed.
 * onCollisionStay2D and onCollisionStay OR flags into a pending state and sum the ground normals
 * and points. fixedUpdate, called once per step, promotes the pending state, averages the sums and
 * resets them. OnGround combines the previous and pending states unless a ban from banGround is
 * running. storeCollisions can keep the ground contacts in two lists that are swapped each step.
 */
using UnityEngine;
using System.Collections.Generic;

      public class IsOnGroundCalculater {
    public float OnGroundLimit = 0.7f;
    /// <summary>
    /// The values act as bit flags. OnGround 7 contains every other bit, so once a ground contact
    /// is ORed in, the result stays OnGround; air and bottom contacts combine to BottomOnAir 3.
    /// </summary>
    public enum State {
        OnGround = 7,
        OnAir = 1,
        BottomOnAir = 3,
        GroundBan = 2,
    }
    Vector2 cumNormal;
    int normalCount;
    Vector2 normal;
    Vector2 touchPos;
    Vector2 cumTouchPos;
    State _onGround=State.OnAir;
    State _onGroundSwitch = State.OnAir;
    /// <summary>
    /// Seconds of ground ban left; fixedUpdate counts it down and it may go negative.
    /// </summary>
    float banTime;
    /// <summary>
    /// Holds a contact from either physics system; the properties read the 3D collider when it is
    /// set and otherwise fall back to the 2D one.
    /// </summary>
    public struct CollisionInfo {
        public Collider2D collider2D;
        public Collider collider;
        public Vector2 point;
        public Vector2 normal;
        public Component colliderComponent {
            get {
                if (collider)
                    return collider;
                return collider2D;
            }
        }
        public bool hasAttachedRigidbody {
            get {
                if (collider)
                    return collider.attachedRigidbody;
                return collider2D.attachedRigidbody;
            }
        }
        public bool IsAttachedRigidbodyKinematic {
            get {
                if (collider)
                    return !collider.attachedRigidbody || collider.attachedRigidbody.isKinematic;
                return !collider2D.attachedRigidbody || collider2D.attachedRigidbody.isKinematic;
            }
        }
    }
    /// <summary>
    /// collisions holds the finished step's ground contacts while midCollisions gathers the current
    /// step's; both are null when storing is off.
    /// </summary>
    List<CollisionInfo> collisions;
    List<CollisionInfo> midCollisions;
    public List<CollisionInfo> Collisions {
        get {
            return collisions;
        }
    }
    /// <summary>
    /// Because both fields are checked, a ground contact seen in either the last completed step or
    /// the pending one counts.
    /// </summary>
    public State OnGround {
        get {
            if (banTime > 0)
                return State.GroundBan;
            return (_onGround | _onGroundSwitch);
        }
    }
    public void fixedUpdate() {
        banTime -= Time.deltaTime;
        _onGround = _onGroundSwitch;
        _onGroundSwitch = State.OnAir;
        // With no ground contacts the normal resets to straight up, but touchPos keeps its old
        // value.
        if (normalCount == 0) {
            normal = new Vector2(0, 1);
        }
        else {
            normal = cumNormal / normalCount;
            touchPos = cumTouchPos / normalCount;
        }
        cumTouchPos = new Vector2(0, 0);
        normalCount = 0;
        cumNormal = new Vector2(0, 0);
        // Swapping reuses both lists: the gathered contacts become Collisions, and the old list is
        // cleared for the next step.
        if (storeCollisions) {
            var ln = collisions;
            collisions = midCollisions;
            midCollisions = ln;
            midCollisions.Clear();
        }

    }
    public Vector2 Normal {
        get {
            return normal;
        }
    }
    /// <summary>
    /// Only lengthens a ban: with 0.5 seconds left, banGround(0.2) changes nothing.
    /// </summary>
    public void banGround(float time) {
        if (banTime < time)
            banTime = time;

    }
    public bool storeCollisions {
        get {
            return collisions!=null;
        }
        set {
            if (storeCollisions != value) {
                if (value) {
                    collisions = new List<CollisionInfo>();
                    midCollisions = new List<CollisionInfo>();
                }
                else {
                    collisions = null;
                    midCollisions = null;
                }
            }
        }
    }
    public void onCollisionStay2D(Collision2D collision,Vector2 up) {
        foreach (ContactPoint2D cp in collision.contacts) {
            // A contact is ground only if its normal reaches OnGroundLimit both in world y and
            // along up, which is about 46 degrees of tilt at 0.7; any other contact adds
            // BottomOnAir.
            if (OnGroundLimit <= cp.normal.y && OnGroundLimit <= Vector2.Dot(cp.normal, up)) {
                _onGroundSwitch |= State.OnGround;
                cumNormal += cp.normal;
                normalCount++;
                cumTouchPos += cp.point;
                if (storeCollisions) {
                    CollisionInfo info;
                    info = new CollisionInfo();
                    info.collider2D = cp.collider;
                    info.normal = cp.normal;
                    info.point = cp.point;
                    midCollisions.Add(info);
                }
            }
            else {
                _onGroundSwitch |= State.BottomOnAir;
            }
        }
    }
    internal void onCollisionStay(Collision collision, Vector3 up) {
        foreach (ContactPoint cp in collision.contacts) {
            // The 3D normal and up are converted to Vector2, which drops z before the same test.
            if (OnGroundLimit <= cp.normal.y && OnGroundLimit <= Vector2.Dot(cp.normal, up)) {
                _onGroundSwitch |= State.OnGround;
                cumNormal += (Vector2)cp.normal;
                normalCount++;
                cumTouchPos += (Vector2)cp.point;
                if (storeCollisions) {
                    CollisionInfo info;
                    info = new CollisionInfo();
                    info.collider = cp.otherCollider;
                    info.normal = (Vector2)cp.normal;
                    info.point = (Vector2)cp.point;
                    midCollisions.Add(info);
                }
            }
            else {
                _onGroundSwitch |= State.BottomOnAir;
            }
        }
    }
    public Vector2 TouchPos {
        get {
            return touchPos;
        }
    }
}
