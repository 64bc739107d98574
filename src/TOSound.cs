/*
 * Keeps two on/off flags, sound and effects, in player preferences and notifies listeners whenever
 * either flag is set. Subscribing through SoundChanged or FxChanged calls the new handler at once
 * with the current state, so a UI can sync without a separate read. The lazily created instance
 * only holds the two listener lists.
 */
using UnityEngine;
using System;

public class TOSound {
    public const string SOUND_ENABLED = "TO_SOUND_ENABLED";
    public const string FX_ENABLED = "TO_FX_ENABLED";

    public struct SoundTypeInfo {
        public bool enabled;
    }

	private static TOSound _shared;
    event Action<SoundTypeInfo> soundChanged;
    event Action<SoundTypeInfo> fxChanged;

    public static event Action<SoundTypeInfo> SoundChanged {
        add {
            Shared.soundChanged += value;
            value(newSoundInfo(TOSound.SoundEnabled));
        }
        remove {
            Shared.soundChanged -= value;
        }
    }

    public static event Action<SoundTypeInfo> FxChanged {
        add {
            Shared.fxChanged += value;
            value(newSoundInfo(TOSound.FxEnabled));
        }
        remove {
            Shared.fxChanged -= value;
        }
    }
  
	static TOSound Shared {        
        get {          
          if(_shared == null) {
            _shared = new TOSound();
          }
          return _shared;
        }
	}   

    public static bool SoundEnabled {
        get {
            return PlayerPrefsExtension.GetBool(SOUND_ENABLED, true);
        }
        set {
            // Listeners hear every assignment, even one that does not change the value.
            setEnabled (SOUND_ENABLED, value, Shared.soundChanged);
        }
    }

    public static bool FxEnabled {
        get {
            return PlayerPrefsExtension.GetBool(FX_ENABLED, true);            
        }
        set {
            setEnabled(FX_ENABLED, value, Shared.fxChanged);
        }
    }

    static void setEnabled(string key, bool value, Action<SoundTypeInfo> listeners) {
        // The preference is stored before listeners run, so a handler that reads SoundEnabled or
        // FxEnabled sees the new value.
        PlayerPrefsExtension.SetBool(key, value);
        if(listeners != null) {
            listeners(newSoundInfo(value));
        }
    }

    static SoundTypeInfo newSoundInfo(bool enabled) {
        return new SoundTypeInfo() { enabled = enabled };
    }
}
