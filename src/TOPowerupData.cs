/*
 * Inspector-edited catalog of powerup types, each with a name, sprite, order, the game modes it
 * appears in, a price and a maximum number of uses, plus a UIAtlas.
 */
using UnityEngine;
using System;

public class TOPowerupData : MonoBehaviour {

    /// <summary>
    /// Flags combine, so the default of Survival plus NormalGame is 3.
    /// </summary>
    [Flags]
    public enum Availability {
        Survival = 1,
        NormalGame = 1 << 1,
        SomeOtherMode = 1 << 2,
        SomeOtherMode2 = 1 << 3
    }

    [System.Serializable]
    public class PowerupType {
        public string name;
        public string spriteName;
        public int orderId;
        public Availability availability =
        Availability.Survival | Availability.NormalGame;
        public int price = 100;
        public int maxUsage = 1;

    }

    [System.Serializable]
    public class PowerupTypeList : Collections.ConstantIndexedList<PowerupType> {
    }

    public PowerupTypeList types;    

    public UIAtlas atlas;
}
