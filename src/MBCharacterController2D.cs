/*
 * Holds a 2D character's transform, rigidbody and animation references, and casts a ray from its
 * feet each physics step to set isOnGround. Awake fills in missing references, adding a
 * Rigidbody2D if none exists, and the tr and rb setters reject components from another GameObject.
 */
using UnityEngine;
using System;

public class MBCharacterController2D : MonoBehaviour, ITBAnimationOwner {
    #region Property
    [SerializeField] Transform _tr;
	[SerializeField] UnityEngine.Object _anim;

	State _state;
	[SerializeField]Rigidbody2D _rb;

	bool _onGround;
	Rigidbody2D groundrb;
    public Collider2D bodyCollider;

    public int walkAnimIndex;
    public int jumpAnimIndex;
    public int climbAnimIndex;
    public int idleAnimIndex;

    public Vector2 feetPos;
    public float feetRadius;
    public int walkableLayerMask;

    public enum State {
		Standing,Walking,Air,Climbing
	}

    public System.Action<State> stateWillChange;
    public State currentState {
        get {
            return _state;
        }
    }
    
    void Awake() {
        //default arg
        if (!tr) {
            tr = transform;
        }
        if (!rb) {
            var body = this.rigidbody2D;
            if (!body) {
                body = gameObject.AddComponent<Rigidbody2D>();
            }
            this.rb = body;
        }


        _state = State.Standing;
    }
    void FixedUpdate() {
        updateIsOnGround();
    }
    /// <summary>
    /// The ray starts at feetPos converted from local to world space and points along the local
    /// down. Its length is feetRadius scaled by localScale.x, so a scale of 2 and a radius of 0.3
    /// give 0.6. A hit on walkableLayerMask converts to true.
    /// </summary>
    void updateIsOnGround() {
        var radius = tr.localScale.x * feetRadius;
        var pos = (Vector2)tr.TransformPoint(feetPos);
        var dir = -tr.up;
        _onGround = Physics2D.Raycast(pos, dir, radius, walkableLayerMask);
    }
	
	#endregion
	#region Implement

	#region MBCharacterController2D.Property
    public Transform tr {
		get{
			return _tr;
		}
		set{
			if(!value || value.gameObject != this.gameObject){
				throw new Exception("The Transform instance is null or isn't attached to the same GameObject.");
			}
			_tr=value;
		}
	}
    /// <summary>
    /// _anim is stored as a UnityEngine.Object so it can be set in the inspector. The getter casts
    /// it and throws if it does not implement ITBAnimation, and the setter needs a value that is a
    /// UnityEngine.Object.
    /// </summary>
    public ITBAnimation anim {
		get{
			if(_anim==null)
				return null;
			return (ITBAnimation)_anim;
		}
		set {
			_anim=(UnityEngine.Object)value;
		}
	}
    public Rigidbody2D rb {
		get{
			return _rb;
		}
		set{
			if(!value || value.gameObject != this.gameObject){
				throw new Exception("The Rigidbody2D instance is null or isn't attached to the same GameObject.");
			}
			_rb=value;
		}
	}
    public bool isOnGround {
		get {
            return _onGround;
		}
	}
	#endregion
		#region MBCharacterController2D
	internal void move(Vector2 dir) {
    }
		#endregion
	#endregion
}
