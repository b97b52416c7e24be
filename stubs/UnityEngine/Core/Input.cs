// Stand-in for UnityEngine.Input and Touch: touches and keys, fed by EngineHost.Queue*; each queued event is
// seen in the next frame (one event per finger or key per frame). The stand-in phone has no mouse.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		internal int m_FingerId;
		internal Vector2 m_Position;
		internal TouchPhase m_Phase;

		public int fingerId { get { return m_FingerId; } }
		public Vector2 position { get { return m_Position; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public static class Input
	{
		struct TouchEvent
		{
			public TouchPhase Phase;
			public Vector2 Position;
		}

		// Touches now seen, in the order their fingers first touched.
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly Dictionary<int, Queue<TouchEvent>> s_TouchQueue = new Dictionary<int, Queue<TouchEvent>>();
		static readonly List<int> s_FingerOrder = new List<int>();

		static readonly List<KeyCode> s_KeyQueue = new List<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

		// ---- fed by EngineHost ----

		internal static void QueueTouch(int fingerId, TouchPhase phase, Vector2 position)
		{
			Queue<TouchEvent> queue;
			if (!s_TouchQueue.TryGetValue(fingerId, out queue))
			{
				queue = new Queue<TouchEvent>();
				s_TouchQueue[fingerId] = queue;
				s_FingerOrder.Add(fingerId);
			}
			TouchEvent e;
			e.Phase = phase;
			e.Position = position;
			queue.Enqueue(e);
		}

		internal static void QueueKeyDown(KeyCode key)
		{
			s_KeyQueue.Add(key);
		}

		/// <summary>Start of a frame: last frame's ended touches go, the others turn Stationary, then one queued event each.</summary>
		internal static void BeginFrame()
		{
			s_Touches.RemoveAll(t => t.m_Phase == TouchPhase.Ended || t.m_Phase == TouchPhase.Canceled);
			for (int i = 0; i < s_Touches.Count; i++)
			{
				Touch t = s_Touches[i];
				t.m_Phase = TouchPhase.Stationary;
				s_Touches[i] = t;
			}
			foreach (int finger in s_FingerOrder.ToArray())
			{
				Queue<TouchEvent> queue = s_TouchQueue[finger];
				if (queue.Count > 0) ApplyTouch(finger, queue.Dequeue());
				if (queue.Count == 0)
				{
					s_TouchQueue.Remove(finger);
					s_FingerOrder.Remove(finger);
				}
			}

			s_KeysDown.Clear();
			foreach (KeyCode key in s_KeyQueue.ToArray())
			{
				if (s_KeysDown.Add(key)) s_KeyQueue.Remove(key);
			}
		}

		static void ApplyTouch(int finger, TouchEvent e)
		{
			int index = s_Touches.FindIndex(x => x.m_FingerId == finger);
			Touch t = index >= 0 ? s_Touches[index] : new Touch();
			if (e.Phase == TouchPhase.Began || index < 0)
			{
				t = new Touch();
				t.m_FingerId = finger;
			}
			t.m_Position = e.Position;
			t.m_Phase = e.Phase;
			if (index >= 0) s_Touches[index] = t;
			else s_Touches.Add(t);
		}

		internal static void Reset()
		{
			s_Touches.Clear();
			s_TouchQueue.Clear();
			s_FingerOrder.Clear();
			s_KeyQueue.Clear();
			s_KeysDown.Clear();
		}

		// ---- Unity API ----

		public static Touch[] touches
		{
			get { return s_Touches.ToArray(); }
		}

		public static int touchCount
		{
			get { return s_Touches.Count; }
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysDown.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}
	}
}
