using UnityEngine;

namespace RensaVel.CoreUnitySystems.FSM
{
	/// <summary>
	/// A state of the screens' state machine, on the screen's GameObject; the screen listens on
	/// its EventDispatcher for StateEnterEvent, StateUpdateEvent and StateExitEvent. The
	/// dispatcher exists from the first use, so other components may use it in their Awake.
	/// </summary>
	public class State : MonoBehaviour
	{
		private EventDispatcher mEventDispatcher = null;

		public EventDispatcher EventDispatcher
		{
			get
			{
				if (mEventDispatcher == null)
				{
					mEventDispatcher = new EventDispatcher();
				}
				return mEventDispatcher;
			}
		}
	}
}
