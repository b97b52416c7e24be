// Stand-in for UnityEngine.ParticleSystem: its play state, settings and particle count as data (nothing is simulated or drawn).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_Playing;
		bool m_Paused;
		int m_ParticleCount;

		public bool isPlaying { get { return m_Playing; } }
		public bool isPaused { get { return m_Paused; } }
		public bool isStopped { get { return !m_Playing && !m_Paused; } }
		public int particleCount { get { return m_ParticleCount; } }

		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		public bool loop { get; set; } = true;

		public void Play()
		{
			m_Playing = true;
			m_Paused = false;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}

		public void Pause()
		{
			if (!m_Playing) return;
			m_Playing = false;
			m_Paused = true;
		}

		public void Clear()
		{
			m_ParticleCount = 0;
		}

		public void Emit(int count)
		{
			if (count > 0) m_ParticleCount += count;
		}
	}
}
