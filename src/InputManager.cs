using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// InputManager
/// 
/// owner of all Touch Screen input.
/// At a high level this component will consume the touch output from UIRect component.
/// it uses this information to distribute the input to the appropriate Input
/// Handlers based on screen hits, priority and the handler's acceptance status.
/// 
/// Handlers may take a finger and then later abandon it, in this case the Manager will
/// allow the next Handler in priority order that will accept the finger.
/// 
/// Priority presently floats upwards therefore there is an upper bound of the priority value,
/// and it is generally assumed that a Handler can markDirty when it's priority value changes
/// such that the Manager can restructure and give out priority to the newly "open" slot in the priority
/// order of the newly preferred Handler.
/// 
/// </summary>
public partial class InputManager : MonoBehaviour {

	/// <summary>
	/// Caps how many touches per frame are processed; touches beyond the cap are ignored.
	/// </summary>
	public void SetMaxInputs( int max = MAX_INPUTS_DEFAULT )
	{
		MaxInputs = max;
	}

	public bool SingleInputMode
	{
		get { return MaxInputs == 1; }
		set { MaxInputs = value ? 1 : MAX_INPUTS_DEFAULT; }
	}

	// if a platform doesn't provide touchscreen input, then we'll emulate it with the mouse
	bool MouseDown;
	bool MouseReleased;
	TouchPhase MousePhase = TouchPhase.Ended;
	Vector3 MousePrevPos = Vector3.zero;

	protected Camera[] cameras;
	
	protected List<IInputHandler> HandlerList = new List<IInputHandler>(); 
	protected Dictionary<int,IInputHandler> FingerOwners = new Dictionary<int, IInputHandler>();
	protected Dictionary<int,int> FingerToCamera = new Dictionary<int, int>();

	const int MAX_INPUTS_DEFAULT = 5;
	protected int MaxInputs = MAX_INPUTS_DEFAULT;

	// Use this for initialization
	void Start () {
		RefreshCameraList();
	}
	
	// Update is called once per frame
	void Update () {
		// Only the first MaxInputs entries of the touch array are read.
		int touchCount = Mathf.Min( Input.touches.Length, MaxInputs );
		int start = 0;
		if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer && UnityEngine.Application.platform != RuntimePlatform.Android )
		{
			// Off mobile, index -1 stands for the mouse so it runs through the same loop as a
			// finger with id -1.
			start = -1;
			updateMouseInfo();
		}

		for( int i = start; i < touchCount; i++ ) {
			// The mouse keeps id -1; real touches use Unity's fingerId, which stays stable across
			// frames, unlike the array index.
			int touchID = (i < 0) ? i : Input.touches[i].fingerId;
			TouchPhase phase = TouchPhase.Began;
			Vector3 position = Vector3.zero;
			if( !getTouchInfo( touchID, out phase, out position ) ) {continue;}
			// first we check to see if there is an owner, and if that owner accepts the input
			IInputHandler owner = getOwner( touchID );
			int ownerCamera = getOwnerCamera(touchID);
			if( owner != null )
			{
				if( phase == TouchPhase.Stationary || phase == TouchPhase.Moved ) {
					// update the focus list...

					Vector3 hit;
					Ray rOwner;
					Vector3 positionOwner;
					int ownerCameraIndex; 
					// Looks for a handler from priority 0 up to the owner's own priority that will
					// take the finger as it slides onto it.
					IInputHandler focusOwner = findPotentialOwner( position, out rOwner, out ownerCameraIndex, out positionOwner, 0, owner.getPriority() );
					if( focusOwner != null && focusOwner.acceptFingerEntered(touchID,positionOwner) ) {
						// The old owner is told before ownership and camera are moved to the new
						// handler.
						owner.fingerStolen( touchID );

						FingerOwners[touchID] = focusOwner;
						FingerToCamera[touchID] = ownerCameraIndex;
						continue;
					}

					// RefreshCameraList drops owners with their cameras, so an owner's camera is known.
					Ray r = cameras[ownerCamera].ScreenPointToRay( position );
					if( (collisionCheck(r,owner,out hit)) ) {
						owner.fingerStayed( touchID, hit );
						continue;
					} else 
					{
						// An owner may keep a finger that left its area by returning false; it
						// then stays owner.
						if( owner.releaseFingerLeft( touchID ) )
						{
							FingerOwners.Remove( touchID );
							FingerToCamera.Remove(touchID );
						} else 	{
							continue;
						}
					}

				} else if( phase == TouchPhase.Canceled || phase == TouchPhase.Ended ) {
					
					// The flag tells the handler whether the touch was canceled instead of lifted
					// normally.
					owner.fingerUp( touchID, (phase == TouchPhase.Canceled) );
					FingerOwners.Remove(touchID);
					FingerToCamera.Remove(touchID);
					continue;
				}

			}

			// we have a touch without an owner, or the owner accepts the touch..
			int minPriority = 0;
			// The list is sorted by ascending priority, so the last entry holds the highest
			// priority.
			int maxAbovePriority = 0; 
			if( HandlerList.Count > 0 ) {
				maxAbovePriority = HandlerList[HandlerList.Count-1].getPriority();
			} 

			for(;;) {
				Ray r;
				Vector3 hit;
				int ownerCameraIndex; 
				// Offers the touch to handlers in ascending priority from minPriority; a refusal
				// moves the search past that handler's priority.
				IInputHandler potentialOwner = findPotentialOwner( position, out r, out ownerCameraIndex, out hit, minPriority, int.MaxValue );
				if(potentialOwner != null )
				{

					bool accepted = false;
					if( phase == TouchPhase.Began ) {
						accepted = potentialOwner.acceptFingerDown( touchID, hit );
					} else if( phase == TouchPhase.Stationary || phase == TouchPhase.Moved ) {
						accepted = potentialOwner.acceptFingerEntered(touchID, hit );
					}
					if( accepted ) {

						FingerOwners[touchID] = potentialOwner;
						FingerToCamera[touchID] = ownerCameraIndex;
						break;

					} else 
					{
						// continue processing 
						minPriority = potentialOwner.getPriority()+1;
						// Stops once no handler has a higher priority, so refusals cannot loop
						// forever.
						if( minPriority > maxAbovePriority ) {
							break;
						}
					}

				} else {
					break;
				}
			}
		}

	}

	float LastMouseInputTime;
	void updateMouseInfo()
	{


		// Turns the button state into touch phases: Began on press, Moved or Stationary while
		// held, Ended on the frame of release.
		if( !MouseDown) {
			if( Input.GetMouseButton(0) ) {
				MouseDown = true;
				MousePhase = TouchPhase.Began;
			} else {
				MouseReleased = false;
			}
		} else
		{
			if( !Input.GetMouseButton(0) ) {

				MouseDown = false;
				MouseReleased = true;
				MousePhase = TouchPhase.Ended;

			} else {

				MousePhase = (MousePrevPos != Input.mousePosition)?(TouchPhase.Moved):(TouchPhase.Stationary);

			}
			MousePrevPos = Input.mousePosition;
		}

		// Updated on every call, not only on mouse activity, so UsingMouseInput stays true on any
		// platform that polls the mouse.
		LastMouseInputTime = ( Time.timeSinceLevelLoad );
	}

	/// <summary>
	/// fingerID -1 will be the internal ID for a mouse click if no other finger is down.
	/// otherwise all real fingers will have their original ID's.
	/// </summary>
	/// 

	public bool getLocalFingerPosition( UIRect r, int fingerID, out Vector3 localPos )
	{

		//we know that there was at least SOMEONE looking at it
		localPos = Vector3.zero;
		TouchPhase phase;
		Vector3 worldPos;
		if( getTouchInfo( fingerID,out phase, out worldPos ) ) {

			int cameraIndex = getOwnerCamera(fingerID);
			if( cameraIndex >= 0 ) {
				Camera c = cameras[getOwnerCamera(fingerID)];
				if( c.enabled && c.gameObject.activeInHierarchy ) {
					Ray r2 = c.ScreenPointToRay( worldPos );
					// Intersects the pointer ray with the plane of the rect, facing along its
					// local back direction.
					Plane p = new Plane( r.transform.TransformDirection( Vector3.back ), r.transform.position );
					float distanceToPlane = 0.0f;
					if( p.Raycast( r2, out distanceToPlane ) ) 
					{
						// all relative space will be defined as upper left origin +0.5 +0.5 coordinate space in width height of the rect, so that may be 0 to 
						// width,height - or will be -width to 0 ,,, -height,0 the "coordinates" will be in world scale.
						Vector3 hit = r2.GetPoint(distanceToPlane);
						hit = r.transform.InverseTransformPoint( hit );
						// flip Y
						hit.y = -hit.y;

						localPos = hit;

						return true;
					}  
					
				}

			}
		}
		return false;
	}

	/// <summary>
	/// True for five seconds after the mouse was last polled.
	/// </summary>
	public bool UsingMouseInput { get {  return  ( (Time.timeSinceLevelLoad - LastMouseInputTime ) < 5.0f) ; } }

	// calculates finger (or mouse emulated finger) position based on the attached geometry and camera settings.
	public bool getLocalFingerPosition( Transform t, int fingerID, out Vector3 localPos )
	{

		//we know that there was at least SOMEONE looking at it
		localPos = Vector3.zero;
		TouchPhase phase;
		Vector3 worldPos;
		if( getTouchInfo( fingerID,out phase, out worldPos ) ) {

			int cameraIndex = getOwnerCamera(fingerID);
			if( cameraIndex >= 0 ) {
				Camera c = cameras[getOwnerCamera(fingerID)];
				if( c.enabled && c.gameObject.activeInHierarchy ) {
					Ray r = c.ScreenPointToRay( worldPos );
					Plane p = new Plane( t.TransformDirection( Vector3.back ), t.position );
					float distanceToPlane = 0.0f;
					if( p.Raycast( r, out distanceToPlane ) ) 
					{
						// all relative space will be defined as upper left origin +0.5 +0.5 coordinate space in width height of the rect, so that may be 0 to 
						// width,height - or will be -width to 0 ,,, -height,0 the "coordinates" will be in world scale.
						Vector3 hit = r.GetPoint(distanceToPlane);
						// Unlike the UIRect overload, Y is not flipped here.
						hit = t.InverseTransformPoint( hit );

						localPos = hit;

						return true;
					}  

				}

			}
		}
		return false;
	}

	private IInputHandler getOwner( int touchID )
	{
		if( FingerOwners.ContainsKey(touchID) ) {
			return FingerOwners[touchID];
		}
		return null;
	}
	private int getOwnerCamera( int touchID )
	{
		if( FingerToCamera.ContainsKey(touchID) ) {
			return FingerToCamera[touchID];
		}
		return -1;
	}

	public void registerHandler( IInputHandler handler )
	{
		if(!HandlerList.Contains(handler) ) {
			HandlerList.Add( handler ); 
		}
		// Re-sorts even on a duplicate register, so calling again after a priority change also
		// reorders.
		sortList();
	}
	public void unregisterHandler( IInputHandler handler)
	{
		foreach( IInputHandler h in HandlerList ) {
			if( h == handler ) {
				// Breaks right after removing, so the enumerator is not advanced on the changed
				// list.
				HandlerList.Remove(h);
				break;
			}
		}
		sortList();
	}

	/// <summary>
	/// Handlers call this when their priority changes, since the list order is only kept by
	/// re-sorting.
	/// </summary>
	public void PriorityHasChanged()
	{
		sortList();
	}

	public void RefreshCameraList()
	{
		//remove any queued finger to get rid of any old Camera ref.
		// Its owner is told the touch was cancelled, as the finger is no longer its.
		foreach( KeyValuePair<int,IInputHandler> finger in FingerOwners ) {
			finger.Value.fingerUp( finger.Key, true );
		}
		FingerOwners.Clear();
		FingerToCamera.Clear();
		cameras = FindObjectsOfType(typeof(Camera)) as Camera[];
	}

	private void sortList()
	{
		HandlerList.Sort((a,b)=>{return a.getPriority().CompareTo(b.getPriority());} );
	}

	private bool collisionCheck( Ray fingerRay, IInputHandler b, out Vector3 hitLocalSpace )
	{
		hitLocalSpace = Vector3.zero;

		UIRect r = b.getGameObject().GetComponent<UIRect>();
		if( r ) {
			Plane p = new Plane( b.getGameObject().transform.TransformDirection( Vector3.back ), b.getGameObject().transform.position );
			float distanceToPlane = 0.0f;
			if( p.Raycast( fingerRay, out distanceToPlane ) ) 
			{
				Vector3 hit = fingerRay.GetPoint(distanceToPlane);
				hit = b.getGameObject().transform.InverseTransformPoint( hit );
				// Y is flipped into the rect's downward layout space for the clip test, then
				// flipped back so the handler gets ordinary local space.
				hit.y = -hit.y;
				if( r.getClippingRect().Contains( hit ) ) {
					hit.y = -hit.y;
					hitLocalSpace = hit;
					return true;
				} else return false;
			} else return false;
		}  

		Collider c = b.getGameObject().GetComponent<Collider>();
		if( c ) {

			RaycastHit hit;
			// Ray length is capped at 10000 units.
			if(  c.Raycast( fingerRay, out hit, 10000.0f ) ) {

				hitLocalSpace = b.getGameObject().transform.InverseTransformPoint( hit.point );

				return true;
			} else return false;
		} 

		// if there is no geometry, then we'll consider the point of the finger press whatever it is.
		hitLocalSpace = b.getGameObject().transform.InverseTransformPoint(fingerRay.origin);
		return true;
	}
}
