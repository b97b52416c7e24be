/*
 * Runs the options menu state: State events show and hide the menu root, Escape and the Back
 * button leave through BackSignal, and the toggles either write sound settings to GameLogicManager
 * or start Google Play games sign-in and sign-out. Each entry refreshes the toggles from the
 * current settings. The sign-in toggle appears only when the Google flag is set and the stored age
 * is 13 or more, and a sign-in failure turns it back off.
 */
using UnityEngine;
using RensaVel.Localization;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;

public class FlowOptionsState : MonoBehaviour 
{	
	public GameObject OptionsMenuRootRef = null;
    public UIToggle ToggleSFXRef = null;
    public UIToggle ToggleMusicRef = null;
    public UIToggle ToggleGPlayRef = null;
    
    public Signal BackSignal = null;
    public Signal AboutSignal = null;
    public Signal HowToPlaySignal = null;
    
    private State m_State = null;

    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate);
        m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter);
        m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit);

        // The failure handler is attached only when the Google flag is set, the same condition the
        // toggle needs to appear.
        if (EnvironmentManager.IsGoogle)
        {
            GooglePlayGameServicesManager.SignInFailedEvent += OnGPGSSignInFailed;
        }
        
        OptionsMenuRootRef.SetActive(false);
    }
		
    private bool OnStateUpdate(StateUpdateEvent evnt)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackSignal.ActivateSignal();
        }
        return false;
    }
		
    private bool OnStateEnter(StateEnterEvent evnt)
    {
        InputManager input = FindObjectOfType<InputManager>();
        // An InputManager must exist, because the result is used without a check.
        input.SingleInputMode = true;
        
        OptionsMenuRootRef.SetActive(true);

        // The toggles are set from the stored settings on each entry, so they show the current
        // values.
        ToggleSFXRef.IsOn = GameLogicManager.Instance.SFX_Enabled;
        ToggleMusicRef.IsOn = GameLogicManager.Instance.MUSIC_Enabled;
        
        // With no age stored, the default 3 hides the sign-in toggle.
        int age = PlayerPrefs.GetInt(FlowAgeGateState.PrefAge, 3);
        if (EnvironmentManager.IsGoogle && age >= 13)
        {
            ToggleGPlayRef.gameObject.SetActive(true);
            // Shows the actual sign-in state rather than the toggle's last position.
            ToggleGPlayRef.IsOn = GooglePlayGameServicesManager.Instance.IsSignedIn();
        }
        else
        {
            ToggleGPlayRef.gameObject.SetActive(false);
        }

        return false;
    }
		
    private bool OnStateExit(StateExitEvent evnt)
    {
        OptionsMenuRootRef.SetActive(false);
        
        return false;
    }
		
  	public void OnButtonPress(UIButton b)
    {
		GameButton gamebutton = b.GetComponent<GameButton>();
        if (gamebutton.ButtonType == GameButton.ButtonFunction.Back)
        {
            BackSignal.ActivateSignal();
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.About)
        {
            AboutSignal.ActivateSignal();
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.HowToPlay)
        {
            HowToPlaySignal.ActivateSignal();
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.MusicToggle)
        {
            // The setting takes whatever state the toggle shows when its button is pressed.
            GameLogicManager.Instance.MUSIC_Enabled = ToggleMusicRef.IsOn;
        }
        else if (gamebutton.ButtonType == GameButton.ButtonFunction.SFXToggle)
        {
            GameLogicManager.Instance.SFX_Enabled = ToggleSFXRef.IsOn;
        }
    }

    /// <summary>
    /// Only the Google Play toggle is handled here: on begins a user-initiated sign-in and off
    /// signs out. A failed sign-in comes back through OnGPGSSignInFailed.
    /// </summary>
    public void OnToggle(UIToggle t)
    {
        GameButton gamebutton = t.GetComponent<GameButton>();
        if (gamebutton.ButtonType == GameButton.ButtonFunction.GooglePlayToggle)
        {
            Debug.Log("Login button toggle state change!");

            if (ToggleGPlayRef.IsOn)
            {
                Debug.Log("try to log in");
                GooglePlayGameServicesManager.Instance.BeginUserInitiatedSignIn();
            }
            else
            {
                Debug.Log("log out");
                GooglePlayGameServicesManager.Instance.SignOut();
            }
        }
    }

    public void OnGPGSSignInFailed()
    {
        // Resets the toggle so it matches the failed sign-in.
        ToggleGPlayRef.IsOn = false;
    }
}
