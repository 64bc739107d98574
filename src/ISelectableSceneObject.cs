/*
 * Casts a Ray at an object and returns the resulting SelectableObjectRayHit.
 */
using UnityEngine;

public interface ISelectableSceneObject
{
    SelectableObjectRayHit rayCast(Ray  ray);
}
