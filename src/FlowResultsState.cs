#region using; ignore warning about unused ones, since there are tagged sections of code that auto-generate
//--- 'using's --- DO NOT MANUALLY EDIT THIS SECTION ---
using System;
using System.Collections.Generic;
using UnityEngine;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.Localization;
//--- 'end using's --- END ---
#endregion

public class FlowResultsState : MonoBehaviour
{

	class SortedReceiptItem
	{
		public int	Count		= 0;
		public int	PriceInCents= 0;	
	}
	
	#region Fields; Only public fields here for editor access. Must keep it at public visibility

	public GameObject ResultsMenuRootRef;
	
	public Signal BackToMenuSignal;
	public Signal ReplaySignal;
	public Signal GoToScoresSignal;
	public Signal BurstlyAdSignal;

	public State	m_BurstlyAdState;
	public UIRect HeaderRef;
	public UIRect FooterRef;
	public UIRect ExtraFooterRef;
	
	public GameObject[] FooterVisualItems;
	public UITextRect CashierNoteRef;
	public GameObject ScrollArrow;
	
	public UIRect ReceiptHeaderRef;
	public UIRect ScoreContainerRef;
	public UIRect[] ScoreRefs;
	public UIButton ShareButtonRef;
	public UITextRect MainScoreRef;
	public UITextRect HeaderScoreRef;
	public UITextRect FooterScoreRef;
	public UIScrollView ReceiptScrollRoot;
	
	public GameObject ScoreItemRootRef;
	public GameObject ReceiptItemRootRef;
	
		
	public Color ScoreColorHilight;
	public Color ScoreColorNormal;
	public Texture2D DefaultSignTexture;

	#endregion

	#region Private members
	State m_State;
	
	List<GameObject> SpawnedScoreItems = new List<GameObject>();
	List<GameObject> SpawnedReceiptItems = new List<GameObject>();

	#endregion

	#region Unity Callback Methods

	void Awake()
	{
		m_State = gameObject.GetComponent<State>();
		m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate, EventDispatcher.Priority.DEFAULT);
		m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter, EventDispatcher.Priority.DEFAULT);
		m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit, EventDispatcher.Priority.DEFAULT);
		ResultsMenuRootRef.SetActive(false);
	}
	
	bool OnStateUpdate(StateUpdateEvent evnt)
	{	
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			BackToMenuSignal.ActivateSignal();
		}
		return false;
	}
	
	bool OnStateEnter(StateEnterEvent evnt)
	{
		InputManager im = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
		im.SingleInputMode = true;
		GameLogicManager.Instance.SetGamePaused(true);

		State enterState = evnt.mArgs.StartState;
		if(enterState != m_BurstlyAdState)
		{
			BurstlyAdSignal.ActivateSignal();
		}
		else
		{	
			ResultsMenuRootRef.SetActive(true);
				
			int age = PlayerPrefs.GetInt(FlowAgeGateState.PrefAge, 3);
						
			
			if(age < 13)
			{
				ShareButtonRef.gameObject.SetActive(false);
				
				foreach(UIRect rect in ScoreRefs)
				{
					rect.setWidth(ScoreContainerRef.Width * 0.95f);					
				}
			}
				
			_rebuildReceipt();
			
			int cashierIndex = UnityEngine.Random.Range(0,3);
			CashierNoteRef.SetText(string.Format(LocUtil.Localize("{RESULTS_CASHIER}"), LocUtil.Localize("{CASHIER_NAME_" + cashierIndex + "}")));
			
			ScrollArrow.SetActive(true);
			string descr = GameLogicManager.Instance.ReceiptItems.Count + ", " + GameLogicManager.Instance.Score + ", " + GameLogicManager.Instance.SessionDuration;
			GameAnalytics.Log(GameAnalytics.AnalyticsType.GAME_ACTION,
								"context",			"arcade",
								"action",			"fail",
								"message",			descr,
								"level",			ProfileManager.Instance.PlayerLevel);
			
			GameAnalytics.Log(GameAnalytics.AnalyticsType.TIMING,	
								"location",			"arcade",
								"elapsed_time",		(double)GameLogicManager.Instance.SessionDuration);
		}
		return false;
	}
	
	bool OnStateExit(StateExitEvent evnt)
	{
		_removeReceipt();
		ResultsMenuRootRef.SetActive(false);
		return false;
	}
	
	public void OnButtonPress(UIButton b)
	{
		GameButton go = b.GetComponent<GameButton>();
		if(go.ButtonType == GameButton.ButtonFunction.Exit)
		{
			BackToMenuSignal.ActivateSignal();
		}
		else if(go.ButtonType == GameButton.ButtonFunction.Replay)
		{
			GameLogicManager.Instance.ResetGame();
			ReplaySignal.ActivateSignal();
		}
		else if(go.ButtonType == GameButton.ButtonFunction.Share)
		{			
			string title = LocUtil.Localize("{TITLE}");
			string message = string.Format(LocUtil.Localize("{BRAG_TEXT}"), MainScoreRef.Text);
			
			string downloadLinkKey = "LINK_APP_APPLE";
			if( EnvironmentManager.IsGoogle )
				downloadLinkKey = "LINK_APP_GOOGLE";
			else if( EnvironmentManager.IsAmazon )
				downloadLinkKey = "LINK_APP_AMAZON";
			string outLink = RensaVel.GCS.GCS.Instance.queryValue("parameters", downloadLinkKey, false, null) as string;
			string call2Action = LocUtil.Localize("{BRAG_CTA_ANDROID}");
			Camera cam = GameObject.FindWithTag("UICamera").GetComponent<Camera>();
			Vector3 pos = cam.WorldToScreenPoint(go.transform.TransformPoint(new Vector3(go.GetComponent<UIRect>().Width * 0.5f, 0, 0)));
			
			GameAnalytics.Log(GameAnalytics.AnalyticsType.GAME_ACTION,
				"context",	"social",
				"action",	"share",
				"type", 	"results_screen",
				"level",	ProfileManager.Instance.PlayerLevel);

			
			ShareHelper.Share(title, message, outLink, new Vector2(pos.x/Screen.width, pos.y/Screen.height), call2Action);
		}
		else if(go.ButtonType == GameButton.ButtonFunction.Scores)
		{
			GoToScoresSignal.ActivateSignal();
		}
		else if(go.ButtonType == GameButton.ButtonFunction.PlatformLeaderboard)
		{
			LeaderboardManager lm = GameObject.FindObjectOfType(typeof(LeaderboardManager)) as LeaderboardManager;
			if(lm)
			{
				lm.ShowLeaderboards();
			}
		}
	}
	
	void _removeReceipt()
	{	
		for(int i = 0; i < SpawnedReceiptItems.Count ; ++i)
		{
			GameObject go = SpawnedReceiptItems[i];
			GameObject.Destroy(go);
		}
		SpawnedReceiptItems.Clear();
		
		for(int i = 0; i < SpawnedScoreItems.Count ; ++i)
		{
			GameObject go = SpawnedScoreItems[i];
			GameObject.Destroy(go);
		}
		SpawnedScoreItems.Clear();	
		
		HeaderRef.transform.localPosition = new Vector3(0.0f, 10.0f, 0.1f);
		HeaderRef.markDirty();
		
		ExtraFooterRef.markDirty();
	}
	
	void _rebuildReceipt()
	{	
		Vector3 cumulativePosition = HeaderRef.transform.localPosition;
		cumulativePosition += new Vector3(0.0f, -HeaderRef.Height, 0.0f);

		for(int i = 0; i < HighScoreManager.MAX_SCORES ; ++i)
		{
			GameObject go = null;
			
			if(i == 0)
			{
				go = ScoreItemRootRef;
			}
			else
			{
				go = GameObject.Instantiate(ScoreItemRootRef) as GameObject;			
			}
		
			ScoreItemUI itemRef = go.GetComponent<ScoreItemUI>();
					
			Texture2D t;
			int s;
			if(itemRef && 
				HighScoreManager.Instance.getTextureAndScoreForPlace( GameLogicManager.Instance.DifficultySetting, i, out t, out s))
			{ 
				itemRef.PlaceRef.SetText((i+1).ToString() + ".");
				if(t != null)
				{
					itemRef.SignImageRef.renderer.material.mainTexture = t;
				}
				else
				{
					itemRef.SignImageRef.renderer.material.mainTexture = DefaultSignTexture;
				}
												
				int dollars = s / 100;
				int dimes = s - (dollars * 100);				
				itemRef.ScoreRef.SetText("$"+dollars + "."+ dimes.ToString("00"));
				
				if( GameLogicManager.Instance.LastPlace == i)
				{
					itemRef.PlaceRef.TextColor = ScoreColorHilight;
					itemRef.ScoreRef.TextColor = ScoreColorHilight;
				}
				else
				{
					itemRef.ScoreRef.TextColor = ScoreColorNormal;
					itemRef.PlaceRef.TextColor = ScoreColorNormal;
				}

				itemRef.PlaceRef.markDirty();
				itemRef.ScoreRef.markDirty();
			}
			
			go.transform.parent = ReceiptScrollRoot.transform;
			go.transform.localPosition = cumulativePosition;
			if(go != ScoreItemRootRef)
			{
				SpawnedScoreItems.Add(go);
			}
			
			cumulativePosition += new Vector3(0.0f, -go.GetComponent<UIRect>().Height, 0.0f);
		}
		
		ExtraFooterRef.transform.localPosition = cumulativePosition;	
		
		ExtraFooterRef.markDirty();
		ReceiptScrollRoot.GetComponent<UIRect>().markDirty();
		
		MainScoreRef.SetText(GameLogicManager.Instance.ScoreTextRef.Text);
	}
	
	public void OnScroll(UIScrollView v)
	{
		ScrollArrow.SetActive(false);
	}
	#endregion
	
#region editortagged
//--- Editor tags defined code: "BEGIN MonoBehaviourMethods", "BEGIN Methods" --- DO NOT EDIT OR REMOVE THIS COMMENT
//--- The sections below are maintained by RensaVel.CoreUnitySystems.Editor code. ---
//--- EDITING OR REMOVING THIS COMMENT MIGHT OVERWRITE YOUR CODE               ---

	#endregion
}
