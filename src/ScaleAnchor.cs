/*
 * Chooses which axis to scale along: horizontal, vertical or both.
 */
using UnityEngine;

public enum ScaleAnchor {
    Horizontal, Vertical, Both
}
