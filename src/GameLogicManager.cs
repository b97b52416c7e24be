/*
 * Runs one round of the checkout game and everything around it. Awake and Start load the sound and
 * difficulty settings, and ResetGame prepares a paused round. Other objects then report pickups,
 * scans, bagging and products hitting the ground, and this class updates score, blur, sparkles,
 * the combo meter and frenzy mode in response. The flags m_Paused, InFrenzy, FrenzyMeter and
 * m_Failing are shared by Update, the event handlers and several coroutines, and they decide what
 * each one does. The first product to hit the ground starts FailSequence, which plays the fail
 * camera, high score and challenge screens, then fires one of two game-over signals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;

using Fabric;

public class GameLogicManager : MonoBehaviour
{
	// Global Constants
	private const string PREF_SOUND = "Sound_SFX_Enabled";
	private const string PREF_MUSIC = "Sound_Music_Enabled";
	private const string PREF_DIFFICULTY = "Difficulty";
	private const string PREF_DIFFICULTY_VAL_EASY = "EASY";
	private const string PREF_DIFFICULTY_VAL_NORMAL = "NORMAL";
	private const string PREF_DIFFICULTY_VAL_HARD = "HARD";
	
	public const string PREF_HAS_SHOWN_TUTORIAL = "HasShownTutorial";
	/// <summary>
	/// The {0} slot takes a product name; having that key at all marks the unlock screen as shown.
	/// RoundCompleteUnlockProducts reads these keys and RecordShowedProductUnlock writes them.
	/// </summary>
	public const string PREF_SHOWN_PRODUCT_UNLOCK_FORMAT = "ShowedProductUnlock_{0}";
	
	public enum Difficulty { Easy, Normal, Hard };
	
	// SINGLETON
	private static GameLogicManager m_Instance = null;
	
	/// <summary>
	/// Set in Start, not Awake, so a caller running before this component's Start gets null, and a
	/// later Start on another instance replaces it.
	/// </summary>
	public static GameLogicManager Instance
	{
		get {
			return m_Instance;
		}
	}
	
	// Inspector settings
	private Difficulty m_DifficultySetting = Difficulty.Normal;
	
	public FlowInGameState InGameState;
	public UIProductGrabber GrabberRef;
	public UIProductSpinner SpinnerRef;
	public ConveyorBelt[] Conveyors;
	public Scanline ScanlineRef;
	/// <summary>
	/// Remembers whether the scanline was visible when the game was paused, so that unpausing shows
	/// it again only in that case.
	/// </summary>
	private bool ScanlineWasPaused;
	private bool m_Paused;
	
	public ChallengeUI ChallengeUIRef;
	public GameObject LevelUpRef;
	public GameObject NewHighScoreRootRef;
	
	public ConfettiEffect[] NewHighScoreConfettis; // bursts
	public ConfettiEffect NewHighScoreConfettiDrop; // rain
	
	public Transform FailCameraRootRef;
	public Camera FailCameraRef;
	public Transform FailCameraOffsetTransform;
	public AnimationCurve FailCameraMovementCurve;
	public AnimationCurve FailCameraLookCurve;
	
	public ParticleSystem FailParticles;
	public Transform GroundRef;
	
	public UITextRect ScoreTextRef;
	public PriceCallout PriceCalloutRef;
	
	public bool AllowAutoScan = true;
	
	public List<ReceiptItem> ReceiptItems = new List<ReceiptItem>();
	/// <summary>
	/// Held in cents; OnBag formats it as dollars for the score text.
	/// </summary>
	private int m_Score;
	private float m_SessionDuration;
	
	public Signal GameOverSignal;
	public Signal GameOverWithUnlockSignal;
	
	public TutorialManager TutorialRef;
	
	// Local state
	private bool m_Failing;
	
	// Blur stuff
	public bool UseBlur = true;
	public SimpleBlur BlurRef;
	public AnimationCurve BlurStrengthCurve;
	public float BlurMagnitudeAsPercentOfScreenWidth = 0.01f;
	public float BlurDuration = 0.33f;
	
	public Material ShadeMaterialRef;
	public GameObject ShadeObjRef;
	
	/// <summary>
	/// Layer given to a picked-up product so that it stays sharp while the blur is on; the Hilight
	/// layer is used instead when the product is the frenzy product.
	/// </summary>
	public int DontBlurLayer;
	public int HilightDontBlurLayer;
	
	Fabric.EventManager m_EventMgr;
	
	private bool m_SFX_Enabled = true;
	private bool m_MUSIC_Enabled = true;
	
	// Speed settings
	public float ConveyorSpeed_Easy = 1.0f;
	public float ConveyorSpeed_Normal = 1.0f;
	public float ConveyorSpeed_Hard = 1.0f;
	public float MouseInputConveyorSpeedFactor = 0.9f;
	
	public int LastPlace = -1;
	
	List<string> m_UnlockedProductList = new List<string>();
	
	///// Frenzy Stuff /////
	
	public Animator ComboScanAnimator;
	
	public float ComboDrainSpeed = 2.0f;
	/// <summary>
	/// Working drain rate in meter units per second. It starts at ComboDrainSpeed, and each frenzy
	/// adds ComboDrainSpeedUpPerFrenzy evaluated at the new frenzy count: with 2.0 and a curve
	/// value of 0.5 at 1, it becomes 2.5 after the first frenzy. ResetGame restores it.
	/// </summary>
	float m_ComboDrainSpeed;
	public AnimationCurve ComboDrainSpeedUpPerFrenzy;
	/// <summary>
	/// About one sixth, so six qualifying scans take an empty meter to full if nothing drains in
	/// between. OnBagEnter divides the meter by this value to get a combo count.
	/// </summary>
	public float ComboGainPerScan = 0.16667f;
	
	public bool UseFrenzyObject = false;
	public GameObject FrenzyEffectRoot;
	bool InFrenzy = false;
	/// <summary>
	/// Kept in 0..1 by clamping everywhere it is changed.
	/// </summary>
	float FrenzyMeter = 0.0f; // goes from 0 to 1 over combo length
	public LightMeter[] FrenzyLightMeters;
	public DiscoParty DiscoRef;
	public bool UseDisco = true;
	public float FrenzyDuration = 5.0f; // in seconds
	
	Product FrenzyProduct = null;
	public int FrenzyProductLayer;
	
	/// <summary>
	/// Used only in frenzy-object mode: set once a frenzy product has been picked, and cleared when
	/// a frenzy ends or when the frenzy product is scanned during a frenzy.
	/// </summary>
	bool FrenzyAvailable = false;
	int FrenzyCount = 0;
	
	public ParticleSystem[] SparkleParticles;
	public ConfettiEffect SparkleConfetti;
	
	public Transform[] BagTransforms;
	/// <summary>
	/// Filled in Start; BagWiggle always offsets from these, so repeated wiggles do not make the
	/// bags drift.
	/// </summary>
	Vector3[] BagOriginalPositions;
	
	//////
	
	public static int NumRoundsThisSession = 0;
	
	InputManager m_InputManager;
	
	/// <summary>
	/// True only while FailSequence waits for the challenge screen to be dismissed; it lets Escape
	/// in Update queue that dismissal.
	/// </summary>
	bool m_WaitingForChallengeDismiss;
	
	// Properties
	public int Score
	{
		get { return m_Score; }
	}
	
	public float SessionDuration
	{
		get { return m_SessionDuration; }
	}

	/**
	 * Awake() is called first even before Start()
	 */ 
	void Awake ()
	{
		// A missing key keeps the default of true, and any nonzero stored value means enabled.
		// Only the fields are set here; the mixer mute presets are posted by the property setters.
		if( PlayerPrefs.HasKey( PREF_SOUND ) )
		{
			int sound = PlayerPrefs.GetInt( PREF_SOUND );
		
			if( sound == 0 ) 
			{
				m_SFX_Enabled = false;
			}
			else
			{
				m_SFX_Enabled = true;
			}
		}
		
		if( PlayerPrefs.HasKey( PREF_MUSIC ) )
		{
			int music = PlayerPrefs.GetInt( PREF_MUSIC );
		
			if( music == 0 ) 
			{
				m_MUSIC_Enabled = false;
			}
			else
			{
				m_MUSIC_Enabled = true;
			}
		}
	}
	
	/**
	 * Use this for initialization
	 */
	void Start ()
	{
		// Set my singleton instance
		m_Instance = this;
		
		// _getConveyorSpeed reads UsingMouseInput from this, so an InputManager must be in the
		// scene before ResetGame or a frenzy runs.
		m_InputManager = FindObjectOfType<InputManager>();
		
		m_ComboDrainSpeed = ComboDrainSpeed;
		
		// A stored string that matches none of the three values leaves the difficulty at Normal.
		if( PlayerPrefs.HasKey( PREF_DIFFICULTY ) )
		{
			string difValue = PlayerPrefs.GetString( PREF_DIFFICULTY );
			
			if( difValue == PREF_DIFFICULTY_VAL_EASY )
			{
				m_DifficultySetting = Difficulty.Easy;
			}
			else if( difValue == PREF_DIFFICULTY_VAL_NORMAL )
			{
				m_DifficultySetting = Difficulty.Normal;
			}
			else if( difValue == PREF_DIFFICULTY_VAL_HARD )
			{
				m_DifficultySetting = Difficulty.Hard;
			}
		}
		
		BagOriginalPositions = new Vector3[BagTransforms.Length];
		
		for( int b = 0; b < BagTransforms.Length; b++ )
		{
			BagOriginalPositions[b] = BagTransforms[b].position;
		}
		
		m_EventMgr = Fabric.EventManager.Instance;
	}
	
	public void Update()
	{
		// Mirrors InFrenzy into the shared audio pitch state every frame.
		if ( InFrenzy == true )
		{
			AudioObject.audioPitchState = 1;
		}
		else if( InFrenzy == false )
		{
			AudioObject.audioPitchState = 0;
		}
		
		// UPDATE FRENZY STUFF
		if( FrenzyAvailable == false && InFrenzy == false && UseFrenzyObject == true )
		{
			if( ProductSpawner.Instance.SpawnedItems.Count > 3 )
			{
				FrenzyAvailable = true;
				_getNewFrenzyProduct();
			}
		}
		else if( InFrenzy == false )
		{
			// drain right away
			if( FrenzyMeter > 0.0f && !m_Paused )
			{
				FrenzyMeter = Mathf.Clamp( FrenzyMeter - (m_ComboDrainSpeed * Time.deltaTime), 0.0f, 1.0f );
			}
			
			foreach( LightMeter lm in FrenzyLightMeters )
			{
				lm.Value = FrenzyMeter;
			}
		}
		else
		{
			// drains over the frenzy duration
			if( !m_Paused )
			{
				FrenzyMeter = Mathf.Clamp( FrenzyMeter - Time.deltaTime / FrenzyDuration, 0.0f, 1.0f );
			}
			
			if( FrenzyMeter <= 0.0f )
			{
				_setFrenzy( false );
			}
		}
		
		// Only unpaused time counts toward the session length.
		if (!m_Paused)
			m_SessionDuration += Time.deltaTime;
		
		
		// Escape does anything only while FailSequence is waiting on the challenge screen.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (m_WaitingForChallengeDismiss)
			{
				ChallengeUIRef.DismissQueued = true;
			}
		}
		
	}
	
	//****************/
	// PUBLIC METHODS
	//****************/
	
	public void ResetGame()
	{
		// Returns every system to a fresh round and ends by pausing, so the caller must unpause to
		// start play. Drain speed and FrenzyCount are restored before _setFrenzy(false), which
		// also stops any running frenzy coroutines.
		ProductSpawner.Instance.Reset();
		
		GrabberRef.Reset();
		SpinnerRef.Reset();
		FailCameraRootRef.gameObject.SetActive( false );
		FailCameraRef.enabled = false;
		
		ScanlineRef.gameObject.SetActive( false );
		
		m_Failing = false;
		
		m_Score = 0;
		ScoreTextRef.SetText( "$0.00" );
		
		m_SessionDuration = 0.0f;
		
		ReceiptItems.Clear();
		
		SetBlurNow( false );
		
		// Reset the conveyors
		m_ComboDrainSpeed = ComboDrainSpeed;
		
		FrenzyCount = 0;
		_setFrenzy( false );
		
		// Speed comes from the current difficulty and input mode, so a difficulty change takes
		// effect here.
		float speed = _getConveyorSpeed();
		foreach( ConveyorBelt cb in Conveyors )
		{
			cb.Speed = speed;
		}
		
		foreach( LightMeter lm in FrenzyLightMeters )
		{
			lm.Value = 0.0f;
		}
		
		ChallengeManager.Instance.OnGameReset();
		
		TutorialRef.gameObject.SetActive( false );
		
		ProductSpawner.Instance.enabled = true;
		
		LastPlace = -1;
		
		SetGamePaused(true);
	}
	
	/// <summary>
	/// Only the presence of the key is checked, and this method does not set it. The spawner stays
	/// off because SetGamePaused(false) will not re-enable it while the tutorial object is active.
	/// </summary>
	public void ShowTutorial()
	{
		// Only show once per install
		if ( ! PlayerPrefs.HasKey( PREF_HAS_SHOWN_TUTORIAL ) )
		{
			TutorialRef.BeginTutorial();
			ProductSpawner.Instance.enabled = false;
		}
	}
	
	/// <summary>
	/// Pausing touches the spawner, conveyors, scanline, tutorial root, pausable rigidbodies, light
	/// meters and the combo animator. Pause and unpause calls should alternate: a second pause
	/// finds the scanline already hidden and clears ScanlineWasPaused, so the next unpause would
	/// leave the scanline hidden.
	/// </summary>
	public void SetGamePaused(bool paused)
	{
		// set the conveyors?
		if (paused)
		{
			m_Paused = true;
			
			ProductSpawner.Instance.enabled = false;
			
			foreach( ConveyorBelt cb in Conveyors )
			{
				cb.SetPaused( true );
			}
			
			if (ScanlineRef.gameObject.activeInHierarchy)
			{
				ScanlineWasPaused = true;
				ScanlineRef.gameObject.SetActive( false );
			}
			else
			{
				ScanlineWasPaused = false;
			}
			
			if (TutorialRef.gameObject.activeInHierarchy)
			{
				TutorialRef.TutorialRootRef.gameObject.SetActive( false );
			}
		}
		else
		{
			m_Paused = false;
			
			if (!TutorialRef.gameObject.activeInHierarchy)
			{
				ProductSpawner.Instance.enabled = true;
			}
			
			foreach( ConveyorBelt cb in Conveyors )
			{
				cb.SetPaused( false );
			}
			if (ScanlineWasPaused)
			{
				ScanlineRef.gameObject.SetActive( true );
			}
			
			if (TutorialRef.gameObject.activeInHierarchy)
			{
				TutorialRef.TutorialRootRef.gameObject.SetActive( true );
			}
		}
		
		// Searches the scene on each call. The product held in the spinner is skipped so it keeps
		// its own motion, and disabled components are left as they are.
		Object[] pausables = FindObjectsOfType( typeof( PausableRigidBody ) );
		foreach( PausableRigidBody prb in pausables )
		{
			if( SpinnerRef.SpinProduct != null
				&& prb.gameObject == SpinnerRef.SpinProduct.gameObject )
			{
				continue;
			}
			
			if( prb.enabled == false )
			{
				continue;
			}
			
			if( paused )
				prb.Pause();
			else
				prb.Unpause();
		}
		
		foreach (LightMeter meter in FrenzyLightMeters)
		{
			meter.SetPaused( paused );
		}
		
		// Animator paused/unpaused
		ComboScanAnimator.speed = paused ? 0.0f : 1.0f;
	}
	
	/**
	 * Called when you actually pick up a product
	 */ 
	public void OnPickupProduct( Product p )
	{
		// Not done during a frenzy, so products are never blurred or lifted then. The product goes
		// to a layer the blur does not touch before the blur fades in, with a direction of 1.
		if( !InFrenzy )
		{
			if( UseFrenzyObject == true )
			{
				_changeLayersRecursively( p.transform, p == FrenzyProduct ? HilightDontBlurLayer : DontBlurLayer );
			}
			else
			{
				_changeLayersRecursively( p.transform, DontBlurLayer );
			}
			StartCoroutine( "BlurSequence", 1 );
		}
 	}
	
	/** 
	 * Called when you actually scan the barcode on a product
	 */ 
	public void OnBeep( Product p )
	{
		// Once a product has hit the ground, later scans are ignored, so the score and meter stop
		// changing.
		if( m_Failing ) return;
		
		m_EventMgr.PostEvent( "SFX/Beep/Success" );
		
		ProfileManager profile = ProfileManager.Instance;
		if( profile )
		{
			profile.ProductScanned( p );
		}
		
		ChallengeManager challenge = ChallengeManager.Instance;
		if( challenge )
		{
			challenge.OnProductScanned( p );
		}
		
		ProductSpawner.Instance.ProductScanned( p );
		
		if( !InFrenzy )
		{
			// Fades the blur out and, after 0.2 s, returns the product to the default layer.
			StartCoroutine( "BlurSequence", -1 );
			
			StartCoroutine( "SetProductLayer", p );
		}
		
		if( !InFrenzy )
		{
			// Update the combo meter (and the lights, too!)
			float prevMeter = FrenzyMeter;
			
			// In frenzy-object mode only the chosen frenzy product adds to the meter; otherwise
			// every scan does. For example, 0.30 + 0.16667 gives 0.46667, which crosses 0.32 and
			// rings the first bell.
			if( FrenzyProduct == p || UseFrenzyObject == false )
			{
				FrenzyMeter = Mathf.Clamp( FrenzyMeter + ComboGainPerScan, 0.0f, 1.0f );
			}
			
			foreach( LightMeter lm in FrenzyLightMeters )
			{
				lm.Value = FrenzyMeter;
			}

			// While the meter sits below the first threshold, the chant is stopped.
			if( FrenzyMeter < 0.32f )
			{
				Fabric.EventManager.Instance.PostEvent( "Chant/SwitchStart", Fabric.EventAction.StopSound, AudioObject.audioObject );
			}
			
			if( prevMeter < 0.32f && FrenzyMeter >= 0.32f )
			{
				Fabric.EventManager.Instance.PostEvent("SFX/ComboMeter/BellOne");
				
				// The chant is only started if it is not already playing.
				if( !Fabric.EventManager.Instance.IsEventActive("Chant/SwitchStart", AudioObject.audioObject ) )
				{
					Fabric.EventManager.Instance.PostEvent( "Chant/Switch", Fabric.EventAction.SetSwitch, "ChantOne", AudioObject.audioObject );
					Fabric.EventManager.Instance.PostEvent( "Chant/SwitchStart", AudioObject.audioObject );
				}
			}
			
			if( prevMeter < 0.70f && FrenzyMeter >= 0.70f )
			{
				Fabric.EventManager.Instance.PostEvent("SFX/ComboMeter/BellTwo");
				Fabric.EventManager.Instance.PostEvent( "Chant/Switch", Fabric.EventAction.SetSwitch, "ChantTwo", AudioObject.audioObject );
			}
			
			if( prevMeter < 0.95f && FrenzyMeter >= 0.9f )
			{
				Fabric.EventManager.Instance.PostEvent("SFX/ComboMeter/BellThree");
				Fabric.EventManager.Instance.PostEvent( "Chant/Switch", Fabric.EventAction.SetSwitch, "ChantThree", AudioObject.audioObject );
			}
			
			// Full meter starts the frenzy
			if( FrenzyMeter == 1.0f )
			{
				_setFrenzy( true );
			}
		}
		
		if( FrenzyMeter > 0.33f || InFrenzy )
		{
			// Index 0 is for a meter above 0.33, index 1 for above 0.66 and index 2 for a frenzy,
			// so SparkleParticles needs at least three entries.
			int whichSparkle = FrenzyMeter > 0.66f ? 1 : 0;
			
			if( InFrenzy )
			{
				whichSparkle = 2;
			}
			
			SparkleParticles[whichSparkle].GetComponent<QuasiParent>().ParentTransform = p.transform;
			SparkleParticles[whichSparkle].Play();
		}
		
		SparkleConfetti.GetComponent<QuasiParent>().ParentTransform = p.transform;
		Vector3 confettiSpawn = p.transform.position;
		if (p.Barcode != null)
			confettiSpawn = p.Barcode.transform.position;
		Vector3 dir = Camera.main.transform.forward;
		// Moves the burst toward the camera by a tenth of the tap radius, starting from the
		// barcode when there is one.
		confettiSpawn -= dir * p.TapRadius * 0.1f;
		SparkleConfetti.transform.position = confettiSpawn;
		SparkleConfetti.RadialBurst( 20, 0.5f, 0.0f, dir, 5.0f, 0.0f, new Vector2(0.02f, 0.02f), new Vector2(0.04f, 0.06f) );
		SparkleConfetti.Faucet();
		
		// When the frenzy product is scanned during a frenzy, it is cleared and not replaced until
		// the frenzy ends. Outside a frenzy, a new one is picked at once.
		if( UseFrenzyObject == true && p == FrenzyProduct )
		{
			if( InFrenzy )
			{
				FrenzyProduct = null;
				FrenzyAvailable = false;
			}
			else
			{
				_getNewFrenzyProduct();
			}
		}
	}
	
	public void OnBag( Product p )
	{
		// Adds a receipt line and the price to the score, then formats the total: 1234 cents gives
		// 12 dollars and 34 cents, shown as "$12.34", and 5 cents shows as "$0.05".
		ReceiptItem item = new ReceiptItem();
		item.ProductName = p.GetLocalizedName();
		item.PriceInCents = p.PriceInCents;
		
		ReceiptItems.Add( item );
		
		m_Score += p.PriceInCents;
		
		int dollars = Score / 100;
		int cents = Score - (dollars * 100);
		ScoreTextRef.SetText( "$" + dollars.ToString() + "." + cents.ToString( "00" ) );
		
		m_EventMgr.PostEvent( "UI/ScoreUp" );
		
		// The bagged product returns to the default layer.
		_changeLayersRecursively( p.transform, 0 );
	}
	
	public void OnBagEnter( Product p )
	{
		// Price callout and bag shake
		PriceCalloutRef.ShowScore( p.PriceInCents, Mathf.RoundToInt( FrenzyMeter / ComboGainPerScan ) );
		StartCoroutine( "BagWiggle" );
	}
	
	/// <summary>
	/// A sine at 5 cycles per second with amplitude 0.1 is blended toward zero over half a second,
	/// so the shake dies out. The x axis moves at 0.2 of the z offset, and the bags are put back
	/// exactly at the end.
	/// </summary>
	IEnumerator BagWiggle()
	{
		float duration = 0.5f;
		float t = 0.0f;
		
		while( t < duration )
		{
			float offset = Mathf.Lerp( Mathf.Sin( t * Mathf.PI * 10.0f ) * 0.1f, 0.0f, t / duration );
			
			for( int b = 0; b < BagTransforms.Length; b++ )
			{
				BagTransforms[b].position = BagOriginalPositions[b] + new Vector3( offset * 0.2f, 0.0f, offset );
			}
			
			yield return null;
			t += Time.deltaTime;
		}
		
		for( int b = 0; b < BagTransforms.Length; b++ )
		{
			BagTransforms[b].position = BagOriginalPositions[b];
		}
	}
	
	public void OnAutoScan()
	{
	}
	
	/**
	 * Called when a product hits the ground
	 */ 
	public void OnProductHitGround( Product p )
	{
		// Blur, spinner and grabber are shut off on every hit. Only the first hit while not
		// already failing reports the round and starts FailSequence, and m_Failing is cleared
		// again only by ResetGame.
		SetBlurNow( false );
		SpinnerRef.Reset();
		SpinnerRef.enabled = false;
		
		GrabberRef.enabled = false;
		
		if( !m_Failing )
		{
			ProfileManager profile = ProfileManager.Instance;
			if( profile )
			{
				profile.RoundFinished(m_Score);
			}
			
			ChallengeManager challenge = ChallengeManager.Instance;
			if( challenge )
			{
				challenge.OnRoundEnded(m_Score);
			}
			
			Debug.Log( "OOPS!" );
			m_Failing = true;
		
			StartCoroutine( "FailSequence", p );
		}
	}
	
	public bool IsFailing 
	{
        get
        {
            return m_Failing;
        }
    }
	
	/// <summary>
	/// Each step runs in turn: slide out the UI, fly the fail camera to the fallen product, play
	/// effects and music, pause, show any new high score, run the challenge screens, then signal
	/// game over.
	/// </summary>
	IEnumerator FailSequence( Product p )
	{
		// Slide out the in-game UI
		InGameState.SlideOutUI( 0.2f );
		
		// Fail camera animation
		FailCameraRootRef.gameObject.SetActive( true );
		
		// do some basic math to find starting position
		// so that the camera doesn't jump
		FailCameraRootRef.rotation = Camera.main.transform.rotation * Quaternion.Inverse(FailCameraOffsetTransform.localRotation);
		// The root was rotated so that root rotation times the child's local rotation equals the
		// main camera's rotation, which means the fail camera starts with the same view.
		Quaternion startRot = FailCameraRootRef.rotation;
		
		// Calculate start position
		Vector3 offset = FailCameraRootRef.position - FailCameraRef.transform.position;
		
		// The offset is measured after the rotation is set, so placing the root at the main camera
		// plus this offset puts the child camera exactly where the main camera is.
		Vector3 startPt = Camera.main.transform.position + offset;
		Vector3 dir = p.transform.position - startPt;
		// The Bezier handles sit sideways from the path, at 0.2 and 0.3 of its length, so the
		// camera swings in on a curve instead of a straight line.
		Vector3 startHandle = startPt + Vector3.Cross( dir.normalized, Vector3.up ) * dir.magnitude * 0.2f;
		
		// Calculate end position
		Vector3 endPt = p.transform.position;
		Vector3 endHandle = endPt + Vector3.Cross( dir.normalized, Vector3.up ) * dir.magnitude * 0.3f;
		
		// lookAt position on ground
		Vector3 whereToLookAt = new Vector3( 0.0f, p.transform.position.y, 0.0f ) - p.transform.position;
		Quaternion endRot = Quaternion.LookRotation( whereToLookAt );
		
		FailCameraRef.enabled = true;
		
		float dur = 0.33f;
		
		Vector3 pos = Vector3.zero;
		
		// The loop stops before t reaches the duration, so the position and rotation are snapped
		// to the end values afterward.
		for( float t = 0.0f; t < dur; t += Time.deltaTime )
		{
			// update camera position
			WelleniaMath.bezierInterp( ref startPt, ref startHandle, ref endPt, ref endHandle, FailCameraMovementCurve.Evaluate( t / dur ), ref pos );
			
			FailCameraRootRef.transform.position = pos;
			
			// and rotation
			FailCameraRootRef.rotation = Quaternion.Lerp( startRot, endRot, FailCameraLookCurve.Evaluate( t / dur ) );
			
			yield return null;
		}
		
		// make sure is at end position
		FailCameraRootRef.transform.position = endPt;
		FailCameraRootRef.rotation = endRot;
		
		// one more shake
		FailCameraRef.GetComponent<CameraShake>().Shake( 0.08f );
		
		FailParticles.transform.position = new Vector3( p.transform.position.x, GroundRef.position.y, p.transform.position.z );
		FailParticles.Play();
		
		// The music is picked in this order: new high score first, then a lost frenzy, then a
		// normal loss.
		if (HighScoreManager.Instance.isNewHighScore(m_Score))
		{
			Fabric.EventManager.Instance.PostEvent( "Music/Switch", Fabric.EventAction.SetSwitch, "HighScore", AudioObject.audioObject );
			Fabric.EventManager.Instance.PostEvent( "Chant/SwitchStart", Fabric.EventAction.StopSound );
		}
		else if( InFrenzy )
		{
			Fabric.EventManager.Instance.PostEvent( "Music/Switch", Fabric.EventAction.SetSwitch, "LoseFrenzy", AudioObject.audioObject );
			Fabric.EventManager.Instance.PostEvent( "Chant/SwitchStart", Fabric.EventAction.StopSound );
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent( "Music/Switch", Fabric.EventAction.SetSwitch, "LoseNormal", AudioObject.audioObject );
			Fabric.EventManager.Instance.PostEvent( "Chant/SwitchStart", Fabric.EventAction.StopSound );
		}
		
		// The frenzy is ended only after the music choice, because that choice reads InFrenzy.
		if( InFrenzy )
		{
			_setFrenzy( false );
		}
		
		yield return new WaitForSeconds(1.0f);
		
		SetGamePaused( true );
		
		// NEW HIGHSCORE STUFF!
		if (HighScoreManager.Instance.isNewHighScore(m_Score))
		{
			NewHighScoreRootRef.SetActive( true );
			NewHighScoreRootRef.GetComponent<UIRect>().markDirty( false );
			
			Vector3 goalPos = NewHighScoreRootRef.transform.localPosition;
			Vector3 startPos = goalPos + new Vector3( 0.0f, -200.0f, 0.0f );
			
			NewHighScoreRootRef.transform.localScale = Vector3.zero;
			
			for( float t = 0.0f; t < 0.2f; t += Time.deltaTime )
			{
				NewHighScoreRootRef.transform.localScale = Vector3.Slerp( Vector3.zero, Vector3.one, t / 0.2f );
				
				NewHighScoreRootRef.transform.localPosition = Vector3.Lerp( startPos, goalPos, t / 0.2f );
				NewHighScoreRootRef.GetComponent<UIRect>().markDirty( false );
				yield return null;
			}
			
			NewHighScoreRootRef.transform.localScale = Vector3.one;
			NewHighScoreRootRef.transform.localPosition = goalPos;
			NewHighScoreRootRef.GetComponent<UIRect>().markDirty( false );
			
			yield return new WaitForSeconds( 0.1f );
			
			for( int i = 0; i < NewHighScoreConfettis.Length; i++ )
			{
				NewHighScoreConfettis[i].Shoot();
			}
			NewHighScoreConfettiDrop.Faucet( 4.0f );
			
			yield return new WaitForSeconds( 2.0f );
			
			NewHighScoreRootRef.SetActive( false );
			
			yield return new WaitForSeconds( 0.1f );
		}
		
		bool didLevelUp = false;
		
		if (ChallengeManager.Instance.ChallengeWasCompleted())
		{
			// report achievements first, since they count against what you have completed till you hit reset
			int completeCount;
			bool allComplete;
			bool atMax;
			ChallengeManager.Instance.CheckCompletionStatus(out completeCount, out allComplete, out atMax);
			
			_reportAchievementStatus(completeCount, allComplete);
			
			ChallengeManager.Instance.RecordCompletedChallenges();
			
			yield return StartCoroutine(ChallengeUIRef.Show(0.33f, true));
			yield return StartCoroutine(ChallengeUIRef.CelebrateCompleted());
			
			// The player levels up only when every challenge is complete and the level is not
			// already at its maximum; otherwise one new challenge is revealed.
			if (allComplete && !atMax)
			{
				ProfileManager.Instance.LevelUpPlayer();
				didLevelUp = true;
			
				ChallengeManager.Instance.GetNewChallenge();
				ChallengeManager.Instance.ResetChallenges();
				
				yield return StartCoroutine(ChallengeUIRef.Hide(0.33f));
				
				// reveal level-up!
				LevelUpRef.gameObject.SetActive( true );
				LevelUpRef.GetComponent< LevelUpUI >().SetRanks( ProfileManager.Instance.PlayerLevel );
				LevelUpRef.GetComponent<Animator>().SetTrigger( "LevelUp" );
				
				// celebratory confetti!
				for( int i = 0; i < NewHighScoreConfettis.Length; i++ )
				{
					NewHighScoreConfettis[i].Shoot();
				}
				NewHighScoreConfettiDrop.Faucet( 5.0f );
				
				// wait!
				yield return new WaitForSeconds( 4.0f );
				
				LevelUpRef.gameObject.SetActive( false );
				
				// Show new ones!
				yield return StartCoroutine(ChallengeUIRef.Show(0.33f, true));
			}
			else
			{
				yield return StartCoroutine(ChallengeUIRef.DismissCompleted());
			
				ChallengeManager.Instance.GetNewChallenge();
				yield return StartCoroutine(ChallengeUIRef.RevealNew());
			}
		
			m_WaitingForChallengeDismiss = true;
			// Waits until DismissQueued is set, either by the challenge UI or by Escape in Update.
			while (!ChallengeUIRef.DismissQueued)
			{
				yield return null;
			}
			m_WaitingForChallengeDismiss = false;
			
			yield return StartCoroutine(ChallengeUIRef.Hide(0.33f));
		}
		
		if (didLevelUp)
		{
			GameAnalytics.Log(GameAnalytics.AnalyticsType.GAME_ACTION, "context", "goals", 
			                    "action", "level_up", 
			                    "level", ProfileManager.Instance.PlayerLevel);
		}
		
		List<string> products = null;
		// Exactly one game-over signal fires, and the unlock version stores the product list for
		// ProductUnlockList.
		if (RoundCompleteUnlockProducts(out products))
		{
			m_UnlockedProductList = products;
			
			GameOverWithUnlockSignal.ActivateSignal();
		}
		else
		{
			GameOverSignal.ActivateSignal();
		}
	}
	
	/// <summary>
	/// A positive direction fades in and a negative one plays the same curve backward. With
	/// BlurDuration 0.33 at t 0.11, the input is 0.333, or 0.667 when reversed. The last step snaps
	/// to the final state.
	/// </summary>
	IEnumerator BlurSequence( float dir )
	{
		if( UseBlur )
		{
			ShadeObjRef.SetActive( false );
			BlurRef.enabled = true;
			
			for( float t = 0; t < BlurDuration; )
			{
				float at = t / BlurDuration;
				
				if( dir < 0.0f )
				{
					at = 1.0f - at;
				}
				
				BlurRef.blurStrength = BlurStrengthCurve.Evaluate( at );
				
				t += Time.deltaTime;
				yield return null;
			}
		}
		else
		{
			BlurRef.enabled = false;
			ShadeObjRef.SetActive( true );
			
			for( float t = 0; t < BlurDuration; )
			{
				float at = t / BlurDuration;
				
				if( dir < 0.0f )
				{
					at = 1.0f - at;
				}
				
				ShadeMaterialRef.color = Color.Lerp( Color.white, Color.black, at );
				
				t += Time.deltaTime;
				yield return null;
			}
		}
		
		SetBlurNow( dir > 0.0f );
	}
	
	IEnumerator SetProductLayer( Product p )
	{
		// This delay uses scaled time and does not wait for an unpause.
		yield return new WaitForSeconds( 0.2f );
		_changeLayersRecursively( p.transform, 0 );
	}
	
	/// <summary>
	/// Sets the end state of BlurSequence at once; with the shade path, Lerp at 1.0 gives black.
	/// </summary>
	void SetBlurNow( bool on )
	{
		if( UseBlur )
		{
			ShadeObjRef.SetActive( false );
			BlurRef.enabled = on;
			
			if( on )
			{
				BlurRef.blurStrength = BlurStrengthCurve.Evaluate( 1.0f );
			}
		}
		else
		{
			BlurRef.enabled = false;
			ShadeObjRef.SetActive( on );
			
			if( on )
			{
				ShadeMaterialRef.color = Color.Lerp( Color.white, Color.black, 1.0f );
			}
		}
	}
	
	public bool ShouldAutoScan( Product p )
	{
		// The product is ignored; every product auto-scans during a frenzy and none do otherwise.
		return InFrenzy;
	}
	
	/// <summary>
	/// Applies the layer to the object and all of its descendants, so child meshes blur or stay
	/// sharp along with their parent.
	/// </summary>
	void _changeLayersRecursively( Transform trans, int l )
	{
		trans.gameObject.layer = l;
		
		foreach( Transform c in trans )
		{
			_changeLayersRecursively( c, l );
		}
	}
	
	public void OnToggle( UIToggle t )
	{
		// Only toggles with a GameButton of the music or SFX type have any effect, and they go
		// through the setters below, which save the setting and update the mixer.
		GameButton gameButton = t.GetComponent<GameButton>();
		if( gameButton != null )
		{
			if( gameButton.ButtonType == GameButton.ButtonFunction.MusicToggle )
			{
				MUSIC_Enabled = t.IsOn;
			}
			else if( gameButton.ButtonType == GameButton.ButtonFunction.SFXToggle )
			{
				SFX_Enabled = t.IsOn;
			}
		}
	}
	
	public bool SFX_Enabled
	{
		get
		{
			return m_SFX_Enabled; 
		}
		
		// Saves the setting as 1 or 0 and adds or removes the mixer mute preset. Awake restores
		// only the field, without posting the preset.
		set 
		{
			m_SFX_Enabled = value;
			PlayerPrefs.SetInt( PREF_SOUND, m_SFX_Enabled ? 1 : 0 );
			
			if( !m_SFX_Enabled )
			{
				Fabric.EventManager.Instance.PostEvent( "DynamicMixer", Fabric.EventAction.AddPreset, "MuteSFX", AudioObject.audioObject );
			}
			else
			{
				Fabric.EventManager.Instance.PostEvent( "DynamicMixer", Fabric.EventAction.RemovePreset, "MuteSFX", AudioObject.audioObject );
			}
		}
	}
	
	public bool MUSIC_Enabled
	{
		get
		{
			return m_MUSIC_Enabled; 
		}
		
		set 
		{
			m_MUSIC_Enabled = value;
			PlayerPrefs.SetInt( PREF_MUSIC, m_MUSIC_Enabled ? 1 : 0 );
			
			if( !m_MUSIC_Enabled )
			{
				Fabric.EventManager.Instance.PostEvent( "DynamicMixer", Fabric.EventAction.AddPreset, "MuteMusic", AudioObject.audioObject );
			}
			else
			{
				Fabric.EventManager.Instance.PostEvent( "DynamicMixer", Fabric.EventAction.RemovePreset, "MuteMusic", AudioObject.audioObject );
			}
		}
	}
	
	public Difficulty DifficultySetting
	{
		get
		{
			return m_DifficultySetting;
		}
		// Saves the matching string; conveyor speeds change only on the next ResetGame or frenzy
		// end, which call _getConveyorSpeed.
		set
		{
			m_DifficultySetting = value;
			
			switch( m_DifficultySetting )
			{
				case Difficulty.Easy:
					PlayerPrefs.SetString( PREF_DIFFICULTY, PREF_DIFFICULTY_VAL_EASY );
					break;
				case Difficulty.Normal:
					PlayerPrefs.SetString( PREF_DIFFICULTY, PREF_DIFFICULTY_VAL_NORMAL );
					break;
				case Difficulty.Hard:
					PlayerPrefs.SetString( PREF_DIFFICULTY, PREF_DIFFICULTY_VAL_HARD );
					break;
			}
		}
	}
	
	public List<string> ProductUnlockList
	{
		get { return m_UnlockedProductList; }
	}
	
	/// <summary>
	/// Always reads the Normal difficulty spawn list. A product is listed when its AvailableAfter
	/// is above zero, the player level has reached it, and no shown key exists: level 3 with
	/// AvailableAfter 2 and no key is listed, and AvailableAfter 0 is never listed. The list is
	/// never null, and keys are written only by RecordShowedProductUnlock.
	/// </summary>
	public bool RoundCompleteUnlockProducts(out List<string> prodNames)
	{
		prodNames = new List<string>();
		
		int level = ProfileManager.Instance.PlayerLevel;
		
		List<ProductSpawner.ProductSpawnDetails> spawnDetails = ProductSpawner.Instance.GetSpawnDetailList(GameLogicManager.Difficulty.Normal);
		foreach (ProductSpawner.ProductSpawnDetails detail in spawnDetails)
		{
			if (detail.AvailableAfter > 0
				&& level >= detail.AvailableAfter 
				&& !PlayerPrefs.HasKey(string.Format(GameLogicManager.PREF_SHOWN_PRODUCT_UNLOCK_FORMAT, detail.Name)))
			{
				// NEED TO SHOW PRODUCT UNLOCK
				prodNames.Add(detail.Name);
			}
		}
		
		return prodNames.Count > 0;
	}
	
	public void RecordShowedProductUnlock(string name)
	{
		PlayerPrefs.SetInt( string.Format(PREF_SHOWN_PRODUCT_UNLOCK_FORMAT, name), 1);
	}
	
	//*************/
	// INTERNAL METHODS
	//*************/
	
	// Depends on difficulty, and input
	private float _getConveyorSpeed()
	{
		// The 0.1 start value is replaced for all three difficulties. For example, Normal at 1.0
		// with mouse input and a factor of 0.9 gives 0.9.
		float speed = 0.1f;
		
		switch( m_DifficultySetting )
		{
			case Difficulty.Easy:
				speed = ConveyorSpeed_Easy;
				break;
			case Difficulty.Normal:
				speed = ConveyorSpeed_Normal;
				break;
			case Difficulty.Hard:
				speed = ConveyorSpeed_Hard;
				break;
		}
		
		if( m_InputManager.UsingMouseInput )
		{
			speed *= MouseInputConveyorSpeedFactor;
		}
		
		return speed;
	}
	
	/// <summary>
	/// One bagged product on the receipt; OnBag overwrites both defaults.
	/// </summary>
	public class ReceiptItem
	{
		public string ProductName = "ERR";
		public int PriceInCents = 99;
	}
	
	/***/
	// FRENZY
	/***/
	
	private void _setFrenzy( bool on )
	{
		// Turning the frenzy on fills the meter, shows the effects, tells the profile and
		// challenges, and starts the coroutines. FrenzyCount goes up before the drain speed
		// increase, so the first frenzy evaluates the curve at 1.
		if( on )
		{
			InFrenzy = true;
			FrenzyMeter = 1.0f;
			FrenzyEffectRoot.SetActive( true );
			ComboScanAnimator.gameObject.SetActive( true );
			ComboScanAnimator.SetTrigger( "FrenzyStart" );
			
			ProfileManager profile = ProfileManager.Instance;
			if( profile )
			{
				profile.FrenzyStart();
			}
			
			ChallengeManager challenge = ChallengeManager.Instance;
			if( challenge )
			{
				challenge.OnFrenzyStart();
			}
			
			StartCoroutine( "FrenzyBegin" );
			StartCoroutine( "FrenzyAudio" );
			
			if( UseDisco == true )
				DiscoRef.StartDisco();
			
			FrenzyCount++;
			m_ComboDrainSpeed += ComboDrainSpeedUpPerFrenzy.Evaluate( (float)FrenzyCount );
		}
		else
		{
			InFrenzy = false;
			FrenzyMeter = 0.0f;
			FrenzyAvailable = false;
			FrenzyProduct = null;
			FrenzyEffectRoot.SetActive( false );
			ComboScanAnimator.gameObject.SetActive( false );
			
			// Stop Frenzy and all associated coroutines
			StopCoroutine( "FrenzyBegin" );
			
			foreach( LightMeter lm in FrenzyLightMeters )
			{
				lm.StopVegas();
				lm.Value = 0.0f;
			}
			
			StopCoroutine( "FrenzyAudio" );
			StopCoroutine( "FrenzyBell" );
			
			Fabric.EventManager.Instance.PostEvent( "Music/Switch", Fabric.EventAction.SetPitch, 1.0f );
			
			ChallengeManager challenge = ChallengeManager.Instance;
			if( challenge )
			{
				challenge.OnFrenzyEnd();
			}
			
			// Undoes the boosted belt and spawn speeds that FrenzyBegin set.
			float speed = _getConveyorSpeed();
			foreach( ConveyorBelt cb in Conveyors )
			{
				cb.Speed = speed;
			}
			
			ProductSpawner.Instance.SpawnSpeedFactor = 1.0f;
			
			DiscoRef.StopDisco();
		}
	}
	
	IEnumerator FrenzyBegin()
	{
		// The belts stop for half a second, then spawning turns on at 2.4 times its rate and the
		// lights flash for FrenzyDuration minus 0.75 s, 4.25 s with the default. The belts then
		// speed up to 2.6 times normal: 0.9 × 2.6 gives 2.34. The spawner is enabled here whatever
		// its previous state.
		foreach( ConveyorBelt cb in Conveyors )
		{
			cb.Speed = 0.0f;
		}
		
		yield return StartCoroutine( WaitForSecondsRespectPause( 0.5f ) );
		
		ProductSpawner.Instance.enabled = true;
		ProductSpawner.Instance.SpawnSpeedFactor = 2.4f;
		foreach( LightMeter lm in FrenzyLightMeters )
		{
			lm.Vegas( FrenzyDuration - 0.75f );
		}
		
		yield return StartCoroutine( WaitForSecondsRespectPause( 0.25f ) );
		
		float goalSpeed = _getConveyorSpeed() * 2.6f;
		
		// Tween the belts up a little slower
		float duration = 1.0f;
		// t advances only while unpaused, so pausing freezes the speed-up partway through.
		for( float t = 0.0f; t < duration; )
		{
			if( m_Paused == false )
			{
				foreach( ConveyorBelt cb in Conveyors )
				{
					cb.Speed = Mathf.Lerp( 0.0f, goalSpeed, t / duration );
				}
				t += Time.deltaTime;
			}
			
			yield return null;
		}
		
		
		foreach( ConveyorBelt cb in Conveyors )
		{
			cb.Speed = goalSpeed;
		}
	}
	
	/// <summary>
	/// Like WaitForSeconds, but frames spent paused do not count toward the wait.
	/// </summary>
	private IEnumerator WaitForSecondsRespectPause( float s )
	{
		for( float t = 0.0f; t < s; )
		{
			if( m_Paused == false )
			{
				t += Time.deltaTime;
			}
			
			yield return null;
		}
	}
	
	IEnumerator FrenzyAudio()
	{
		// The body runs once. It raises the music pitch to 2 and starts the bell loop, then after
		// FrenzyDuration of unpaused time restores the pitch and stops the bell.
		while( true )
		{
			Fabric.EventManager.Instance.PostEvent( "Chant/SwitchStart", Fabric.EventAction.StopSound );
		
			Fabric.EventManager.Instance.PostEvent( "SFX/Frenzy", AudioObject.audioObject );
		
			Fabric.EventManager.Instance.PostEvent( "SFX/FrenzyCheer", AudioObject.audioObject );
		
			Fabric.EventManager.Instance.PostEvent( "Music/Switch", Fabric.EventAction.SetPitch, 2.0f );
			
			AudioObject.audioPitchState = 1;
			
			StartCoroutine( "FrenzyBell" );
		
			yield return StartCoroutine( WaitForSecondsRespectPause( FrenzyDuration ) );
		
			Fabric.EventManager.Instance.PostEvent( "SFX/Frenzy", Fabric.EventAction.StopSound, AudioObject.audioObject );
		
			Fabric.EventManager.Instance.PostEvent( "Music/Switch", Fabric.EventAction.SetPitch, 1.0f );
			
			AudioObject.audioPitchState = 0;
			
			StopCoroutine( "FrenzyBell" );
			
			yield break;
		}
	}
	
	IEnumerator FrenzyBell()
	{
		// Rings every 0.15 s of unpaused time until it is stopped by name.
		while( true )
		{
			Fabric.EventManager.Instance.PostEvent( "SFX/ComboMeter/BellThree" );
			
			yield return StartCoroutine( WaitForSecondsRespectPause( 0.15f ) );
		}
	}
	
	void _getNewFrenzyProduct()
	{
		// The integer Random.Range excludes its upper bound, so any spawned item can be chosen.
		// The choice moves it to the frenzy layer.
		FrenzyProduct = ProductSpawner.Instance.SpawnedItems[Random.Range( 0, ProductSpawner.Instance.SpawnedItems.Count )].GetComponent<Product>();
		
		_changeLayersRecursively( FrenzyProduct.transform, FrenzyProductLayer );
	}
	
	private void _reportAchievementStatus(int completeCount, bool allComplete)
	{
		// The key is "LV_" plus the current level, for example "LV_4". If all challenges are
		// complete the achievement is reported as done; otherwise the completed count is reported.
		string levelKey = "LV_" + ProfileManager.Instance.PlayerLevel.ToString();
		
		IncrementalAchievement achievement = AchievementManager.Instance.GetIncrementalAchievement(levelKey);
		if (achievement != null)
		{
			if (allComplete)
			{
				achievement.ReportAchievement();
			}
			else
			{
				achievement.ReportAchievement(completeCount);
			}
		}
		else
		{
			Debug.LogError("Could not find achievement " + levelKey);
		}
	}
}
