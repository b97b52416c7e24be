// Stand-in for UnityEngine.ParticleSystem: its play state as data (nothing is simulated or drawn).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_Playing;

		public bool isPlaying { get { return m_Playing; } }

		public void Play()
		{
			m_Playing = true;
		}
	}
}
