/*
 * Freezes this object's rigidbody by making it kinematic, saving its linear and angular velocity;
 * Unpause restores them, so Pause must be called first.
 */
using UnityEngine;

public class PausableRigidBody : MonoBehaviour
{
	Vector3	m_Velocity = Vector3.zero;
	Vector3	m_Omega = Vector3.zero;
	
	public void Pause()
	{
		m_Velocity = rigidbody.velocity;
		m_Omega = rigidbody.angularVelocity;
	
		rigidbody.isKinematic = true;
	}
	
	public void Unpause()
	{
		// The body is made dynamic and woken before the saved velocities are assigned, so it
		// resumes moving at them.
		rigidbody.isKinematic = false;
		rigidbody.WakeUp();
	
		rigidbody.velocity = m_Velocity;
		rigidbody.angularVelocity = m_Omega;
	}
}
