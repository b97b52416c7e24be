using UnityEngine;

/// <summary>
/// Shakes the camera around its resting local position; the offset starts at the given magnitude
/// and fades to nothing over Duration seconds.
/// </summary>
public class CameraShake : MonoBehaviour
{
	public float Duration = 0.5f;
	
	private Vector3 m_RestPos;
	private float m_Magnitude = 0.0f;
	private float m_TimeLeft = 0.0f;
	
	public void Shake( float magnitude )
	{
		// A shake that starts while another runs keeps the first one's resting position.
		if( m_TimeLeft <= 0.0f )
		{
			m_RestPos = transform.localPosition;
		}
		
		m_Magnitude = magnitude;
		m_TimeLeft = Duration;
	}
	
	void LateUpdate()
	{
		if( m_TimeLeft > 0.0f )
		{
			m_TimeLeft -= Time.deltaTime;
			
			if( m_TimeLeft > 0.0f )
			{
				float strength = m_Magnitude * ( m_TimeLeft / Duration );
				transform.localPosition = m_RestPos + Random.insideUnitSphere * strength;
			}
			else
			{
				transform.localPosition = m_RestPos;
			}
		}
	}
}
