// Stand-in for UnityEngine.Animator: its speed as data; states and triggers are taken, as nothing here reads them back (no clips are played).
namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;

		public void Play(string stateName)
		{
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
		}

		/// <summary>Leaves the recorder's playback mode; this Animator never enters it.</summary>
		public void StopPlayback()
		{
		}

		public void SetTrigger(string name)
		{
		}
	}
}
