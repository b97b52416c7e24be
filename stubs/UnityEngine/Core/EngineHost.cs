// Stand-in for the device and player around the engine (not Unity API): host/ and the tests register
// scenes, step frames, feed input and set the screen and the data folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>Seconds per frame: a phone's rate.</summary>
		public static float FixedStep = 1f / 60f;

		public static int ScreenWidth { get; set; } = 640;
		public static int ScreenHeight { get; set; } = 960;

		static readonly List<string> s_SceneNames = new List<string>();
		static readonly List<Action> s_SceneBuilders = new List<Action>();
		static string s_PersistentDataPath;
		internal static bool s_QuitRequested;
		static bool s_InBackground;

		/// <summary>
		/// Application.persistentDataPath: set here, else the environment variable PERSISTENT_DATA_PATH, else
		/// "&lt;home&gt;/.checkout-game"; created if missing.
		/// </summary>
		public static string PersistentDataPath
		{
			get
			{
				string path = s_PersistentDataPath;
				if (string.IsNullOrEmpty(path)) path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".checkout-game");
				Directory.CreateDirectory(path);
				return path;
			}
			set { s_PersistentDataPath = value; }
		}

		/// <summary>Adds a scene (its build index is the order of registration); the same name again replaces its builder.</summary>
		public static void RegisterScene(string name, Action build)
		{
			int index = s_SceneNames.IndexOf(name);
			if (index >= 0)
			{
				s_SceneBuilders[index] = build;
				return;
			}
			s_SceneNames.Add(name);
			s_SceneBuilders.Add(build);
		}

		internal static int SceneIndex(string name)
		{
			return s_SceneNames.IndexOf(name);
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < s_SceneNames.Count ? s_SceneNames[index] : null;
		}

		internal static Action SceneBuilder(int index)
		{
			return index >= 0 && index < s_SceneBuilders.Count ? s_SceneBuilders[index] : null;
		}

		/// <summary>Runs one frame (none while the app is in the background).</summary>
		public static void Step()
		{
			if (s_InBackground) return;
			WWW.AwaitInFlight();
			Runtime.Frame();
		}

		/// <summary>Runs frames until that much unscaled game time has passed.</summary>
		public static void RunFor(float seconds)
		{
			double end = Time.s_Unscaled + seconds;
			while (!s_InBackground && Time.s_Unscaled < end - 1e-6) Step();
		}

		/// <summary>The app goes to the background, as on Android: OnApplicationFocus(false), then
		/// OnApplicationPause(true); no frames run until Foreground.</summary>
		public static void Background()
		{
			Runtime.Broadcast("OnApplicationFocus", false);
			Runtime.Broadcast("OnApplicationPause", true);
			s_InBackground = true;
		}

		/// <summary>The app comes back: OnApplicationPause(false), then OnApplicationFocus(true).</summary>
		public static void Foreground()
		{
			s_InBackground = false;
			Runtime.Broadcast("OnApplicationPause", false);
			Runtime.Broadcast("OnApplicationFocus", true);
		}

		/// <summary>Destroys every object, forgets the loaded scene, time, input and the PlayerPrefs in memory.</summary>
		public static void Reset()
		{
			Runtime.Reset();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			PlayerPrefs.Drop();
			MainThreadQueue.Clear();
			s_QuitRequested = false;
			s_InBackground = false;
		}

		public static void QueueTouch(int fingerId, TouchPhase phase, Vector2 position)
		{
			Input.QueueTouch(fingerId, phase, position);
		}

		public static void QueueKeyDown(KeyCode key)
		{
			Input.QueueKeyDown(key);
		}

		/// <summary>The debug GUI's buttons of the last frame: label and Rect (origin top left, y down).</summary>
		public static IList<KeyValuePair<string, Rect>> GuiButtons
		{
			get { return GUI.s_Buttons.AsReadOnly(); }
		}

		/// <summary>Application.Quit was called.</summary>
		public static bool QuitRequested
		{
			get { return s_QuitRequested; }
		}
	}
}
