using System;
using System.Collections.Generic;
using RensaVel.CoreUnitySystems.Utility.Collections;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Keeps listeners per event type. An event goes to the listeners of its type from the highest
	/// priority down (equal priorities in the order they were added); a listener that returns true
	/// stops the event there.
	/// </summary>
	public class EventDispatcher
	{
		public enum Priority
		{
			LOW = 0,
			DEFAULT = 50,
			HIGH = 100
		}

		private Dictionary<Type, PriorityLinkedList<Delegate>> mListeners = new Dictionary<Type, PriorityLinkedList<Delegate>>();

		public void AddListener<T>(EventHandlerDelegate<T> handler, Priority priority = Priority.DEFAULT) where T : BaseEvent
		{
			PriorityLinkedList<Delegate> list;
			if (!mListeners.TryGetValue(typeof(T), out list))
			{
				list = new PriorityLinkedList<Delegate>();
				mListeners.Add(typeof(T), list);
			}
			list.Add(handler, (int)priority);
		}

		/// <summary>
		/// Sends the event to the listeners of T. Returns true when a listener stopped it.
		/// Listeners added while the event runs take effect from the next event.
		/// </summary>
		public bool DispatchEvent<T>(T evt) where T : BaseEvent
		{
			PriorityLinkedList<Delegate> list;
			if (!mListeners.TryGetValue(typeof(T), out list) || list.Count == 0)
			{
				return false;
			}

			List<Delegate> handlers = new List<Delegate>(list.Count);
			foreach (ElementPriorityPair<Delegate> pair in list)
			{
				handlers.Add(pair.Element);
			}

			for (int i = 0; i < handlers.Count; ++i)
			{
				EventHandlerDelegate<T> handler = (EventHandlerDelegate<T>)handlers[i];
				if (handler(evt))
				{
					return true;
				}
			}
			return false;
		}
	}
}
