// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (Hermite curves over keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		private float m_Time;
		private float m_Value;
		private float m_InTangent;
		private float m_OutTangent;

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time;
			m_Value = value;
			m_InTangent = inTangent;
			m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		private List<Keyframe> m_Keys = new List<Keyframe>();

		public WrapMode preWrapMode = WrapMode.ClampForever;
		public WrapMode postWrapMode = WrapMode.ClampForever;

		public AnimationCurve()
		{
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		// A copy of the keys, sorted by time.
		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set
			{
				m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
				m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float time)
		{
			int count = m_Keys.Count;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1)
			{
				return m_Keys[0].value;
			}
			float start = m_Keys[0].time;
			float end = m_Keys[count - 1].time;
			if (time < start)
			{
				time = Wrap(time, start, end, preWrapMode);
			}
			else if (time > end)
			{
				time = Wrap(time, start, end, postWrapMode);
			}
			if (time <= start)
			{
				return m_Keys[0].value;
			}
			if (time >= end)
			{
				return m_Keys[count - 1].value;
			}
			int k = 0;
			while (k < count - 2 && time >= m_Keys[k + 1].time)
			{
				k++;
			}
			return Hermite(m_Keys[k], m_Keys[k + 1], time);
		}

		private static float Wrap(float time, float start, float end, WrapMode mode)
		{
			float len = end - start;
			if (len <= 0f)
			{
				return start;
			}
			if (mode == WrapMode.Loop)
			{
				return start + Mathf.Repeat(time - start, len);
			}
			if (mode == WrapMode.PingPong)
			{
				return start + Mathf.PingPong(time - start, len);
			}
			return time;
		}

		/// <summary>
		/// Unity's keys also carry weights (inWeight, outWeight, weightedMode) that can bend a
		/// segment; this stub's Keyframe has none, so every segment is the plain unweighted cubic
		/// below.
		/// </summary>
		private static float Hermite(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f)
			{
				return k0.value;
			}
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				// Stepped: hold the left key's value.
				return k0.value;
			}
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float m0 = k0.outTangent * dt;
			float m1 = k1.inTangent * dt;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * m0
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * m1;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = (timeEnd != timeStart) ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
