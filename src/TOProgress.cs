/*
 * Keeps the player's coins, highest unlocked challenge, premium flag and high score as one record
 * stored under a single key of a DataList<object> singleton. The static properties read or change
 * the record that getObject returns for that key, and saveMain passes the current record back to
 * saveObject. When no record exists, a default with the starting coin count is saved and read
 * back.
 */
using System.IO;
using UnityEngine;
using System;

public class TOProgress : DataList<object> {
	public const string filePath = "";
    const string DEFAULT_KEY = "IO";

    [Serializable]
    class Progress {
        public int coin;
        public int levelProgress;
        public bool premiumMode;
        public int highScore;
    }

    static TOProgress _shared;

    static TOProgress Shared { 
        get {  
            if(_shared == null) {
                // Created as a ScriptableObject on first access and pointed at the TOProgress
                // store.
                _shared = ScriptableObject.CreateInstance<TOProgress>();
                _shared.setPath("TOProgress", true);
            }
            return _shared;
        }
    }

    protected override object read (Stream s)
    {           
        // Fields are read in the same order write uses: the three ints take 4 bytes each and the
        // bool takes 1 byte, 13 bytes in total.
        var reader = new BinaryReader(s);
        var progress = new Progress();
        progress.coin = reader.ReadInt32();
        progress.levelProgress = reader.ReadInt32();
        progress.premiumMode = reader.ReadBoolean();
        progress.highScore = reader.ReadInt32();
        return progress;
    }
    
    protected override void write (Stream s, object t)
    {        
        var progress = (Progress)t;
        var writer = new BinaryWriter(s);
        writer.Write(progress.coin);
        writer.Write(progress.levelProgress);
        writer.Write(progress.premiumMode);
        writer.Write(progress.highScore);
        writer.Flush();
    }

    static Progress defaultProgress {get {
            // Only coin is set, so level progress and high score start at 0 and premium starts as
            // false.
            return new Progress { coin = TOGameValues.Shared.initialCoinCount };
        }
    }

    Progress mainProgress { get {
            var progress = (Progress) Shared.getObject(DEFAULT_KEY, null);
            if(progress == null) {
                // Saving and then reading back means the returned record comes from the store,
                // like every later one.
                Shared.saveObject(DEFAULT_KEY, defaultProgress);
                progress = (Progress)Shared.getObject(DEFAULT_KEY, null);
            }
            return progress;
        }
    }

    public static void saveMain() {
        Shared.saveObject( DEFAULT_KEY, Shared.mainProgress);
    }

    public static int Coin { 
        get {
            var progress = Shared.mainProgress;
            return progress.coin;
        }
        set {
            Shared.mainProgress.coin = value;
        }
    }

    public static int HighScore {
        get {
            var progress = Shared.mainProgress;
            return progress.highScore;
        }
        set {
            Shared.mainProgress.highScore = value;
        }
    }

     public static int UnlockedLevel {
        get {
            var progress = Shared.mainProgress;
            return progress.levelProgress;
        }
        set {
            Shared.mainProgress.levelProgress = value;
        }
    }

    public static bool PremiumMode {
        get {
            var progress = Shared.mainProgress;
            return progress.premiumMode;
        }
        set {
            Shared.mainProgress.premiumMode = value;
        }
    }
}
