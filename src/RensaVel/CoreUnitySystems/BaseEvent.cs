namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Base of every event an EventDispatcher carries; listeners are found by the event's type.
	/// </summary>
	public class BaseEvent
	{
	}
}
