// Stand-in for UnityEngine.Rigidbody: a body moved by Physics.Simulate (gravity, velocity, drag).
namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;

		Vector3 m_Velocity;
		Vector3 m_AngularVelocity;

		public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		/// <summary>Radians per second about the world axes.</summary>
		public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

		/// <summary>Bodies here never go to sleep, so there is nothing to wake.</summary>
		public void WakeUp()
		{
		}

		/// <summary>One step of Physics.Simulate: gravity and drag change the velocities, which move the transform.</summary>
		internal void Integrate(float dt, Vector3 gravity)
		{
			if (isKinematic) return;
			if (useGravity) m_Velocity += gravity * dt;
			m_Velocity *= Mathf.Clamp01(1f - drag * dt);
			m_AngularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);

			Transform t = transform;
			t.position = t.position + m_Velocity * dt;
			float speed = m_AngularVelocity.magnitude;
			if (speed > 0f)
			{
				t.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, m_AngularVelocity / speed) * t.rotation;
			}
		}

		/// <summary>Pushed out of a static collider by this much: moved, and the velocity into it taken away.</summary>
		internal void PushOut(Vector3 push)
		{
			transform.position = transform.position + push;
			Vector3 n = push.normalized;
			float into = Vector3.Dot(m_Velocity, n);
			if (into < 0f) m_Velocity -= n * into;
		}
	}
}
