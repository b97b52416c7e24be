/*
 * Draws the challenge panel, a mini panel and a sliding prompt from ChallengeManager's state.
 * Update polls the manager every frame. It slides the prompt in for a fresh completion, with the
 * check objects shown, or otherwise for a progress toast, and slides it out when neither applies.
 * The panel coroutines Show, CelebrateCompleted, DismissCompleted, RevealNew and Hide each animate
 * one step. RevealNew slides back in the rows DismissCompleted stored in m_PendingItems, showing
 * whatever the manager holds at that moment.
 */
using UnityEngine;
using System.Collections;
using RensaVel.Localization;
using RensaVel.CoreUnitySystems;


public class ChallengeUI : MonoBehaviour
{
	//=========================================================================
	// ITEM REFS
	//=========================================================================
	public GameObject ChallengeUIRoot;
	/// <summary>
	/// Row i shows ChallengeManager slot i; rows beyond the three slots get null and display as
	/// empty.
	/// </summary>
	public ChallengeUI_Item[] ChallengeUIs;
	public UIButton ChallengeDismiss_Forward;
	public UIButton ChallengeDismiss_Back;

	public UIButton PlatformLeaderboardButton;
	public UIImageRect PlatformLeaderboardRect;
	public Material NativeOSbuttonMaterial_IOS;
	public Material NativeOBbuttonMaterial_Google;

	public SimpleUISlide ChallengeProgressSlide;
	public UITextRect ChallengeProgressText;
	/// <summary>
	/// Turned on for a completion prompt and off for a progress toast, which share the same slide.
	/// </summary>
	public GameObject[] ChallengeProgressCheckObjects;
	private bool m_ShowingProgress = false;  // For slide animation.
	
	/// <summary>
	/// Set by the Back button or by Escape; only Show clears it.
	/// </summary>
	public bool DismissQueued = false;
	
	public GameObject ChallengeMiniRoot;
	public ChallengeUI_Item[] ChallengeMiniUIs;
	public SimpleUISlide ChallengeMiniSlide;
	public float ChallengeSlideDuration = 0.33f;
	
	/// <summary>
	/// Guards the one-time leaderboard button setup in Show.
	/// </summary>
	private bool m_DidInit = false;
	
	// List of pending challenge items to be dismissed when reset.
	private System.Collections.Generic.List<ChallengeUI_Item> m_PendingItems = new System.Collections.Generic.List<ChallengeUI_Item>();
	
	
	//=========================================================================
	// INITIALIZER
	//=========================================================================	
	//=========================================================================
	void Start()
	{
	}
	
	
	//=========================================================================
	public void Initialize()
	{
		// Just so that our Vertical Slider Thingie will work.
		ChallengeProgressSlide.gameObject.SetActive(true);
		ChallengeMiniRoot.SetActive(true);
		

	}
	
	void Update()
	{
		int completedChallengeIndex = -1;
		int progressChallengeIndex = -1;
		
		// First give preference to anything to show
		bool shouldBeShowingProgress = ChallengeManager.Instance.ShouldBeShowingCompletedPrompt(out completedChallengeIndex);
		bool shouldBeShowingToast = ChallengeManager.Instance.ShouldBeShowingProgressToast(out progressChallengeIndex);
		
		if(shouldBeShowingProgress)
		{
			// We can re-use the prompt for toasting progress
			foreach(GameObject go in ChallengeProgressCheckObjects)
			{
				go.SetActive(true);
			}
			
			Challenge c = ChallengeManager.Instance.GetActiveChallenge(completedChallengeIndex);
			// The text is set every frame while the prompt is up, so it follows a newer completion
			// within the window.
			ChallengeProgressText.SetText(c.LocalisedDescription);
			
			// GoIn runs only on the change into showing; while already shown, only the text and
			// check objects change, so switching from toast to completion does not replay the
			// slide.
			if (!m_ShowingProgress)
			{
				m_ShowingProgress = true;
				ChallengeProgressSlide.gameObject.SetActive(true);
				ChallengeProgressSlide.GoIn(ChallengeSlideDuration);	
			}
		}
		else if (shouldBeShowingToast)
		{
			foreach(GameObject go in ChallengeProgressCheckObjects)
			{
				go.SetActive(false);
			}
			
			Challenge c = ChallengeManager.Instance.GetActiveChallenge(progressChallengeIndex);
			ChallengeProgressText.SetText(c.LocalizedProgressToast);
			
			if (!m_ShowingProgress)
			{
				m_ShowingProgress = true;
				ChallengeProgressSlide.gameObject.SetActive(true);
				ChallengeProgressSlide.GoIn(ChallengeSlideDuration);
			}
		}
		else if (m_ShowingProgress)
		{
			// Slide it out.
			m_ShowingProgress = false;
			ChallengeProgressSlide.GoOut(ChallengeSlideDuration);
		}
		
		// Android Back
		if (ChallengeDismiss_Back.gameObject.activeInHierarchy && Input.GetKeyDown( KeyCode.Escape ))
			DismissQueued = true;
		
	}
	
	
	//=========================================================================
	// COROUTINES
	//=========================================================================	
	//=========================================================================	
	public System.Collections.IEnumerator Show(float duration, bool isForward = true)
{
		if (!m_DidInit)
		{
			bool showOSbutton = true;

			
			// With no stored age the default 3 applies, so the button stays hidden until an age of
			// 13 or more has been stored.
			int age = PlayerPrefs.GetInt(FlowAgeGateState.PrefAge,3);
			if(age<13)
				showOSbutton = false;
			
			if(EnvironmentManager.IsAmazon)
				showOSbutton = false;

			
			if(!showOSbutton)
			{			
				PlatformLeaderboardButton.gameObject.SetActive(false);
				// The leaderboard button's width is added to both dismiss buttons so they fill its
				// space.
				ChallengeDismiss_Back.GetComponent<UIRect>().setWidth(ChallengeDismiss_Back.GetComponent<UIRect>().Width + PlatformLeaderboardButton.GetComponent<UIRect>().Width, true);
				ChallengeDismiss_Forward.GetComponent<UIRect>().setWidth(ChallengeDismiss_Forward.GetComponent<UIRect>().Width + PlatformLeaderboardButton.GetComponent<UIRect>().Width, true);
			}
			else
			{
				// Google gets its own material; any other platform showing the button gets the iOS
				// one.
				PlatformLeaderboardRect.renderer.sharedMaterial = EnvironmentManager.IsGoogle ? NativeOBbuttonMaterial_Google : NativeOSbuttonMaterial_IOS;
			}
			
			m_DidInit = true;
		}
		
		
		// Cleared so a dismissal queued during a previous showing does not close this one at once.
		DismissQueued = false;
		
		ChallengeUIRoot.SetActive(true);
		ChallengeDismiss_Back.gameObject.SetActive(!isForward);
		ChallengeDismiss_Forward.gameObject.SetActive(isForward);
		
		// Wait a frame to ensure the toggling has kicked off.
		yield return null;
		
		// After the one-frame wait, every row snaps in with zero duration, so rows slid out by
		// DismissCompleted in an earlier showing start visible.
		for (int i = 0; i < ChallengeUIs.Length; i++)
		{
			ChallengeUIs[i].GetComponent<SimpleUISlide>().GoIn(0.0f);
		}
		
		// Bring in all the challenges that are active
		_refresh();
		
		// Cleared after _refresh, so calling RevealNew before a new DismissCompleted slides
		// nothing.
		m_PendingItems.Clear();
		ChallengeUIRoot.GetComponent<SimpleUISlide>().GoIn(duration);
		
		Fabric.EventManager.Instance.PostEvent("UI/ObjectiveShow");	
		
		// With zero duration the coroutine ends without waiting.
		if (duration > 0.0f)
			yield return new WaitForSeconds(duration);
	}
	
	
	//=========================================================================	
	public System.Collections.IEnumerator Hide(float duration)
	{
		ChallengeUIRoot.GetComponent<SimpleUISlide>().GoOut(duration);
		yield return new WaitForSeconds(duration);
		
		ChallengeUIRoot.SetActive(false);
	}
	
	
	//=========================================================================	
	public System.Collections.IEnumerator CelebrateCompleted()
	{
		for (int i = 0; i < ChallengeUIs.Length; i++)
		{
			ChallengeUI_Item itemRef = ChallengeUIs[i];
			Challenge activeChallenge = ChallengeManager.Instance.GetActiveChallenge(i);
			// Each completed slot plays its celebration in turn with a 1.5-second pause after it;
			// two completed slots take 3 seconds.
			if ((activeChallenge) && (activeChallenge.Completed))
			{
				Fabric.EventManager.Instance.PostEvent("UI/ObjectiveComplete");
				
				itemRef.CheckRef.gameObject.SetActive(true);
				itemRef.CheckRef.markDirty(true); // So that the check off has a frame to attach itself
				itemRef.CheckRef.GetComponent<Animator>().SetTrigger("Celebrate");
				
				yield return new WaitForSeconds(1.5f);		
			}
		}
		
		yield return null;
	}
	
	
	public System.Collections.IEnumerator DismissCompleted()
	{
		// Rows for completed slots are stored here so RevealNew can slide the same rows back in
		// once their challenges have changed.
		m_PendingItems.Clear();
		
		for (int i = 0; i < ChallengeUIs.Length; i++)
		{
			Challenge activeChallenge = ChallengeManager.Instance.GetActiveChallenge(i);
			if ((activeChallenge) && (activeChallenge.Completed))
			{
				m_PendingItems.Add(ChallengeUIs[i]);
				ChallengeUIs[i].GetComponent<SimpleUISlide>().GoOut(0.33f);
			}	
		}		
		
		// The 0.4-second wait covers the 0.33-second slide-out.
		yield return new WaitForSeconds(0.4f);
	}
	
	
	//=========================================================================	
	public System.Collections.IEnumerator RevealNew()
	{
		// Text is updated before the rows slide in, so the current challenges appear rather than
		// the dismissed ones.
		_refresh();
		
		for (int i = 0; i < m_PendingItems.Count; i++)
		{
			m_PendingItems[i].GetComponent<SimpleUISlide>().GoIn(0.33f);
		}

		yield return new WaitForSeconds(0.4f);
	}
	
	
	//=========================================================================	
	private void _refresh()
	{
		
		int completeCount;
		bool allChallengesCompleted;
		bool playerAtMaxLevel;
		
		// Only playerAtMaxLevel is used here; the other outputs are ignored.
		ChallengeManager.Instance.CheckCompletionStatus(out completeCount, out allChallengesCompleted, out playerAtMaxLevel);
		
		
		for (int i = 0; i < ChallengeUIs.Length; i++)
		{
			ChallengeUI_Item itemRef = ChallengeUIs[i];
			Challenge activeChallenge = ChallengeManager.Instance.GetActiveChallenge(i);
			// Below max level each row mirrors its slot; at max level row 0 shows the all-complete
			// message and the other rows are blanked.
			if (playerAtMaxLevel == false)
			{
				if (activeChallenge)
				{
					itemRef.DescriptionRef.TextColor = Color.white;
					itemRef.DescriptionRef.SetText(activeChallenge.LocalisedDescription);
					
					if (activeChallenge.ShouldShowProgress && !activeChallenge.Completed)
						itemRef.ProgressRef.SetText(activeChallenge.LocalisedProgress);
					else
						itemRef.ProgressRef.SetText(string.Empty);
					
					
					// Clear out the badge - it will have been set if the challenge was completed, and now needs to be reset.
					itemRef.CheckRef.SetAtlasAndRect(itemRef.CheckRef.Atlas, activeChallenge.Completed ? "Check_On" : "EmptyImage", true);
					
					// The check is hidden here even for completed challenges; CelebrateCompleted
					// turns it on later.
					itemRef.CheckRef.gameObject.SetActive(false);
				}
				else 
				{
					// Handle null
					itemRef.DescriptionRef.TextColor = new Color(1.0f, 1.0f, 1.0f, 0.667f);
					itemRef.DescriptionRef.SetText(LocUtil.Localize("{CHALLENGE_EMPTY}"));
					itemRef.ProgressRef.SetText(string.Empty);
					itemRef.CheckRef.gameObject.SetActive(false);
				}
			}	
			else if(i==0)
			{
				// All challenges complete. We'll show "No goals available" message.
				// Only 1 of them.
				
				itemRef.DescriptionRef.TextColor = new Color(1.0f, 1.0f, 1.0f, 0.667f);
				itemRef.DescriptionRef.SetText(LocUtil.Localize("{CHALLENGES_COMPLETE}"));
				itemRef.ProgressRef.SetText(string.Empty);
				itemRef.CheckRef.gameObject.SetActive(false);
				
			}
			else
			{
				itemRef.DescriptionRef.TextColor = new Color(1.0f, 1.0f, 1.0f, 0.667f);
				itemRef.DescriptionRef.SetText(string.Empty);
				itemRef.ProgressRef.SetText(string.Empty);
				itemRef.CheckRef.gameObject.SetActive(false);
			}
		}
	}
	
	
	//=========================================================================	
	public void OnButtonPress(UIButton b)
	{
		GameButton gb = b.GetComponent<GameButton>();
		if (gb != null)
		{
			// Back only sets DismissQueued; nothing is hidden here.
			if (gb.ButtonType == GameButton.ButtonFunction.Back)
				DismissQueued = true;
			else if (gb.ButtonType == GameButton.ButtonFunction.PlatformLeaderboard)
			{
				// When signed in, achievements are shown; otherwise only a sign-in is started.
				if (GooglePlayGameServicesManager.Instance.IsSignedIn())
				{
					GooglePlayGameServicesManager.Instance.ShowAchievements();
					
				}
				else
				{
					GooglePlayGameServicesManager.Instance.BeginUserInitiatedSignIn();
					
				}
			}
		}
	}
	//=========================================================================	
	// Mini-view of what's going on.
	
	//=========================================================================	
	public void ShowMini()
	{
		// Unlike _refresh, this shows progress even for completed challenges when
		// ShouldShowProgress is true, and it leaves check images alone.
		ChallengeMiniRoot.SetActive(true);
		
		for (int i = 0; i < ChallengeMiniUIs.Length; i++)
		{
			ChallengeUI_Item itemRef = ChallengeMiniUIs[i];
			Challenge activeChallenge = ChallengeManager.Instance.GetActiveChallenge(i);
			if (activeChallenge)
			{
				itemRef.DescriptionRef.TextColor = Color.white;
				itemRef.DescriptionRef.SetText(activeChallenge.LocalisedDescription);
				
				if (activeChallenge.ShouldShowProgress)
					itemRef.ProgressRef.SetText(activeChallenge.LocalisedProgress);
				else
					itemRef.ProgressRef.SetText(string.Empty);
			}
			else 
			{
				// Handle null
				itemRef.DescriptionRef.TextColor = new Color(1.0f, 1.0f, 1.0f, 0.667f);
				itemRef.DescriptionRef.SetText(LocUtil.Localize("{CHALLENGE_EMPTY}"));
				itemRef.ProgressRef.SetText(string.Empty);
			}
		}
		
		ChallengeMiniSlide.GoIn(0.33f);
	}
	
	
	//=========================================================================	
	public void HideMini()
{
	StartCoroutine("HideMiniSequence");
}
	
	
	//=========================================================================	
	public System.Collections.IEnumerator HideMiniSequence()
{
		// Slides out only if the mini panel is in; otherwise ChallengeMiniRoot stays as it is.
		if (ChallengeMiniSlide.IsIn)
		{
			ChallengeMiniSlide.GoOut(0.33f);
			// The 0.4-second wait covers the 0.33-second slide before the root is deactivated.
			yield return new WaitForSeconds(0.4f);
			ChallengeMiniRoot.SetActive(false);
		}
		else
		{
			yield break;
		}
	}
	
}
