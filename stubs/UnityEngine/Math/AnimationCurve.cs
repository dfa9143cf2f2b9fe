// Stand-in for UnityEngine (engine): AnimationCurve and Keyframe, evaluated by Hermite interpolation between keys.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_keys;

		public AnimationCurve() : this(new Keyframe[0]) { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set { m_keys = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_keys, (p, q) => p.time.CompareTo(q.time)); }
		}
		public int length { get { return m_keys.Length; } }
		public Keyframe this[int index] { get { return m_keys[index]; } }

		// Outside the keys the end values hold; an infinite tangent makes a step.
		public float Evaluate(float time)
		{
			int n = m_keys.Length;
			if (n == 0)
			{
				return 0f;
			}
			if (time <= m_keys[0].time)
			{
				return m_keys[0].value;
			}
			if (time >= m_keys[n - 1].time)
			{
				return m_keys[n - 1].value;
			}
			int i = 1;
			while (m_keys[i].time < time)
			{
				i++;
			}
			Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f)
			{
				return k0.value;
			}
			float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * dt * k0.outTangent + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
		}
	}
}
