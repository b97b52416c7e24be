using System.Collections;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// One step of start-up, run by the InitManager. The step counts as done only when it calls
	/// OnComplete, which may happen after Perform has ended (from a callback).
	/// </summary>
	public abstract class InitAction : IAction
	{
		private ActionState mState = ActionState.WAITING;
		private EventDispatcher mEventDispatcher = new EventDispatcher();
		private Configurator mConfigurator = null;
		private InitManager mInitManager = null;

		protected InitAction()
		{
		}

		public abstract IEnumerator Perform();

		public ActionState State
		{
			get { return mState; }
		}

		public EventDispatcher EventDispatcher
		{
			get { return mEventDispatcher; }
		}

		/// <summary>
		/// The configuration of the InitManager running this action.
		/// </summary>
		public Configurator Configurator
		{
			get { return mConfigurator; }
		}

		/// <summary>
		/// The InitManager running this action; actions added to it now run after this one.
		/// </summary>
		public InitManager InitManager
		{
			get { return mInitManager; }
		}

		/// <summary>
		/// Called by the InitManager: hands over the configuration, marks the action running and
		/// returns its Perform coroutine.
		/// </summary>
		internal IEnumerator Begin(Configurator configurator, InitManager initManager)
		{
			mConfigurator = configurator;
			mInitManager = initManager;
			mState = ActionState.RUNNING;
			mEventDispatcher.DispatchEvent(new ActionStartEvent(this));
			return Perform();
		}

		/// <summary>
		/// Marks the action complete; later calls do nothing.
		/// </summary>
		public void OnComplete()
		{
			if (mState == ActionState.COMPLETE)
			{
				return;
			}
			mState = ActionState.COMPLETE;
			mEventDispatcher.DispatchEvent(new ActionCompleteEvent(this));
		}

		/// <summary>
		/// A coroutine that ends once OnComplete has been called.
		/// </summary>
		public IEnumerator WaitTillComplete()
		{
			while (mState != ActionState.COMPLETE)
			{
				yield return null;
			}
		}
	}
}
