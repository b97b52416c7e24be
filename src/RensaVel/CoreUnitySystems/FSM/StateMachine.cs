using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// Keeps the current state of the screens: Begin enters StartState, every frame the current
	/// state gets a StateUpdateEvent, and a change (from a Signal) raises the exit event on the
	/// old state and the enter event on the new one, with the same StateChangeArgs. A change is
	/// taken at the machine's next update, so the code that asked for it runs on in the old state.
	/// </summary>
	public class StateMachine : MonoBehaviour
	{
		public State StartState = null;

		private static StateMachine m_instance = null;

		private State mCurrentState = null;
		private Transition mTransition = new Transition();
		private Queue<State> mPendingStates = new Queue<State>();

		public static StateMachine Instance
		{
			get { return m_instance; }
		}

		public State CurrentState
		{
			get { return mCurrentState; }
		}

		void Awake()
		{
			m_instance = this;
		}

		void OnDestroy()
		{
			if (m_instance == this)
			{
				m_instance = null;
			}
		}

		/// <summary>
		/// Enters StartState (its StateEnterEvent has no StartState).
		/// </summary>
		public void Begin()
		{
			Logger.LogInfo(this, "Starting in state " + (StartState != null ? StartState.name : "(none)"), Logger.TagFlags.CORE);
			ChangeState(StartState);
			PerformPendingChanges();
		}

		/// <summary>
		/// Leaves the current state for endState at the machine's next update. Asked for during
		/// another change, it follows right after that one; two in one frame follow in turn.
		/// </summary>
		public void ChangeState(State endState)
		{
			mPendingStates.Enqueue(endState);
		}

		private void PerformPendingChanges()
		{
			try
			{
				while (mPendingStates.Count > 0)
				{
					State nextState = mPendingStates.Dequeue();
					StateChangeArgs args = new StateChangeArgs(mCurrentState, nextState);
					Logger.LogInfo(this, "State " + (mCurrentState != null ? mCurrentState.name : "(none)") + " -> " + (nextState != null ? nextState.name : "(none)"), Logger.TagFlags.CORE);
					mCurrentState = nextState;
					mTransition.Reset();
					mTransition.Perform(args);
				}
			}
			finally
			{
				// A handler that throws drops the changes still queued behind it.
				mPendingStates.Clear();
			}
		}

		void Update()
		{
			PerformPendingChanges();
			if (mCurrentState != null)
			{
				mCurrentState.EventDispatcher.DispatchEvent(new StateUpdateEvent());
			}
		}
	}
}
