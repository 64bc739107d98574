/*
 * Button states as bit flags, where idle is 1 and pressed is 2.
 */
using UnityEngine;

public enum ButtonState
{
    idle = 1 << 0, 
    pressed = 1 << 1
}
