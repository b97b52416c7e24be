/*
 * Holds the IAction passed to its constructor; Action returns it and has no setter.
 */
namespace RensaVel.CoreUnitySystems
{
	public class ActionStartEvent : BaseEvent
	{
		private IAction mAction = null;


		public ActionStartEvent(IAction action)
		{
			this.mAction = action;
		}


		public IAction Action
		{
			get { return this.mAction; }
		}
	}
}
