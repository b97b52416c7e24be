using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Confetti as plain pieces moved in world space: Shoot fires a cone of pieces along the effect's
/// up axis, Faucet pours pieces down from the effect's area for a while, RadialBurst throws a ring
/// out around an axis. Each piece falls with its gravity, slows with its drag and is gone after
/// Lifetime seconds.
/// </summary>
public class ConfettiEffect : MonoBehaviour
{
	public float Lifetime = 3.0f;
	public float Gravity = 4.0f;
	public Vector2 PieceSizeMin = new Vector2( 0.05f, 0.05f );
	public Vector2 PieceSizeMax = new Vector2( 0.1f, 0.15f );
	
	// Shoot
	public int ShootCount = 40;
	public float ShootSpeed = 6.0f;
	public float ShootSpread = 25.0f; // half-angle of the cone, in degrees
	
	// Faucet
	public float FaucetDuration = 0.5f;
	public float FaucetRate = 60.0f; // pieces per second
	public float FaucetSpeed = 0.5f;
	public Vector2 FaucetArea = Vector2.one; // local x/z extent the pieces pour from
	
	private class Piece
	{
		public Vector3 Position;
		public Vector3 Velocity;
		public Vector2 Size;
		public float Gravity;
		public float Drag;
		public float Life;
	}
	
	private List<Piece> m_Pieces = new List<Piece>();
	private float m_FaucetTimeLeft = 0.0f;
	private float m_FaucetCarry = 0.0f;
	
	public void Shoot()
	{
		for( int i = 0; i < ShootCount; i++ )
		{
			// Tilt the up axis by a random angle inside the cone, around a random perpendicular.
			Vector3 side = Vector3.Cross( transform.up, Random.onUnitSphere ).normalized;
			Vector3 dir = Quaternion.AngleAxis( Random.Range( 0.0f, ShootSpread ), side ) * transform.up;
			
			_add( transform.position, dir * ShootSpeed * Random.Range( 0.8f, 1.2f ), Gravity, 0.0f, PieceSizeMin, PieceSizeMax );
		}
	}
	
	public void Faucet()
	{
		Faucet( FaucetDuration );
	}
	
	public void Faucet( float duration )
	{
		m_FaucetTimeLeft = duration;
	}
	
	/// <summary>
	/// Throws count pieces outward in the plane at right angles to axis, evenly spaced around it, at
	/// speed plus or minus speedVariance. Piece sizes are picked between minSize and maxSize.
	/// </summary>
	public void RadialBurst( int count, float speed, float speedVariance, Vector3 axis, float drag, float gravity, Vector2 minSize, Vector2 maxSize )
	{
		Vector3 normal = axis.normalized;
		Vector3 start = Vector3.Cross( normal, Vector3.up );
		if( start.sqrMagnitude < 0.0001f )
		{
			start = Vector3.Cross( normal, Vector3.right );
		}
		start.Normalize();
		
		for( int i = 0; i < count; i++ )
		{
			Vector3 dir = Quaternion.AngleAxis( 360.0f * i / count, normal ) * start;
			float s = speed + Random.Range( -speedVariance, speedVariance );
			
			_add( transform.position, dir * s, gravity, drag, minSize, maxSize );
		}
	}
	
	void Update()
	{
		float dt = Time.deltaTime;
		
		if( m_FaucetTimeLeft > 0.0f )
		{
			m_FaucetTimeLeft -= dt;
			
			// Fractions of a piece carry over, so low frame times still pour at FaucetRate.
			m_FaucetCarry += FaucetRate * dt;
			while( m_FaucetCarry >= 1.0f )
			{
				m_FaucetCarry -= 1.0f;
				
				Vector3 local = new Vector3( Random.Range( -0.5f, 0.5f ) * FaucetArea.x, 0.0f, Random.Range( -0.5f, 0.5f ) * FaucetArea.y );
				_add( transform.TransformPoint( local ), -transform.up * FaucetSpeed, Gravity, 0.0f, PieceSizeMin, PieceSizeMax );
			}
		}
		
		for( int i = m_Pieces.Count - 1; i >= 0; i-- )
		{
			Piece p = m_Pieces[i];
			
			p.Life -= dt;
			if( p.Life <= 0.0f )
			{
				m_Pieces.RemoveAt( i );
				continue;
			}
			
			p.Velocity += Vector3.down * p.Gravity * dt;
			p.Velocity *= Mathf.Max( 0.0f, 1.0f - p.Drag * dt );
			p.Position += p.Velocity * dt;
		}
	}
	
	void _add( Vector3 pos, Vector3 vel, float gravity, float drag, Vector2 minSize, Vector2 maxSize )
	{
		Piece p = new Piece();
		p.Position = pos;
		p.Velocity = vel;
		p.Gravity = gravity;
		p.Drag = drag;
		p.Size = new Vector2( Random.Range( minSize.x, maxSize.x ), Random.Range( minSize.y, maxSize.y ) );
		p.Life = Lifetime;
		
		m_Pieces.Add( p );
	}
}
