/*
 * Runs the main in-game state. On entry it resumes sounds paused on the last exit. It sends any
 * entry not coming from the ad or pause state on to the ad state. Otherwise it may reset the game
 * and either resumes play or starts a round with a countdown coroutine. Pausing can come from
 * Escape, the Pause button, losing focus, returning from an application pause or unplugging
 * headphones. Except for the button, these all share the gate DoneIntro && !StartingRound &&
 * !IsFailing; the button checks only IsFailing. The exit handler pauses the same three sounds and
 * either just freezes play for the pause state or slides out and hides the game UI.
 */
using System.Collections;

using UnityEngine;

public class FlowInGameState : MonoBehaviour
{
	public GameObject GameMenuRootRef;
	
	public RensaVel.CoreUnitySystems.FSM.Signal PauseSignal;
	public RensaVel.CoreUnitySystems.FSM.Signal BurstlyAdSignal;
	
	public RensaVel.CoreUnitySystems.FSM.State PauseState;
	
	public UIProductGrabber GrabberRef;
	public UIProductSpinner SpinnerRef;
	
	public GameObject IntroTextRoot;
	public UITextRect[] IntroTexts;
	
	public SimpleUISlide[] GameUISlides;

	public ChallengeUI ChallengeUIRef;

	public RensaVel.CoreUnitySystems.FSM.State[] ResetGameFromStates;

	private RensaVel.CoreUnitySystems.FSM.State m_State;

	public RensaVel.CoreUnitySystems.FSM.State m_BurstlyAdState;

	/// <summary>
	/// DoneIntro becomes true after the first countdown finishes and is never cleared, so later
	/// rounds run only CommonStart. StartingRound is true while a countdown runs and blocks
	/// pausing.
	/// </summary>
	bool DoneIntro = false;
	bool StartingRound = false;

	public Renderer GroundRenderer;
	public Shader GroundShaderTransparent;
	public Shader GroundShaderOpaque;
	public GameObject[] GroundObjects;
	
	void Awake()
	{
		m_State = gameObject.GetComponent<RensaVel.CoreUnitySystems.FSM.State>();
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateUpdateEvent>(OnStateUpdate);
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateEnterEvent>(OnStateEnter);
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateExitEvent>(OnStateExit);
	}
	
	void Start()
	{
	}
	
	private bool OnStateUpdate(RensaVel.CoreUnitySystems.FSM.StateUpdateEvent evnt)
	{
		if(Input.GetKeyDown(KeyCode.Escape) && DoneIntro && !StartingRound && !GameLogicManager.Instance.IsFailing)
		{
			_pauseGame();
		}
		return false;
	}
	
	private bool OnStateEnter(RensaVel.CoreUnitySystems.FSM.StateEnterEvent evnt)
	{
		InputManager IM = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
		IM.SingleInputMode = false;
		
		// Unpauses the three sounds that OnStateExit paused, if they are still active.
		if(Fabric.EventManager.Instance.IsEventActive("Chant/SwitchStart", AudioObject.audioObject))
		{
			Fabric.EventManager.Instance.PostEvent("Chant/SwitchStart", Fabric.EventAction.UnpauseSound, AudioObject.audioObject);
		}
		if(Fabric.EventManager.Instance.IsEventActive("SFX/Frenzy", AudioObject.audioObject))
		{
			Fabric.EventManager.Instance.PostEvent("SFX/Frenzy", Fabric.EventAction.UnpauseSound, AudioObject.audioObject);
		}
		if(Fabric.EventManager.Instance.IsEventActive("SFX/FrenzyCheer", AudioObject.audioObject))
		{
			Fabric.EventManager.Instance.PostEvent("SFX/FrenzyCheer", Fabric.EventAction.UnpauseSound, AudioObject.audioObject);
		}
	
		// Do Burstly special
		RensaVel.CoreUnitySystems.FSM.State startState = evnt.mArgs.StartState;
		// Only entries from m_BurstlyAdState or PauseState get past this point. Any other entry
		// fires BurstlyAdSignal and returns without resetting, starting a round or subscribing to
		// headphone events.
		if(startState != m_BurstlyAdState && startState != PauseState)
		{
			BurstlyAdSignal.ActivateSignal();
			return false;
		}
		
		
		// Because of the filter above, only the ad or pause state can match here. The break
		// ensures ResetGame runs at most once even if the array holds duplicates.
		foreach(RensaVel.CoreUnitySystems.FSM.State resetState in ResetGameFromStates)
		{
			if(resetState == evnt.mArgs.StartState)
			{
				GameLogicManager.Instance.ResetGame();
				break;
			}
		}
		// Don't restart the game intro when you've been in the pause state.
		if(evnt.mArgs.StartState == PauseState)
		{
			SpinnerRef.enabled = true;
			GrabberRef.enabled = true;
		}
		else
		{
			SpinnerRef.enabled = true;
			GrabberRef.enabled = true;
			
			if(!DoneIntro)
			{
				StartCoroutine("GameIntro");
			}
			else
			{
				StartCoroutine("CommonStart");
			}
		}
		// OnStateExit removes this handler. Exits after an early-return entry remove a handler
		// that was never added, which does nothing for a C# event.
		RensaVel.CoreUnitySystems.EnvironmentManager.HeadphonesConnectedEvent += OnHeadphonesConnected;
		return false;
	}
	
	private bool OnStateExit(RensaVel.CoreUnitySystems.FSM.StateExitEvent evnt)
	{
		if(Fabric.EventManager.Instance.IsEventActive("Chant/SwitchStart", AudioObject.audioObject))
		{
			Fabric.EventManager.Instance.PostEvent("Chant/SwitchStart", Fabric.EventAction.PauseSound, AudioObject.audioObject);
		}
		if(Fabric.EventManager.Instance.IsEventActive("SFX/Frenzy", AudioObject.audioObject))
		{
			Fabric.EventManager.Instance.PostEvent("SFX/Frenzy", Fabric.EventAction.PauseSound, AudioObject.audioObject);
		}
		if(Fabric.EventManager.Instance.IsEventActive("SFX/FrenzyCheer", AudioObject.audioObject))
		{
			Fabric.EventManager.Instance.PostEvent("SFX/FrenzyCheer", Fabric.EventAction.PauseSound, AudioObject.audioObject);
		}
		
		// Exiting widens the far clip plane to 80; CommonStart narrows it to 25 when a round
		// starts.
		Camera.main.farClipPlane = 80.0f;

		// Going into pause keeps the game UI up and only freezes input. Any other exit slides the
		// UI out instantly and hides the root.
		if(evnt.mArgs.EndState == PauseState)
		{
			SpinnerRef.enabled = false;
			GrabberRef.enabled = false;
		}
		else
		{
			SlideOutUI(0.0f);
			GameMenuRootRef.SetActive(false);
		}
		RensaVel.CoreUnitySystems.EnvironmentManager.HeadphonesConnectedEvent -= OnHeadphonesConnected;
		return false;
	}

	public void Disable()
	{
		SlideOutUI(0.0f);
		GameMenuRootRef.SetActive(false);
	}

	public void OnButtonPress(UIButton b)
	{
		GameButton gb = b.GetComponent<GameButton>();
		if(gb.ButtonType == GameButton.ButtonFunction.Pause && !GameLogicManager.Instance.IsFailing)
		{
			_pauseGame();
		}
	}

	void OnApplicationFocus(bool focusStatus)
	{
		// Pause when app loses focus.
		if(focusStatus == false && DoneIntro && !StartingRound && !GameLogicManager.Instance.IsFailing)
		{
			_pauseGame();
		}
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		// Pause when coming back from being minimized.
		if(pauseStatus == false && DoneIntro && !StartingRound && !GameLogicManager.Instance.IsFailing)
		{
			_pauseGame();
		}
	}
	
	private void _pauseGame()
	{
		// The mini challenge panel is hidden before the pause signal fires.
		ChallengeUIRef.HideMini();
		PauseSignal.ActivateSignal();
	}
	
	/// <summary>
	/// Plays the camera "Intro" trigger and waits 1 s. It then fades the ground from alpha 0 to 1
	/// over 0.33 s with the transparent shader, switches to the opaque shader, disables
	/// GroundObjects and chains into CommonStart.
	/// </summary>
	private IEnumerator GameIntro()
	{
		Animator MenuAnimator = Camera.main.GetComponent<Animator>();
		MenuAnimator.SetTrigger("Intro");
		
		yield return new WaitForSeconds(1);
		
		GroundRenderer.gameObject.SetActive(true);
		GroundRenderer.material.shader = GroundShaderTransparent;
		
		float dur = 0.33f;
		float t = 0.0f;
		while(t < dur)
		{
			GroundRenderer.material.color = Color.Lerp(new Color(1,1,1,0), new Color(1,1,1,1), t/dur);
			yield return null;
			t += Time.deltaTime;
		}
		GroundRenderer.material.shader = GroundShaderOpaque;
		foreach(GameObject go in GroundObjects)
		{
			go.SetActive(false);
		}
		
		StartCoroutine("CommonStart");
	}
	
	public void SlideOutUI(float duration)
	{
		foreach(SimpleUISlide slider in GameUISlides)
		{
			slider.GoOut(duration);
		}
	}
	
	private IEnumerator CommonStart()
	{
		StartingRound = true;
		
		GameMenuRootRef.SetActive(true);
		
		bool showingMini = false;
		// The mini challenge panel appears only once the tutorial key exists and challenges are
		// neither all done nor at the cap. showingMini records this so only a panel shown here is
		// hidden later.
		if(PlayerPrefs.HasKey(GameLogicManager.PREF_HAS_SHOWN_TUTORIAL) == true)
		{
			int completeCount; bool allDone; bool atMax;
			ChallengeManager.Instance.CheckCompletionStatus(out completeCount, out allDone, out atMax);
			if(!allDone && !atMax)
			{
				showingMini = true;
				ChallengeUIRef.ShowMini();
			}
		}
		
		IntroTextRoot.SetActive(true);
		foreach(UITextRect go in IntroTexts)
		{
			go.SetText(RensaVel.Localization.LocUtil.Localize("{READY}", new object[]{}));
		}
		Fabric.EventManager.Instance.PostEvent("VO/Ready");
		Fabric.EventManager.Instance.PostEvent("Music/Switch", Fabric.EventAction.SetSwitch, "InGame", AudioObject.audioObject);
		Fabric.EventManager.Instance.PostEvent("Music/Drumroll", Fabric.EventAction.StopSound);

		if(!Fabric.EventManager.Instance.IsEventActive("Music/Switch", AudioObject.audioObject))
		{
			Fabric.EventManager.Instance.PostEvent("Music/Switch");
		}
		
		IntroTextRoot.transform.localScale = Vector3.zero;
		float dur = 2.0f;
		// Shrinks long localized text: a 4-character string gives min(8/4, 1) = 1.0 and a
		// 16-character one gives 0.5. Only IntroTexts[0] is measured, so the array must not be
		// empty.
		float finalScale = Mathf.Min(8.0f/IntroTexts[0].Text.Length, 1.0f);
		float t = 0.0f;
		while(t < dur)
		{					
			// Cubic ease-in that reaches full size at two thirds of the 2 s, about 1.33 s, and
			// then holds. For example, t = 0.667 gives 0.5³ = 0.125 of finalScale.
			float zoomInPerc = Mathf.Clamp01(t/(dur*0.6667f));
			IntroTextRoot.transform.localScale = Vector3.one * finalScale * (zoomInPerc*zoomInPerc*zoomInPerc);
			yield return null;
			t += Time.deltaTime;
		}
		
		foreach(UITextRect go in IntroTexts)
		{
			go.SetText(RensaVel.Localization.LocUtil.Localize("{SCAN}", new object[]{}));
		}
		Fabric.EventManager.Instance.PostEvent("VO/Scan");
		
		// The loop overwrites this scale on its first frame. The pulse runs 1.5 → 2.5 → 1.5 times
		// finalScale, sized against 5 characters this time.
		IntroTextRoot.transform.localScale = Vector3.one * 2.0f;
		dur = 0.667f;
		finalScale = Mathf.Min(5.0f/IntroTexts[0].Text.Length, 1.0f);
		t = 0.0f;
		while(t < dur)
		{
			IntroTextRoot.transform.localScale = Vector3.one * finalScale * (1.5f+Mathf.Sin((t/dur) * Mathf.PI)*1.0f);
			yield return null;
			t += Time.deltaTime;
		}

		IntroTextRoot.SetActive(false);
		
		yield return new WaitForSeconds(0.2f);
		
		DoneIntro = true;
		
		foreach(SimpleUISlide slider in GameUISlides)
		{
			slider.GoIn(0.5f);
		}
		GameLogicManager.Instance.ShowTutorial();
		
		// The game is unpaused before StartingRound clears, and pausing is allowed from here on.
		GameLogicManager.Instance.SetGamePaused(false);
		StartingRound = false;

		yield return new WaitForSeconds(3.0f);
		
		// The mini panel is hidden 3 s into play, and only if this coroutine showed it.
		if(PlayerPrefs.HasKey(GameLogicManager.PREF_HAS_SHOWN_TUTORIAL) == true && showingMini)
		{
			ChallengeUIRef.HideMini();
		}
		
		GameAnalytics.Log(GameAnalytics.AnalyticsType.GAME_ACTION, "context", "arcade", "action", "game_start", "level", ProfileManager.Instance.PlayerLevel);
		GameLogicManager.NumRoundsThisSession++;

		Camera.main.farClipPlane = 25.0f;
	}
	
	/// <summary>
	/// An unplug pauses only when the usual pause gate passes, but music is switched off on every
	/// unplug. Reconnecting does nothing.
	/// </summary>
	public void OnHeadphonesConnected(bool isConnected)
	{
		if(!isConnected)
		{
			if(DoneIntro && !StartingRound && !GameLogicManager.Instance.IsFailing)
			{
				_pauseGame();
			}
			
			if(GameLogicManager.Instance.MUSIC_Enabled)
			{
				GameLogicManager.Instance.MUSIC_Enabled = false;
			}
		}
	}
}
