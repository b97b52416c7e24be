using UnityEngine;
using System.Collections;

/// <summary>
/// Slides a UI element between its in position (where it sits in the layout) and that position
/// plus OutOffset. It starts out. A duration of 0 snaps at once.
/// </summary>
public class SimpleUISlide : MonoBehaviour
{
	public Vector3 OutOffset = new Vector3( 0.0f, -1000.0f, 0.0f );
	public AnimationCurve SlideCurve = AnimationCurve.EaseInOut( 0.0f, 0.0f, 1.0f, 1.0f );
	
	private bool m_Initialized = false;
	private Vector3 m_InPos;
	private bool m_IsIn = false;
	private int m_SlideId = 0;
	
	public bool IsIn
	{
		get { return m_IsIn; }
	}
	
	void Awake()
	{
		_init();
	}
	
	public void GoIn( float duration )
	{
		_init();
		m_IsIn = true;
		_slideTo( m_InPos, duration );
	}
	
	public void GoOut( float duration )
	{
		_init();
		m_IsIn = false;
		_slideTo( m_InPos + OutOffset, duration );
	}
	
	void _init()
	{
		if( !m_Initialized )
		{
			m_Initialized = true;
			m_InPos = transform.localPosition;
			_setPos( m_InPos + OutOffset );
		}
	}
	
	void _slideTo( Vector3 goal, float duration )
	{
		// A newer slide ends any slide still running.
		m_SlideId++;
		
		// An inactive object can't run the slide, so it is placed at the end at once.
		if( duration <= 0.0f || !gameObject.activeInHierarchy )
		{
			_setPos( goal );
		}
		else
		{
			StartCoroutine( Slide( goal, duration, m_SlideId ) );
		}
	}
	
	IEnumerator Slide( Vector3 goal, float duration, int id )
	{
		Vector3 start = transform.localPosition;
		
		for( float t = 0.0f; t < duration; t += Time.deltaTime )
		{
			if( id != m_SlideId ) yield break;
			
			_setPos( Vector3.Lerp( start, goal, SlideCurve.Evaluate( t / duration ) ) );
			yield return null;
		}
		
		if( id == m_SlideId )
		{
			_setPos( goal );
		}
	}
	
	void _setPos( Vector3 pos )
	{
		transform.localPosition = pos;
		
		UIRect rect = GetComponent<UIRect>();
		if( rect != null )
		{
			rect.markDirty( false );
		}
	}
}
