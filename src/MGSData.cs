using UnityEngine;

/// <summary>
/// The sound clips of a character or object, addressed by sound id.
/// </summary>
public class MGSData : ScriptableObject
{
	public AudioClip[] clips;

	/// <summary>
	/// Puts clip soundId on the source; the caller plays it.
	/// </summary>
	public void setClip(AudioSource src, int soundId){
		src.clip=clips[soundId];
	}
}
