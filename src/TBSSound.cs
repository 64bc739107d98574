using System;

using UnityEngine;

using static ToonBoomSound;

public class TBSSound : MonoBehaviour
{
	public TBSAnimation anim;
	public AudioSource audioSource;
	public MGSData soundData;
	public SoundInfo[] infos;

	static SoundInfo soundInfoToSearch = new SoundInfo();
	Action<int> playSound;

	/// <summary>
	/// infos must be sorted by id; the search walks back to the first entry with the id.
	/// </summary>
	void Start()
	{
		anim.onAnimEvent += playSound = (int id) => {
			soundInfoToSearch.id = id;
			int index = Array.BinarySearch(infos, soundInfoToSearch);
			if (index>=0) 
			{
				while(index>0)
				{
					if (infos[index-1].id==infos[index].id) 
					{
						index--;
					}
					else 
					{
						break;
					}
				}
				SoundInfo result = infos[index];
				if (result.randomRange>0)
				{
					// randomRange picks uniformly among that entry and the next randomRange
					// entries.
					result = infos[UnityEngine.Random.Range(index, index+result.randomRange+1)];
				}
				//pick random clip or the first one if ye ain't lucky
				soundData.setClip(audioSource, result.soundId);
				audioSource.Play();
			}
		};
	}

	void OnDestroy()
	{
		// The animation may outlive this component; its event must not keep calling it.
		if (anim != null) anim.onAnimEvent -= playSound;
	}

	public void sortInfos()
	{
		Array.Sort(infos);
	}
}
