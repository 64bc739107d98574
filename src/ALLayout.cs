using UnityEngine;

/// <summary>
/// Container that lays out its items; passed down as the parent of a layout pass.
/// </summary>
public class ALLayout : MonoBehaviour {
}
