using UnityEngine;

/// <summary>
/// The frenzy light show: while on, DiscoRootRef is shown and turns, and the lights step through
/// Colors every BeatInterval seconds. Stopping hides the root and puts the lights back as they
/// were.
/// </summary>
public class DiscoParty : MonoBehaviour
{
	public GameObject DiscoRootRef;
	public Light[] Lights;
	public Color[] Colors;
	public float BeatInterval = 0.25f;
	public float SpinSpeed = 90.0f; // degrees per second
	
	private bool m_Dancing = false;
	private float m_BeatTimer = 0.0f;
	private int m_ColorIndex = 0;
	private Color[] m_OriginalColors;
	
	public void StartDisco()
	{
		if( m_Dancing ) return;
		
		m_Dancing = true;
		m_BeatTimer = 0.0f;
		
		m_OriginalColors = new Color[Lights.Length];
		for( int i = 0; i < Lights.Length; i++ )
		{
			m_OriginalColors[i] = Lights[i].color;
		}
		
		if( DiscoRootRef != null )
		{
			DiscoRootRef.SetActive( true );
		}
		
		_beat();
	}
	
	public void StopDisco()
	{
		if( !m_Dancing ) return;
		
		m_Dancing = false;
		
		for( int i = 0; i < Lights.Length; i++ )
		{
			Lights[i].color = m_OriginalColors[i];
		}
		
		if( DiscoRootRef != null )
		{
			DiscoRootRef.SetActive( false );
		}
	}
	
	void Update()
	{
		if( !m_Dancing ) return;
		
		if( DiscoRootRef != null )
		{
			DiscoRootRef.transform.Rotate( Vector3.up, SpinSpeed * Time.deltaTime );
		}
		
		m_BeatTimer += Time.deltaTime;
		if( m_BeatTimer >= BeatInterval )
		{
			m_BeatTimer -= BeatInterval;
			_beat();
		}
	}
	
	// Each light takes the next colour, offset by its index so neighbours differ.
	void _beat()
	{
		if( Colors == null || Colors.Length == 0 ) return;
		
		for( int i = 0; i < Lights.Length; i++ )
		{
			Lights[i].color = Colors[( m_ColorIndex + i ) % Colors.Length];
		}
		m_ColorIndex = ( m_ColorIndex + 1 ) % Colors.Length;
	}
}
