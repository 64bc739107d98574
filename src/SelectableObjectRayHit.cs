/// <summary>
/// Result of hit-testing a scene object with a ray; null when nothing is hit.
/// </summary>
public class SelectableObjectRayHit
{
}
