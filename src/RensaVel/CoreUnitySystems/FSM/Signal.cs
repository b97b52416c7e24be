using UnityEngine;

namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// A way out of the current state: ActivateSignal makes the state machine leave its current
	/// state for EndState.
	/// </summary>
	public class Signal : MonoBehaviour
	{
		[SerializeField]
		private State m_EndState = null;

		public State EndState
		{
			get { return m_EndState; }
			set { m_EndState = value; }
		}

		public void ActivateSignal()
		{
			StateMachine machine = StateMachine.Instance;
			if (machine == null)
			{
				Logger.LogFatal(this, "Signal " + name + " activated with no state machine", Logger.TagFlags.CORE);
				return;
			}
			if (m_EndState == null)
			{
				Logger.LogFatal(this, "Signal " + name + " has no end state", Logger.TagFlags.CORE);
				return;
			}
			machine.ChangeState(m_EndState);
		}
	}
}
