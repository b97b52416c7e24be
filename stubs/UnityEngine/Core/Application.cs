// Stand-in for UnityEngine.Application: an Android player; scenes come from the builders registered
// with EngineHost; OpenURL and Quit are written to the log; CaptureScreenshot writes a blank PNG.
namespace UnityEngine
{
	public static class Application
	{
		internal static string s_LoadedLevelName = "";
		static int s_TargetFrameRate = -1;

		public static string persistentDataPath
		{
			get { return EngineHost.PersistentDataPath; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static int targetFrameRate
		{
			get { return s_TargetFrameRate; }
			set { s_TargetFrameRate = value; }
		}

		/// <summary>The stand-in phone is on a local network (the servers run on this machine).</summary>
		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
		}

		/// <summary>At the end of this frame: every object not kept by DontDestroyOnLoad goes, then the scene is built.</summary>
		public static void LoadLevel(string name)
		{
			int index = EngineHost.SceneIndex(name);
			if (CheckLevel(index, name)) Runtime.RequestLoad(index, false);
		}

		/// <summary>Like LoadLevel, at the end of the next frame; isDone turns true once loaded.</summary>
		public static AsyncOperation LoadLevelAsync(string name)
		{
			int index = EngineHost.SceneIndex(name);
			return CheckLevel(index, name) ? Runtime.RequestLoad(index, true) : null;
		}

		static bool CheckLevel(int index, string name)
		{
			if (EngineHost.SceneBuilder(index) != null) return true;
			Debug.LogError("Level '" + name + "' (" + index + ") couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>Writes a PNG of the screen's size to persistentDataPath/filename: blank, as there is no renderer.</summary>
		public static void CaptureScreenshot(string filename)
		{
			string path = System.IO.Path.Combine(persistentDataPath, filename);
			System.IO.File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
			Debug.Log("Application.CaptureScreenshot: " + path + " (blank: nothing is rendered)");
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			PlayerPrefs.Save();
			EngineHost.s_QuitRequested = true;
		}

		internal static void Reset()
		{
			s_LoadedLevelName = "";
			s_TargetFrameRate = -1;
		}
	}
}
