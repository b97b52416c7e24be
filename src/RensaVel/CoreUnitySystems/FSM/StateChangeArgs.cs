namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// One change of state: the state left (null for the first state) and the state entered.
	/// </summary>
	public class StateChangeArgs
	{
		private State mStartState;
		private State mEndState;

		public StateChangeArgs(State startState, State endState)
		{
			mStartState = startState;
			mEndState = endState;
		}

		public State StartState
		{
			get { return mStartState; }
		}

		public State EndState
		{
			get { return mEndState; }
		}
	}
}
