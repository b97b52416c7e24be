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
			BuildOptions(ctx);
			BuildAbout(ctx);
			BuildHowToPlay(ctx);
			BuildBurstlyAd(ctx);
			BuildScores(ctx);
			BuildCatalog(ctx);
			BuildInterstitial(ctx);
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
			GameObject doors = SceneKit.Child(ctx.Main.transform, "IntroDoors", ctx.MainCamera.transform.TransformPoint(new Vector3(0f, 0f, 2f)));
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
			SceneKit.Button(menu.transform, "OptionsButton", GameButton.ButtonFunction.Options, screen, BUTTON_W, BUTTON_H, new Vector3(-140f, 20f, 0f), "Options");
			SceneKit.Button(menu.transform, "ScoresButton", GameButton.ButtonFunction.Scores, screen, BUTTON_W, BUTTON_H, new Vector3(140f, 20f, 0f), "Scores");
			SceneKit.Button(menu.transform, "CatalogButton", GameButton.ButtonFunction.Catalog, screen, BUTTON_W, BUTTON_H, new Vector3(-140f, -80f, 0f), "Catalog");
			SceneKit.Button(menu.transform, "Challenges", GameButton.ButtonFunction.Challenges, screen, BUTTON_W, BUTTON_H, new Vector3(140f, -80f, 0f), "Challenges");
			// The same place holds the cross-promotion button, or How To Play on Amazon builds.
			flow.buttonMoreCytera = SceneKit.Button(menu.transform, "ReferralStore", GameButton.ButtonFunction.ReferralStore, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -180f, 0f), "More Games").gameObject;
			flow.buttonHowToPlay = SceneKit.Button(menu.transform, "HowToPlayButton", GameButton.ButtonFunction.HowToPlay, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -180f, 0f), "How To Play").gameObject;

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

		// ---------------------------------------------------------------- Options

		static void BuildOptions(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "Options");
			GameObject root = MenuRoot(ctx, "OptionsMenu", true);
			FlowOptionsState flow = screen.AddComponent<FlowOptionsState>();
			flow.OptionsMenuRootRef = root;
			SceneKit.Text(root.transform, "OptionsTitle", "Options", 600f, 80f, new Vector3(0f, 380f, 0f));
			// Sound and music flip the GameLogicManager's settings (stored there); Google Play signs in and out.
			flow.ToggleSFXRef = OnOffToggle(root, "Sound", GameButton.ButtonFunction.SFXToggle, ctx.Logic.gameObject, 220f, "Sound");
			flow.ToggleMusicRef = OnOffToggle(root, "Music", GameButton.ButtonFunction.MusicToggle, ctx.Logic.gameObject, 110f, "Music");
			flow.ToggleGPlayRef = OnOffToggle(root, "GooglePlay", GameButton.ButtonFunction.GooglePlayToggle, screen, 0f, "Google Play");
			SceneKit.Button(root.transform, "AboutButton", GameButton.ButtonFunction.About, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -120f, 0f), "About");
			SceneKit.Button(root.transform, "HowToPlayButton", GameButton.ButtonFunction.HowToPlay, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -220f, 0f), "How To Play");
			SceneKit.Button(root.transform, "Back", GameButton.ButtonFunction.Back, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -380f, 0f), "Back");
			flow.BackSignal = SceneKit.Signal(screen, ctx.States["MainMenu"]);
			flow.AboutSignal = SceneKit.Signal(screen, ctx.States["About"]);
			flow.HowToPlaySignal = SceneKit.Signal(screen, ctx.States["HowToPlay"]);
		}

		/// <summary>A toggle with its caption to the left (its child, so hidden with it); its image and its text (On/Off) show its state.</summary>
		static UIToggle OnOffToggle(GameObject root, string name, GameButton.ButtonFunction function, GameObject target, float y, string caption)
		{
			UIToggle toggle = SceneKit.Toggle(root.transform, name, function, target, 200f, 80f, new Vector3(140f, y, 0f), "Off");
			SceneKit.Text(toggle.transform, name + "Caption", caption, 260f, 80f, new Vector3(-280f, 0f, 0f));
			toggle.ImageRect = toggle.transform.Find(name + "Image").GetComponent<UIImageRect>();
			toggle.TextRect = toggle.transform.Find(name + "Label").GetComponent<UITextRect>();
			toggle.OnMaterial = SceneKit.BlankMaterial(name + "On");
			toggle.OffMaterial = SceneKit.BlankMaterial(name + "Off");
			return toggle;
		}

		// ---------------------------------------------------------------- About

		static void BuildAbout(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "About");
			GameObject root = MenuRoot(ctx, "AboutMenu", true);
			FlowAboutState flow = screen.AddComponent<FlowAboutState>();
			flow.AboutMenuRootRef = root;
			SceneKit.Text(root.transform, "AboutTitle", "About", 600f, 80f, new Vector3(0f, 380f, 0f));
			flow.VersionTextRef = SceneKit.Text(root.transform, "Version", string.Empty, 600f, 60f, new Vector3(0f, 260f, 0f));
			SceneKit.Button(root.transform, "Terms", GameButton.ButtonFunction.TermsOfService, screen, 300f, BUTTON_H, new Vector3(0f, 100f, 0f), "Terms of Service");
			SceneKit.Button(root.transform, "Privacy", GameButton.ButtonFunction.PrivacyPolicy, screen, 300f, BUTTON_H, new Vector3(0f, 0f, 0f), "Privacy Policy");
			SceneKit.Button(root.transform, "Support", GameButton.ButtonFunction.Support, screen, 300f, BUTTON_H, new Vector3(0f, -100f, 0f), "Support");
			SceneKit.Button(root.transform, "Back", GameButton.ButtonFunction.Back, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -380f, 0f), "Back");
			flow.BackSignal = SceneKit.Signal(screen, ctx.States["Options"]);
		}

		// ---------------------------------------------------------------- HowToPlay

		static void BuildHowToPlay(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "HowToPlay");
			GameObject root = MenuRoot(ctx, "HowToPlayMenu", true);
			FlowHowToPlayState flow = screen.AddComponent<FlowHowToPlayState>();
			flow.HowToPlayMenuRootRef = root;
			SceneKit.Text(root.transform, "HowToPlayTitle", "How To Play", 600f, 80f, new Vector3(0f, 380f, 0f));
			SceneKit.Text(root.transform, "HowToPlayGrab", "Grab a product from the belt.", 600f, 60f, new Vector3(0f, 200f, 0f));
			SceneKit.Text(root.transform, "HowToPlaySpin", "Spin it until its barcode crosses the red line.", 600f, 60f, new Vector3(0f, 120f, 0f));
			SceneKit.Text(root.transform, "HowToPlayDrop", "Don't let anything fall to the floor!", 600f, 60f, new Vector3(0f, 40f, 0f));
			SceneKit.Button(root.transform, "Back", GameButton.ButtonFunction.Back, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -380f, 0f), "Back");
			// Back leads to the caller, set at enter.
			flow.BackSignal = SceneKit.Signal(screen, null);
		}

		// ---------------------------------------------------------------- BurstlyAd

		static void BuildBurstlyAd(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "BurstlyAd");
			FlowBurstlyAdState flow = screen.AddComponent<FlowBurstlyAdState>();
			// Continues to the screen it came from, set at enter.
			flow.m_ContinueSignal = SceneKit.Signal(screen, null);
			flow.m_InGameState = ctx.States["InGame"];
			flow.m_ResultsState = ctx.States["Results"];
		}

		// ---------------------------------------------------------------- Scores

		static void BuildScores(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "Scores");
			GameObject root = MenuRoot(ctx, "ScoresMenu", true);
			FlowScoresState flow = screen.AddComponent<FlowScoresState>();
			flow.ScoresMenuRootRef = root;
			flow.TitleRef = SceneKit.Text(root.transform, "ScoresTitle", "High Scores", 600f, 80f, new Vector3(0f, 400f, 0f));
			SceneKit.Button(root.transform, "Easy", GameButton.ButtonFunction.DifficultyEasy, screen, 180f, BUTTON_H, new Vector3(-200f, 300f, 0f), "Easy");
			SceneKit.Button(root.transform, "Normal", GameButton.ButtonFunction.DifficultyNormal, screen, 180f, BUTTON_H, new Vector3(0f, 300f, 0f), "Normal");
			SceneKit.Button(root.transform, "Hard", GameButton.ButtonFunction.DifficultyHard, screen, 180f, BUTTON_H, new Vector3(200f, 300f, 0f), "Hard");
			flow.ScoreColorNormal = Color.white;
			flow.ScoreColorHilight = Color.yellow;

			// The list scrolls up and down; its rows and footer are laid out from its upper left corner.
			UIRect scrollRect = SceneKit.UpperLeftRect<UIRect>(root.transform, "ScoresList", 560f, 560f, new Vector3(-280f, 240f, 0f));
			UIScrollView scroll = scrollRect.gameObject.AddComponent<UIScrollView>();
			scroll.AllowedMovement = (int)UIScrollView.MovementDirection.UpDown;
			scroll.Target = screen;
			flow.ScoresScrollRoot = scroll;

			// One row; the code copies it for places 2 to 10.
			UIRect row = SceneKit.UpperLeftRect<UIRect>(scrollRect.transform, "ScoreItem", 560f, 70f, Vector3.zero);
			ScoreItemUI item = row.gameObject.AddComponent<ScoreItemUI>();
			item.PlaceRef = SceneKit.Text(row.transform, "Place", string.Empty, 100f, 60f, new Vector3(60f, -35f, 0f));
			item.SignImageRef = SceneKit.Image(row.transform, "Signature", 240f, 60f, new Vector3(250f, -35f, 0f));
			item.ScoreRef = SceneKit.Text(row.transform, "Score", string.Empty, 180f, 60f, new Vector3(470f, -35f, 0f));
			flow.ScoreItemRootRef = row.gameObject;
			UIRect footer = SceneKit.UpperLeftRect<UIRect>(scrollRect.transform, "ScoreFooter", 560f, 40f, Vector3.zero);
			flow.ScoreFooterRef = footer;
			flow.ScrollArrow = SceneKit.Image(root.transform, "ScrollArrow", 60f, 40f, new Vector3(0f, -340f, 0f)).gameObject;
			flow.DefaultSignTexture = new Texture2D(4, 4);

			flow.HomeButton = SceneKit.Button(root.transform, "Back", GameButton.ButtonFunction.Back, screen, BUTTON_W, BUTTON_H, new Vector3(-130f, -410f, 0f), "Back").GetComponent<UIRect>();
			UIButton leaderboard = SceneKit.Button(root.transform, "Leaderboard", GameButton.ButtonFunction.PlatformLeaderboard, screen, BUTTON_W, BUTTON_H, new Vector3(130f, -410f, 0f), "Leaderboard");
			flow.NativeOSScoresButton = leaderboard;
			flow.NativeOSButtonRectRef = leaderboard.transform.Find("LeaderboardImage").GetComponent<UIImageRect>();
			flow.NativeOSbuttonMaterial_IOS = SceneKit.BlankMaterial("LeaderboardIOS");
			flow.NativeOBbuttonMaterial_Google = SceneKit.BlankMaterial("LeaderboardGoogle");
			// Back leads to the caller, set at enter.
			flow.BackSignal = SceneKit.Signal(screen, null);
		}

		// ---------------------------------------------------------------- Catalog

		/// <summary>Product slots on a catalogue page.</summary>
		const int CATALOG_SLOTS = 4;

		/// <summary>Where the catalogue's products are shown, far from the checkout and the UI.</summary>
		static readonly Vector3 CATALOG_VIEWS_ORIGIN = new Vector3(-10000f, 0f, 0f);

		static void BuildCatalog(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "Catalog");
			GameObject root = MenuRoot(ctx, "CatalogMenu", true);
			FlowCatalogState flow = screen.AddComponent<FlowCatalogState>();
			flow.CatalogMenuRootRef = root;
			flow.UnlockState = ctx.States["ProductUnlock"];
			flow.TitleRef = SceneKit.Text(root.transform, "CatalogTitle", string.Empty, 600f, 80f, new Vector3(0f, 400f, 0f));
			flow.TabHeaderRef = SceneKit.Image(root.transform, "TabHeader", 600f, 20f, new Vector3(0f, 290f, 0f));

			// A tab per page, in the order of the pages.
			int pages = (int)Product.CatalogPage.COUNT;
			flow.PageOrder = new Product.CatalogPage[pages];
			flow.TabButtons = new UIButton[pages];
			for (int i = 0; i < pages; i++)
			{
				Product.CatalogPage page = (Product.CatalogPage)i;
				flow.PageOrder[i] = page;
				UIButton tab = SceneKit.Button(root.transform, "Tab" + page, GameButton.ButtonFunction.Catalog_Tab_0 + i, screen, 66f, 60f, new Vector3(-280f + i * 70f, 330f, -0.5f), page.ToString().Substring(0, 3));
				tab.gameObject.AddComponent<CatalogTab>().TabColor = Color.Lerp(Color.yellow, Color.cyan, (float)i / (pages - 1));
				flow.TabButtons[i] = tab;
			}

			// The page: a live half drawn from the content camera and a snapshot half that turns over it.
			UIRect pageRect = SceneKit.Rect<UIRect>(root.transform, "Page", 560f, 520f, new Vector3(0f, 20f, 0f));
			UILivePage livePage = pageRect.gameObject.AddComponent<UILivePage>();
			flow.PageRef = livePage;
			livePage.Target = screen;
			// Below the buttons around it, so a tap on them is theirs.
			livePage.Priority = 60;
			livePage.UICameraRef = ctx.UICamera;
			livePage.Pages = new UIPage[2];
			livePage.Pages[0] = SceneKit.Rect<UIPage>(pageRect.transform, "PageLive", 560f, 520f, Vector3.zero);
			livePage.Pages[1] = SceneKit.Rect<UIPage>(pageRect.transform, "PageSnapshot", 560f, 520f, new Vector3(0f, 0f, -0.1f));

			GameObject views = SceneKit.Child(screen.transform, "CatalogProducts", CATALOG_VIEWS_ORIGIN);
			Camera content = SceneKit.Child(views.transform, "CatalogContentCamera", new Vector3(0f, 0f, -10f)).AddComponent<Camera>();
			content.cullingMask = 1 << LayerMask.NameToLayer("ProductView");
			livePage.ContentCameraRef = content;

			flow.CatalogItems = new CatalogItemUI[CATALOG_SLOTS];
			for (int i = 0; i < CATALOG_SLOTS; i++)
			{
				Vector3 slotPos = new Vector3((i % 2 == 0 ? -140f : 140f), (i < 2 ? 120f : -130f), -0.2f);
				CatalogItemUI slot = SceneKit.Child(pageRect.transform, "Slot" + i, slotPos).AddComponent<CatalogItemUI>();
				UIImageRect burst = SceneKit.Image(slot.transform, "Burst" + i, 220f, 220f, Vector3.zero);
				burst.gameObject.SetActive(false);
				slot.BurstRef = burst.transform;
				slot.ProductViewRef = ProductViewAt(views.transform, "CatalogView" + i, new Vector3(i * 10f, 0f, 0f), 0f);
				flow.CatalogItems[i] = slot;
			}

			SceneKit.Button(root.transform, "Previous", GameButton.ButtonFunction.Catalog_Prev, screen, 160f, BUTTON_H, new Vector3(-220f, -300f, 0f), "<");
			SceneKit.Button(root.transform, "Next", GameButton.ButtonFunction.Catalog_Next, screen, 160f, BUTTON_H, new Vector3(220f, -300f, 0f), ">");
			// Home when opened from the menu, Back when opened from a product unlock; both lead back.
			flow.ButtonHome = SceneKit.Button(root.transform, "Home", GameButton.ButtonFunction.Back, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -410f, 0f), "Home").gameObject;
			flow.ButtonBack = SceneKit.Button(root.transform, "Back", GameButton.ButtonFunction.Back, screen, BUTTON_W, BUTTON_H, new Vector3(0f, -410f, 0f), "Back").gameObject;
			// Leads to the caller, set at run time.
			flow.BackSignal = SceneKit.Signal(screen, null);
		}

		/// <summary>A ProductView: its first child is the root the product is shown under, with the view's camera (drawn at that depth).</summary>
		static ProductView ProductViewAt(Transform parent, string name, Vector3 localPosition, float cameraDepth)
		{
			GameObject go = SceneKit.Child(parent, name, localPosition);
			GameObject viewRoot = SceneKit.Child(go.transform, name + "Root");
			Camera cam = SceneKit.Child(viewRoot.transform, name + "Camera", new Vector3(0f, 0f, -3f)).AddComponent<Camera>();
			cam.cullingMask = 1 << LayerMask.NameToLayer("ProductView");
			cam.depth = cameraDepth;
			return go.AddComponent<ProductView>();
		}

		// ---------------------------------------------------------------- Interstitial

		/// <summary>The products the hidden-object promo asks for (the first ones of the spawner's list).</summary>
		const int HIDDEN_TARGETS = 3;

		static void BuildInterstitial(MainContext ctx)
		{
			GameObject screen = ScreenObject(ctx, "Interstitial");
			FlowInterstitialState flow = screen.AddComponent<FlowInterstitialState>();
			// Every second entry: the flavour turns on each exit, skipped ones too, so the shown entries go
			// sword scan, hidden-object find, snowman scan (with 3 only the snowman would ever show).
			flow.Frequency = 2;
			Transform cam = ctx.MainCamera.transform;

			GameObject root = MenuRoot(ctx, "InterstitialMenu", true);
			flow.InterstitialRootRef = root;
			// The prompt slides in from the panel's lower right corner.
			UIRect panel = SceneKit.Rect<UIRect>(root.transform, "InterstitialPanel", Screen.width, Screen.height, Vector3.zero);
			flow.FindPromptRef = SceneKit.Text(panel.transform, "FindPrompt", string.Empty, 560f, 80f, new Vector3(0f, 380f, 0f));
			flow.FindPromptMovementCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			SceneKit.Button(panel.transform, "Back", GameButton.ButtonFunction.Back, screen, 200f, BUTTON_H, new Vector3(-200f, -420f, 0f), "Skip");

			// The hidden-object promo: products standing in front of the main camera behind the promo's doors.
			GameObject hidden = SceneKit.Child(cam, "HiddenPromoScene");
			hidden.transform.localRotation = Quaternion.identity;
			hidden.SetActive(false);
			flow.InterstitialSceneRef = hidden;
			flow.DoorAnimator = SceneKit.Child(hidden.transform, "PromoDoors", new Vector3(0f, 0f, 3.5f)).AddComponent<Animator>();
			flow.TargetList = new HiddenTarget[HIDDEN_TARGETS];
			for (int i = 0; i < HIDDEN_TARGETS; i++)
			{
				// Named after the product it is, which the results then show.
				string productName = ctx.Spawner.ProductPrefabs[i].GetComponent<Product>().ProductName;
				GameObject target = SceneKit.Child(hidden.transform, productName, new Vector3(-0.9f + 0.9f * i, (i % 2 == 0) ? -0.3f : 0.3f, 3f));
				target.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
				HiddenTarget hiddenTarget = target.AddComponent<HiddenTarget>();
				hiddenTarget.Target = screen;
				GameObject visual = SceneKit.Child(target.transform, productName + "Visual");
				SceneKit.Blank(visual, productName + "Visual");
				hiddenTarget.VisualRef = visual.transform;
				flow.TargetList[i] = hiddenTarget;
			}

			// Found: the product shown spinning on a starburst.
			GameObject results = SceneKit.Child(root.transform, "InterstitialResults");
			flow.InterstitialResultsRef = results;
			flow.StarburstRef = SceneKit.Image(results.transform, "Starburst", 400f, 400f, new Vector3(0f, 60f, 1f)).transform;
			SceneKit.Text(results.transform, "FoundText", "You found it!", 560f, 80f, new Vector3(0f, 300f, 0f));
			SceneKit.Button(results.transform, "PlayNow", GameButton.ButtonFunction.InterstitialPlayNow, screen, 240f, BUTTON_H, new Vector3(150f, -420f, 0f), "Play Now");

			// The scan promo: a product held in front of the main camera, spun until its barcode crosses the promo's scan line.
			GameObject scan = SceneKit.Child(cam, "ScanPromoScene");
			scan.transform.localRotation = Quaternion.identity;
			scan.SetActive(false);
			flow.InterstitialScene_SW = scan;
			flow.LightSaberRef = PromoProduct(ctx, scan.transform, "GlowSword", "PromoSword");
			// The sword's blade grows along its x and its light comes on at a press of the Saber button.
			LightSaberButton saber = flow.LightSaberRef.gameObject.AddComponent<LightSaberButton>();
			GameObject blade = SceneKit.Child(flow.LightSaberRef.transform, "SaberBlade", new Vector3(0f, 0.8f, 0f));
			SceneKit.Blank(blade, "SaberBlade");
			blade.transform.localScale = Vector3.zero;
			saber.LightRef = blade.transform;
			saber.SaberLightRef = SceneKit.Child(flow.LightSaberRef.transform, "SaberLight").AddComponent<Light>();
			saber.SaberLightRef.enabled = false;
			flow.OlafRef = PromoProduct(ctx, scan.transform, "Snowman", "PromoSnowman");
			Scanline scanline = ScanlineUnder(scan.transform, "PromoScanline");

			GameObject scanUI = SceneKit.Child(root.transform, "ScanPromoUI");
			flow.InterstitialUI_SW = scanUI;
			flow.StarWarsGameImageImg = SceneKit.Image(scanUI.transform, "PromoGameImage", 300f, 160f, new Vector3(0f, 330f, 1f));
			flow.StarWarsCTARef = SceneKit.Text(scanUI.transform, "PromoCallToAction", string.Empty, 560f, 60f, new Vector3(0f, 200f, 0f));
			flow.StarWarsInterstitialMat = SceneKit.BlankMaterial("SwordPromo");
			flow.FrozenInterstitialMat = SceneKit.BlankMaterial("SnowmanPromo");
			SceneKit.Button(scanUI.transform, "PlayNow", GameButton.ButtonFunction.InterstitialPlayNow, screen, 240f, BUTTON_H, new Vector3(150f, -420f, 0f), "Play Now");
			SceneKit.Button(scanUI.transform, "Saber", GameButton.ButtonFunction.None, saber.gameObject, 160f, BUTTON_H, new Vector3(-200f, -320f, 0f), "Saber");
			// A drag between the texts and the buttons turns the product; a scan tells this screen (OnBeep), nothing drops.
			UIRect spinnerRect = SceneKit.UpperLeftRect<UIRect>(scanUI.transform, "PromoSpinner", Screen.width, 560f, new Vector3(-Screen.width / 2f, 160f, 0f));
			UIProductSpinner spinner = spinnerRect.gameObject.AddComponent<UIProductSpinner>();
			spinner.Target = screen;
			spinner.DropEnabled = false;
			spinner.MainCameraRef = ctx.MainCamera;
			spinner.UICameraRef = ctx.UICamera;
			spinner.ScanlineRef = scanline;
			spinner.ScanFailFrame0 = SceneKit.Image(scanUI.transform, "PromoScanFrame", 100f, 40f, Vector3.zero);
			spinner.ScanFailFrame0.gameObject.SetActive(false);
			scanline.Target = spinner.gameObject;
			flow.SW_SpinnerRef = spinner;

			flow.DismissSignal = SceneKit.Signal(screen, ctx.States["InGame"]);
		}

		/// <summary>A copy of the spawner's product of that name, held still in the scan promo where the round brings a grabbed product.</summary>
		static Product PromoProduct(MainContext ctx, Transform scene, string productName, string name)
		{
			foreach (GameObject prefab in ctx.Spawner.ProductPrefabs)
			{
				Product p = prefab.GetComponent<Product>();
				if (p.ProductName != productName)
					continue;
				GameObject copy = (GameObject)Object.Instantiate(prefab);
				copy.name = name;
				copy.transform.parent = scene;
				copy.transform.localPosition = new Vector3(0f, 0f, p.TapRadius * 1.6f);
				// Upright, as products stand on the belts (the spinner turns them about the camera's axes from there).
				copy.transform.rotation = Quaternion.identity;
				copy.rigidbody.isKinematic = true;
				return copy.GetComponent<Product>();
			}
			throw new System.InvalidOperationException("no product " + productName + " among the spawner's prefabs");
		}
	}
}
