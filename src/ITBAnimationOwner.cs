/*
 * Something that owns an ITBAnimation and exposes its Transform.
 */
using UnityEngine;

public interface ITBAnimationOwner {
    Transform tr { get; }
    ITBAnimation anim { get; }
}
