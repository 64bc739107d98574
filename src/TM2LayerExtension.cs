/*
 * Empty abstract MonoBehaviour base; TM2LayerWave derives from it.
 */
using UnityEngine;

public abstract class TM2LayerExtension : MonoBehaviour {
}
