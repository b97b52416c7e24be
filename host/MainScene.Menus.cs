using RensaVel.CoreUnitySystems.FSM;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The menu screens of Main: age gate, main menu, difficulty select, options, about, how to play,
	/// scores, catalogue, the interstitial promo and the ad detour; each with its menu root under the
	/// UI root, its buttons, texts, toggles and signals.
	/// </summary>
	public static partial class MainScene
	{
		const float BUTTON_W = 240f;
		const float BUTTON_H = 80f;

		static partial void BuildMenus(MainContext ctx)
		{
			BuildAgeGate(ctx);
			BuildMainMenu(ctx);
			BuildDifficultySelect(ctx);
		}

		/// <summary>The screen's GameObject (it holds the State).</summary>
		static GameObject ScreenObject(MainContext ctx, string name)
		{
			return ctx.States[name].gameObject;
		}

		/// <summary>A menu root under the UI root; inactive when the code only ever switches it on at enter.</summary>
		static GameObject MenuRoot(MainContext ctx, string name, bool active)
		{
			GameObject root = SceneKit.Child(ctx.UIRoot, name);
			root.SetActive(active);
			return root;
		}

		// ---------------------------------------------------------------- AgeGate

		static void BuildAgeGate(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "AgeGate");
			GameObject root = MenuRoot(ctx, "AgeGateMenu", true);
			FlowAgeGateState flow = screen.AddComponent<FlowAgeGateState>();
			flow.MenuRootRef = root;
			SceneKit.Text(root.transform, "AgePrompt", "How old are you?", 600f, 80f, new Vector3(0f, 380f, 0f));
			flow.AgeDisplayRef = SceneKit.Text(root.transform, "AgeDisplay", string.Empty, 300f, 100f, new Vector3(0f, 260f, 0f));
			flow.ContinueSignal = SceneKit.Signal(screen, ctx.States["MainMenu"]);

			// 1 2 3 / 4 5 6 / 7 8 9 / back 0 enter; the code checks the age on a Play press.
			for (int digit = 1; digit <= 9; digit++)
			{
				int col = (digit - 1) % 3;
				int row = (digit - 1) / 3;
				KeypadButton(root, screen, "Key" + digit, GameButton.ButtonFunction.Keypad_0 + digit, col, row, digit.ToString());
			}
			KeypadButton(root, screen, "KeyBack", GameButton.ButtonFunction.Keypad_Backspace, 0, 3, "<");
			KeypadButton(root, screen, "Key0", GameButton.ButtonFunction.Keypad_0, 1, 3, "0");
			KeypadButton(root, screen, "Enter", GameButton.ButtonFunction.Play, 2, 3, "OK");
		}

		static void KeypadButton(GameObject root, GameObject screen, string name, GameButton.ButtonFunction function, int col, int row, string label)
		{
			SceneKit.Button(root.transform, name, function, screen, 130f, 110f, new Vector3((col - 1) * 150f, 120f - row * 130f, 0f), label);
		}

		// ---------------------------------------------------------------- MainMenu

		static void BuildMainMenu(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "MainMenu");
			// Shown by the intro reveal (first entry) or at enter, hidden at exit.
			GameObject root = MenuRoot(ctx, "MainMenuRoot", false);
			FlowMainMenuState flow = screen.AddComponent<FlowMainMenuState>();
			flow.MainMenuRootRef = root;
			flow.CameraAnimator = ctx.MainCamera.GetComponent<Animator>();

			// The store's doors in front of the main camera, opened by the intro reveal.
			GameObject doors = SceneKit.Child(ctx.Main.transform, "IntroDoors", new Vector3(0f, 5f, -7f));
			doors.AddComponent<Animator>();
			SceneKit.Child(doors.transform, "DoorLeft", new Vector3(-1f, 0f, 0f));
			SceneKit.Child(doors.transform, "DoorRight", new Vector3(1f, 0f, 0f));
			flow.IntroDoorsRoot = doors;

			UIImageRect backing = SceneKit.Image(root.transform, "MenuBacking", 640f, 960f, new Vector3(0f, 0f, 10f));
			backing.TintColor = new Color(0f, 0f, 0f, 0.5f);
			flow.BackingRef = backing;

			GameObject logo = SceneKit.Child(root.transform, "Logo", new Vector3(0f, 330f, 0f));
			flow.LogoRootTransform = logo.transform;
			flow.GameTitleRect = SceneKit.Text(logo.transform, "GameTitle", RensaVel.Localization.LocUtil.Localize("{TITLE}"), 600f, 120f, Vector3.zero);

			GameObject menu = SceneKit.Child(root.transform, "MenuButtons", new Vector3(0f, -40f, 0f));
			flow.MenuRootTransform = menu.transform;
			SceneKit.Button(menu.transform, "Play", GameButton.ButtonFunction.Play, screen, 300f, 120f, new Vector3(0f, 140f, 0f), "Play");
			SceneKit.Button(menu.transform, "Options", GameButton.ButtonFunction.Options, screen, BUTTON_W, BUTTON_H, new Vector3(-140f, 20f, 0f), "Options");
			SceneKit.Button(menu.transform, "Scores", GameButton.ButtonFunction.Scores, screen, BUTTON_W, BUTTON_H, new Vector3(140f, 20f, 0f), "Scores");
			SceneKit.Button(menu.transform, "Catalog", GameButton.ButtonFunction.Catalog, screen, BUTTON_W, BUTTON_H, new Vector3(-140f, -80f, 0f), "Catalog");
			SceneKit.Button(menu.transform, "Challenges", GameButton.ButtonFunction.Challenges, screen, BUTTON_W, BUTTON_H, new Vector3(140f, -80f, 0f), "Challenges");
			// The same place holds the cross-promotion button, or How To Play on Amazon builds.
			flow.buttonMoreCytera = SceneKit.Button(menu.transform, "ReferralStore", GameButton.ButtonFunction.ReferralStore, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -180f, 0f), "More Games").gameObject;
			flow.buttonHowToPlay = SceneKit.Button(menu.transform, "HowToPlay", GameButton.ButtonFunction.HowToPlay, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -180f, 0f), "How To Play").gameObject;

			flow.PlaySignal = SceneKit.Signal(screen, ctx.States["DifficultySelect"]);
			flow.OptionsSignal = SceneKit.Signal(screen, ctx.States["Options"]);
			flow.ScoresSignal = SceneKit.Signal(screen, ctx.States["Scores"]);
			flow.CatalogSignal = SceneKit.Signal(screen, ctx.States["Catalog"]);
			flow.HowToPlaySignal = SceneKit.Signal(screen, ctx.States["HowToPlay"]);
			flow.ChallengeRef = ctx.ChallengeUI;
			flow.scoreState = ctx.States["Scores"];
			flow.inventoryState = ctx.States["Catalog"];
			flow.optionsState = ctx.States["Options"];
			flow.ageGateState = ctx.States["AgeGate"];

			// The cross-promotion store the ReferralStore button opens.
			SceneKit.Child(ctx.Main.transform, "ReferralStoreManager").AddComponent<ReferralStoreManager>();
		}

		// ---------------------------------------------------------------- DifficultySelect

		static void BuildDifficultySelect(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "DifficultySelect");
			GameObject root = MenuRoot(ctx, "DifficultyMenu", true);
			FlowDifficultySelectState flow = screen.AddComponent<FlowDifficultySelectState>();
			flow.DifficultyMenuRootRef = root;
			SceneKit.Text(root.transform, "DifficultyTitle", "Choose a difficulty", 600f, 80f, new Vector3(0f, 300f, 0f));
			SceneKit.Button(root.transform, "Easy", GameButton.ButtonFunction.DifficultyEasy, screen, 300f, 110f, new Vector3(0f, 130f, 0f), "Easy");
			SceneKit.Button(root.transform, "Normal", GameButton.ButtonFunction.DifficultyNormal, screen, 300f, 110f, new Vector3(0f, -10f, 0f), "Normal");
			SceneKit.Button(root.transform, "Hard", GameButton.ButtonFunction.DifficultyHard, screen, 300f, 110f, new Vector3(0f, -150f, 0f), "Hard");
			flow.ToGameSignal = SceneKit.Signal(screen, ctx.States["InGame"]);
			flow.ToInterstitialSignal = SceneKit.Signal(screen, ctx.States["Interstitial"]);
		}
	}
}
