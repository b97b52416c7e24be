// Stand-in for UnityEngine.Animator: its speed as data; no clip is played. The clip events the scene gives
// it (AddClipEvent, not Unity API: what the AnimationEvents of the clip a trigger or state starts would hold)
// are sent to its GameObject, once their time has passed after SetTrigger or Play of that name (speed 0 holds
// them, as does an inactive object).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		class ClipEvent
		{
			public float Time;
			public string FunctionName;
		}

		class Playing
		{
			public Animator Animator;
			public List<ClipEvent> Events;
			public float Elapsed;
		}

		static readonly List<Playing> s_Playing = new List<Playing>();
		readonly Dictionary<string, List<ClipEvent>> m_Clips = new Dictionary<string, List<ClipEvent>>();

		public float speed { get; set; } = 1f;

		/// <summary>The clip that the trigger or state of that name starts calls functionName at that time (seconds).</summary>
		public void AddClipEvent(string triggerOrState, float time, string functionName)
		{
			List<ClipEvent> events;
			if (!m_Clips.TryGetValue(triggerOrState, out events))
			{
				events = new List<ClipEvent>();
				m_Clips[triggerOrState] = events;
			}
			ClipEvent e = new ClipEvent();
			e.Time = time;
			e.FunctionName = functionName;
			events.Add(e);
			events.Sort((a, b) => a.Time.CompareTo(b.Time));
		}

		public void Play(string stateName)
		{
			Begin(stateName);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Begin(stateName);
		}

		/// <summary>Leaves the recorder's playback mode; this Animator never enters it.</summary>
		public void StopPlayback()
		{
		}

		public void SetTrigger(string name)
		{
			Begin(name);
		}

		/// <summary>The clip of that name starts over, in place of the one playing.</summary>
		void Begin(string name)
		{
			s_Playing.RemoveAll(p => p.Animator == this);
			List<ClipEvent> events;
			if (!m_Clips.TryGetValue(name, out events)) return;
			Playing playing = new Playing();
			playing.Animator = this;
			playing.Events = new List<ClipEvent>(events);
			s_Playing.Add(playing);
		}

		/// <summary>Once a frame, after Update: the clip events whose time has passed.</summary>
		internal static void UpdateAll(float deltaTime)
		{
			foreach (Playing p in s_Playing.ToArray())
			{
				Animator a = p.Animator;
				if (a.m_Destroyed)
				{
					s_Playing.Remove(p);
					continue;
				}
				if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
				p.Elapsed += deltaTime * a.speed;
				while (p.Events.Count > 0 && p.Events[0].Time <= p.Elapsed + 1e-6f)
				{
					string function = p.Events[0].FunctionName;
					p.Events.RemoveAt(0);
					a.gameObject.SendMessage(function, SendMessageOptions.RequireReceiver);
				}
				if (p.Events.Count == 0) s_Playing.Remove(p);
			}
		}

		internal static void Reset()
		{
			s_Playing.Clear();
		}
	}
}
