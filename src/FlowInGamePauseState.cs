/*
 * Runs the in-game pause menu as a state machine state. Entering switches input to single mode and
 * resets the music pitch to 1. It then shows the menu, copies the SFX and music settings into the
 * toggles, fills one row per ChallengeItems slot and pauses the game. Escape or the Resume button
 * unpauses the game before firing ResumeSignal. On exit through that signal, the pitch is restored
 * from AudioObject.audioPitchState. The Exit button disables the in-game UI through FlowGameRef,
 * goes to the menu and logs a quit event.
 */
using UnityEngine;

public class FlowInGamePauseState : MonoBehaviour
{
	public GameObject PauseMenuRootRef;
	public RensaVel.CoreUnitySystems.FSM.Signal ResumeSignal;
	public RensaVel.CoreUnitySystems.FSM.Signal BackToMenuSignal;
	public RensaVel.CoreUnitySystems.FSM.Signal HowToPlaySignal;
	
	public UIToggle ToggleSFXRef;
	public UIToggle ToggleMusicRef;
	
	public FlowInGameState FlowGameRef;

	public ChallengeUI_Item[] ChallengeItems;

	private RensaVel.CoreUnitySystems.FSM.State m_State;

	void Awake()
	{
		m_State = gameObject.GetComponent<RensaVel.CoreUnitySystems.FSM.State>();
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateUpdateEvent>(OnStateUpdate);
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateEnterEvent>(OnStateEnter);
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateExitEvent>(OnStateExit);
		
		// The menu stays hidden until OnStateEnter shows it.
		PauseMenuRootRef.SetActive(false);
	}

	private bool OnStateUpdate(RensaVel.CoreUnitySystems.FSM.StateUpdateEvent evnt)
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// The game is unpaused before the signal fires, matching the order used by the Resume
			// button in OnButtonPress.
			GameLogicManager.Instance.SetGamePaused(false);
			ResumeSignal.ActivateSignal();
		}
		return false;
	}
	
	private bool OnStateEnter(RensaVel.CoreUnitySystems.FSM.StateEnterEvent evnt)
	{
		InputManager IM = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
		IM.SingleInputMode = true;

		// Sets the music pitch to 1.0 while paused; OnStateExit may raise it back to 2.0 on
		// resume.
		Fabric.EventManager.Instance.PostEvent("Music/Switch", Fabric.EventAction.SetPitch, 1.0f);
		
		PauseMenuRootRef.SetActive(true);
		ToggleSFXRef.IsOn = GameLogicManager.Instance.SFX_Enabled;
		ToggleMusicRef.IsOn = GameLogicManager.Instance.MUSIC_Enabled;

		for(int i = 0; i < ChallengeItems.Length; ++i)
		{
			int completeCount; bool allDone; bool atMax;
			// The arguments are the same on every pass, so every row sees the same atMax result.
			ChallengeManager.Instance.CheckCompletionStatus(out completeCount, out allDone, out atMax);
			
			ChallengeUI_Item item = ChallengeItems[i];
			Challenge challenge = ChallengeManager.Instance.GetActiveChallenge(i);
			// Once the challenge cap is reached, row 0 shows the localized "all complete" text and
			// every other row is blanked. All of these rows are dimmed to alpha 0.667 with the
			// check hidden.
			if(atMax)
			{
				if(i == 0)
				{
					item.DescriptionRef.TextColor = new Color(1.0f, 1.0f, 1.0f, 0.667f);
					item.DescriptionRef.SetText(RensaVel.Localization.LocUtil.Localize("{CHALLENGES_COMPLETE}"));
					item.ProgressRef.SetText(string.Empty);
					item.CheckRef.gameObject.SetActive(false);
				}
				else
				{
					item.DescriptionRef.TextColor = new Color(1.0f, 1.0f, 1.0f, 0.667f);
					item.DescriptionRef.SetText(string.Empty);
					item.ProgressRef.SetText(string.Empty);
					item.CheckRef.gameObject.SetActive(false);
				}
			}
			else
			{
				// A slot with no active challenge shows the dimmed "empty" text instead.
				if(challenge)
				{
					item.DescriptionRef.TextColor = Color.white;
					item.DescriptionRef.SetText(challenge.LocalisedDescription);
					// Progress text is shown only for challenges that want it and are not yet
					// completed; completed ones show the check sprite instead.
					if(challenge.ShouldShowProgress == true && challenge.Completed == false)
					{
						item.ProgressRef.SetText(challenge.LocalisedProgress);
					}
					else
					{
						item.ProgressRef.SetText(string.Empty);
					}
					item.CheckRef.gameObject.SetActive(true);
					// Swaps the sprite rather than hiding the check: "Check_On" when completed,
					// "EmptyImage" otherwise.
					item.CheckRef.SetAtlasAndRect(item.CheckRef.Atlas, (challenge.Completed == true ? "Check_On" : "EmptyImage"), true);
				}
				else
				{
					item.DescriptionRef.TextColor = new Color(1.0f, 1.0f, 1.0f, 0.667f);
					item.DescriptionRef.SetText(RensaVel.Localization.LocUtil.Localize("{CHALLENGE_EMPTY}"));
					item.ProgressRef.SetText(string.Empty);
					item.CheckRef.gameObject.SetActive(false);
				}
			}
		}
		
		// Pausing comes last, after all the UI has been filled in.
		GameLogicManager.Instance.SetGamePaused(true);

		return false;
	}

	private bool OnStateExit(RensaVel.CoreUnitySystems.FSM.StateExitEvent evnt)
	{
		// Pitch is restored only when leaving toward the resume target. State 1 posts pitch 2.0
		// and state 0 posts 1.0. Any other value keeps the 1.0 set on entry, as does every other
		// exit, such as going to how-to-play or to the menu.
		if(evnt.mArgs.EndState == ResumeSignal.EndState)
		{
			if(AudioObject.audioPitchState == 1)
			{
				Fabric.EventManager.Instance.PostEvent("Music/Switch", Fabric.EventAction.SetPitch, 2.0f);
			}
			else if(AudioObject.audioPitchState == 0)
			{
				Fabric.EventManager.Instance.PostEvent("Music/Switch", Fabric.EventAction.SetPitch, 1.0f);
			}
		}

		PauseMenuRootRef.SetActive(false);
		return false;
	}
	
	public void OnButtonPress(UIButton b)
	{
		GameButton gb = b.GetComponent<GameButton>();
		if(gb.ButtonType == GameButton.ButtonFunction.Resume)
		{
			GameLogicManager.Instance.SetGamePaused(false);
			ResumeSignal.ActivateSignal();
		}
		else if(gb.ButtonType == GameButton.ButtonFunction.Exit)
		{
			ChallengeManager.Instance.OnGameQuit();
			FlowGameRef.Disable();
			BackToMenuSignal.ActivateSignal();
			// Builds "receipt count, score, duration", for example 3 items, score 1200 and 45.5
			// seconds give "3, 1200, 45.5".
			string message = GameLogicManager.Instance.ReceiptItems.Count + ", " + GameLogicManager.Instance.Score + ", " + GameLogicManager.Instance.SessionDuration; 
			GameAnalytics.Log(GameAnalytics.AnalyticsType.GAME_ACTION, "context", "arcade", "action", "quit", "message", message, "level", ProfileManager.Instance.PlayerLevel);
		}
		else if(gb.ButtonType == GameButton.ButtonFunction.HowToPlay)
		{
			HowToPlaySignal.ActivateSignal();
		}
		else if(gb.ButtonType == GameButton.ButtonFunction.SFXToggle)
		{
			// The toggle has already flipped by the time of the press, so its current IsOn value
			// is written into the setting.
			GameLogicManager.Instance.SFX_Enabled = ToggleSFXRef.IsOn;
		}
		else if(gb.ButtonType == GameButton.ButtonFunction.MusicToggle)
		{
			GameLogicManager.Instance.MUSIC_Enabled = ToggleMusicRef.IsOn;
		}
	}
}
