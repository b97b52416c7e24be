/*
 * Runs the main menu state: it listens to the State component's events, shows the menu, manages
 * menu music and banner ads, and sends buttons to Signals that move the state machine on. The
 * first entry starts an intro coroutine that opens doors and scales the menu and logo up. For a
 * stored age of 13 or more, the intro also tries automatic Google Play games sign-in. Later
 * entries restore the menu directly and pick music by the state they came from. A challenges
 * overlay runs as two coroutines that share m_ShowingChallenges with the Escape handling, and the
 * stored age, which defaults to 3, also sets the ad gate string.
 */
using UnityEngine;
using System.Collections;
using RensaVel.Localization;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;


public class FlowMainMenuState : MonoBehaviour 
{
	public GameObject MainMenuRootRef = null;
	public Animator CameraAnimator = null;
    public GameObject IntroDoorsRoot = null;
    public Transform MenuRootTransform = null;
    public Transform LogoRootTransform = null;
    /// <summary>
    /// Authored backing tint, read in Awake and written back on every later entry and at the end of
    /// the intro.
    /// </summary>
    private Color BackingGoalColor = Color.black;
    public UIImageRect BackingRef = null;

    /// <summary>
    /// Cleared on the first entry, so IntroReveal runs once for the life of this component.
    /// </summary>
    private bool FirstBoot = true;
    
    public Signal PlaySignal = null;
    public Signal OptionsSignal = null;
    public Signal ScoresSignal = null;
    public Signal CatalogSignal = null;
    public Signal HowToPlaySignal = null;
    
    private State m_State = null;

	public ChallengeUI ChallengeRef = null;
	
	/// <summary>
	/// True while the challenges overlay is up; Escape then queues its dismissal instead of asking
	/// to quit.
	/// </summary>
	private bool m_ShowingChallenges = false;

    public State scoreState;
    public State inventoryState;
    public State optionsState;
    public State ageGateState;

    public GameObject buttonMoreCytera;
    public GameObject buttonHowToPlay;

	/// <summary>
	/// Zone passed to the banner ad manager on both show and hide.
	/// </summary>
	public string zoneName = "Xpromo Tile";

    public UITextRect GameTitleRect = null;

    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate);
        m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter);
        m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit);
        
        BackingGoalColor = BackingRef.TintColor;

        // Exactly one of the two buttons is visible, chosen in Awake by the platform flag.
        if (EnvironmentManager.IsAmazon)
        {
            buttonMoreCytera.SetActive(false);
            buttonHowToPlay.SetActive(true);
        }
        else
        {
            buttonMoreCytera.SetActive(true);
            buttonHowToPlay.SetActive(false);
        }
    }
		
    private bool OnStateUpdate(StateUpdateEvent evnt)
    {
        // With the overlay open, Escape sets DismissQueued, which ShowChallenges polls. Otherwise
        // Escape raises a quit alert, and OnAlertViewDismissed quits only on OK.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			if (m_ShowingChallenges)
			{
				ChallengeRef.DismissQueued = true;
			}
			else
			{				
				string msg       = LocUtil.Localize("{QUIT}");
				string txt_right = LocUtil.Localize("{OK}");
				string txt_left  = LocUtil.Localize("{CANCEL}");
				
				EnvironmentManager.Instance.ShowAlert( this.OnAlertViewDismissed, msg, txt_right, txt_left);
			}
        }
        return false;
    }
		
    private bool OnStateEnter(StateEnterEvent evnt)
    {
        InputManager input = FindObjectOfType<InputManager>();
        // An InputManager must exist in the scene, because the result is used without a check.
        input.SingleInputMode = true;
		
		if (Fabric.EventManager.Instance.IsEventActive("Chant/SwitchStart", AudioObject.audioObject))
		{
	        Fabric.EventManager.Instance.PostEvent("Chant/SwitchStart", Fabric.EventAction.StopSound, AudioObject.audioObject);
        }
        Fabric.EventManager.Instance.SetParameter("Music/Menu/Timeline", "CurrentMenu", 0.5f, AudioObject.audioObject);
        
        // StartState is compared with states linked in the inspector. Arriving from the age gate
        // selects the intro music.
        if (evnt.mArgs.StartState == ageGateState)
        {
            Fabric.EventManager.Instance.PostEvent("Music/Switch", Fabric.EventAction.SetSwitch, "IntroMusic", AudioObject.audioObject);
        }
        
        if (FirstBoot)
        {
            FirstBoot = false;
            StartCoroutine("IntroReveal");
			
			ChallengeRef.Initialize();
        }
        else
        {
            // Returning from scores, inventory or options keeps the current music switch. Any
            // other source switches to menu music.
            if (evnt.mArgs.StartState == scoreState ||
                evnt.mArgs.StartState == inventoryState ||
                evnt.mArgs.StartState == optionsState)
            {
                // Do NOTHING (cause we set the music on game over or beat level)
            }
            else
            {
                Fabric.EventManager.Instance.PostEvent("Music/Switch", Fabric.EventAction.SetSwitch, "MenuMusic", AudioObject.audioObject);
            }
            
            // If the music event is not active, it is posted again so music plays.
            if (!Fabric.EventManager.Instance.IsEventActive("Music/Switch", AudioObject.audioObject))
            {
                Fabric.EventManager.Instance.PostEvent("Music/Switch");
            }

            // On later entries the menu appears at once at full scale with the authored tint,
            // without the intro animation.
            MainMenuRootRef.SetActive(true);
            MenuRootTransform.localScale = Vector3.one;
            LogoRootTransform.localScale = Vector3.one;
            BackingRef.TintColor = BackingGoalColor;
            BackingRef.markDirty();

            // The menu sits over a freshly reset, paused game, the same state IntroReveal leaves
            // on first boot.
            GameLogicManager.Instance.ResetGame();
            GameLogicManager.Instance.SetGamePaused(true);

            ShowBannerAd(true);
        }
		
		// Logged on every entry, including the first.
		GameAnalytics.Log(GameAnalytics.AnalyticsType.AD_ACTION,
            "creative", "Main_Button",
            "placement", "More_Cytera",
            "type", "impression");
        
        return false;
    }
		
    private bool OnStateExit(StateExitEvent evnt)
    {
		ShowBannerAd(false);
        MainMenuRootRef.SetActive(false);

        // Runs on every exit, releasing the dialog suppression that IntroReveal turns on for ages
        // 13 and up.
        GooglePlayServicesEventReceiver.Instance.UnsuppressDialogs();

        return false;
    }
	
    public void OnButtonPress(UIButton b)
    {
		GameButton gamebutton = b.GetComponent<GameButton>();

        if (gamebutton.ButtonType == GameButton.ButtonFunction.Play)
        {
            // Play resets the difficulty to Normal before signalling.
            GameLogicManager.Instance.DifficultySetting = GameLogicManager.Difficulty.Normal;
            PlaySignal.ActivateSignal();
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.Options)
        {
            OptionsSignal.ActivateSignal();
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.Catalog)
        {
			CatalogSignal.ActivateSignal();
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.Scores)
        {
			ScoresSignal.ActivateSignal();
		}
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.ReferralStore)
        {
            ReferralStoreManager.Instance.Show();
		}
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.Challenges)
        {
			ChallengeManager.Instance.ResetChallenges();
			StartCoroutine("ShowChallenges");
		}        
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.HowToPlay)
        {
            HowToPlaySignal.ActivateSignal();
        }
    }
	
	/// <summary>
	/// Hides the menu, waits for ChallengeRef.Show to finish, then polls DismissQueued once per
	/// frame before handing off to HideChallenges.
	/// </summary>
	IEnumerator ShowChallenges()
	{
		m_ShowingChallenges = true;
		
		MainMenuRootRef.SetActive(false);
		
		yield return StartCoroutine( ChallengeRef.Show(0.0f) );
		
		while (!ChallengeRef.DismissQueued)
		{
			yield return null;
		}
	
		StartCoroutine("HideChallenges");
	}
	
	/// <summary>
	/// The menu returns only after the hide animation completes. m_ShowingChallenges clears last,
	/// so Escape keeps targeting the overlay until then.
	/// </summary>
	IEnumerator HideChallenges()
	{
		yield return StartCoroutine( ChallengeRef.Hide(0.0f) );
		
		MainMenuRootRef.SetActive(true);

		m_ShowingChallenges = false;
	}

	/// <summary>
	/// Started once, from the first entry. Camera and door animations get 2.5 s before the doors
	/// are removed and the menu grows from zero scale.
	/// </summary>
	private IEnumerator IntroReveal()
    {   
        CameraAnimator.SetTrigger("EnterStore");
        IntroDoorsRoot.GetComponent<Animator>().SetTrigger( "Reveal" );
        
        Fabric.EventManager.Instance.PostEvent("Music/Switch", AudioObject.audioObject);
        Fabric.EventManager.Instance.PostEvent("Music/Drumroll");
        Fabric.EventManager.Instance.PostEvent("SFX/DoorOpen");
        
        yield return new WaitForSeconds(2.5f);

        IntroDoorsRoot.SetActive( false );
        
        GameLogicManager.Instance.ResetGame();
        GameLogicManager.Instance.SetGamePaused(true);

        MainMenuRootRef.SetActive(true);
        LogoRootTransform.localScale = Vector3.zero;
        MenuRootTransform.localScale = Vector3.zero;
        
        // reveal main menu
        Color backingColor = BackingGoalColor;
        backingColor.a = 0.0f;
        BackingRef.TintColor = backingColor;
        BackingRef.markDirty();
        BackingRef.TintColor = BackingGoalColor;
        BackingRef.markDirty();

        // Slerp from zero to one over 0.2 s grows the menu. The loop ends short of 1, so the scale
        // is snapped afterward, and the logo then pops in the same way.
        for (float t = 0.0f; t < 0.2f; t += Time.deltaTime)
        {
            MenuRootTransform.localScale = Vector3.Slerp(Vector3.zero, Vector3.one, t / 0.2f);
            yield return null;
        }
        MenuRootTransform.localScale = Vector3.one;
        
        // pop the logo
        for (float t = 0.0f; t < 0.2f; t += Time.deltaTime)
        {
            LogoRootTransform.localScale = Vector3.Slerp(Vector3.zero, Vector3.one, t / 0.2f);
            yield return null;
        }
        LogoRootTransform.localScale = Vector3.one;

        Fabric.EventManager.Instance.PostEvent("SFX/Logo");
        ShowBannerAd(true);
        
        // With no age stored, the default 3 keeps automatic sign-in off.
        int age = PlayerPrefs.GetInt(FlowAgeGateState.PrefAge, 3);
        if (age >= 13)
        {
            GooglePlayServicesEventReceiver.Instance.SuppressDialogs();
            GooglePlayGameServicesManager.Instance.AttemptAutoSignIn();
        }
    }
	
	/// <summary>
	/// An age under 13, including the default 3, sends gate=0, and 13 or more sends gate=1. Hide
	/// requests carry the same gate.
	/// </summary>
	private void ShowBannerAd( bool doShow )
    {
		int age = PlayerPrefs.GetInt (FlowAgeGateState.PrefAge, 3 );
        string gateString = string.Empty;
        if (age < 13)
        {
			gateString = "gate=0";
        }
        else
        {
			gateString = "gate=1";
        }
        BurstlyManager.Instance.ShowBannerAd(zoneName, doShow, gateString);
	}	
	
	/// <summary>
	/// Only OK quits; any other option simply closes the alert.
	/// </summary>
	protected void OnAlertViewDismissed( EnvironmentManager.ALERT_OPTION alertOption )
	{
		switch (alertOption)
		{
		case EnvironmentManager.ALERT_OPTION.OK:
			Application.Quit();
			break;
		}
    }	
}
