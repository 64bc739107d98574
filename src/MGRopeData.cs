/*
 * Holds the shared table of rope types as a ScriptableObject asset loaded from Resources. Shared
 * loads it on first access, caches it in a static field and refreshes the texture tiling of each
 * entry's material; MGRope reads material and defaults from ropeInfos by id.
 */
using System;
using Collections;
using UnityEngine;

public class MGRopeData : ScriptableObject
{
    public const string RESOURCE_PATH = "Shared/Ropes";

    private static MGRopeData shared;

    public static MGRopeData Shared
    {
        get
        {
            // A failed load leaves shared null, so the next access tries again.
            if (shared == null)
            {
                shared = (MGRopeData)Resources.Load(RESOURCE_PATH);
                if (shared)
                {
                    shared.updateDatas();
                }
            }
            return shared;
        }
    }

    private void updateDatas()
    {
        foreach (var ropeInfo in this.ropeInfos)
        {
            ropeInfo.Value.refreshMaterial();
        }
    }

    /// <summary>
    /// These defaults are copied into a rope whenever its RopeResourceID changes.
    /// </summary>
    [Serializable]
    public class RopeInfo
    {
        public string name;
        public Material sharedMaterial;
        public float defaultWidth = 1;
        public float defaultColliderWidth = 0.5f;
        public float defaultTextureScale = 1;
        public float defaultPieceLength = 0.5f;
        public float defaultPieceMass = 0.2f;
        public float textureTileScale = 1;

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Sets tiling on the shared material itself, so every renderer using it changes; both axes
        /// get textureTileScale.
        /// </summary>
        internal void refreshMaterial()
        {
            if (sharedMaterial)
            {
                sharedMaterial.mainTextureScale = new Vector2(textureTileScale, textureTileScale);
            }
        }



    }
    [Serializable]
    public class RopeInfoList : ConstantIndexedList<RopeInfo>
    {
    }

    public RopeInfoList ropeInfos;

    /// <summary>
    /// Makes an empty in-memory instance with an empty list; it does not become the cached Shared
    /// instance.
    /// </summary>
    public static MGRopeData construct()
    {
        MGRopeData ropeData = ScriptableObject.CreateInstance<MGRopeData>();
        ropeData.ropeInfos = new RopeInfoList();
        return ropeData;
    }


}
