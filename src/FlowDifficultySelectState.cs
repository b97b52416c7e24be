/*
 * Runs the difficulty menu state, whose menu is visible only between enter and exit. Each
 * difficulty button stores its setting on GameLogicManager before leaving. While PlayCount is
 * still zero, the choice goes straight to the game through ToGameSignal; after that it goes
 * through ToInterstitialSignal instead.
 */
using UnityEngine;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;

public class FlowDifficultySelectState : MonoBehaviour
{
    public GameObject	    DifficultyMenuRootRef   = null;

    public Signal           ToGameSignal            = null;
    public Signal           ToInterstitialSignal    = null;

    private State           m_State                 = null;
    /// <summary>
    /// Counts presses for the lifetime of this component, not per visit to the state, so the count
    /// carries over when the menu is left and entered again.
    /// </summary>
    private int             PlayCount = 0;

    private void Awake()
    {
        m_State = gameObject.GetComponent<State>();
        m_State.EventDispatcher.AddListener<StateUpdateEvent>( OnStateUpdate, EventDispatcher.Priority.DEFAULT );
        m_State.EventDispatcher.AddListener<StateEnterEvent>( OnStateEnter, EventDispatcher.Priority.DEFAULT );
        m_State.EventDispatcher.AddListener<StateExitEvent>( OnStateExit, EventDispatcher.Priority.DEFAULT );

        DifficultyMenuRootRef.SetActive( false );
    }

    private bool OnStateUpdate( StateUpdateEvent evnt )
    {
        return false;
    }

    private bool OnStateEnter(StateEnterEvent evnt)
    {
        DifficultyMenuRootRef.SetActive(true);

        return false;
    }

    private bool OnStateExit(StateExitEvent evnt)
    {     
        DifficultyMenuRootRef.SetActive(false);

        return false;
    }

    public void OnButtonPress( UIButton b ) 
    {
        GameButton gb = b.GetComponent<GameButton>();

        // The three branches differ only in the Difficulty value they store.
        if ( gb.ButtonType == GameButton.ButtonFunction.DifficultyEasy )
        {
            GameLogicManager.Instance.DifficultySetting = GameLogicManager.Difficulty.Easy;
            if (PlayCount == 0)
            {
                ToGameSignal.ActivateSignal();
            }
            else
            {
                ToInterstitialSignal.ActivateSignal();
            }
        }
        else if ( gb.ButtonType == GameButton.ButtonFunction.DifficultyNormal )
        {
            GameLogicManager.Instance.DifficultySetting = GameLogicManager.Difficulty.Normal;
            if (PlayCount == 0)
            {
                ToGameSignal.ActivateSignal();
            }
            else
            {
                ToInterstitialSignal.ActivateSignal();
            }
        }
        else if ( gb.ButtonType == GameButton.ButtonFunction.DifficultyHard )
        {
            GameLogicManager.Instance.DifficultySetting = GameLogicManager.Difficulty.Hard;
            if (PlayCount == 0)
            {
                ToGameSignal.ActivateSignal();
            }
            else
            {
                ToInterstitialSignal.ActivateSignal();
            }
        }
        // Incremented after the branch is chosen, so the press that still sees zero is the one
        // that goes straight to the game.
        PlayCount++;
    }
}
