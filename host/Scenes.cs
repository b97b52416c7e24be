using UnityEngine;

namespace Host
{
	/// <summary>
	/// The game's scenes, built in code from the real classes as the scene files would hold them.
	/// </summary>
	public static class Scenes
	{
		public static void Register()
		{
			EngineHost.RegisterScene("Intro", BuildIntro);
			EngineHost.RegisterScene("Main", MainScene.Build);
		}

		/// <summary>Intro: the IntroScene component with its spinning loading marker.</summary>
		static void BuildIntro()
		{
			GameObject intro = new GameObject("Intro");
			intro.SetActive(false);
			GameObject loading = new GameObject("Loading");
			loading.transform.parent = intro.transform;
			IntroScene scene = intro.AddComponent<IntroScene>();
			scene.LoadingTransform = loading.transform;
			intro.SetActive(true);
		}
	}
}
