/*
 * Shows an ad interstitial between states, then moves on through m_ContinueSignal. On entry it
 * points the signal at the StartState from the event args. It then picks a zone and a key-value
 * string from that target and the saved age, and asks BurstlyManager to show the ad. If a
 * full-screen ad is promised, it listens for the ad's enter, exit and failure events and also
 * counts down a two-second timer in case the ad never appears. Otherwise it continues at once.
 */
using UnityEngine;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.CoreUnitySystems;
using RensaVel.GCS;

public class FlowBurstlyAdState : MonoBehaviour
{
    private State m_State                               = null;
    public Signal m_ContinueSignal                      = null;

    /// <summary>
    /// Set from the result of BurstlyManager.ShowInterstitial. Together with the shown flag below,
    /// it decides whether the update timer is running.
    /// </summary>
    protected bool m_WillShowFullScreenInterstitial     = false;
    protected bool m_IsFullScreenInterstitialShown      = false;
    /// <summary>
    /// Seconds left before giving up on an ad that has not appeared. It is only counted down while
    /// an ad is expected but not yet shown.
    /// </summary>
    protected float m_ContinueTimer                     = 0.0f;
    protected float m_DefaultContinueTime               = 2.0f;

    public State m_InGameState                          = null;
    public State m_ResultsState                         = null;

    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate, EventDispatcher.Priority.DEFAULT);
        m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter, EventDispatcher.Priority.DEFAULT);
        m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit, EventDispatcher.Priority.DEFAULT);
    }

    private bool OnStateEnter(StateEnterEvent evnt)
    {
        //remember which state we're going to

        m_ContinueSignal.EndState = evnt.mArgs.StartState;
        ShowInterstitial();
        return false;
    }

    private bool OnStateUpdate(StateUpdateEvent evnt)
    {
        if (m_WillShowFullScreenInterstitial && !m_IsFullScreenInterstitialShown)
        {
            m_ContinueTimer -= Time.deltaTime;
            if (m_ContinueTimer <= 0.0f)
            {
                m_WillShowFullScreenInterstitial = false;
                // Dropping both handlers before continuing keeps a late enter or failure event
                // from continuing a second time.
                BurstlyManager.EnterFullScreenInterstitialEvent -=  OnEnterFullScreenInterstitialEvent;
                BurstlyManager.InterstitialFailedEvent -= OnInterstitialFailedEvent;
                Continue();
            }
        }
        return false;
    }

    private bool OnStateExit(StateExitEvent evnt)
    {     
        return false;
    }

    private void OnEnterFullScreenInterstitialEvent(string message)
    {
        m_IsFullScreenInterstitialShown = true;
        BurstlyManager.EnterFullScreenInterstitialEvent -= OnEnterFullScreenInterstitialEvent;
        BurstlyManager.InterstitialFailedEvent -= OnInterstitialFailedEvent;
        // Once the ad is on screen, the timer stops and failures are no longer heeded. Only the
        // exit event now leads to Continue.
        BurstlyManager.ExitFullScreenInterstitialEvent += OnExitFullScreenInterstitialEvent;
    }

    private void OnExitFullScreenInterstitialEvent(string message)
    {
        m_IsFullScreenInterstitialShown = false;
        BurstlyManager.ExitFullScreenInterstitialEvent -= OnExitFullScreenInterstitialEvent;
        Continue();
    }

    private void OnInterstitialFailedEvent(string message)
    {
        // A failure after the ad has appeared is ignored, because the exit event will continue
        // instead.
        if (!m_IsFullScreenInterstitialShown)
        {
            BurstlyManager.EnterFullScreenInterstitialEvent -= OnEnterFullScreenInterstitialEvent;
            BurstlyManager.InterstitialFailedEvent -= OnInterstitialFailedEvent;
            Continue();
        }
    }

    private void ShowInterstitial()
    {
        string zone = string.Empty;
        var state = m_ContinueSignal.EndState;
        if (state == m_InGameState)
        {
            zone = "Pregame Interstitial";
        }
        else if (state == m_ResultsState)
        {
            zone = "Postgame Interstitial";
        }

        // A missing age key reads as 3, so a player who never passed the gate counts as under 13
        // and gets gate=0.
        int userAge = UnityEngine.PlayerPrefs.GetInt(FlowAgeGateState.PrefAge, 3);
        string keyValues = string.Empty;
        if (userAge < 13)
        {
            keyValues = "gate=0";
        }
        else
        {
            keyValues = "gate=1";
        }

        // For example, a 15-year-old starting their third round of the session gets
        // "gate=1,roundnumber=3". The results zone instead reports session length, player level
        // and the rounds already played.
        if (state == m_InGameState)
        {
            keyValues += ",roundnumber=" + (GameLogicManager.NumRoundsThisSession + 1);
        }
        else if (state == m_ResultsState)
        {
            keyValues += ",gameplaylength=" + (GameLogicManager.Instance.SessionDuration);
            keyValues += ",level=" + ProfileManager.Instance.PlayerLevel;
            keyValues += ",roundnumber=" + GameLogicManager.NumRoundsThisSession;
        }

        m_WillShowFullScreenInterstitial = BurstlyManager.Instance.ShowInterstitial(zone, keyValues);

        //If it's not a full screen interstitial get out of here.
        if (m_WillShowFullScreenInterstitial)
        {
            m_ContinueTimer = m_DefaultContinueTime;
            BurstlyManager.EnterFullScreenInterstitialEvent += OnEnterFullScreenInterstitialEvent;
            BurstlyManager.InterstitialFailedEvent += OnInterstitialFailedEvent;
        }
        else
        {
            Continue();
        }
    }

    private void Continue()
    {
        m_ContinueSignal.ActivateSignal();
    }
}
