namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// Moves from one state to another: the exit event on the state left, then the enter event
	/// on the state entered, both with the same StateChangeArgs.
	/// </summary>
	public class Transition : ITransition
	{
		private EventDispatcher mEventDispatcher = new EventDispatcher();

		public EventDispatcher EventDispatcher
		{
			get { return mEventDispatcher; }
		}

		public void Perform(StateChangeArgs stateChangeDetails)
		{
			if (stateChangeDetails.StartState != null)
			{
				stateChangeDetails.StartState.EventDispatcher.DispatchEvent(new StateExitEvent(stateChangeDetails));
			}
			if (stateChangeDetails.EndState != null)
			{
				stateChangeDetails.EndState.EventDispatcher.DispatchEvent(new StateEnterEvent(stateChangeDetails));
			}
		}

		/// <summary>
		/// This transition keeps nothing from one change to the next, so there is nothing to reset.
		/// </summary>
		public void Reset()
		{
		}
	}
}
