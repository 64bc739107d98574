/*
 * Exposes a serialized TBSAnimation and a transform through the ITBAnimationOwner members anim and
 * tr.
 */
using UnityEngine;


public class TBSAnimationOwner : MonoBehaviour, ITBAnimationOwner 
{
	[SerializeField] public TBSAnimation animObject;

	[SerializeField] public Transform _tr;

	public Transform tr {
		get {
			return _tr;
		}
		set {
			_tr = value;
		}
	}

	public ITBAnimation anim {
		get {
			return animObject;
		}
	}

		
}
