namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// Raised on a state when it becomes the current state.
	/// </summary>
	public class StateEnterEvent : BaseEvent
	{
		public StateChangeArgs mArgs;

		public StateEnterEvent(StateChangeArgs args)
		{
			mArgs = args;
		}
	}
}
