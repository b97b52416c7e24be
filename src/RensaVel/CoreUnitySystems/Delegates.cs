/*
 * Callback signatures for init and email results, a typed event handler limited to BaseEvent types
 * that returns bool, and JSON errors.
 */
using System;

namespace RensaVel.CoreUnitySystems
{
	public delegate void DelegateABInitResult(bool success);
	public delegate void DelegateEmailResult(bool success, string message);
	public delegate bool EventHandlerDelegate<T>(T evt) where T : BaseEvent;
	public delegate void JSONErrorEventHandler(object sender, EventArgs eventArgs);
}
