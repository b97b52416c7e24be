// Stand-in for UnityEngine.Input and Touch: touches, keys and the mouse, fed by EngineHost.Queue*; each
// queued event is seen in the next frame (one event per finger, key or button per frame).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		internal int m_FingerId;
		internal Vector2 m_Position;
		internal Vector2 m_DeltaPosition;
		internal float m_DeltaTime;
		internal int m_TapCount;
		internal TouchPhase m_Phase;

		public int fingerId { get { return m_FingerId; } }
		public Vector2 position { get { return m_Position; } }
		public Vector2 deltaPosition { get { return m_DeltaPosition; } }
		public float deltaTime { get { return m_DeltaTime; } }
		public int tapCount { get { return m_TapCount; } }
		public TouchPhase phase { get { return m_Phase; } }
	}

	public static class Input
	{
		struct TouchEvent
		{
			public TouchPhase Phase;
			public Vector2 Position;
		}

		struct MouseEvent
		{
			public bool Down;
			public Vector2 Position;
		}

		// Touches now seen, in the order their fingers first touched, and when each last changed.
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly Dictionary<int, double> s_TouchChanged = new Dictionary<int, double>();
		static readonly Dictionary<int, Queue<TouchEvent>> s_TouchQueue = new Dictionary<int, Queue<TouchEvent>>();
		static readonly List<int> s_FingerOrder = new List<int>();

		static readonly List<KeyCode> s_KeyQueue = new List<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();

		static readonly Dictionary<int, Queue<MouseEvent>> s_MouseQueue = new Dictionary<int, Queue<MouseEvent>>();
		static readonly HashSet<int> s_MouseHeld = new HashSet<int>();
		static readonly HashSet<int> s_MouseDown = new HashSet<int>();
		static readonly HashSet<int> s_MouseUp = new HashSet<int>();
		static Vector3 s_MousePosition;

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

		internal static void QueueMouse(int button, bool down, Vector2 position)
		{
			Queue<MouseEvent> queue;
			if (!s_MouseQueue.TryGetValue(button, out queue))
			{
				queue = new Queue<MouseEvent>();
				s_MouseQueue[button] = queue;
			}
			MouseEvent e;
			e.Down = down;
			e.Position = position;
			queue.Enqueue(e);
		}

		/// <summary>Start of a frame: last frame's ended touches go, the others turn Stationary, then one queued event each.</summary>
		internal static void BeginFrame()
		{
			s_Touches.RemoveAll(t => t.m_Phase == TouchPhase.Ended || t.m_Phase == TouchPhase.Canceled);
			for (int i = 0; i < s_Touches.Count; i++)
			{
				Touch t = s_Touches[i];
				t.m_Phase = TouchPhase.Stationary;
				t.m_DeltaPosition = Vector2.zero;
				t.m_DeltaTime = Time.deltaTime;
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

			s_KeysUp.Clear();
			s_KeysUp.UnionWith(s_KeysDown);
			s_KeysDown.Clear();
			foreach (KeyCode key in s_KeyQueue.ToArray())
			{
				if (s_KeysDown.Add(key)) s_KeyQueue.Remove(key);
			}
			s_KeysUp.ExceptWith(s_KeysDown);

			s_MouseDown.Clear();
			s_MouseUp.Clear();
			foreach (KeyValuePair<int, Queue<MouseEvent>> pair in s_MouseQueue)
			{
				if (pair.Value.Count == 0) continue;
				MouseEvent e = pair.Value.Dequeue();
				s_MousePosition = new Vector3(e.Position.x, e.Position.y, 0f);
				if (e.Down && s_MouseHeld.Add(pair.Key)) s_MouseDown.Add(pair.Key);
				if (!e.Down && s_MouseHeld.Remove(pair.Key)) s_MouseUp.Add(pair.Key);
			}
		}

		static void ApplyTouch(int finger, TouchEvent e)
		{
			int index = s_Touches.FindIndex(x => x.m_FingerId == finger);
			Touch t = index >= 0 ? s_Touches[index] : new Touch();
			double changed;
			if (e.Phase == TouchPhase.Began || index < 0)
			{
				t = new Touch();
				t.m_FingerId = finger;
				t.m_TapCount = 1;
				t.m_Position = e.Position;
				t.m_DeltaTime = 0f;
			}
			else if (s_TouchChanged.TryGetValue(finger, out changed))
			{
				t.m_DeltaTime = (float)(Time.s_Time - changed);
			}
			t.m_DeltaPosition = e.Position - t.m_Position;
			t.m_Position = e.Position;
			t.m_Phase = e.Phase;
			s_TouchChanged[finger] = Time.s_Time;
			if (index >= 0) s_Touches[index] = t;
			else s_Touches.Add(t);
		}

		internal static void Reset()
		{
			s_Touches.Clear();
			s_TouchChanged.Clear();
			s_TouchQueue.Clear();
			s_FingerOrder.Clear();
			s_KeyQueue.Clear();
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			s_MouseQueue.Clear();
			s_MouseHeld.Clear();
			s_MouseDown.Clear();
			s_MouseUp.Clear();
			s_MousePosition = Vector3.zero;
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

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysDown.Contains(key);
		}

		public static bool GetKey(KeyCode key)
		{
			return s_KeysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_KeysUp.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return s_MouseHeld.Contains(button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_MouseDown.Contains(button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_MouseUp.Contains(button);
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}
	}
}
