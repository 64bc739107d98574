/*
 * Plays a sound when the animation raises an event whose id appears in infos. The lookup is a
 * BinarySearch on id, so infos must be sorted, for example with sortInfos.
 */
using UnityEngine;
using System;

public class ToonBoomSound : MonoBehaviour
{
	public ToonBoomAnimation anim;
	public AudioSource audioSource;
	public MGSData soundData;
	public SoundInfo[] infos;
	/// <summary>
	/// A single search key shared by all instances; each event overwrites its id before searching.
	/// </summary>
	static SoundInfo soundInfoToSearch=new SoundInfo();
	Action<int> playSound;

	[Serializable]
	public class SoundInfo : IComparable<SoundInfo>
	{
		public int id;
		public int soundId;
		public int randomRange;
		public int CompareTo(SoundInfo other){
			return this.id-other.id;
		}
	}

	void Start(){
		// The handler is kept in playSound so that OnDestroy can remove the same delegate.
		anim.onAnimEvent += playSound = delegate(int id) {
			soundInfoToSearch.id=id;
			int index= Array.BinarySearch(this.infos,soundInfoToSearch);
			if(index>=0){
				soundData.setClip(audioSource,infos[index].soundId );
				audioSource.Play();
			}
		};

	}
	void OnDestroy(){
		// The animation may outlive this component; its event must not keep calling it.
		if(anim!=null)anim.onAnimEvent -= playSound;
	}
	public void sortInfos(){
		Array.Sort(infos);
	}

}
