/*
 * Lets an implementer report a Rect in its own local coordinates.
 */
using UnityEngine;

public interface ALHasRect {
    Rect getLocalRect();
}
