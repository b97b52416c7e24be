/*
 * Keeps one component alive across scene loads that listens to GooglePlayGameServicesManager's
 * static sign-in, license-check and unknown-error events. For the three failure events it shows a
 * localized alert with a single OK button, unless SuppressDialogs has been called and
 * UnsuppressDialogs has not. When sign-in succeeds, it waits two seconds and then asks
 * AchievementManager to report unacknowledged achievements if the user is still signed in.
 * Subscriptions happen in Start, so events raised before this component starts are not received.
 */
using RensaVel.CoreUnitySystems;
using RensaVel.Localization;
using UnityEngine;
public class GooglePlayServicesEventReceiver : MonoBehaviour
{
    /// <summary>
    /// Cached instance, filled lazily by the Instance getter.
    /// </summary>
    public static GooglePlayServicesEventReceiver s_instance;

    public bool m_suppressDialog;

    public static GooglePlayServicesEventReceiver Instance
    {
        get
        {
            if (s_instance == null)
            {
                // Looks the component up by GameObject name, so the object must be named exactly
                // "GooglePlayServicesEventReceiver", which is the name
                // InitActionGooglePlayGameServices gives it.
                s_instance = (GameObjectUtil.GetComponentAndAssert("GooglePlayServicesEventReceiver") as GooglePlayServicesEventReceiver);
            }
            return s_instance;
        }
    }

    public void Start()
    {
        // The handlers are attached to static events and never detached here, so they stay
        // attached for as long as this object exists.
        RensaVel.CoreUnitySystems.GooglePlayGameServicesManager.SignInSucceededEvent += OnSignInSucceed;
        RensaVel.CoreUnitySystems.GooglePlayGameServicesManager.SignInFailedEvent += OnSignInFailed;
        RensaVel.CoreUnitySystems.GooglePlayGameServicesManager.LicenseCheckFailedEvent += OnLicenseCheckFailed;
        RensaVel.CoreUnitySystems.GooglePlayGameServicesManager.UnknownErrorEvent += OnUnknownError;
        UnityEngine.Object.DontDestroyOnLoad(this);
    }

    public void OnSignInSucceed()
    {
        // Invoke finds the target by its name string, so renaming
        // ShowAchievementsUnlockedSinceLastSignIn without changing this string quietly stops the
        // report.
        Invoke("ShowAchievementsUnlockedSinceLastSignIn", 2f);
    }

    public void OnSignInFailed()
    {
        if (!m_suppressDialog)
        {
            EnvironmentManager.Instance.ShowAlert(OnAlertViewDismissed, LocUtil.Localize("{SIGNIN_ERROR}", new object[0]), LocUtil.Localize("{OK}", new object[0]), string.Empty);
        }
    }

    public void OnLicenseCheckFailed()
    {
        if (!m_suppressDialog)
        {
            EnvironmentManager.Instance.ShowAlert(OnAlertViewDismissed, LocUtil.Localize("{LICENSE_ERROR}", new object[0]), LocUtil.Localize("{OK}", new object[0]), string.Empty);
        }
    }

    public void OnUnknownError()
    {
        if (!m_suppressDialog)
        {
            EnvironmentManager.Instance.ShowAlert(OnAlertViewDismissed, LocUtil.Localize("{UNKNOWN_ERROR}", new object[0]), LocUtil.Localize("{OK}", new object[0]), string.Empty);
        }
    }

    private void ShowAchievementsUnlockedSinceLastSignIn()
    {
        // Sign-in is checked again because it can change during the two-second delay.
        if (RensaVel.CoreUnitySystems.GooglePlayGameServicesManager.Instance.IsSignedIn())
        {
            AchievementManager.Instance.ReportAllUnacknowledgedAchievements();
        }
    }

    /// <summary>
    /// Required callback for ShowAlert; dismissing the alert needs no further action.
    /// </summary>
    protected void OnAlertViewDismissed(EnvironmentManager.ALERT_OPTION alertOption)
    {
    }

    public void SuppressDialogs()
    {
        // While this flag is set, the three failure handlers show nothing.
        m_suppressDialog = true;
    }

    public void UnsuppressDialogs()
    {
        m_suppressDialog = false;
    }
}
