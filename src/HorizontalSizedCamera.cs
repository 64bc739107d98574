/*
 * Keeps a camera's horizontal extent fixed as the aspect changes. orthographicSize becomes size /
 * aspect, so aspect 2 and size 10 give 5. The horizontal fieldOfView becomes vertical through
 * tan(v/2) = tan(h/2) / aspect. Reset derives both values from the camera.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HorizontalSizedCamera : MonoBehaviour {
	public float size;

	public float fieldOfView;

	public Camera cam;
	private float aspect;

	void Awake(){
		cam = GetComponent<Camera>();
		LateUpdate();
	}

	void Start(){
		aspect = cam.aspect;
	}

	private float Aspect{
		get{
			return aspect;
		}
	}

	public void Reset () {
		size = cam.orthographicSize * Aspect;
		float tan = Mathf.Tan(cam.fieldOfView * Mathf.PI / 360) * Aspect;
		fieldOfView = Mathf.Atan(tan) * 360 / Mathf.PI;
	}

	void OnEnable () {
	}

	void Update () {
	}

	void LateUpdate () {
		aspect = cam.aspect;
		cam.orthographicSize = size / (Aspect);
		float tan = Mathf.Tan(fieldOfView * Mathf.PI / 360)/Aspect;
		cam.fieldOfView = Mathf.Atan(tan) * 360 / Mathf.PI;
	}
}
