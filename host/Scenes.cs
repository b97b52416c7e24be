using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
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
			EngineHost.RegisterScene("Main", BuildMain);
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

		/// <summary>Main: the bootstrap (configuration, environment, init actions), the GCS client and
		/// the screens' state machine that the bootstrap begins when start-up is complete.</summary>
		static void BuildMain()
		{
			GameObject main = new GameObject("Main");
			main.SetActive(false);
			main.AddComponent<RensaVel.GCS.GCS>();
			StateMachine machine = main.AddComponent<StateMachine>();
			BaseGameController bootstrap = main.AddComponent<BaseGameController>();
			bootstrap.StateMachineRef = machine;
			main.SetActive(true);
		}
	}
}
