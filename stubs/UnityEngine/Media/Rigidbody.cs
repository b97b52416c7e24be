// Stand-in for UnityEngine.Rigidbody: a body moved by Physics.Simulate (gravity, velocity, forces, drag).
namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		Vector3 m_Force;
		Vector3 m_Torque;
		bool m_Sleeping;

		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;

		Vector3 m_Velocity;
		Vector3 m_AngularVelocity;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set
			{
				m_Velocity = value;
				m_Sleeping = false;
			}
		}

		/// <summary>Radians per second about the world axes.</summary>
		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set
			{
				m_AngularVelocity = value;
				m_Sleeping = false;
			}
		}

		public void WakeUp()
		{
			m_Sleeping = false;
		}

		public void Sleep()
		{
			m_Sleeping = true;
		}

		public bool IsSleeping()
		{
			return m_Sleeping;
		}

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		/// <summary>Force and Acceleration act over the next step; Impulse and VelocityChange change the velocity at once.</summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			m_Sleeping = false;
			switch (mode)
			{
				case ForceMode.Force: m_Force += force; break;
				case ForceMode.Acceleration: m_Force += force * mass; break;
				case ForceMode.Impulse: m_Velocity += force / mass; break;
				case ForceMode.VelocityChange: m_Velocity += force; break;
			}
		}

		public void AddTorque(Vector3 torque)
		{
			AddTorque(torque, ForceMode.Force);
		}

		/// <summary>Every body is taken to have an inertia of its mass about each axis.</summary>
		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (isKinematic) return;
			m_Sleeping = false;
			switch (mode)
			{
				case ForceMode.Force: m_Torque += torque; break;
				case ForceMode.Acceleration: m_Torque += torque * mass; break;
				case ForceMode.Impulse: m_AngularVelocity += torque / mass; break;
				case ForceMode.VelocityChange: m_AngularVelocity += torque; break;
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			AddForceAtPosition(force, position, ForceMode.Force);
		}

		/// <summary>The force, plus the torque it makes about the body's position.</summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		public void MoveRotation(Quaternion rotation)
		{
			transform.rotation = rotation;
		}

		/// <summary>One step of Physics.Simulate: forces, gravity and drag change the velocities, which move the transform.</summary>
		internal void Integrate(float dt, Vector3 gravity)
		{
			if (isKinematic || m_Sleeping)
			{
				m_Force = Vector3.zero;
				m_Torque = Vector3.zero;
				return;
			}
			m_Velocity += m_Force / mass * dt;
			if (useGravity) m_Velocity += gravity * dt;
			m_Velocity *= Mathf.Clamp01(1f - drag * dt);
			m_AngularVelocity += m_Torque / mass * dt;
			m_AngularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
			m_Force = Vector3.zero;
			m_Torque = Vector3.zero;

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
