namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// Raised on the current state when it is left, with the same args its successor's
	/// StateEnterEvent gets.
	/// </summary>
	public class StateExitEvent : BaseEvent
	{
		public StateChangeArgs mArgs;

		public StateExitEvent(StateChangeArgs args)
		{
			mArgs = args;
		}
	}
}
