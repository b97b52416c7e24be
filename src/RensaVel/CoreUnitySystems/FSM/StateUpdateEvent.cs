namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// Raised on the current state once every frame.
	/// </summary>
	public class StateUpdateEvent : BaseEvent
	{
	}
}
