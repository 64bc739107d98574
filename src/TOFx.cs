/*
 * Plays its AudioSource on each play call, but only while TOSound's effects toggle is on.
 */
using UnityEngine;

public class TOFx : MonoBehaviour
{
    public AudioSource Audio;
    public void play()
    {
        if (TOSound.FxEnabled)
            Audio.Play();
    }
}
