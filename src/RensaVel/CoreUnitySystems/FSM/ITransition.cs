/*
 * FSM transition contract: perform it with state change details, reset it, and expose its event
 * dispatcher.
 */
using UnityEngine;
using RensaVel.CoreUnitySystems.FSM;

namespace RensaVel.CoreUnitySystems.FSM
{
	public interface ITransition
	{
		void Perform(StateChangeArgs stateChangeDetails);
		void Reset();
		
		EventDispatcher EventDispatcher {
			get;
		}
	}
}
