/*
 * Runs the how-to-play menu as a state of the RensaVel state machine. Awake subscribes to the
 * state's enter, update and exit events and hides the menu. Entering shows the menu and aims the
 * back signal at the previous state, and exiting hides it. Both Escape and a Back button fire
 * BackSignal.
 */
using UnityEngine;

public class FlowHowToPlayState : MonoBehaviour
{
	public GameObject HowToPlayMenuRootRef;
	public RensaVel.CoreUnitySystems.FSM.Signal BackSignal;
	
	private RensaVel.CoreUnitySystems.FSM.State m_State;

	void Awake()
	{
		m_State = gameObject.GetComponent<RensaVel.CoreUnitySystems.FSM.State>();
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateUpdateEvent>(OnStateUpdate);
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateEnterEvent>(OnStateEnter);
		m_State.EventDispatcher.AddListener<RensaVel.CoreUnitySystems.FSM.StateExitEvent>(OnStateExit);
		
		HowToPlayMenuRootRef.SetActive(false);
	}
	
	private bool OnStateUpdate(RensaVel.CoreUnitySystems.FSM.StateUpdateEvent evnt)
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			BackSignal.ActivateSignal();
		}
		return false;
	}
	
	private bool OnStateEnter(RensaVel.CoreUnitySystems.FSM.StateEnterEvent evnt)
	{
		InputManager IM = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
		IM.SingleInputMode = true;
		
		HowToPlayMenuRootRef.SetActive(true);
		// Sets BackSignal's EndState to whichever state this one was entered from, so going back
		// returns there rather than to a fixed state.
		BackSignal.EndState = evnt.mArgs.StartState;
		return false;
	}
	private bool OnStateExit(RensaVel.CoreUnitySystems.FSM.StateExitEvent evnt)
	{
		HowToPlayMenuRootRef.SetActive(false);
		return false;
	}
	
	public void OnButtonPress(UIButton b)
	{
		GameButton gb = b.GetComponent<GameButton>();
		if(gb.ButtonType == GameButton.ButtonFunction.Back)
		{
			BackSignal.ActivateSignal();
		}
	}
}
