/*
 * Named integer codes for object categories; the values are neither consecutive nor in numeric
 * order.
 */
using UnityEngine;

public enum Layers {
    Mushroom = 6, 
    Default = 0, 
    Character = 1,
    CharacterTrigger = 2,
    Wood = 7,
    Rope = 8,
    CharacterOnly = 12,
    MushroomOnly = 13,
    ExceptCharacter = 14,
    Deadly = 15
}
