using System.Collections.Generic;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using UnityEngine;

namespace Host
{
	/// <summary>What the parts of Main hand each other while it is built.</summary>
	public partial class MainContext
	{
		public GameObject Main;
		/// <summary>One GameObject with a State per screen, by screen name.</summary>
		public Dictionary<string, State> States = new Dictionary<string, State>();
		/// <summary>The parent of the screens' UI, seen by the UI camera (world units are pixels).</summary>
		public Transform UIRoot;
		/// <summary>The orthographic camera tagged "UICamera" that draws the UI layer.</summary>
		public Camera UICamera;
		/// <summary>The perspective camera tagged "MainCamera" (with its Animator) that looks at the checkout.</summary>
		public Camera MainCamera;
		public InputManager Input;

		// Set by the part that builds them, read by the others.
		public GameLogicManager Logic;            // Round
		public ProductSpawner Spawner;            // Round
		public ChallengeUI ChallengeUI;           // Round
		public ChallengeManager Challenges;       // Round
		public ProfileManager Profile;            // Round
		public ProductView ProductView;           // Round
		public HighScoreManager HighScores;       // RoundEnd
	}

	/// <summary>
	/// "Main" as the game's scene holds it: the bootstrap, the round, and one GameObject per screen.
	/// Built inactive, then activated at once, so every reference is set before the first Awake.
	/// </summary>
	public static partial class MainScene
	{
		public static readonly string[] SCREENS = { "AgeGate", "MainMenu", "Options", "About", "HowToPlay", "Scores", "Catalog", "DifficultySelect", "Interstitial", "BurstlyAd", "InGame", "Pause", "Sign", "ProductUnlock", "Results" };

		/// <summary>The checkout, belts and products (MainScene.Round.cs); runs first.</summary>
		static partial void BuildRound(MainContext ctx);
		/// <summary>Sign, ProductUnlock and Results, the high scores (MainScene.RoundEnd.cs); runs second.</summary>
		static partial void BuildRoundEnd(MainContext ctx);
		/// <summary>The other screens' menus, buttons, texts and signals (MainScene.Menus.cs); runs last.</summary>
		static partial void BuildMenus(MainContext ctx);

		/// <summary>Where the UI lives, far from the checkout so the main camera never sees it.</summary>
		static readonly Vector3 UI_ORIGIN = new Vector3(10000f, 0f, 0f);

		public static void Build()
		{
			MainContext ctx = new MainContext();
			GameObject main = new GameObject("Main");
			main.SetActive(false);
			ctx.Main = main;
			main.AddComponent<RensaVel.GCS.GCS>();
			StateMachine machine = main.AddComponent<StateMachine>();
			BaseGameController bootstrap = main.AddComponent<BaseGameController>();
			bootstrap.StateMachineRef = machine;

			SceneKit.Child(main.transform, "EventManager").AddComponent<Fabric.EventManager>();
			SceneKit.Child(main.transform, "AudioObject").AddComponent<AudioObject>();
			// The debug capture overlay, the frame-rate watch and the global highlight colour.
			SceneKit.Child(main.transform, "ScreenCaptureHelper").AddComponent<ScreenCaptureHelper>();
			SceneKit.Child(main.transform, "PerformanceMonitor").AddComponent<PerformanceMonitor>();
			ObjectHilighter hilighter = SceneKit.Child(main.transform, "ObjectHilighter").AddComponent<ObjectHilighter>();
			hilighter.HilightInterpCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			hilighter.HilightInterpCurve.postWrapMode = WrapMode.Loop;
			hilighter.HilightColorB = Color.yellow;

			GameObject mainCamera = SceneKit.Child(main.transform, "Main Camera", new Vector3(0f, 5f, -10f));
			mainCamera.tag = "MainCamera";
			ctx.MainCamera = mainCamera.AddComponent<Camera>();
			ctx.MainCamera.fieldOfView = 60f;
			ctx.MainCamera.cullingMask = ~(1 << SceneKit.UI_LAYER);
			mainCamera.AddComponent<Animator>();

			GameObject uiCamera = SceneKit.Child(main.transform, "UI Camera", UI_ORIGIN + new Vector3(0f, 0f, -100f));
			uiCamera.tag = "UICamera";
			uiCamera.layer = SceneKit.UI_LAYER;
			ctx.UICamera = uiCamera.AddComponent<Camera>();
			ctx.UICamera.orthographic = true;
			ctx.UICamera.orthographicSize = Screen.height / 2f;
			ctx.UICamera.cullingMask = 1 << SceneKit.UI_LAYER;
			ctx.UICamera.depth = 1f;

			GameObject uiRoot = SceneKit.Child(main.transform, "UI", UI_ORIGIN);
			uiRoot.layer = SceneKit.UI_LAYER;
			ctx.UIRoot = uiRoot.transform;
			SceneKit.Font(ctx.UIRoot);
			ctx.Input = SceneKit.Child(main.transform, "InputManager").AddComponent<InputManager>();

			foreach (string screen in SCREENS)
				ctx.States[screen] = SceneKit.Child(main.transform, screen).AddComponent<State>();

			BuildRound(ctx);
			BuildRoundEnd(ctx);
			BuildMenus(ctx);

			machine.StartState = ctx.States["AgeGate"];
			main.SetActive(true);
		}
	}
}
