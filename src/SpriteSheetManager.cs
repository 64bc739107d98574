/*
 * A singleton component that hands out slots in two lists, main sheets and replica sheets. Freed
 * slots are reused: each list keeps a next index that points at its lowest empty slot. Indices
 * from MAX_SHEET_COUNT upward address replicas: getSheet takes the remainder as the replica slot,
 * and getOriginalSheet takes the quotient minus one as the main sheet. Changes to the main list
 * set sheetsChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode, AddComponentMenu("Sprite Sheet/Manager")]
public class SpriteSheetManager : MonoBehaviour {
    /// <summary>
    /// Boundary between main-sheet indices and replica-encoded indices.
    /// </summary>
    public const int MAX_SHEET_COUNT = 10000;
    static SpriteSheetManager singelton;
    [SerializeField]
    bool initialized;
    [SerializeField]
    public int nextIndex;
    public List<SpriteSheet> sheets;
    [SerializeField]
    int nextReplicaIndex;
    public List<SpriteSheet> replicaSheets;
    public bool firstTime;
    /// <summary>
    /// Set by main-list changes and by SpriteSheet Material and Path changes; Awake resets it to
    /// false.
    /// </summary>
    public bool sheetsChanged;
    static bool useNative;
    public ExtraLayerList extraLayers;
    public List<SpriteSheet> sortedSheets;

    public static bool UseNative {
        get { return useNative; }
        set {
            // Native mode can only be switched on in an iPhone player; any other platform forces
            // it off.
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                useNative = value;
            } else {
                useNative = false;
            }
        }
    }

    void Awake() {
        firstTime = true;
        sheetsChanged = false;
        if (!initialized) {
            sheets = new List<SpriteSheet>();
            nextIndex = 0;
            initialized = true;
        }
        if (replicaSheets == null) {
            replicaSheets = new List<SpriteSheet>();
            nextReplicaIndex = 0;
        }
        singelton = this;
    }

    /// <summary>
    /// Fills the slot at nextIndex and then scans forward to the next null or to the end. For [A,
    /// null, C] with nextIndex 1, the sheet goes to slot 1 and nextIndex becomes 3, so the next add
    /// appends.
    /// </summary>
    static int addSheetToList(SpriteSheet sheet, List<SpriteSheet> sheets, ref int nextIndex) {
        int result = nextIndex;
        if (nextIndex == sheets.Count) {
            nextIndex = nextIndex + 1;
            sheets.Add(sheet);
            return result;
        }
        sheets[nextIndex] = sheet;
        while (nextIndex < sheets.Count && sheets[nextIndex] != null) {
            nextIndex = nextIndex + 1;
        }
        return result;
    }

    public int addSheet(SpriteSheet sheet) {
        int result = addSheetToList(sheet, sheets, ref nextIndex);
        singelton.sheetsChanged = true;
        return result;
    }

    public int addReplicaSheet(SpriteSheet sheet) {
        return addSheetToList(sheet, replicaSheets, ref nextReplicaIndex);
    }

    public static SpriteSheetManager Singelton {
        get {
            if (singelton == null) {
                // Falls back to searching the scene when no manager has run Awake yet.
                singelton = (SpriteSheetManager)FindObjectOfType(typeof(SpriteSheetManager));
            }
            return singelton;
        }
        set {
            singelton = value;
        }
    }

    void cancelLateUpdate() {
        foreach (SpriteSheet sheet in sheets) {
            // Issues a DrawMesh for every entry in sheets, using its current mesh and material.
            Graphics.DrawMesh(sheet.mesh, Vector3.zero, Quaternion.identity, sheet.material, 0);
        }
    }

    public SpriteSheet getOriginalSheet(int index) {
        // For 20003: 20003 / 10000 - 1 = 1, so sheets[1].
        return sheets[index / MAX_SHEET_COUNT - 1];
    }

    public SpriteSheet getSheet(int index) {
        if (index >= MAX_SHEET_COUNT) {
            // For 20003 this returns replicaSheets[3]; below 10000 the index is used directly in
            // sheets.
            return replicaSheets[index % MAX_SHEET_COUNT];
        }
        return sheets[index];
    }

    static void removeSheetFromList(int index, List<SpriteSheet> sheets, ref int nextIndex) {
        // Nulling the slot instead of removing it keeps every other index valid; nextIndex drops
        // to the freed slot if that slot is lower.
        sheets[index] = null;
        if (index < nextIndex) {
            nextIndex = index;
        }
    }

    public void removeSheet(int index) {
        removeSheetFromList(index, sheets, ref nextIndex);
        singelton.sheetsChanged = true;
    }

    public void removeReplicaSheet(int index) {
        removeSheetFromList(index, replicaSheets, ref nextReplicaIndex);
    }

    internal void setRenderQueue(Material material, int extraLayerId) {
        ExtraLayer extraLayer;
        // An unknown id leaves the render queue untouched; a found layer sets 3000 plus its value.
        if (extraLayers.tryGetElement(extraLayerId, out extraLayer, null)) {
            material.renderQueue = 3000 + extraLayer.value;
        }
    }

    [Serializable]
    public class ExtraLayerList : Collections.ConstantIndexedList<ExtraLayer> {
    }

    [Serializable]
    public class ExtraLayer {
        public int value;
        public string name = "new material";
    }
}
