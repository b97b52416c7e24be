using System.Collections;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// A unit of work that runs as a coroutine and reports its start and completion
	/// (ActionStartEvent, ActionCompleteEvent) through its EventDispatcher.
	/// </summary>
	public interface IAction
	{
		ActionState State { get; }
		EventDispatcher EventDispatcher { get; }
		IEnumerator Perform();
	}
}
