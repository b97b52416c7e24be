/*
 * Lets the player turn a grabbed product with one or two fingers and scan it, then flies it into
 * the bag. UIProductGrabber hands over a product through OnGrabProduct, which either beeps at once
 * (autoscan) or raises input priority and starts BringProduct. Update turns finger movement into
 * rotation and leftover spin. A successful scan or keypad code calls OnBeep, which starts
 * ScanSequence. ScanSequence clears m_Product, animates the product into the bag and returns it to
 * ProductPool. Reset stops the BringProduct and ScanSequence coroutines and clears the finger
 * slots, spin and keypad state, so it must run before the next product is handled.
 */
using UnityEngine;
using System.Collections;

public class UIProductSpinner : UIWidgetBase, IInputHandler
{
	public Camera MainCameraRef;
	public Camera UICameraRef;

	public int PriorityWhenSpinning = 10;
	public int PriorityWhenNotSpinning = 100;
	public float SpinDamping = 0.95f;
	public float BringProductDuration = 1.0f;
	public AnimationCurve BringProductMovementCurve;
	public AnimationCurve BringProductScaleCurve;

	private const int NO_FINGER = -99;

	/// <summary>
	/// Two tracking slots hold finger ids, with NO_FINGER marking a free slot; any finger beyond
	/// the second is not tracked.
	/// </summary>
	private int[] Fingers = new int[] { NO_FINGER, NO_FINGER };
	private Vector3[] FingerStartPos = new Vector3[] { Vector3.zero, Vector3.zero };
	private Vector3[] LastFingerPos = new Vector3[] { Vector3.zero, Vector3.zero };
	private Vector3[] CurFingerPos = new Vector3[] { Vector3.zero, Vector3.zero };
	/// <summary>
	/// Leftover spin speed in degrees per second, applied about SpinAxis while no finger is down.
	/// </summary>
	private float SpinInertia = 0.0f;
	private Vector3 SpinAxis = Vector3.zero;

	private Product m_Product = null;
	private UIProductGrabber m_Grabber = null;

	private InputManager m_InputMgr;

	public Scanline ScanlineRef;
	public Vector2 ScanFailScaleFactor = Vector2.one;
	public float FailWiggleDuration = 0.33f;

	public Transform BagTargetRef;
	public ParticleSystem MoneyParticlesRef;
	public Animator FlashAnimatorRef;
	public Animator BeepAnimationRef;

	private Fabric.EventManager m_EventMgr;

	public bool DropEnabled = true;

	public GameObject FlashRef;

	public UIImageRect ScanFailFrame0;
	private bool FailWiggling;
	private float FailWiggleT;

	public UITextRect CodeDisplayRef;
	public UIRect TenkeyRef;
	public UIRect CodeSheetRef;

	private bool ShowingCode;
	private string CodeString = string.Empty;

	bool IInputHandler.acceptFingerDown( int id, Vector3 localPos )
	{
		for( int i = 0; i < 2; ++i )
		{
			// Fills the first free slot and seeds all three position arrays with the touch point,
			// so the first movement delta is zero. When both slots are taken the finger is not
			// tracked, but true is still returned.
			if( Fingers[i] == NO_FINGER )
			{
				Fingers[i] = id;
				FingerStartPos[i] = localPos;
				LastFingerPos[i] = localPos;
				CurFingerPos[i] = localPos;
				return true;
			}
		}

		return true;
	}

	bool IInputHandler.acceptFingerEntered( int id, Vector3 localPos )
	{
		for( int i = 0; i < 2; ++i )
		{
			if( Fingers[i] == NO_FINGER )
			{
				Fingers[i] = id;
				FingerStartPos[i] = localPos;
				LastFingerPos[i] = localPos;
				CurFingerPos[i] = localPos;
				return true;
			}
		}

		return true;
	}

	void IInputHandler.fingerStayed( int id, Vector3 localPos )
	{
		for( int i = 0; i < 2; ++i )
		{
			if( Fingers[i] == id )
			{
				// Shifts the previous report into LastFingerPos, so Update works from the movement
				// between the last two reports.
				LastFingerPos[i] = CurFingerPos[i];
				CurFingerPos[i] = localPos;
			}
		}
	}

	bool IInputHandler.releaseFingerLeft( int id )
	{
		return false;
	}

	void IInputHandler.fingerUp( int id, bool wasCancel )
	{
		for( int i = 0; i < 2; ++i )
		{
			if( Fingers[i] == id )
			{
				Fingers[i] = NO_FINGER;
			}
		}
	}

	void IInputHandler.fingerStolen( int id )
	{
		for( int i = 0; i < 2; ++i )
		{
			if( Fingers[i] == id )
			{
				Fingers[i] = NO_FINGER;
			}
		}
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

	// Use this for initialization
	void Start()
	{
		// Starts at the idle priority; only OnGrabProduct switches to PriorityWhenSpinning.
		Priority = PriorityWhenNotSpinning;

		m_InputMgr = FindObjectOfType( typeof( InputManager ) ) as InputManager;

		if( m_InputMgr )
		{
			m_InputMgr.registerHandler( this );
		}

		// Kept hidden until a scannable product is grabbed.
		ScanlineRef.gameObject.SetActive( false );

		m_EventMgr = Fabric.EventManager.Instance;
	}

	// Update is called once per frame
	void Update()
	{
		// How many fingers are down?		
		int numDown = 0;
		int firstDown = NO_FINGER;
		for( int i = 0; i < 2; ++i )
		{
			if( Fingers[i] != NO_FINGER )
			{
				if( firstDown == NO_FINGER )
				{
					firstDown = i;
				}					

				numDown++;
			}
		}

		// No fingers down, so rotate the product by the current inertia
		if( numDown == 0 && SpinInertia > 0 )
		{
			if( m_Product != null )
			{
				// SpinInertia is degrees per second and is damped once per frame. At 0.95 it drops
				// to about 60% after ten frames.
				m_Product.transform.Rotate( SpinAxis, SpinInertia * Time.deltaTime, Space.World );
			}

			SpinInertia *= SpinDamping;
		}

		if( numDown > 0 )
		{
			if( m_Product != null )
			{
				if( m_Product.ProductCategory == Product.Category.Scannable )
				{
					ScanlineRef.gameObject.SetActive( true );
				}
			
				Quaternion quat = Quaternion.identity;
				
				Vector3 lastPos = Vector3.zero;
				Vector3 currentPos = Vector3.zero;
				Vector3 cross = Vector3.zero;
				Vector3 axis = Vector3.zero;

				if( numDown == 1 )
				{
					currentPos = CurFingerPos[firstDown];
					lastPos = LastFingerPos[firstDown];
				}
				else if( numDown == 2 )
				{
					Quaternion quat2 = Quaternion.identity;
					
					// Index of the other finger, since with two fingers down both slots are in
					// use.
					int ii = ( firstDown == 0 ) ? 1 : 0;

					Vector3 dir0 = ( LastFingerPos[firstDown] - LastFingerPos[ii] ).normalized;
					Vector3 dir1 = ( CurFingerPos[firstDown] - CurFingerPos[ii] ).normalized;

					// Both directions are unit length, so the cross magnitude is the sine of the
					// angle between them. For a small twist of 0.05 rad this gives about 5.7
					// degrees after the doubling below.
					cross = Vector3.Cross( dir0, dir1 );

					// This only rotates about the Z-axis
					axis = MainCameraRef.transform.TransformDirection( Vector3.forward * Mathf.Sign( cross.z ) );
					quat2 = Quaternion.AngleAxis( cross.magnitude * Mathf.Rad2Deg * 2.0f, axis );

					quat = quat * quat2;

					// With two fingers, the drag is measured at their midpoint, so moving both
					// together turns the product like a single finger would.
					lastPos = ( LastFingerPos[firstDown] + LastFingerPos[ii] ) * 0.5f;
					currentPos = ( CurFingerPos[firstDown] + CurFingerPos[ii] ) * 0.5f;
				}

				// Reuses cross: the drag rotated a quarter turn in the screen plane gives the tilt
				// axis, and its length is the drag length. A 20-unit drag becomes a 10 degree turn
				// below.
				cross = Vector3.Cross( currentPos - lastPos, Vector3.forward );
				axis = MainCameraRef.transform.TransformDirection( cross.normalized );

				// Give a slight pull towards turning in the Z direction if the 
				// finger is overlapping the product
				UIRect rect = GetComponent<UIRect>();
				if( rect )
				{
					// For a 200 by 300 rect, halfMaxDimension is 70 and quarterMaxDimension about
					// 23.1, so the pull toward the Z axis ramps up between those distances from
					// the centre.
					float halfMaxDimension = Mathf.Min( rect.Width, rect.Height ) * 0.35f;
					float quarterMaxDimension = halfMaxDimension * 0.33f;

					// Measures the finger from the rect centre, with Y negated because the rect
					// extends downward from its origin.
					Vector3 worldPos = currentPos - new Vector3( rect.Width * 0.5f, rect.Height * -0.5f, 0.0f); 
					float magnitude = worldPos.magnitude;
					if( magnitude > quarterMaxDimension )
					{	
						Vector3 normal = MainCameraRef.transform.TransformDirection( Vector3.forward * Mathf.Sign( Vector3.Cross( worldPos, currentPos - lastPos ).z ) );

						float t =  Mathf.Clamp( ( magnitude - quarterMaxDimension ) / ( halfMaxDimension - quarterMaxDimension ), 0.0f, 1.0f );
						// d is 1 for a drag across the radius and 0 for one along it, so only
						// circular motion near the edge turns toward a Z spin.
						float d = 1.0f - Mathf.Abs( Vector3.Dot( worldPos.normalized, ( currentPos - lastPos ).normalized ) );
						axis = Vector3.Lerp( axis, normal, t * d );
					}
				}

				quat = quat * Quaternion.AngleAxis( cross.magnitude * 0.5f, axis );

				Vector3 newAxis;
				float newAngle;

				quat.ToAngleAxis( out newAngle, out newAxis );

				// Clamp inertia on mobile devices
				if( SystemInfo.deviceType == DeviceType.Handheld || 
					SystemInfo.deviceType == DeviceType.Unknown )
				{
					// A 1920-pixel screen at 320 dpi is 6 inches, which gives a 1.4x multiplier; a
					// dpi of 0 makes the ratio infinite, which clamps to 10 and gives 3x.
					float inches = Mathf.Clamp( Screen.height / Screen.dpi, 5.0f, 10.0f );
					newAngle *= Mathf.Lerp( 1.0f, 3.0f, ( inches - 5.0f ) / 5.0f );
				}

				m_Product.transform.Rotate( newAxis, newAngle, Space.World );

				// We only want to update the inertia axis if the angle is big enough
				// to be considered deliberate
				const float SENSITIVITY = 0.1f;
				if( newAngle > SENSITIVITY )
				{
					// A dot above 0.4 means the new axis is within about 66 degrees of the current
					// one, so it is blended in 20%; otherwise it replaces the axis. A zero
					// SpinAxis normalizes to zero and is always replaced.
					if( Vector3.Dot( SpinAxis.normalized, newAxis.normalized ) > 0.4f )
					{
						SpinAxis = Vector3.Lerp( SpinAxis, newAxis, 0.2f ).normalized;
					}
					else
					{
						SpinAxis = newAxis;
					}

					// Converts this frame's angle to degrees per second and moves the inertia 20%
					// toward it, smoothing out uneven frames.
					SpinInertia = Mathf.Lerp( SpinInertia, newAngle / Time.deltaTime, 0.2f );
				}
				else
				{
					SpinInertia = Mathf.Lerp( SpinInertia, 0.0f, 0.2f );
				}
			}
		}
	}

	public void OnGrabProduct( UIProductGrabber grabber )
	{
		bool isAutoscan = false;

		m_Grabber = grabber;
		m_Product = m_Grabber.GrabbedProduct;
		m_Product.Pickup();

		// Autoscan is checked after Pickup and before OnPickupProduct, and decides whether the
		// player handles the product at all.
		isAutoscan = GameLogicManager.Instance.ShouldAutoScan( m_Product );
		m_Product.rigidbody.isKinematic = true;
		GameLogicManager.Instance.OnPickupProduct( m_Product );

		if( !isAutoscan )
		{
			// Raises this handler to PriorityWhenSpinning; the input manager is told so it picks
			// up the change.
			Priority = PriorityWhenSpinning;
			m_InputMgr.PriorityHasChanged();

			if( m_Product.ProductCategory == Product.Category.Scannable )
			{
				ScanlineRef.gameObject.SetActive( true );
				ScanlineRef.Reset();
				ScanlineRef.SetProduct( m_Product );
			}
			else
			{
				// Non-scannable products are entered through the keypad, so any earlier code is
				// cleared.
				CodeString = string.Empty;
				CodeDisplayRef.SetText( string.Empty );
			}

			// Started by name so Reset can stop it with StopCoroutine.
			StartCoroutine( "BringProduct" );
		}
		else
		{
			OnBeep();

			GameLogicManager.Instance.OnAutoScan();
		}
	}

	public void SetProduct( Product p )
	{
		m_Product = p;

		// Unlike OnGrabProduct, this leaves priority and the keypad unchanged.
		if( m_Product.ProductCategory == Product.Category.Scannable )
		{
			ScanlineRef.gameObject.SetActive( true );
			ScanlineRef.Reset();
			ScanlineRef.SetProduct( m_Product );
		}
	}

	IEnumerator BringProduct()
	{
		// Scannable items are moved slightly farther back and have no "up" factor
		float distFactor = ( m_Product.ProductCategory == Product.Category.Scannable ) ? 1.6f : 2.0f;
		float upFactor = ( m_Product.ProductCategory == Product.Category.Scannable ) ? 0.0f : 0.4f;
	
		Vector3 startPos = m_Product.transform.position;
		Vector3 worldPos = MainCameraRef.transform.TransformPoint( new Vector3( 0, m_Product.TapRadius * upFactor, m_Product.TapRadius * distFactor ) );
		Quaternion startRot = m_Product.transform.rotation;
		Quaternion endRot = m_Product.transform.rotation;
		Vector3 origScale = m_Product.transform.localScale;

		if( m_Product.ProductCategory == Product.Category.Produce )
		{
			TenkeyRef.GetComponent<SimpleUISlide>().GoIn( BringProductDuration * 0.5f );
			CodeSheetRef.GetComponent<SimpleUISlide>().GoIn( BringProductDuration * 0.5f );
			ShowingCode = true;
		}

		float timer = 0.0f;
		float duration = BringProductDuration;
		while( timer < duration )
		{
			// Ends early when m_Product is cleared, for example by Reset or ScanSequence.
			if( m_Product != null )
			{
				m_Product.transform.position = startPos + ( worldPos - startPos ) * BringProductMovementCurve.Evaluate( Mathf.Clamp( timer / duration, 0.0f, 1.0f ) ); 
				// Rotation finishes at 70% of the duration; endRot is read from the same transform
				// as startRot.
				m_Product.transform.rotation = Quaternion.Slerp( startRot, endRot, Mathf.Clamp( timer / ( duration * 0.7f ), 0.0f, 1.0f ) );
				m_Product.transform.localScale = origScale * BringProductScaleCurve.Evaluate( Mathf.Clamp( timer / duration, 0.0f, 1.0f ) );

				timer += Time.deltaTime;

				yield return new WaitForEndOfFrame();
			}
			else
			{
				break;
			}
		}

		if( m_Product != null )
		{
			// Snaps to the target because the timer can stop short of the duration, and restores
			// the scale so the scale curve only acts during the move.
			m_Product.transform.position = worldPos;
			m_Product.transform.localScale = origScale;
		}
	}

	public Product SpinProduct
	{
		get
		{
			return m_Product;
		}
	}

	public void Reset()
	{
		StopCoroutine( "BringProduct" );
		StopCoroutine( "ScanSequence" );

		m_Product = null;

		// Clears fingers so stale ids cannot keep rotating the next product.
		for( int i = 0; i < 2; ++i )
		{
			Fingers[i] = NO_FINGER;
		}

		SpinInertia = 0.0f;

		Priority = PriorityWhenNotSpinning;
		if( m_InputMgr != null )
		{
			m_InputMgr.PriorityHasChanged();
		}

		ScanFailFrame0.gameObject.SetActive( false );

		if( ShowingCode )
		{
			ShowingCode = false;
			TenkeyRef.GetComponent<SimpleUISlide>().GoOut( 0.0f );
			CodeSheetRef.GetComponent<SimpleUISlide>().GoOut( 0.0f );
		}
	}

	public void OnBeep()
	{
		// Captured first because StartCoroutine runs ScanSequence up to its first yield at once,
		// and that part sets m_Product to null.
		Product beeped = m_Product;
		if( DropEnabled )
		{
			StartCoroutine( "ScanSequence", GameLogicManager.Instance.ShouldAutoScan( m_Product ) );
		}

		if( Target != null )
		{
			Target.SendMessage( "OnBeep", beeped, SendMessageOptions.DontRequireReceiver );
		}
	}

	public void OnBeepFail( GameObject barcode )
	{
		// The wiggle itself is advanced by BarcodeIsVisible while the barcode stays visible.
		FailWiggling = true;
		FailWiggleT = 0.0f;
	}

	public void BarcodeIsVisible( GameObject barcode )
	{
		if( m_Product == null )
		{
			ScanFailFrame0.gameObject.SetActive( false );
			return;
		}

		Vector3 screenP0 = MainCameraRef.WorldToScreenPoint( barcode.transform.position );
		// Half the barcode width on screen is the distance from its centre to its "Edge" child;
		// both points are mapped into UI camera space at the frame's depth.
		Vector3 screenP1 = MainCameraRef.WorldToScreenPoint( barcode.transform.FindChild( "Edge" ).position );

		Vector3 midPoint = UICameraRef.ScreenToWorldPoint( screenP0 );
		midPoint.z = ScanFailFrame0.transform.position.z;

		Vector3 endPoint = UICameraRef.ScreenToWorldPoint( screenP1 );
		endPoint.z = midPoint.z;

		Vector3 direction = endPoint - midPoint;

		float radians = Mathf.Atan2( direction.y, direction.x );
		// decimalDot is the absolute cosine of the barcode's tilt from horizontal. With a 20
		// degree threshold (0.94), a 30 degree tilt (0.87) shows yellow and a 70 degree tilt
		// (0.34, below 0.47) shows red.
		float decimalDot = Mathf.Abs( Vector3.Dot( Vector3.right, direction.normalized ) );
		float dotThreshold = Mathf.Cos( ScanlineRef.HorizontalAlignmentThreshold * Mathf.Deg2Rad );

		ScanFailFrame0.gameObject.SetActive( true );
		Vector3 wiggleOffset = Vector3.zero;
		if( FailWiggling )
		{
			// Clamping lets the time reach FailWiggleDuration exactly, so the equality check below
			// ends the wiggle. At 0.33 seconds the sine makes about two swings of up to 6 degrees.
			FailWiggleT = Mathf.Clamp( FailWiggleT + Time.deltaTime, 0.0f, FailWiggleDuration );
			wiggleOffset.z = Mathf.Sin( FailWiggleT * Mathf.PI * 12.0f ) * 6.0f;

			if( FailWiggleT == FailWiggleDuration )
			{
				FailWiggling = false;
			}
		}

		ScanFailFrame0.transform.position = midPoint; 
		// Only an aligned barcode turns the frame to match it; otherwise the frame stays flat
		// except for any wiggle.
		ScanFailFrame0.transform.localEulerAngles = ( decimalDot >= dotThreshold ) ? new Vector3( 0.0f, 0.0f, radians * Mathf.Rad2Deg ) : wiggleOffset;
		ScanFailFrame0.setSize( new Vector3( direction.magnitude * ScanFailScaleFactor.x, direction.magnitude * ScanFailScaleFactor.y, 0.0f ), true );
		ScanFailFrame0.TintColor = ( decimalDot < dotThreshold * 0.5f ) ? Color.red : ( decimalDot < dotThreshold ) ? Color.yellow : Color.green;
		ScanFailFrame0.markDirty( false );

		if( Target != null )
		{
			Target.SendMessage( "BarcodeIsVisible", SendMessageOptions.DontRequireReceiver );
		}
	}

	public void BarcodeIsNotVisible( GameObject barcode )
	{
		ScanFailFrame0.gameObject.SetActive( false );

		if( Target != null )
		{
			Target.SendMessage( "BarcodeIsNotVisible", SendMessageOptions.DontRequireReceiver );
		}
	}

	IEnumerator ScanSequence( bool wasAutoscan )
	{
		if( m_Product == null )
		{
			yield break;
		}

		// Runs synchronously from OnBeep up to the first yield, so m_Product is cleared before
		// OnBeep returns.
		GameLogicManager.Instance.OnBeep( m_Product );
		m_Product.Scanned();
		
		// Reset the variables so the next swipe can start
		// We don't reset the inertia
		Product prevProduct = m_Product;
		m_Product = null;

		// Remove it from the list so the spawner doesn't return it to the pool when
		// we reset everything
		ProductSpawner.Instance.SpawnedItems.Remove( prevProduct.gameObject );

		Priority = PriorityWhenNotSpinning;
		m_InputMgr.PriorityHasChanged();

		StartCoroutine( "Flash" );

		if( BeepAnimationRef != null )
		{
			float originalZ = BeepAnimationRef.transform.position.z;

			// Products without a barcode play the beep animation at their own position, mapped
			// from the main camera into UI space at the animation's own depth.
			Transform barcodeTransform = prevProduct.Barcode != null ? prevProduct.Barcode.transform : prevProduct.transform;
			Vector3 barcodePos = UICameraRef.ScreenToWorldPoint( MainCameraRef.WorldToScreenPoint( barcodeTransform.position ) );

			BeepAnimationRef.transform.position = new Vector3( barcodePos.x, barcodePos.y, originalZ );
			BeepAnimationRef.SetTrigger( "Beep" );
		}

		if( prevProduct.ProductCategory == Product.Category.Produce &&
			ShowingCode )
		{
			ShowingCode = false;
			TenkeyRef.GetComponent<SimpleUISlide>().GoOut( BringProductDuration * 0.5f );
			CodeSheetRef.GetComponent<SimpleUISlide>().GoOut( BringProductDuration * 0.5f );
		}

		yield return new WaitForSeconds( 0.1f );

		// Disable this stuff once we've grabbed the product
		ScanlineRef.gameObject.SetActive( false );
		ScanFailFrame0.gameObject.SetActive( false );

		// Move the product to the opening of the bag first
		Vector3 pA = prevProduct.transform.position;
		// A random handle sets the arc: normally pushed away from the camera, and for an autoscan
		// lifted 2 to 2.5 units so the product pops up first.
		Vector3 pA_Handle = pA + MainCameraRef.transform.TransformDirection( new Vector3( Random.Range( -0.5f, 2 ), 0, 2 ) );
		if( wasAutoscan )
		{
			pA_Handle = pA + new Vector3( Random.Range( -0.3f, 0.3f ), Random.Range( 2.0f, 2.5f ), Random.Range( -0.2f, 0.2f ) );
		}

		Vector3 pB = BagTargetRef.position;
		Vector3 pB_Handle = BagTargetRef.TransformPoint( new Vector3( Random.Range( -0.7f, 0.7f ), Random.Range( 4.0f, 4.5f ), Random.Range( -0.2f, 0.2f ) ) );
		
		Vector3 scaleA = prevProduct.transform.localScale;
		// The product shrinks to 75% over the 0.6 second flight while turning 240 degrees per
		// second about the camera's right axis.
		Vector3 scaleB = scaleA * 0.75f;

		float time = 0.0f;
		const float duration = 0.6f;
		Vector3 pos = Vector3.zero;
		while( time < duration )
		{
			Bezier.bezierInterp( ref pA, ref pA_Handle, ref pB, ref pB_Handle, time / duration, ref pos );

			prevProduct.transform.position = pos;
			Vector3 s = Vector3.Slerp( scaleA, scaleB, time / duration );
			if( wasAutoscan )
			{
				s *= BringProductScaleCurve.Evaluate( time / duration );
			}
			prevProduct.transform.localScale = s;
			prevProduct.transform.Rotate( MainCameraRef.transform.right, Time.deltaTime * 240.0f, Space.World );

			float prevTime = time;
			time += Time.deltaTime;

			// Fires once, on the frame that crosses 0.48 seconds, whatever the frame rate.
			if( prevTime < duration * 0.8f &&
				time >= duration * 0.8f )
			{
				MoneyParticlesRef.Play();
				FlashAnimatorRef.SetTrigger( "Flash" );

				GameLogicManager.Instance.OnBagEnter( prevProduct );

				m_EventMgr.PostEvent( "SFX/BagHit" );
			}

			yield return null;
		}

		yield return new WaitForSeconds( 0.5f );

		GameLogicManager.Instance.OnBag( prevProduct );

		// Waits one frame after OnBag before the object goes back to the pool.
		yield return null;
		ProductPool.Instance.Return( prevProduct.gameObject );
	}

	IEnumerator Flash()
	{
		if( FlashRef != null )
		{
			FlashRef.SetActive( true );
		}

		yield return new WaitForSeconds( 0.2f );

		if( FlashRef != null )
		{
			FlashRef.SetActive( false );
		}

		yield break;
	}

	public void OnButtonPress( UIButton b )
	{
		GameButton gb = b.GetComponent<GameButton>();
		if( gb != null &&
			m_Product != null )
		{
			// Keypad buttons give 0 to 9 counted from Keypad_0; other buttons fall outside that
			// range and are ignored.
			int num = (int)gb.ButtonType - (int)GameButton.ButtonFunction.Keypad_0;
			if( num >= 0 &&
				num <= 9 )
			{
				// Stops a running error flash so it cannot overwrite the new digit.
				StopCoroutine( "CodeFail" );

				// Codes are at most three digits; a fourth press starts a new entry with that
				// digit. For code "412", pressing 4, 1, 2 beeps, while pressing 5 first fails the
				// prefix check.
				if( CodeString.Length < 3 )
				{
					CodeString += (char)( '0' + num );
				}
				else
				{
					CodeString = ( ""+ (char)( '0' + num ) );
				}
				CodeDisplayRef.SetText( CodeString );

				if( m_Product.ProductCode == CodeString )
				{
					OnBeep();
				}
				else if( m_Product.ProductCode.Substring( 0, CodeString.Length ) != CodeString )
				{
					StartCoroutine( "CodeFail" );
				}
			}
		}
	}

	IEnumerator CodeFail()
	{
		// Clears the entry at once, then shows "ERR" three times over 0.6 seconds with an error
		// sound at each step.
		CodeString = string.Empty;

		for( int i = 0; i < 6; ++i )
		{
			CodeDisplayRef.SetText( i % 2 == 0 ? "ERR" : string.Empty );
			Fabric.EventManager.Instance.PostEvent( "UI/Error" );
			yield return new WaitForSeconds( 0.1f );
		}

		CodeDisplayRef.SetText( CodeString );
	}
}
