#region using; ignore warning about unused ones, since there are tagged sections of code that auto-generate
//--- 'using's --- DO NOT MANUALLY EDIT THIS SECTION ---
using System.Collections.Generic;
using UnityEngine;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.Localization;
//--- 'end using's --- END ---
#endregion

public class FlowScoresState : MonoBehaviour
{
	#region Fields; Only public fields here for editor access. Must keep it at public visibility

	public GameObject ScoresMenuRootRef;

	public UITextRect TitleRef;
	public Signal BackSignal;

	public Color ScoreColorNormal;
	public Color ScoreColorHilight;
	public UIScrollView ScoresScrollRoot;
	public GameObject ScoreItemRootRef;
	public UIRect ScoreFooterRef;
	public GameObject ScrollArrow;
	// Texture to use if no texture is available
	public Texture DefaultSignTexture;

	public UIButton NativeOSScoresButton;
	public UIRect HomeButton;
	public Material NativeOSbuttonMaterial_IOS;
	public Material NativeOBbuttonMaterial_Google;
	public UIImageRect NativeOSButtonRectRef;
	#endregion

	#region Private members
	
	State m_State;
	
	List<GameObject> SpawnedScoreItems = new List<GameObject>();
	GameLogicManager.Difficulty m_Difficulty = GameLogicManager.Difficulty.Normal;
	#endregion
	
	#region Unity Callback Methods

	void Awake()
	{
		m_State = gameObject.GetComponent<State>();
		m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate, EventDispatcher.Priority.DEFAULT);
		m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter, EventDispatcher.Priority.DEFAULT);
		m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit, EventDispatcher.Priority.DEFAULT);
		ScoresMenuRootRef.SetActive(false);
		
		
		// dis/enable scores based on OS and kid mode
		bool enabled = true;
		int age = PlayerPrefs.GetInt(FlowAgeGateState.PrefAge, 3);
		if(age < 13)
		{
			enabled = false;
		}
		
		// amazon tablets have a very locked down OS
		if(EnvironmentManager.IsAmazon)
			enabled = false;

		if(!enabled)
		{
			NativeOSScoresButton.gameObject.SetActive(false);
			HomeButton.setWidth(HomeButton.Width + NativeOSScoresButton.GetComponent<UIRect>().Width);
		}
		else
		{
			// change material based on OS
			NativeOSButtonRectRef.renderer.sharedMaterial = EnvironmentManager.IsGoogle ? NativeOBbuttonMaterial_Google : NativeOSbuttonMaterial_IOS;
		}
	}
	
	bool OnStateUpdate(StateUpdateEvent evnt)
	{	
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			BackSignal.ActivateSignal();
		}
		return false;
	}
	
	bool OnStateEnter(StateEnterEvent evnt)
	{
		InputManager im = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
		im.SingleInputMode = true;

		Fabric.EventManager.Instance.SetParameter("Music/Menu/Timeline", "CurrentMenu", 0.7f, AudioObject.audioObject);

		m_Difficulty = GameLogicManager.Instance.DifficultySetting;
		
		ScoresMenuRootRef.SetActive(true);
		
		_removeScores();
		_rebuildScores();
		
		ScrollArrow.SetActive(true);
		
		BackSignal.EndState = evnt.mArgs.StartState;
		
		return false;
	}
	
	bool OnStateExit(StateExitEvent evnt)
	{
		_removeScores();
		ScoresMenuRootRef.SetActive(false); 
		return false;
	}
	
	public void OnButtonPress(UIButton b)
	{
		GameButton go = b.GetComponent<GameButton>();
		if(go.ButtonType == GameButton.ButtonFunction.DifficultyEasy)
		{
			m_Difficulty = GameLogicManager.Difficulty.Easy;
			_removeScores();
			_rebuildScores();
		}
		else if(go.ButtonType == GameButton.ButtonFunction.DifficultyNormal)
		{
			m_Difficulty = GameLogicManager.Difficulty.Normal;
			_removeScores();
			_rebuildScores();
		}
		else if(go.ButtonType == GameButton.ButtonFunction.DifficultyHard)
		{
			m_Difficulty = GameLogicManager.Difficulty.Hard;
			_removeScores();
			_rebuildScores();
		}
		else if(go.ButtonType == GameButton.ButtonFunction.Back)
		{
			BackSignal.ActivateSignal();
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
	
	void _removeScores()
	{	
		for(int i = 0; i < SpawnedScoreItems.Count ; ++i)
		{
			GameObject go = SpawnedScoreItems[i];
			GameObject.Destroy(go);
		}
		SpawnedScoreItems.Clear();	
	}
	
	void _rebuildScores()
	{	
		Vector3 cumulativePosition = ScoreItemRootRef.transform.localPosition;
			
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
				HighScoreManager.Instance.getTextureAndScoreForPlace( m_Difficulty, i, out t, out s))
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
				itemRef.ScoreRef.SetText("$"+dollars + "." + dimes.ToString("00"));
				
				if( GameLogicManager.Instance.DifficultySetting == m_Difficulty &&
					GameLogicManager.Instance.LastPlace == i)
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
			
			go.transform.parent = ScoresScrollRoot.transform;
			go.transform.localPosition = cumulativePosition;
			if(go != ScoreItemRootRef)
			{
				SpawnedScoreItems.Add(go);
			}
			
			cumulativePosition += new Vector3(0.0f, -go.GetComponent<UIRect>().getSizeRect().height, 0.0f);
			
			ScoreFooterRef.transform.localPosition = cumulativePosition;
			ScoreFooterRef.markDirty();
		}
		
		ScoresScrollRoot.GetComponent<UIRect>().markDirty();
		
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
