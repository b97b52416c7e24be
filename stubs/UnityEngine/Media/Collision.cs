// Stand-in for UnityEngine.Collision and ContactPoint: what OnCollisionEnter receives about the other side.
namespace UnityEngine
{
	public struct ContactPoint
	{
		internal Vector3 m_Normal;

		/// <summary>Points from the other collider toward this one.</summary>
		public Vector3 normal { get { return m_Normal; } }
	}

	public class Collision
	{
		internal Vector3 m_RelativeVelocity;
		internal ContactPoint[] m_Contacts;

		/// <summary>The other side's velocity less this side's.</summary>
		public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}
}
