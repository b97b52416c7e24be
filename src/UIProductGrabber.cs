using UnityEngine;

/// <summary>
/// Takes a finger that comes down on a product riding the belts and hands that product to the
/// spinner. A touch that finds no product is refused, so it passes on to the next handler. While
/// the spinner holds a product nothing more is grabbed.
/// </summary>
public class UIProductGrabber : UIWidgetBase, IInputHandler
{
	private const int NO_FINGER = -99;
	
	public UIProductSpinner SpinnerRef;
	
	private InputManager m_InputMgr;
	private int m_FingerID = NO_FINGER;
	private Product m_GrabbedProduct = null;
	
	public Product GrabbedProduct
	{
		get { return m_GrabbedProduct; }
	}
	
	bool IInputHandler.acceptFingerDown( int id, Vector3 localPos )
	{
		if( m_FingerID != NO_FINGER || SpinnerRef.SpinProduct != null )
		{
			return false;
		}
		
		TouchPhase phase;
		Vector3 screenPos;
		if( !m_InputMgr.getTouchInfo( id, out phase, out screenPos ) )
		{
			return false;
		}
		
		Product p = _findProduct( Camera.main.ScreenPointToRay( screenPos ) );
		if( p == null )
		{
			return false;
		}
		
		m_FingerID = id;
		m_GrabbedProduct = p;
		
		// The spinner raises its priority here, so the same finger slides over to it and spins.
		SpinnerRef.OnGrabProduct( this );
		
		return true;
	}
	
	bool IInputHandler.acceptFingerEntered( int id, Vector3 localPos )
	{
		// A product is only picked by a touch that comes down on it.
		return false;
	}
	
	void IInputHandler.fingerStayed( int id, Vector3 localPos )
	{
	}
	
	bool IInputHandler.releaseFingerLeft( int id )
	{
		_fingerGone( id );
		return true;
	}
	
	void IInputHandler.fingerUp( int id, bool wasCancel )
	{
		_fingerGone( id );
	}
	
	void IInputHandler.fingerStolen( int id )
	{
		_fingerGone( id );
	}
	
	GameObject IInputHandler.getGameObject()
	{
		return gameObject;
	}
	
	int IInputHandler.getPriority()
	{
		return Priority;
	}
	
	bool IInputHandler.getEnabled()
	{
		return enabled && gameObject.activeInHierarchy;
	}
	
	void Start()
	{
		m_InputMgr = FindObjectOfType( typeof( InputManager ) ) as InputManager;
		if( m_InputMgr )
		{
			m_InputMgr.registerHandler( this );
		}
	}
	
	public void Reset()
	{
		m_FingerID = NO_FINGER;
		m_GrabbedProduct = null;
	}
	
	void OnDisable()
	{
		m_FingerID = NO_FINGER;
	}
	
	void _fingerGone( int id )
	{
		if( id == m_FingerID )
		{
			m_FingerID = NO_FINGER;
		}
	}
	
	/// <summary>
	/// Of the products on the belts whose tap radius the ray passes through, the one nearest the
	/// camera.
	/// </summary>
	Product _findProduct( Ray ray )
	{
		Product best = null;
		float bestDist = float.MaxValue;
		
		foreach( GameObject item in ProductSpawner.Instance.SpawnedItems )
		{
			if( item == null || !item.activeInHierarchy )
			{
				continue;
			}
			
			Product p = item.GetComponent<Product>();
			if( p == null )
			{
				continue;
			}
			
			Vector3 toProduct = p.transform.position - ray.origin;
			float along = Vector3.Dot( toProduct, ray.direction );
			if( along <= 0.0f )
			{
				continue;
			}
			
			float offRay = ( toProduct - ray.direction * along ).magnitude;
			if( offRay <= p.TapRadius && along < bestDist )
			{
				best = p;
				bestDist = along;
			}
		}
		
		return best;
	}
}
