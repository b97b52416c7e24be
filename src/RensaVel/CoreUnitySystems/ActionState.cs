/*
 * Three states an action can be in: waiting, running, complete.
 */
namespace RensaVel.CoreUnitySystems
{
	public enum ActionState
	{
		WAITING,
		RUNNING,
		COMPLETE
	}
}
