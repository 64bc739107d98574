/*
 * Extension and static helpers for Unity transforms, renderers, rotations, rays, resource loading
 * and attributes. The hierarchy helpers recurse through the transform tree, handling each node
 * before its children.
 */
using UnityEngine;
using System.Reflection;

public static class MonoBehaviourExtension
{
	/// <summary>
	/// Searches depth-first for the first renderer, starting at this transform, and returns white
	/// and false when there is none. Reading material gives that renderer its own material
	/// instance.
	/// </summary>
	public static bool getFirstChildsColor(this Transform tr,out Color color) {
		var rnd = tr.renderer;
		if(rnd!=null) {
			color = rnd.material.color;
			return true;
		}
		for (int i = 0; i < tr.childCount; i++) {
			if(tr.GetChild(i).getFirstChildsColor(out color))
				return true;
		}
		color = Color.white;
		return false;
	}
	/// <summary>
	/// Recolors only this transform's renderer unless traversal is true, which repeats the change
	/// for every descendant.
	/// </summary>
	public static void ChangeColor(this Transform tr,Color c,  bool traversal = false) {
		var rnd = tr.renderer;
		if(rnd!=null) {
			rnd.material.color = c;
		}
		if(traversal) {
			for (int i = 0; i < tr.childCount; i++) {
					tr.GetChild(i).ChangeColor(c,traversal);
			}
		}
	}
	public static void setLayerRecursively(this Transform tr,int layer) {
		tr.gameObject.layer = layer;
		for(int i=0;i<tr.childCount;i++) {
			setLayerRecursively(tr.GetChild(i),layer);
		}
	}
	public static Vector2 getPosition(this Rigidbody2D rb) {
		return rb.position;
	}
	public static Vector2 getSize(this Rect rect) {
		return new Vector2(rect.width,rect.height);
    }
    public static Vector3 getPositionOf(Matrix4x4 curmat) {
		return new Vector3(curmat.m03,curmat.m13,curmat.m23);
    }

    /// <summary>
    /// Builds a rotation about z from the sine and cosine of the half angle; rad π gives (0, 0, 1,
    /// 0).
    /// </summary>
    public static Quaternion QuaternionFromZ(float rad) {
        return new Quaternion(0, 0, Mathf.Sin(rad * 0.5f), Mathf.Cos(rad * 0.5f));
    }
    /// <summary>
    /// Replaces the whole local rotation, so any x or y rotation is lost; setXAngle and setYAngle
    /// likewise zero the other axes.
    /// </summary>
    public static void setZAngle(this Transform tr,float rad) {
        tr.localRotation = QuaternionFromZ(rad);
    }
    public static void setXAngle(this Transform tr, float rad) {
        tr.localEulerAngles = new Vector3(rad * Mathf.Rad2Deg, 0, 0);
    }
    public static void setYAngle(this Transform tr, float rad) {
        tr.localEulerAngles = new Vector3(0, rad*Mathf.Rad2Deg, 0);
    }
    /// <summary>
    /// Inverts QuaternionFromZ and is exact only for rotations purely about z; (0, 0, 1, 0) gives
    /// 2·atan2(1, 0) = π.
    /// </summary>
    public static float getZAngle(this Transform tr) {
        Quaternion q = tr.localRotation;
        return Mathf.Atan2(q.z, q.w)*2;
    }
    public static Ray TransformRay(this Transform tr,Ray ray) {
        ray.origin =  tr.TransformPoint(ray.origin);
        ray.direction =  tr.TransformDirection(ray.direction);
        return ray;
    }
    public static Ray InverseTransformRay(this Transform tr,Ray ray) {
        ray.origin =  tr.InverseTransformPoint(ray.origin);
        ray.direction =  tr.InverseTransformDirection(ray.direction);
        return ray;
    }
    /// <summary>
    /// Intersects the ray with this transform's local z = 0 plane and returns the local x and y. A
    /// ray parallel to the plane has dir.z 0 and divides by zero.
    /// </summary>
    public static Vector2 localZPlaneOffset(this Transform tr, Ray ray) {
        var origin = tr.InverseTransformPoint(ray.origin);
        var dir = tr.InverseTransformDirection(ray.direction);
        var pos = origin - dir * (origin.z / dir.z);
            return pos;
    }
    /// <summary>
    /// Same intersection with the world z = 0 plane; origin (1, 2, -10) and direction (0, 0, 1)
    /// give (1, 2, 0).
    /// </summary>
    public static Vector3 positionOnZPlane(this Ray ray) {
        var origin = ray.origin;
        var dir = ray.direction;
        var pos = origin - dir * (origin.z / dir.z);
        return pos;
    }
    
    public static GameObject instantiatePrefab(string path) {
        return (GameObject)GameObject.Instantiate(Resources.Load(path));
    }
    public static T instantiatePrefab<T>(string path) where T : Object{
        return (T)GameObject.Instantiate(Resources.Load(path,typeof(T)));
    }
    public static T loadResource<T>(string path) where T : UnityEngine.Object {
        return (T)Resources.Load(path, typeof(T));
    }
	public static T instantiate<T>(T obj) where T : Object{
        return (T)GameObject.Instantiate(obj);
	}
	/// <summary>
	/// Destroy is deferred to the end of the frame, so childCount does not shrink while the loop
	/// runs.
	/// </summary>
	public static void RemoveAllChildren(this Transform parent) {
		var tr = parent.transform;		
		for(int i=0;i<tr.childCount;i++) {
			Object.Destroy(tr.GetChild(i).gameObject);
		}
	}
	public static void DestroyObj(this MonoBehaviour mb,Object o) {
        Object.Destroy(o);
	}
	public static void DestroyObj(this Object o) {
        Object.Destroy(o);
	}
	/// <summary>
	/// Sets every color key to c, keeping each key's own alpha unless setAlpha is true.
	/// </summary>
	public static void setColor(this ParticleAnimator pa,Color c,bool setAlpha = false) {
		Color[] colors = new Color[pa.colorAnimation.Length];
		for(int i=0;i<pa.colorAnimation.Length;i++) {
			if(!setAlpha) c.a = pa.colorAnimation[i].a;
			colors[i] = c;
		}
		pa.colorAnimation = colors;
	}
    /// <summary>
    /// Returns the first attribute on the type that is a T, or null if there is none.
    /// </summary>
    public static T getAttribute<T>(this System.Type objType) where T : System.Attribute{
        var attributes = System.Attribute.GetCustomAttributes(objType);

        foreach (var attribute in attributes) {
            if (attribute is T)
                return (T)attribute;
        }
        return null;
    }
}
