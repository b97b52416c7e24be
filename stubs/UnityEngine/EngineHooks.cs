// Stand-in for the Unity engine: the hooks its parts share (not Unity API).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Anything a coroutine can yield that is waited on until IsDone (AsyncOperation, WWW).</summary>
	internal interface IEngineYield
	{
		bool IsDone { get; }
	}

	/// <summary>Work handed in from "another thread" (plug-in answers, finished downloads), run at the start of the next frame.</summary>
	public static class MainThreadQueue
	{
		static readonly Queue<Action> s_Queue = new Queue<Action>();

		public static void Enqueue(Action action)
		{
			lock (s_Queue) s_Queue.Enqueue(action);
		}

		internal static void Clear()
		{
			lock (s_Queue) s_Queue.Clear();
		}

		internal static void Drain()
		{
			while (true)
			{
				Action next;
				lock (s_Queue)
				{
					if (s_Queue.Count == 0) return;
					next = s_Queue.Dequeue();
				}
				next();
			}
		}

		/// <summary>What a Java plug-in's UnityPlayer.UnitySendMessage does: a message to the named GameObject, next frame.</summary>
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			Enqueue(delegate
			{
				GameObject go = GameObject.Find(gameObjectName);
				if (go == null)
				{
					Debug.LogWarning("UnitySendMessage: no GameObject named " + gameObjectName);
					return;
				}
				go.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
			});
		}
	}
}
