// Stand-in for UnityEngine.Animator: parameters and the current state as plain data (no clips are played).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string m_Name;
		internal float m_NormalizedTime;

		public bool IsName(string name)
		{
			return m_Name != null && m_Name == name;
		}

		public float normalizedTime { get { return m_NormalizedTime; } }

		/// <summary>Every state counts as a one-second clip.</summary>
		public float length { get { return 1f; } }
	}

	/// <summary>
	/// The current state is the one named by the last Play or SetTrigger; its normalizedTime runs from the value it
	/// started at with game time times speed (every state counts as a one-second clip).
	/// </summary>
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		string m_State;
		float m_StateTime;
		float m_StateTimeAt;
		float m_Speed = 1f;

		public float speed
		{
			get { return m_Speed; }
			set
			{
				m_StateTime = CurrentStateTime();
				m_StateTimeAt = Time.time;
				m_Speed = value;
			}
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, 0f);
		}

		public void Play(string stateName, int layer)
		{
			Play(stateName, layer, 0f);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			EnterState(stateName, normalizedTime);
		}

		/// <summary>Leaves the recorder's playback mode; this Animator never enters it.</summary>
		public void StopPlayback()
		{
		}

		public void SetTrigger(string name)
		{
			m_Parameters[name] = true;
			EnterState(name, 0f);
		}

		public void ResetTrigger(string name)
		{
			m_Parameters[name] = false;
		}

		public void SetBool(string name, bool value) { m_Parameters[name] = value; }
		public bool GetBool(string name) { return Get(name, false); }
		public void SetFloat(string name, float value) { m_Parameters[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetInteger(string name, int value) { m_Parameters[name] = value; }
		public int GetInteger(string name) { return Get(name, 0); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_Name = m_State;
			info.m_NormalizedTime = CurrentStateTime();
			return info;
		}

		void EnterState(string stateName, float normalizedTime)
		{
			m_State = stateName;
			m_StateTime = normalizedTime;
			m_StateTimeAt = Time.time;
		}

		float CurrentStateTime()
		{
			if (m_State == null) return 0f;
			return m_StateTime + (Time.time - m_StateTimeAt) * m_Speed;
		}

		T Get<T>(string name, T fallback)
		{
			object v;
			if (m_Parameters.TryGetValue(name, out v) && v is T) return (T)v;
			return fallback;
		}
	}
}
