/*
 * Marks a target on a screen-sized layer's inset edge. Each frame the target is projected onto the
 * layer, and the line from the centre to it is cut with the inset rectangle; the marker sits at
 * the crossing. Show and hide animate the scale over ANIM_TIME. After the target is gone, the
 * layer, which parents the marker, is destroyed once hiding ends.
 */
using UnityEngine;

public partial class OutScreenTracker : MonoBehaviour
{
	public const float ANIM_TIME = 0.2f;
	private Layer layer;

	public Transform target;
	public Transform tr;

	public Mode mode;
	
	#region Drawing output
	private Vector2 screenOffset;
	private Rect camRect;
	private Vector2 crossPoint;
	public float distance;
	public float direction;
	#endregion

	#region
	private float stopTrackingDistance;
	private bool destroyWhenFinished;
	private float maxDistance = float.PositiveInfinity;

	private bool destroyReady = true;
	private float time;
	#endregion

	/// <summary>
	/// Awake ran inside AddComponent, so layer exists already. The inset size is added to the stop
	/// distance.
	/// </summary>
	public static OutScreenTracker construct(Transform target, Vector2 screenOffset, float stopTrackingDistance = 0, float maxDistance = float.PositiveInfinity){
		GameObject go = new GameObject("tracker");
		OutScreenTracker result = go.AddComponent<OutScreenTracker>();
		result.mode = Mode.AllEdges;
		result.target = target;
		result.screenOffset = screenOffset;
		result.stopTrackingDistance = stopTrackingDistance + screenOffset.magnitude;
		result.maxDistance = maxDistance;
		return result;
	}

	public enum Mode{AllEdges, RightOnly, TopOnly}
	void Awake(){
		tr = transform;
		layer = new GameObject().AddComponent<Layer>();
		layer.Z = 4;
		destroyWhenFinished = false;
		tr.parent = layer.tr;
	}

	void Update(){
		time -= Time.deltaTime;

		if (target){
			Vector3 corner = layer.tr.position;
			Vector2 corner2 = corner;

			camRect = new Rect(corner.x + screenOffset.x, corner.y + screenOffset.y, layer.size.x - 2 * screenOffset.x, layer.size.y - 2 * screenOffset.y);

			crossPoint = new Vector2(0,0);
			Vector2 screenCenter = corner2 +  layer.size * 0.5f;
			Vector3 objectPoint = target.position;

			Vector2 objectPoint2 = objectPoint;
			// Scales the target's offset from screenCenter by layer.Z over its depth from the
			// layer's parent.
			float zDist = layer.Z / (objectPoint.z - layer.tr.parent.position.z);


			objectPoint2 = screenCenter + (objectPoint2 - screenCenter) * zDist;
			
			float stopDistance = stopTrackingDistance / zDist;

			bool intersects = this.intersects(screenCenter, objectPoint2, camRect, out crossPoint);

			// distance updates only when intersects is true. Both sides are divided by zDist, so
			// the stop test compares projected distance with stopTrackingDistance.
			if (intersects && (distance = Mathf2.Distance(crossPoint, objectPoint2) / zDist) > stopDistance && distance <= maxDistance){
				tr.localPosition = new Vector3(crossPoint.x - corner.x, crossPoint.y- corner.y, 0);
				if (destroyReady){
					destroyReady = false;
					reverseTime();
				}
			} else {
				if (!destroyReady){
					destroyReady = true;
					reverseTime();
				}
			}
		} else {
			destroyWhenFinished = true;
			if (!destroyReady){
				destroyReady = true;
				reverseTime();
			}
		}

		if (time < 0){
			time = 0;
			if (destroyWhenFinished){
				this.DestroyObj(layer.gameObject);
			}
		}
		// The marker starts hidden, with time and scale 0. While shown, falling time grows the
		// scale to 1; while hiding, it shrinks it.
		float scale = (destroyReady? time: ANIM_TIME - time) / ANIM_TIME;
		tr.localScale = new Vector3(scale, scale, scale);
	}



	/// <summary>
	/// Keeps the scale continuous: showing at time 0.05 has scale 0.75, and reversing to 0.15 gives
	/// a hiding scale of 0.75.
	/// </summary>
	private void reverseTime(){
		if (time < 0){
			time = ANIM_TIME;
		} else {
			time = ANIM_TIME - time;
		}
	}
}
