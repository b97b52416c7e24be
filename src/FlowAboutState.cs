/*
 * Drives the About screen as one state of a finite state machine. Awake hooks enter, update and
 * exit handlers onto the sibling State component and hides the menu. Enter shows the menu with a
 * localized version line, and exit hides it again. Button presses either leave through BackSignal
 * or ask for confirmation before opening an external page. The page address is held in m_urlToOpen
 * between the press and the alert's dismissal.
 */
using UnityEngine;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.Localization;

public class FlowAboutState : MonoBehaviour
{
    public GameObject AboutMenuRootRef = null;
    public UITextRect VersionTextRef = null;

    public Signal BackSignal = null;

    private State m_State = null;

    /// <summary>
    /// Address chosen by the last link button press. OnAlertViewDismissed reads it and resets it to
    /// empty after every dismissal, whichever option was picked.
    /// </summary>
    protected string m_urlToOpen = string.Empty;

    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        // GetComponent returns null when there is no sibling State, so this GameObject needs one
        // for these listeners to be added.
        m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate, EventDispatcher.Priority.DEFAULT);
        m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter, EventDispatcher.Priority.DEFAULT);
        m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit, EventDispatcher.Priority.DEFAULT);

        AboutMenuRootRef.SetActive(false);
    }

    private bool OnStateUpdate(StateUpdateEvent evnt)
    {
        // The Escape key leaves the screen the same way as the Back button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackSignal.ActivateSignal();
        }

        return false;
    }

    private bool OnStateEnter(StateEnterEvent evnt)
    {
        // Enable single input mode
        InputManager manager = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
        manager.SingleInputMode = true;
        // Show menu
        AboutMenuRootRef.SetActive(true);
        // The localized {VERSION} text is used as a format string, and the bundle version fills
        // its placeholder.
        VersionTextRef.SetText(string.Format(LocUtil.Localize("{VERSION}"), CurrentBundleVersion.version));

        return false;
    }

    private bool OnStateExit(StateExitEvent evnt)
    {     
        // Hide menu
        AboutMenuRootRef.SetActive(false);

        return false;
    }

    public void OnButtonPress( UIButton b ) 
    {
        GameButton gb = b.GetComponent<GameButton>();

        // Each link button shows the same localized confirm alert. It then fetches its address
        // from the GCS parameters entry under its own key (LINK_TOS, LINK_PP or LINK_CS) for the
        // current language.
        if ( gb.ButtonType == GameButton.ButtonFunction.Back )
        {
            BackSignal.ActivateSignal();
        }
        else if (gb.ButtonType == GameButton.ButtonFunction.TermsOfService)
        {
            // show alert
            string message = LocUtil.Localize("{EXTERNAL_LINK}");
            string button_OK = LocUtil.Localize("{OK}");
            string button_CANCEL = LocUtil.Localize("{CANCEL}");
            EnvironmentManager.Instance.ShowAlert(OnAlertViewDismissed, message, button_OK, button_CANCEL);
            // get url
            string url = RensaVel.GCS.GCS.Instance.queryValue("parameters", "LINK_TOS", false, LanguageController.GetInstance().GetCurrentLanguage()) as string;
            m_urlToOpen = url;
        }
        else if (gb.ButtonType == GameButton.ButtonFunction.PrivacyPolicy)
        {
            // show alert
            string message = LocUtil.Localize("{EXTERNAL_LINK}");
            string button_OK = LocUtil.Localize("{OK}");
            string button_CANCEL = LocUtil.Localize("{CANCEL}");
            EnvironmentManager.Instance.ShowAlert(OnAlertViewDismissed, message, button_OK, button_CANCEL);
            // get url
            string url = RensaVel.GCS.GCS.Instance.queryValue("parameters", "LINK_PP", false, LanguageController.GetInstance().GetCurrentLanguage()) as string;
            m_urlToOpen = url;
        }
        else if (gb.ButtonType == GameButton.ButtonFunction.Support)
        {
            // show alert
            string message = LocUtil.Localize("{EXTERNAL_LINK}");
            string button_OK = LocUtil.Localize("{OK}");
            string button_CANCEL = LocUtil.Localize("{CANCEL}");
            EnvironmentManager.Instance.ShowAlert(OnAlertViewDismissed, message, button_OK, button_CANCEL);
            // get url
            string url = RensaVel.GCS.GCS.Instance.queryValue("parameters", "LINK_CS", false, LanguageController.GetInstance().GetCurrentLanguage()) as string;
            m_urlToOpen = url;
        }
    }

    protected void OnAlertViewDismissed(EnvironmentManager.ALERT_OPTION alertOption)
    {
        switch (alertOption)
        {
            case EnvironmentManager.ALERT_OPTION.OK:
                // Only OK opens the stored address through Application.OpenURL. CANCEL falls
                // through to the reset below.
                Application.OpenURL(m_urlToOpen);
                break;
            case EnvironmentManager.ALERT_OPTION.CANCEL:
                break;
        }
        // clear out after alert
        m_urlToOpen = string.Empty;
    }

}
