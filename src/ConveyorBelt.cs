using UnityEngine;

/// <summary>
/// A belt: a static box the products rest on. Every product lying on its top is carried along the
/// belt's forward axis at Speed (units per second); past the end it is no longer held up and
/// drops. While paused the belt leaves the products alone.
/// </summary>
public class ConveyorBelt : MonoBehaviour
{
	public float Speed = 1.0f;
	
	/// <summary>
	/// How far above the top a product's lowest point may be and still count as lying on the belt.
	/// </summary>
	public float RestTolerance = 0.05f;
	
	private bool m_Paused = false;
	
	public void SetPaused( bool paused )
	{
		m_Paused = paused;
	}
	
	void Update()
	{
		if( m_Paused || ProductSpawner.Instance == null )
		{
			return;
		}
		
		Bounds belt = collider.bounds;
		Vector3 carry = transform.forward * Speed;
		
		foreach( GameObject item in ProductSpawner.Instance.SpawnedItems )
		{
			Rigidbody body = item.rigidbody;
			if( body == null || body.isKinematic || !item.activeInHierarchy )
			{
				continue;
			}
			
			if( _liesOn( item, belt ) )
			{
				// The belt sets the sideways motion; falling and resting stay with the physics.
				body.velocity = new Vector3( carry.x, body.velocity.y, carry.z );
			}
		}
	}
	
	// Its centre is over the top face and its lowest point is at the top.
	bool _liesOn( GameObject item, Bounds belt )
	{
		Vector3 pos = item.transform.position;
		if( pos.x < belt.min.x || pos.x > belt.max.x || pos.z < belt.min.z || pos.z > belt.max.z )
		{
			return false;
		}
		
		Collider[] cols = item.GetComponentsInChildren<Collider>();
		if( cols.Length == 0 )
		{
			return false;
		}
		
		float bottom = cols[0].bounds.min.y;
		for( int i = 1; i < cols.Length; i++ )
		{
			bottom = Mathf.Min( bottom, cols[i].bounds.min.y );
		}
		
		return bottom >= belt.max.y - RestTolerance && bottom <= belt.max.y + RestTolerance;
	}
}
