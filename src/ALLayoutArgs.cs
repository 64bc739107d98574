/*
 * Carries the scale, frame rectangle, nesting level and parent layout handed to one layout pass.
 */
using UnityEngine;

public struct ALLayoutArgs
{    
    public float scale;
    public Rect frame;
    public int level;
    public ALLayout parent;
}
