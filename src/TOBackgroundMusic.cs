/*
 * Holds one shared controller that, for a chosen background group, swaps the platform's background
 * texture, the music clip and the board's sprite frame, and saves the chosen index in PlayerPrefs.
 * Start registers the instance as Shared and restores the saved index. The global sound toggle
 * then starts or stops the clip.
 */
using UnityEngine;

public class TOBackgroundMusic : MonoBehaviour
{
    public const string BACKGROUND_INDEX = "to_background_index";
    public AudioSource Audio;
    public BackgroundGroup[] groups;
    /// <summary>
    /// Set only in Start, so Shared stays null until this component's Start has run.
    /// </summary>
    private static TOBackgroundMusic _shared;


    public TOPlatform platform;
    public static TOBackgroundMusic Shared
    {
        get { return _shared; }
    }

    void Start()
    {
        TOSound.SoundChanged += TOSound_SoundChanged;
        _shared = this;
        setBackground(PlayerPrefs.GetInt(BACKGROUND_INDEX, 0));
    }
    void OnDestroy()
    {
        TOSound.SoundChanged -= TOSound_SoundChanged;
    }


    void TOSound_SoundChanged(TOSound.SoundTypeInfo obj)
    {
        if (obj.enabled)
            Audio.Play();
        else
            Audio.Stop();
    }

    public void setBackground(int index)
    {
        // Only element 1 of the background's texture array is replaced; the other entries are left
        // as they are.
        platform.getBackground().textures[1] = groups[index].background;
        // Playback restarts only when the clip really changes, so picking another group with the
        // same clip keeps the music running.
        if (Audio.clip != groups[index].clip)
        {
            Audio.clip = groups[index].clip;
            if (TOSound.SoundEnabled)
            {
                Audio.Play();
            }
        }
        // An index outside groups throws at the first array access, before anything is saved, so a
        // bad index is never persisted.
        PlayerPrefs.SetInt(BACKGROUND_INDEX, index);
        platform.board.sprite.setFrameName(groups[index].boardFrameName);
    }

    /// <summary>
    /// Picks the last group whose startLevel is at most levelIndex, assuming groups are sorted by
    /// startLevel; if none qualifies i ends at -1 and setBackground indexes out of range.
    /// </summary>
    internal void setBackgroundForLevelIndex(int levelIndex)
    {
        int i = groups.Length - 1;
        for (; i >= 0; i--)
        {
            if (groups[i].startLevel <= levelIndex)
                break;
        }
        setBackground(i);
    }

    [System.Serializable]
    public class BackgroundGroup
    {
        public AudioClip clip;
        public Texture2D background;
        public int startLevel;
        public string boardFrameName;
    }
}
