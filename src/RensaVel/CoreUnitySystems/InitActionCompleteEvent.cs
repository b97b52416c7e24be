namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Raised by the InitManager when one of its actions has completed.
	/// </summary>
	public class InitActionCompleteEvent : BaseEvent
	{
		private InitAction mInitAction;

		public InitActionCompleteEvent(InitAction action)
		{
			mInitAction = action;
		}

		public InitAction initAction
		{
			get { return mInitAction; }
		}
	}
}
