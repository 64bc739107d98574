// Stand-in for Unity's AnimationCurve and Keyframe: keys sorted by time, evaluated as Unity does
// (cubic Hermite between neighbouring keys with their tangents, clamped before the first and after
// the last key, a stepped segment where a tangent is infinite).
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public sealed partial class AnimationCurve
	{
		[SerializeField] private Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set
			{
				m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0) return 0;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			int last = m_Keys.Length - 1;
			if (time >= m_Keys[last].time) return m_Keys[last].value;
			int i = 0;
			while (time >= m_Keys[i + 1].time) i++;
			Keyframe l = m_Keys[i], r = m_Keys[i + 1];
			if (float.IsInfinity(l.outTangent) || float.IsInfinity(r.inTangent)) return l.value;
			float dx = r.time - l.time;
			float t = (time - l.time) / dx, t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * l.value + (t3 - 2 * t2 + t) * l.outTangent * dx
				+ (t3 - t2) * r.inTangent * dx + (-2 * t3 + 3 * t2) * r.value;
		}
	}
}
