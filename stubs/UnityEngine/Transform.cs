// Stand-in for UnityEngine.Transform: the hierarchy, local and world position/rotation/scale,
// matrices and point/direction conversions, computed for real.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		[NonSerialized] private Transform parentTr;
		private Vector3 m_LocalPosition = Vector3.zero;
		private Quaternion m_LocalRotation = Quaternion.identity;
		private Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return parentTr == null ? m_LocalPosition : parentTr.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
			set { localPosition = parentTr == null ? value : parentTr.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}
		public Quaternion rotation
		{
			get { return parentTr == null ? m_LocalRotation : parentTr.rotation * m_LocalRotation; }
			set { localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
		}
		public Vector3 lossyScale
		{
			// Multiplies scales axis by axis and ignores rotation; Unity's value also accounts for
			// a rotated parent with non-uniform scale, so the two differ in that case.
			get { return parentTr == null ? m_LocalScale : Vector3.Scale(parentTr.lossyScale, m_LocalScale); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return parentTr == null ? local : parentTr.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Transform parent
		{
			get { return parentTr; }
			set { SetParent(value, true); }
		}
		public Transform root { get { Transform t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
		public int childCount { get { return children.Count; } }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentTr) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			setParentRaw(p);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
			}
			activationChanged();
		}

		internal void setParentRaw(Transform p)
		{
			if (parentTr != null) parentTr.children.Remove(this);
			parentTr = p;
			if (p != null) p.children.Add(this);
		}

		/// <summary>Wakes, enables or disables the behaviours below after an activation or parent change.</summary>
		internal void activationChanged()
		{
			GameObject g = gameObject;
			bool live = g.activeInHierarchy && g.inScene;
			foreach (Component c in g.components.ToArray()) {
				if (!(c is Behaviour)) continue;
				if (live) ((Behaviour)c).wake(); else ((Behaviour)c).disableIfLive();
				if (!live && c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
			}
			foreach (Transform ch in children.ToArray()) ch.activationChanged();
		}

		/// <summary>
		/// An out-of-range index throws the list's ArgumentOutOfRangeException here, where Unity
		/// throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/')) {
				Transform found = null;
				foreach (Transform c in t.children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		/// <summary>
		/// Enumerates a copy taken at the call, so reparenting during a foreach neither skips nor
		/// repeats a child; Unity's enumerator reads the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
	}
}
