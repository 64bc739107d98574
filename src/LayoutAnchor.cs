/*
 * Anchor sides as bit flags 1, 2, 4 and 8, so Up combined with Left gives 5.
 */
using UnityEngine;

public enum LayoutAnchor {
    Up = 1,
    Down = 1 << 1,
    Left = 1 << 2,
    Right = 1 << 3
}
