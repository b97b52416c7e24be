using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Runs the start-up actions one after the other, in the order they were added (those added
	/// while it runs included), each until it has called OnComplete, and raises an
	/// InitActionCompleteEvent for each.
	/// </summary>
	public class InitManager
	{
		private EventDispatcher mEventDispatcher = new EventDispatcher();
		private List<InitAction> mActions = new List<InitAction>();
		private int mNextAction = 0;
		private Configurator mConfigurator;
		private MonoBehaviour mRunner;
		private bool mIsComplete = false;

		/// <summary>
		/// runner runs the actions' coroutines.
		/// </summary>
		public InitManager(Configurator configurator, MonoBehaviour runner)
		{
			mConfigurator = configurator;
			mRunner = runner;
		}

		public EventDispatcher EventDispatcher
		{
			get { return mEventDispatcher; }
		}

		/// <summary>
		/// True once every action added has completed.
		/// </summary>
		public bool IsComplete
		{
			get { return mIsComplete; }
		}

		public void AddInitAction(InitAction action)
		{
			mActions.Add(action);
			mIsComplete = false;
		}

		/// <summary>
		/// The coroutine that runs the actions; it ends when all of them have completed.
		/// </summary>
		public IEnumerator PerformActions()
		{
			while (mNextAction < mActions.Count)
			{
				InitAction action = mActions[mNextAction];
				++mNextAction;

				string actionName = action.GetType().Name;
				Logger.LogInfo(this, "Init action started: " + actionName, Logger.TagFlags.INIT);
				IEnumerator perform = action.Begin(mConfigurator, this);
				if (perform != null)
				{
					mRunner.StartCoroutine(perform);
				}
				while (action.State != ActionState.COMPLETE)
				{
					yield return null;
				}
				Logger.LogInfo(this, "Init action complete: " + actionName, Logger.TagFlags.INIT);
				mEventDispatcher.DispatchEvent(new InitActionCompleteEvent(action));
			}
			mIsComplete = true;
			Logger.LogInfo(this, "All init actions complete (" + mActions.Count + ")", Logger.TagFlags.INIT);
		}
	}
}
