// Stand-in for the engine's player loop: the lifecycle (Awake, OnEnable, Start, FixedUpdate, Update,
// animator events, LateUpdate, OnGUI, OnDisable, OnDestroy), Invoke, end-of-frame destroys and scene loading.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Runtime
	{
		class InvokeEntry
		{
			public MonoBehaviour Target;
			public string Method;
			public double Due;
		}

		class DestroyEntry
		{
			public Object Target;
			public double Due;
		}

		class PendingLoad
		{
			public int Index;
			public AsyncOperation Operation;
			public int DueFrame;
		}

		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<GameObject> s_PendingActivation = new List<GameObject>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<DestroyEntry> s_DestroyQueue = new List<DestroyEntry>();
		static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();
		static int s_DeferDepth;
		static double s_FixedAccumulator;

		// ---- activation ----

		/// <summary>While deferred (scene building, Instantiate), Awake/OnEnable wait until the outermost EndDefer.</summary>
		internal static void BeginDefer()
		{
			s_DeferDepth++;
		}

		internal static void EndDefer()
		{
			s_DeferDepth--;
			if (s_DeferDepth > 0) return;
			while (s_PendingActivation.Count > 0)
			{
				GameObject[] pending = s_PendingActivation.ToArray();
				s_PendingActivation.Clear();
				foreach (GameObject go in pending)
				{
					if (!go.m_Destroyed && go.activeInHierarchy) ActivateHierarchy(go);
				}
			}
		}

		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			s_Behaviours.Add(mb);
			if (s_DeferDepth > 0)
			{
				s_PendingActivation.Add(c.gameObject);
				return;
			}
			if (c.gameObject.activeInHierarchy) ActivateBehaviour(mb);
		}

		internal static void OnActiveInHierarchyMaybeChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (was == now) return;
			if (!now)
			{
				DeactivateHierarchy(go);
			}
			else if (s_DeferDepth > 0)
			{
				s_PendingActivation.Add(go);
			}
			else
			{
				ActivateHierarchy(go);
			}
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_Destroyed || !mb.m_Awoken || !mb.gameObject.activeInHierarchy) return;
			if (mb.m_Enabled) CallOnEnable(mb);
			else CallOnDisable(mb);
		}

		/// <summary>OnEnable, unless it has been called since the last OnDisable; only while enabled.</summary>
		static void CallOnEnable(MonoBehaviour mb)
		{
			if (mb.m_Enabled && !mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = true;
				Messages.Run(mb, Messages.Event.OnEnable);
			}
		}

		/// <summary>OnDisable, if OnEnable was called since the last one.</summary>
		static void CallOnDisable(MonoBehaviour mb)
		{
			if (mb.m_OnEnableCalled)
			{
				mb.m_OnEnableCalled = false;
				Messages.Run(mb, Messages.Event.OnDisable);
			}
		}

		/// <summary>Awake once, then OnEnable if enabled.</summary>
		static void ActivateBehaviour(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Run(mb, Messages.Event.Awake);
			}
			if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
			CallOnEnable(mb);
		}

		/// <summary>The object became active in the hierarchy: its behaviours, then its active children's.</summary>
		static void ActivateHierarchy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) return;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_Destroyed) ActivateBehaviour(mb);
			}
			foreach (Transform child in go.transform.ChildrenSnapshot())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) return;
				if (child.gameObject.activeSelf) ActivateHierarchy(child.gameObject);
			}
		}

		/// <summary>The object is no longer active in the hierarchy: OnDisable, and its coroutines stop.</summary>
		static void DeactivateHierarchy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				Coroutines.StopAll(mb);
				CallOnDisable(mb);
			}
			foreach (Transform child in go.transform.ChildrenSnapshot())
			{
				if (child.gameObject.activeSelf) DeactivateHierarchy(child.gameObject);
			}
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float t)
		{
			DestroyEntry e = new DestroyEntry();
			e.Target = obj;
			e.Due = Time.s_Time + Math.Max(0f, t);
			s_DestroyQueue.Add(e);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null)
			{
				if (go.activeInHierarchy) DeactivateHierarchy(go);
				CallOnDestroy(go);
				go.transform.Relink(null);
				MarkDestroyed(go);
			}
			else if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (c != null)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					Coroutines.StopAll(mb);
					CallOnDisable(mb);
					if (mb.m_Awoken) Messages.Run(mb, Messages.Event.OnDestroy);
					CancelInvoke(mb, null);
				}
				c.gameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void CallOnDestroy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				Coroutines.StopAll(mb);
				CancelInvoke(mb, null);
				if (mb.m_Awoken && !mb.m_Destroyed) Messages.Run(mb, Messages.Event.OnDestroy);
			}
			foreach (Transform child in go.transform.ChildrenSnapshot()) CallOnDestroy(child.gameObject);
		}

		static void MarkDestroyed(GameObject go)
		{
			foreach (Transform child in go.transform.ChildrenSnapshot()) MarkDestroyed(child.gameObject);
			foreach (Component c in go.m_Components) c.m_Destroyed = true;
			go.m_Destroyed = true;
		}

		static void RunDestroyQueue()
		{
			foreach (DestroyEntry e in s_DestroyQueue.ToArray())
			{
				if (Time.s_Time < e.Due - 1e-6) continue;
				s_DestroyQueue.Remove(e);
				DestroyNow(e.Target);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string methodName, float time)
		{
			InvokeEntry e = new InvokeEntry();
			e.Target = target;
			e.Method = methodName;
			e.Due = Time.s_Time + time;
			s_Invokes.Add(e);
		}

		/// <summary>Cancels the pending Invokes of a method (all of them with null).</summary>
		internal static void CancelInvoke(MonoBehaviour target, string methodName)
		{
			s_Invokes.RemoveAll(e => ReferenceEquals(e.Target, target) && (methodName == null || e.Method == methodName));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e)) continue;
				if (e.Target.m_Destroyed)
				{
					s_Invokes.Remove(e);
					continue;
				}
				if (Time.s_Time < e.Due - 1e-6) continue;
				s_Invokes.Remove(e);
				Messages.CallByName(e.Target, e.Method);
			}
		}

		// ---- the frame ----

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.m_Destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy;
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Started || !mb.m_Awoken || !Runs(mb)) continue;
				mb.m_Started = true;
				Messages.Run(mb, Messages.Event.Start);
			}
		}

		static void RunUpdates(Messages.Event e)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Started && Runs(mb)) Messages.Run(mb, e);
			}
		}

		/// <summary>A message from the device (OnApplicationFocus, OnApplicationPause) to every running behaviour that has the method.</summary>
		internal static void Broadcast(string methodName, object value)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				object result;
				if (mb.m_Awoken && Runs(mb)) Messages.Call(mb, methodName, value, out result);
			}
		}

		static void DrainMainThreadQueue()
		{
			while (true)
			{
				try
				{
					MainThreadQueue.Drain();
					return;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		/// <summary>One frame, in Unity's order.</summary>
		internal static void Frame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			DrainMainThreadQueue();
			RunStarts();

			s_FixedAccumulator += Time.deltaTime;
			float step = Time.fixedDeltaTime;
			while (step > 0f && s_FixedAccumulator >= step - 1e-6)
			{
				s_FixedAccumulator -= step;
				Time.s_InFixedStep = true;
				try
				{
					RunUpdates(Messages.Event.FixedUpdate);
					try
					{
						Physics.Simulate(step);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
					Coroutines.RunPhase(Coroutine.Wait.FixedUpdate);
				}
				finally
				{
					Time.s_InFixedStep = false;
				}
			}

			RunUpdates(Messages.Event.Update);
			RunInvokes();
			Coroutines.RunPhase(Coroutine.Wait.Frame);
			Animator.UpdateAll(Time.deltaTime);
			RunUpdates(Messages.Event.LateUpdate);
			// OnGUI runs once per frame here, unlike Unity, which calls it several times per
			// frame, once per GUI event such as layout and repaint.
			GUI.s_Buttons.Clear();
			RunUpdates(Messages.Event.OnGUI);
			Coroutines.RunPhase(Coroutine.Wait.EndOfFrame);
			// Objects passed to Destroy go away only here, after OnGUI and the end-of-frame
			// coroutines. In Unity they go before rendering, so those coroutines would no longer
			// see them.
			RunDestroyQueue();
			RunSceneLoads();
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
			Object.CompactRegistry();
		}

		// ---- scenes ----

		/// <summary>Application.LoadLevel(Async): done at the end of this frame, or of the next one when async.</summary>
		internal static AsyncOperation RequestLoad(int index, bool async)
		{
			PendingLoad load = new PendingLoad();
			load.Index = index;
			load.Operation = new AsyncOperation();
			load.DueFrame = Time.frameCount + (async ? 1 : 0);
			s_PendingLoads.Add(load);
			return load.Operation;
		}

		static void RunSceneLoads()
		{
			foreach (PendingLoad load in s_PendingLoads.ToArray())
			{
				if (Time.frameCount < load.DueFrame) continue;
				s_PendingLoads.Remove(load);
				LoadNow(load.Index);
				// Progress jumps straight to 1 when the load runs, with no values in between,
				// unlike Unity, which reports partial progress while an async load is under way.
				load.Operation.m_Progress = 1f;
				load.Operation.m_IsDone = true;
			}
		}

		/// <summary>Destroys every object not kept by DontDestroyOnLoad, then builds the scene.</summary>
		static void LoadNow(int index)
		{
			foreach (GameObject go in new List<GameObject>(Object.AllLive<GameObject>()))
			{
				if (go.transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
			}
			string name = EngineHost.SceneName(index);
			Application.s_LoadedLevelName = name;
			Time.s_LevelLoadTime = Time.s_Time;
			Debug.Log("Application: loaded level " + name);
			BeginDefer();
			try
			{
				EngineHost.SceneBuilder(index)();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				EndDefer();
			}
		}

		/// <summary>Destroys everything (with OnDisable/OnDestroy) and forgets all state (EngineHost.Reset).</summary>
		internal static void Reset()
		{
			s_DeferDepth = 0;
			s_PendingActivation.Clear();
			s_PendingLoads.Clear();
			foreach (GameObject go in new List<GameObject>(Object.AllLive<GameObject>()))
			{
				if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
			}
			Object.ClearRegistry();
			Coroutines.Clear();
			s_Behaviours.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_FixedAccumulator = 0;
			Animator.Reset();
			GUI.s_Buttons.Clear();
		}
	}
}
