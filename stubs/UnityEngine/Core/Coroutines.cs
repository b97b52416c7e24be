// Stand-in for Unity's coroutines: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame,
// WaitForFixedUpdate, AsyncOperation, and the scheduler that resumes them each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>
	/// Only isDone and progress exist here; Unity's AsyncOperation also has allowSceneActivation
	/// and priority.
	/// </summary>
	public class AsyncOperation : YieldInstruction, IEngineYield
	{
		internal bool m_IsDone;
		internal float m_Progress;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_Progress; }
		}

		bool IEngineYield.IsDone
		{
			get { return m_IsDone; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait
		{
			Frame,
			Seconds,
			EndOfFrame,
			FixedUpdate,
			Inner,
			Yield
		}

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Finished;
		internal Wait m_Wait;
		internal int m_ResumeFrame;
		internal double m_ResumeTime;
		internal IEngineYield m_Yield;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine()
		{
		}
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static bool CanStart(MonoBehaviour owner)
		{
			if (owner.gameObject.activeInHierarchy) return true;
			Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
			return false;
		}

		/// <summary>Runs the routine up to its first yield now, then schedules it.</summary>
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null || !CanStart(owner)) return null;
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			s_Running.Add(co);
			Resume(co);
			return co;
		}

		static void Resume(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_Finished) return;
			if (!more)
			{
				Finish(co);
				return;
			}
			Schedule(co, co.m_Routine.Current);
		}

		static void Schedule(Coroutine co, object yielded)
		{
			co.m_ResumeFrame = Time.frameCount + 1;
			co.m_Wait = Coroutine.Wait.Frame;
			if (yielded is WaitForSeconds)
			{
				co.m_Wait = Coroutine.Wait.Seconds;
				co.m_ResumeTime = Time.s_Time + ((WaitForSeconds)yielded).m_Seconds;
			}
			else if (yielded is WaitForEndOfFrame)
			{
				co.m_Wait = Coroutine.Wait.EndOfFrame;
			}
			else if (yielded is WaitForFixedUpdate)
			{
				co.m_Wait = Coroutine.Wait.FixedUpdate;
			}
			else if (yielded is IEngineYield)
			{
				co.m_Wait = Coroutine.Wait.Yield;
				co.m_Yield = (IEngineYield)yielded;
			}
			else if (yielded is IEnumerator)
			{
				WaitFor(co, Start(co.m_Owner, (IEnumerator)yielded, null));
			}
			else if (yielded is Coroutine)
			{
				WaitFor(co, (Coroutine)yielded);
			}
		}

		static void WaitFor(Coroutine co, Coroutine inner)
		{
			// A finished (or never started) inner routine lets the outer go on next frame.
			if (inner == null || inner.m_Finished) return;
			co.m_Wait = Coroutine.Wait.Inner;
			inner.m_Waiters.Add(co);
		}

		/// <summary>Ran to its end: whoever waits on it goes on at once.</summary>
		static void Finish(Coroutine co)
		{
			co.m_Finished = true;
			s_Running.Remove(co);
			foreach (Coroutine waiter in co.m_Waiters.ToArray())
			{
				if (!waiter.m_Finished) Resume(waiter);
			}
			co.m_Waiters.Clear();
		}

		/// <summary>Stopped: its waiters are not resumed (as in Unity).</summary>
		static void Kill(Coroutine co)
		{
			co.m_Finished = true;
			s_Running.Remove(co);
		}

		static bool Ready(Coroutine co, Coroutine.Wait phase)
		{
			switch (co.m_Wait)
			{
				case Coroutine.Wait.Frame:
					return phase == Coroutine.Wait.Frame && Time.frameCount >= co.m_ResumeFrame;
				case Coroutine.Wait.Seconds:
					return phase == Coroutine.Wait.Frame && Time.frameCount >= co.m_ResumeFrame && Time.s_Time >= co.m_ResumeTime - 1e-6;
				case Coroutine.Wait.Yield:
					return phase == Coroutine.Wait.Frame && Time.frameCount >= co.m_ResumeFrame && co.m_Yield.IsDone;
				case Coroutine.Wait.EndOfFrame:
					return phase == Coroutine.Wait.EndOfFrame;
				case Coroutine.Wait.FixedUpdate:
					return phase == Coroutine.Wait.FixedUpdate;
				default:
					return false;
			}
		}

		/// <summary>Resumes every coroutine waiting on that point of the frame (Frame: after Update).</summary>
		internal static void RunPhase(Coroutine.Wait phase)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (co.m_Finished) continue;
				if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy)
				{
					Kill(co);
					continue;
				}
				if (Ready(co, phase)) Resume(co);
			}
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (ReferenceEquals(co.m_Owner, owner) && co.m_MethodName == methodName) Kill(co);
			}
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (ReferenceEquals(co.m_Owner, owner) && co.m_Routine == routine) Kill(co);
			}
		}

		internal static void Stop(Coroutine co)
		{
			if (co != null && !co.m_Finished) Kill(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (ReferenceEquals(co.m_Owner, owner)) Kill(co);
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine co in s_Running) co.m_Finished = true;
			s_Running.Clear();
		}
	}
}
