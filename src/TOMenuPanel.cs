/*
 * Base for menu panels, where subclasses override the opening and closing hooks, which receive an
 * animation kind and time, and Active shows or hides the panel's GameObject.
 */
using UnityEngine;

public abstract class TOMenuPanel : MonoBehaviour{

	public enum Anim{
		None,
		Custom,
		BlackFade,
		Fade
	}

	public struct AnimArgs{
		public Anim anim;
		public float time;
	}
	

	public virtual void opening(AnimArgs args){}
	public virtual void closing (AnimArgs args){}
	
	/// <summary>
	/// The time is always set to 0.3, whichever animation is given.
	/// </summary>
	public static AnimArgs newAnimArgs(Anim anim)
		{ return new AnimArgs{ anim = anim, time = 0.3f }; }

	public bool Active{ get{ return gameObject.activeSelf; } set{ gameObject.SetActive(value); } }

	public UIWidget widget;
	/// <summary>
	/// NonSerialized, so Unity never saves this field and it must be assigned at runtime.
	/// </summary>
	[System.NonSerialized] public TOMenuManager manager;

}
