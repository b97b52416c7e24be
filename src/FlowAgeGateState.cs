/*
 * Runs the age gate state. On entry it continues straight through ContinueSignal when PlayerPrefs
 * already hold both the shown flag and an age; otherwise it shows a keypad menu and switches the
 * music. Digit buttons build up to three characters in m_AgeString, and backspace removes the last
 * one. Play parses the string, saves an age from 0 to 130 together with the shown flag, and
 * continues. An unparsable or out-of-range entry starts CodeFail, which clears the entry and
 * flashes an error. Escape opens an alert whose OK quits the application.
 */
using UnityEngine;
using System.Collections;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;

public class FlowAgeGateState : MonoBehaviour
{
    /// <summary>
    /// The pref key for getting if the age gate was already shown or not
    /// </summary>
    public const string PrefShownAgeGate    = "ShownAgeGate";

    /// <summary>
    /// The pref key for getting the age we set - override what is stored in friends
    /// </summary>
    public const string PrefAge             = "PlayerAge";

    public GameObject   MenuRootRef    = null;
	public UITextRect   AgeDisplayRef  = null;
    
    // continue to next state on select )
    public Signal       ContinueSignal  = null;

    private State   m_State = null;

    /// <summary>
    /// Digits typed so far, never longer than three characters. It starts empty and is cleared by
    /// CodeFail.
    /// </summary>
    private string m_AgeString = string.Empty;
    
    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        m_State.EventDispatcher.AddListener<StateUpdateEvent>( OnStateUpdate, EventDispatcher.Priority.DEFAULT );
        m_State.EventDispatcher.AddListener<StateEnterEvent>(  OnStateEnter,  EventDispatcher.Priority.DEFAULT );
        m_State.EventDispatcher.AddListener<StateExitEvent>(   OnStateExit,   EventDispatcher.Priority.DEFAULT );

        MenuRootRef.SetActive( false );
    }
    
    private bool OnStateUpdate( StateUpdateEvent evnt )
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // show alert
            string message = RensaVel.Localization.LocUtil.Localize("{EXTERNAL_LINK}");
            string button_OK = RensaVel.Localization.LocUtil.Localize("{OK}");
            string button_CANCEL = RensaVel.Localization.LocUtil.Localize("{CANCEL}");
            EnvironmentManager.Instance.ShowAlert(OnAlertViewDismissed, message, button_OK, button_CANCEL);
        }

        return false;
    }

    private bool OnStateEnter(StateEnterEvent evnt)
    {
        InputManager manager = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
        manager.SingleInputMode = true;
        
        // A successful Play press writes both keys, so finding both means an age was already
        // accepted and the keypad is skipped.
        if (PlayerPrefs.HasKey(PrefShownAgeGate) && PlayerPrefs.HasKey(PrefAge))
        {   // skip this state
            ContinueSignal.ActivateSignal();
        }
        else
        {
            MenuRootRef.SetActive( true );

            Fabric.EventManager.Instance.PostEvent("Music/Switch", Fabric.EventAction.SetSwitch, "AgeGate", AudioObject.audioObject);
            Fabric.EventManager.Instance.PostEvent("Music/Switch", AudioObject.audioObject);
        }

        return false;
    }

    private bool OnStateExit(StateExitEvent evnt)
    {     
        MenuRootRef.SetActive( false );
        
        return false;
    }

    public void OnButtonPress( UIButton b ) 
    {
        GameButton gb = b.GetComponent<GameButton>();
        if (gb != null)
        {
            bool codeFailed = false;

            if ( gb.ButtonType == GameButton.ButtonFunction.Play )
            {   // check the age
                int age = -1;
                // An empty string fails TryParse and counts as a failed code. Leading zeros are
                // accepted, so "045" gives 45.
                if (int.TryParse(m_AgeString, out age))
                {
                    // With up to three digits the parse can reach 999, so this check is what keeps
                    // the saved age within 0 through 130. For example, "131" fails.
                    if (age >= 0 && age <= 130)
                    {
                        // save age
                        PlayerPrefs.SetInt(PrefAge, age);
                        // set meta flag
                        PlayerPrefs.SetInt(PrefShownAgeGate, 1);
                        // tracking
                        GameAnalytics.Log(GameAnalytics.AnalyticsType.GAME_ACTION, "context", "social", "action", "age_gate", "level", age);
                        // sound
                        Fabric.EventManager.Instance.PostEvent("SFX/Cheers/AgeGateOpen");
                        // continue
                        ContinueSignal.ActivateSignal();
                    }
                    else
                    {
                        codeFailed = true;
                    }
                }
                else
                {
                    codeFailed = true;
                }
            }
            else if (gb.ButtonType == GameButton.ButtonFunction.Keypad_Backspace)
            {   // pop
                // Backspace on an empty entry does nothing.
                if (m_AgeString.Length > 0)
                {
                    m_AgeString = m_AgeString.Substring(0, m_AgeString.Length - 1);
                    AgeDisplayRef.SetText(m_AgeString);
                }
            }
            else
            {   // else has to be a number button
                // Relies on Keypad_0 through Keypad_9 being consecutive enum values; any other
                // button gives a value outside 0 to 9 and is ignored.
                int value = (int)(gb.ButtonType) - (int)(GameButton.ButtonFunction.Keypad_0);
                if (value >= 0 && value <= 9)
                {
                    // kill any coroutine for failing the code
                    StopCoroutine("CodeFail");
                    // make sure there isn't too many numbers
                    if (m_AgeString.Length < 3)
                    {   // append the number string
                        m_AgeString += value.ToString();
                    }
                    AgeDisplayRef.SetText(m_AgeString);
                }
            }

            // if we failed the code
            if (codeFailed == true)
            {
                StartCoroutine("CodeFail");
            }
        }
    }

    private IEnumerator CodeFail()
    {
        // Clears the entry first. It then alternates between ERR and blank six times at 0.1 second
        // steps, so ERR appears three times over about 0.6 seconds before the now-empty entry is
        // shown.
        m_AgeString = string.Empty;
        int num = 0;
        while (num < 6)
        {
            AgeDisplayRef.SetText((num % 2 == 0) ? "ERR" : string.Empty);
            Fabric.EventManager.Instance.PostEvent("UI/Error");
            yield return new WaitForSeconds(0.1f);
            ++num;
        }
        AgeDisplayRef.SetText(m_AgeString);
    }

    protected void OnAlertViewDismissed(EnvironmentManager.ALERT_OPTION alertOption)
    {
        switch (alertOption)
        {
            case EnvironmentManager.ALERT_OPTION.OK:
                // CANCEL closes the alert and leaves the gate as it was.
                Application.Quit();
                break;
            case EnvironmentManager.ALERT_OPTION.CANCEL:
                break;
        }
    }
}
