/*
 * A BaseEvent holding the IAction given at construction, exposed read-only through Action.
 */
namespace RensaVel.CoreUnitySystems
{
	public class ActionCompleteEvent : BaseEvent
	{
		private IAction mAction = null;


		public ActionCompleteEvent(IAction action)
		{
			this.mAction = action;
		}


		public IAction Action
		{
			get { return this.mAction; }
		}
	}
}
