using UnityEngine;

/// <summary>
/// A plane at distance Z in front of the main camera. It hangs under the camera with its origin at
/// the view's bottom-left corner at that depth, and size is the view's size there, so local
/// (0,0) to size covers the screen.
/// </summary>
public class Layer : MonoBehaviour
{
	public Vector2 size;
	public float z;

	public Transform tr { get; private set; }

	void Awake()
	{
		tr = transform;
	}

	public float Z {
		get { return z; }
		set {
			z = value;
			place();
		}
	}

	void place()
	{
		Camera cam = Camera.main;
		Transform camTr = cam.transform;
		tr.parent = camTr;
		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;
		Vector3 min = camTr.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(0, 0, z)));
		Vector3 max = camTr.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(1, 1, z)));
		tr.localPosition = min;
		size = new Vector2(max.x - min.x, max.y - min.y);
	}
}
