/*
 * At start, plays the clip at index as a loop without interpolation at half speed, on each
 * animation component that is assigned.
 */
using UnityEngine;
using ToomBoomToUnity;

public class ToonBoomTest2 : MonoBehaviour
{
	public ToonBoomAnimation anim;
	public int index;
	public TBSAnimation simpleAnim;


	void Start(){

		if(anim)
		      anim.playAmination(index,ToonBoomAnimation.Mode.LoopNoInterpolate).speed=0.5f;
		if(simpleAnim)
			simpleAnim.playAmination(index,ToonBoomAnimation.Mode.LoopNoInterpolate).speed=0.5f;

	}


}
