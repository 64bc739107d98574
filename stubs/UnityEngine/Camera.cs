// Stand-in for UnityEngine.Camera and Screen: projections between world, viewport and screen,
// orthographic and perspective, computed for real. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public Rect rect = new Rect(0, 0, 1, 1);
		private float aspectValue = -1;

		public static Camera main
		{
			get
			{
				foreach (Camera c in all()) if (c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		private static List<Camera> all()
		{
			List<Camera> r = new List<Camera>();
			foreach (Object o in FindObjectsOfType(typeof(Camera))) r.Add((Camera)o);
			r.Sort((a, b) => a.depth.CompareTo(b.depth));
			return r;
		}

		public float aspect
		{
			get { return aspectValue > 0 ? aspectValue : pixelWidth / (float)pixelHeight; }
			set { aspectValue = value; }
		}

		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } }

		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 world = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
				return Matrix4x4.Scale(new Vector3(1, 1, -1)) * world.inverse;
			}
		}
		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
		/// <summary>
		/// This stub only reads projectionMatrix and always builds it from orthographic, the sizes,
		/// aspect and clip planes, whereas Unity's projectionMatrix can also be set to a custom
		/// matrix that the camera then uses.
		/// </summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (orthographic) {
					float w = orthographicSize * aspect;
					return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				}
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(p);
			Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1);
			float w = orthographic ? 1 : clip.w;
			return new Vector3((clip.x / w + 1) * 0.5f, (clip.y / w + 1) * 0.5f, -v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			float halfH = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			Vector3 local = new Vector3((p.x * 2 - 1) * halfH * aspect, (p.y * 2 - 1) * halfH, -p.z);
			return cameraToWorldMatrix.MultiplyPoint3x4(local);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(p.x * r.width + r.x, p.y * r.height + r.y, p.z);
		}
		public Ray ViewportPointToRay(Vector3 p)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(p.x, p.y, farClipPlane));
			return new Ray(near, far - near);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
	}

	public static partial class Screen
	{
		/// <summary>
		/// Here the screen is always 1280 by 720, whereas Unity's Screen.width and Screen.height
		/// report the current window or display size, which can change while the game runs.
		/// </summary>
		public static int width { get; } = 1280;
		public static int height { get; } = 720;
	}
}
