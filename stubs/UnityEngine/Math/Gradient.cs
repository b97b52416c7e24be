// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (colour ramps, linear blend).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	[Serializable]
	public class Gradient
	{
		private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set
			{
				m_ColorKeys = (GradientColorKey[])value.Clone();
				Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set
			{
				m_AlphaKeys = (GradientAlphaKey[])value.Clone();
				Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		/// <summary>
		/// Unity's Gradient also has a mode that holds each key's colour with no blending; this
		/// stub always blends linearly between the two neighbouring keys.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				if (time <= m_ColorKeys[0].time)
				{
					c = m_ColorKeys[0].color;
				}
				else if (time >= m_ColorKeys[n - 1].time)
				{
					c = m_ColorKeys[n - 1].color;
				}
				else
				{
					int k = 0;
					while (time > m_ColorKeys[k + 1].time)
					{
						k++;
					}
					GradientColorKey k0 = m_ColorKeys[k];
					GradientColorKey k1 = m_ColorKeys[k + 1];
					c = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
				}
			}
			float a = 1f;
			int m = m_AlphaKeys.Length;
			if (m > 0)
			{
				if (time <= m_AlphaKeys[0].time)
				{
					a = m_AlphaKeys[0].alpha;
				}
				else if (time >= m_AlphaKeys[m - 1].time)
				{
					a = m_AlphaKeys[m - 1].alpha;
				}
				else
				{
					int k = 0;
					while (time > m_AlphaKeys[k + 1].time)
					{
						k++;
					}
					GradientAlphaKey k0 = m_AlphaKeys[k];
					GradientAlphaKey k1 = m_AlphaKeys[k + 1];
					a = Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / (k1.time - k0.time));
				}
			}
			c.a = a;
			return c;
		}
	}
}
