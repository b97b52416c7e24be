/*
 * Builds the round part of the main scene in code: the checkout in world space, the product
 * prefabs and spawner, the goals and achievements, the in-game UI and the InGame and Pause flow
 * states, then wires them into one GameLogicManager. BuildRound is the entry point; it fills
 * fields of the shared MainContext (Spawner, ProductView, Profile, Challenges, ChallengeUI, Logic)
 * and reads the states and cameras other builders put there. Smaller helpers each create one kind
 * of piece (belt, meter, scanline, touch area, goal row, product prefab) and return the component
 * BuildRound hands on. The PRODUCTS table drives both the prefabs and the produce code sheet, and
 * BuildGoals looks products up by their Name.
 */
using System.Collections.Generic;
using RensaVel.CoreUnitySystems.FSM;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The round: the checkout in world space (belts, spawner and its product prefabs, scanline, ground, bag,
	/// frenzy lights, fail camera), the game logic with its profile, goals and achievements, the in-game UI
	/// (grabber, spinner, keypad, score, count-in, tutorial, goals panel) and the InGame and Pause screens.
	/// </summary>
	public static partial class MainScene
	{
		/// <summary>A product prefab as the scene holds it.</summary>
		class ProductDef
		{
			/// <summary>
			/// Used as the prefab's object and product name, the key the goals look products up by,
			/// and the localization token on the code sheet.
			/// </summary>
			public string Name;
			public Product.CatalogPage Page;
			public Product.Category Category;
			/// <summary>
			/// In cents: it becomes the product's PriceInCents, so 249 is 2.49.
			/// </summary>
			public int Price;
			/// <summary>
			/// The product code; the code sheet lists it for produce, the category whose code is
			/// typed on the keypad.
			/// </summary>
			public string Code;
			/// <summary>
			/// Copied into the spawn details for every difficulty.
			/// </summary>
			public int AvailableAfter;
			/// <summary>
			/// The spawn weight, copied into every difficulty's spawn details.
			/// </summary>
			public int Weight;
			/// <summary>
			/// Full box size, used for the collider and, halved, for where the barcode areas sit.
			/// </summary>
			public Vector3 Size;
			/// <summary>The sound it makes when it hits something.</summary>
			public ImpactSound.MaterialType Impact;

			/// <summary>
			/// Products without a named impact sound use the Generic material type.
			/// </summary>
			public ProductDef(string name, Product.CatalogPage page, Product.Category category, int price, string code, int availableAfter, int weight, Vector3 size,
				ImpactSound.MaterialType impact = ImpactSound.MaterialType.Generic)
			{
				Impact = impact;
				Name = name;
				Page = page;
				Category = category;
				Price = price;
				Code = code;
				AvailableAfter = availableAfter;
				Weight = weight;
				Size = size;
			}
		}

		/// <summary>Names are keys of Strings_en.txt; every catalogue page is met; some unlock at levels 1..3.</summary>
		static readonly ProductDef[] PRODUCTS =
		{
			new ProductDef("Milk", Product.CatalogPage.Dairy, Product.Category.Scannable, 249, "12001", 0, 3, new Vector3(0.5f, 0.8f, 0.5f), ImpactSound.MaterialType.MilkJug),
			new ProductDef("Bread", Product.CatalogPage.Grains, Product.Category.Scannable, 299, "12002", 0, 3, new Vector3(0.8f, 0.45f, 0.45f), ImpactSound.MaterialType.Bread),
			new ProductDef("OrangeJuice", Product.CatalogPage.Beverages, Product.Category.Scannable, 349, "12003", 0, 2, new Vector3(0.45f, 0.8f, 0.45f), ImpactSound.MaterialType.Bottle),
			new ProductDef("Chips", Product.CatalogPage.Snacks, Product.Category.Scannable, 199, "12004", 0, 2, new Vector3(0.6f, 0.7f, 0.3f)),
			new ProductDef("Banana", Product.CatalogPage.Produce, Product.Category.Produce, 79, "401", 0, 2, new Vector3(0.7f, 0.3f, 0.35f), ImpactSound.MaterialType.Bananas),
			new ProductDef("Steak", Product.CatalogPage.Meat, Product.Category.Scannable, 899, "12005", 1, 2, new Vector3(0.7f, 0.25f, 0.5f)),
			new ProductDef("Ketchup", Product.CatalogPage.Condiments, Product.Category.Scannable, 229, "12006", 1, 2, new Vector3(0.35f, 0.75f, 0.35f), ImpactSound.MaterialType.BBQBottle),
			new ProductDef("Apple", Product.CatalogPage.Produce, Product.Category.Produce, 59, "402", 1, 1, new Vector3(0.4f, 0.4f, 0.4f)),
			new ProductDef("Soup", Product.CatalogPage.CannedGoods, Product.Category.Scannable, 149, "12007", 2, 2, new Vector3(0.45f, 0.55f, 0.45f), ImpactSound.MaterialType.TunaCan),
			new ProductDef("GlowSword", Product.CatalogPage.General, Product.Category.Scannable, 1999, "12008", 2, 1, new Vector3(0.25f, 0.9f, 0.25f)),
			new ProductDef("Snowman", Product.CatalogPage.General, Product.Category.Scannable, 1499, "12009", 3, 1, new Vector3(0.6f, 0.85f, 0.5f)),
		};

		/// <summary>Belt speeds (units per second) by difficulty; products ride 9.5 units from the spawner to the end.</summary>
		const float BELT_SPEED_EASY = 1.0f;
		/// <summary>
		/// The normal speed is also what every belt starts with; over the 9.5 units a product takes
		/// about 9.5 s on easy, 6.3 s on normal and 4.3 s on hard.
		/// </summary>
		const float BELT_SPEED_NORMAL = 1.5f;
		const float BELT_SPEED_HARD = 2.2f;

		/// <summary>Screen pixels the in-game HUD takes at the top; the grabber and spinner lie below it.</summary>
		const float HUD_HEIGHT = 100f;

		static partial void BuildRound(MainContext ctx)
		{
			// The InGame and Pause state objects come from ctx.States, so the states must already
			// exist when this runs.
			Transform main = ctx.Main.transform;
			GameObject inGameScreen = ctx.States["InGame"].gameObject;
			GameObject pauseScreen = ctx.States["Pause"].gameObject;

			// ---- the main camera looks down the belts ----
			Transform cam = ctx.MainCamera.transform;
			// Placed above and behind the belts and aimed at (0, 1, 4), a point on the near belt
			// at belt-top height.
			cam.position = new Vector3(0f, 4.5f, -4.5f);
			cam.rotation = Quaternion.LookRotation(new Vector3(0f, 1f, 4f) - cam.position);
			int productViewLayer = LayerMask.NameToLayer("ProductView");
			// The ProductView layer is removed from the main camera so the product view far below
			// the checkout is not drawn in play.
			ctx.MainCamera.cullingMask &= ~(1 << productViewLayer);
			SimpleBlur blur = cam.gameObject.AddComponent<SimpleBlur>();
			// Starts off; the game logic receives it with a strength curve.
			blur.enabled = false;
			GameObject shade = SceneKit.Child(cam, "Shade", new Vector3(0f, 0f, 0.5f));
			Material shadeMaterial = SceneKit.Blank(shade, "Shade").sharedMaterial;
			// A surface half a unit in front of the camera, inactive until the game logic uses it;
			// the logic gets both the object and its material.
			shade.SetActive(false);

			// The scan plane: the camera's horizontal midline, swept up and down; a barcode within
			// MaxScanDistance of the camera, facing it and level, beeps when the line crosses it.
			Scanline scanline = ScanlineUnder(cam, "Scanline");

			// ---- the checkout ----
			GameObject checkout = SceneKit.Child(main, "Checkout");
			// Belt1 runs from z 10 to 4.5 and Belt2 from 4.5 to 0, so together they cover z 0 to
			// 10 and the spawner at z 9.5 drops onto Belt1.
			ConveyorBelt[] belts =
			{
				Belt(checkout.transform, "Belt1", 4.5f, 10f),
				Belt(checkout.transform, "Belt2", 0f, 4.5f),
			};

			// The solid floor (top at y 0) and, above it with a gap, the trigger that ends the round.
			GameObject ground = SceneKit.Child(checkout.transform, "Ground", Vector3.zero);
			BoxCollider groundBox = ground.AddComponent<BoxCollider>();
			// Centre -0.25 with height 0.5 puts the ground's top face at y 0.
			groundBox.center = new Vector3(0f, -0.25f, 3f);
			groundBox.size = new Vector3(20f, 0.5f, 30f);
			// Centre 0.3 with height 0.5 spans y 0.05 to 0.55: below the belts' tops at y 1, so
			// only a product that falls off reaches it.
			GameObject groundTriggerObject = SceneKit.Child(checkout.transform, "GroundTrigger", new Vector3(0f, 0.3f, 3f));
			BoxCollider groundTriggerBox = groundTriggerObject.AddComponent<BoxCollider>();
			groundTriggerBox.isTrigger = true;
			groundTriggerBox.size = new Vector3(20f, 0.5f, 30f);
			// Its Target is the game-logic object, set once that exists below.
			GroundTrigger groundTrigger = groundTriggerObject.AddComponent<GroundTrigger>();

			// The floor seen in play (faded in by the first round's intro) and the store entrance seen before.
			GameObject floor = SceneKit.Child(checkout.transform, "Floor", Vector3.zero);
			MeshRenderer floorRenderer = SceneKit.Blank(floor, "Floor");
			// Inactive at first; the InGame state gets its renderer along with a transparent and
			// an opaque shader.
			floor.SetActive(false);
			GameObject entranceFloor = SceneKit.Child(checkout.transform, "EntranceFloor", new Vector3(0f, 0f, -6f));
			SceneKit.Blank(entranceFloor, "EntranceFloor");

			GameObject bag = SceneKit.Child(checkout.transform, "Bag", new Vector3(1.8f, 0.8f, 0.5f));
			SceneKit.Blank(bag, "Bag");
			Animator bagFlash = bag.AddComponent<Animator>();
			// The spinner gets this child as the bag target.
			GameObject bagTarget = SceneKit.Child(bag.transform, "BagTarget", new Vector3(0f, 0.6f, 0f));
			ParticleSystem moneyParticles = SceneKit.Child(bag.transform, "MoneyParticles", new Vector3(0f, 0.8f, 0f)).AddComponent<ParticleSystem>();

			LightMeter[] lightMeters =
			{
				Meter(checkout.transform, "FrenzyMeterLeft", new Vector3(-1.1f, 1.05f, 2f)),
				Meter(checkout.transform, "FrenzyMeterRight", new Vector3(1.1f, 1.05f, 2f)),
			};

			GameObject disco = SceneKit.Child(checkout.transform, "DiscoParty", new Vector3(0f, 4f, 3f));
			DiscoParty discoParty = disco.AddComponent<DiscoParty>();
			GameObject discoBall = SceneKit.Child(disco.transform, "DiscoBall");
			SceneKit.Blank(discoBall, "DiscoBall");
			// Inactive until the disco effect uses it as its root; the party cycles through the
			// four colours set below.
			discoBall.SetActive(false);
			discoParty.DiscoRootRef = discoBall;
			discoParty.Lights = new Light[]
			{
				SceneKit.Child(disco.transform, "DiscoLightLeft", new Vector3(-2f, 0f, 0f)).AddComponent<Light>(),
				SceneKit.Child(disco.transform, "DiscoLightRight", new Vector3(2f, 0f, 0f)).AddComponent<Light>(),
			};
			discoParty.Colors = new Color[] { Color.red, Color.green, Color.blue, Color.yellow };

			GameObject frenzyEffects = SceneKit.Child(checkout.transform, "FrenzyEffects", new Vector3(0f, 2f, 3f));
			frenzyEffects.AddComponent<ParticleSystem>();
			frenzyEffects.SetActive(false);
			ParticleSystem[] sparkles = new ParticleSystem[3];
			for (int i = 0; i < sparkles.Length; i++)
			{
				GameObject sparkle = SceneKit.Child(checkout.transform, "Sparkle" + i);
				// Each sparkle gets a QuasiParent alongside its particle system.
				sparkle.AddComponent<QuasiParent>();
				sparkles[i] = sparkle.AddComponent<ParticleSystem>();
			}
			GameObject sparkleConfettiObject = SceneKit.Child(checkout.transform, "SparkleConfetti");
			sparkleConfettiObject.AddComponent<QuasiParent>();
			ConfettiEffect sparkleConfetti = sparkleConfettiObject.AddComponent<ConfettiEffect>();
			ConfettiEffect[] highScoreConfettis =
			{
				SceneKit.Child(checkout.transform, "HighScoreConfettiLeft", new Vector3(-1.5f, 2f, -2f)).AddComponent<ConfettiEffect>(),
				SceneKit.Child(checkout.transform, "HighScoreConfettiRight", new Vector3(1.5f, 2f, -2f)).AddComponent<ConfettiEffect>(),
			};
			ConfettiEffect highScoreConfettiDrop = SceneKit.Child(checkout.transform, "HighScoreConfettiDrop", new Vector3(0f, 5f, -1f)).AddComponent<ConfettiEffect>();

			// The fail camera flies from the main camera's view to the product on the ground.
			GameObject failCameraRoot = SceneKit.Child(checkout.transform, "FailCameraRoot", cam.position);
			GameObject failCameraOffset = SceneKit.Child(failCameraRoot.transform, "FailCameraOffset");
			failCameraOffset.transform.localRotation = Quaternion.Euler(10f, 0f, 0f);
			GameObject failCameraObject = SceneKit.Child(failCameraOffset.transform, "FailCamera", new Vector3(0f, 0.5f, -1.5f));
			Camera failCamera = failCameraObject.AddComponent<Camera>();
			// Copied after the ProductView layer was cleared above, so the fail camera leaves that
			// view out too.
			failCamera.cullingMask = ctx.MainCamera.cullingMask;
			failCamera.depth = 0.5f;
			failCamera.enabled = false;
			failCameraObject.AddComponent<CameraShake>();
			// The whole rig stays inactive; the logic receives the root, offset, camera and both
			// curves.
			failCameraRoot.SetActive(false);
			ParticleSystem failParticles = SceneKit.Child(checkout.transform, "FailDust").AddComponent<ParticleSystem>();

			// ---- products: inactive prefabs the pool clones ----
			GameObject prefabs = SceneKit.Child(main, "ProductPrefabs", new Vector3(0f, -50f, 0f));
			// The prefabs sit under an inactive holder so the originals never simulate or render;
			// only the pool's clones play.
			prefabs.SetActive(false);
			GameObject barcode = SceneKit.Child(prefabs.transform, "Barcode");
			SceneKit.Blank(barcode, "Barcode");
			// The barcode prefab every scannable product places into its barcode areas.
			SceneKit.Child(barcode.transform, "Edge", new Vector3(0.12f, 0f, 0f));
			Dictionary<string, Product> products = new Dictionary<string, Product>();
			GameObject spawnerObject = SceneKit.Child(checkout.transform, "ProductSpawner", new Vector3(0f, 1.8f, 9.5f));
			ProductSpawner spawner = spawnerObject.AddComponent<ProductSpawner>();
			// Each definition becomes one prefab and one spawn entry per difficulty, all with the
			// same weight and availability.
			foreach (ProductDef def in PRODUCTS)
			{
				Product p = ProductPrefab(prefabs.transform, def, barcode);
				products[def.Name] = p;
				spawner.ProductPrefabs.Add(p.gameObject);
				// Iterates every Difficulty value, so a difficulty added to the enum also gets an
				// entry for each product.
				foreach (GameLogicManager.Difficulty d in System.Enum.GetValues(typeof(GameLogicManager.Difficulty)))
				{
					ProductSpawner.ProductSpawnDetails details = new ProductSpawner.ProductSpawnDetails();
					details.Name = def.Name;
					details.Weight = def.Weight;
					details.AvailableAfter = def.AvailableAfter;
					spawner.GetSpawnDetailList(d).Add(details);
				}
			}
			// Linear curves from 5 to 3 (easy), 4 to 2.5 (normal) and 3 to 1.5 (hard) over curve
			// time 0 to 120; at 60, easy gives 4.
			spawner.SecondsPerSpawn_Easy = AnimationCurve.Linear(0f, 5f, 120f, 3f);
			spawner.SecondsPerSpawn_Normal = AnimationCurve.Linear(0f, 4f, 120f, 2.5f);
			spawner.SecondsPerSpawn_Hard = AnimationCurve.Linear(0f, 3f, 120f, 1.5f);
			SceneKit.Child(main, "ProductPool", new Vector3(0f, -60f, 0f)).AddComponent<ProductPool>();
			ctx.Spawner = spawner;

			// The catalogue's and the unlock screen's view of one product, far below the checkout.
			ctx.ProductView = ProductViewAt(main, "ProductView", new Vector3(0f, -100f, 0f), 0.25f);

			// ---- profile, goals and achievements ----
			ctx.Profile = SceneKit.Child(main, "ProfileManager").AddComponent<ProfileManager>();
			ctx.Challenges = BuildGoals(main, products);
			AchievementManager achievements = SceneKit.Child(main, "AchievementManager").AddComponent<AchievementManager>();
			// One achievement per level from 0 to 3: level 2 gets Name "LV_2" and AchievementId
			// "achievement_level_3".
			achievements.IncrementalAchievements = new IncrementalAchievement[4];
			for (int level = 0; level < achievements.IncrementalAchievements.Length; level++)
			{
				IncrementalAchievement a = new IncrementalAchievement();
				a.Name = "LV_" + level;
				a.AchievementId = "achievement_level_" + (level + 1);
				achievements.IncrementalAchievements[level] = a;
			}

			// ---- the in-game UI ----
			Transform ui = ctx.UIRoot;
			// Full-screen and inactive; the InGame state receives it as its menu root.
			UIRect inGameMenu = SceneKit.Rect<UIRect>(ui, "InGameMenu", Screen.width, Screen.height, Vector3.zero);
			inGameMenu.gameObject.SetActive(false);

			// Its centre at (H - 100)/2 puts its top on the screen's top edge: for a 640-pixel
			// screen the centre is at 270 and the top at 320.
			UIRect hud = SceneKit.Rect<UIRect>(inGameMenu.transform, "HUD", Screen.width, HUD_HEIGHT, new Vector3(0f, (Screen.height - HUD_HEIGHT) / 2f, 0f));
			// OutOffset 300 upward, for the slide the InGame state runs on the HUD.
			SimpleUISlide hudSlide = Slide(hud.gameObject, new Vector3(0f, 300f, 0f));
			UITextRect scoreText = SceneKit.Text(hud.transform, "Score", "$0.00", 300f, 60f, new Vector3(-150f, 0f, 0f));
			SceneKit.Button(hud.transform, "PauseButton", GameButton.ButtonFunction.Pause, inGameScreen, 90f, 70f, new Vector3(260f, 0f, 0f), "II");

			UIRect introRoot = SceneKit.Rect<UIRect>(inGameMenu.transform, "IntroText", 500f, 150f, new Vector3(0f, 150f, 0f));
			UITextRect introLabel = SceneKit.Text(introRoot.transform, "IntroLabel", string.Empty, 500f, 150f, Vector3.zero);
			introRoot.gameObject.SetActive(false);

			// Grabber and spinner take the touches below the HUD; a drag there turns the held product.
			float touchHeight = Screen.height - 2f * HUD_HEIGHT;
			UIRect grabberRect = TouchArea(inGameMenu.transform, "Grabber", touchHeight);
			UIProductGrabber grabber = grabberRect.gameObject.AddComponent<UIProductGrabber>();
			grabber.Priority = 60;
			UIRect spinnerRect = TouchArea(inGameMenu.transform, "Spinner", touchHeight);
			UIProductSpinner spinner = spinnerRect.gameObject.AddComponent<UIProductSpinner>();
			// The grabber hands the product it picks up to this spinner.
			grabber.SpinnerRef = spinner;
			spinner.MainCameraRef = ctx.MainCamera;
			spinner.UICameraRef = ctx.UICamera;
			spinner.BringProductMovementCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			// A flat curve holding 1 from start to end.
			spinner.BringProductScaleCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			spinner.ScanlineRef = scanline;
			spinner.BagTargetRef = bagTarget.transform;
			spinner.MoneyParticlesRef = moneyParticles;
			spinner.FlashAnimatorRef = bagFlash;
			GameObject beep = SceneKit.Rect<UIRect>(ui, "BeepPop", 100f, 100f, Vector3.zero).gameObject;
			spinner.BeepAnimationRef = beep.AddComponent<Animator>();
			GameObject flash = SceneKit.Image(ui, "Flash", Screen.width, Screen.height, Vector3.zero).gameObject;
			flash.SetActive(false);
			spinner.FlashRef = flash;
			spinner.ScanFailFrame0 = SceneKit.Image(ui, "ScanFrame", 100f, 40f, Vector3.zero);
			spinner.ScanFailFrame0.gameObject.SetActive(false);
			// Scan events go to the spinner's object.
			scanline.Target = spinner.gameObject;

			// The keypad and code sheet for produce, which has no barcode: the code is typed.
			UIRect tenkey = SceneKit.Rect<UIRect>(inGameMenu.transform, "Tenkey", 340f, 330f, new Vector3(0f, -300f, 0f));
			Slide(tenkey.gameObject, new Vector3(0f, -800f, 0f));
			spinner.CodeDisplayRef = SceneKit.Text(tenkey.transform, "CodeDisplay", string.Empty, 300f, 50f, new Vector3(0f, 135f, 0f));
			// Keys 1-9 fill rows 0-2 left to right and 0 sits in row 3, middle column: digit 5 is
			// row 1, column 1, at (0, 5); digit 0 is at (0, -135).
			for (int digit = 0; digit <= 9; digit++)
			{
				int row = digit == 0 ? 3 : (digit - 1) / 3;
				int column = digit == 0 ? 1 : (digit - 1) % 3;
				// Keypad_0 + digit depends on Keypad_0 to Keypad_9 being consecutive enum values.
				UIButton key = SceneKit.Button(tenkey.transform, "Code" + digit, GameButton.ButtonFunction.Keypad_0 + digit, spinner.gameObject, 100f, 60f,
					new Vector3(-110f + 110f * column, 75f - 70f * row, 0f), digit.ToString());
				// Above the spinner, which takes every touch while it holds a product.
				key.Priority = 5;
			}
			spinner.TenkeyRef = tenkey;
			UIRect codeSheet = SceneKit.Rect<UIRect>(inGameMenu.transform, "CodeSheet", 260f, 200f, new Vector3(-170f, 200f, 0f));
			Slide(codeSheet.gameObject, new Vector3(-800f, 0f, 0f));
			int line = 0;
			foreach (ProductDef def in PRODUCTS)
			{
				// Only produce rows are listed, so with this table the sheet holds Banana at y 60
				// and Apple at y 10.
				if (def.Category != Product.Category.Produce)
					continue;
				Vector3 at = new Vector3(0f, 60f - 50f * line++, 0f);
				SceneKit.Text(codeSheet.transform, "CodeSheet" + def.Name, def.Name, 160f, 40f, at + new Vector3(-40f, 0f, 0f))
					.gameObject.AddComponent<LocalizedTextRect>().TextToken = "{" + def.Name + "}";
				SceneKit.Text(codeSheet.transform, "CodeSheet" + def.Name + "Code", def.Code, 80f, 40f, at + new Vector3(90f, 0f, 0f));
			}
			spinner.CodeSheetRef = codeSheet;

			GameObject tutorialObject = SceneKit.Child(ui, "Tutorial");
			TutorialManager tutorial = tutorialObject.AddComponent<TutorialManager>();
			GameObject tutorialRoot = SceneKit.Child(tutorialObject.transform, "TutorialRoot");
			tutorial.TutorialRootRef = tutorialRoot.transform;
			tutorial.InstructionTextRef = SceneKit.Text(tutorialRoot.transform, "TutorialText", string.Empty, 560f, 80f, new Vector3(0f, -250f, 0f));
			UITutorialFinger finger = SceneKit.Child(tutorialRoot.transform, "TutorialFinger").AddComponent<UITutorialFinger>();
			finger.HandRect = SceneKit.Image(finger.transform, "TutorialHand", 120f, 120f, new Vector3(0f, -150f, 0f));
			finger.HandRectNames = new string[] { "Hand_Up", "Hand_Down" };
			finger.Blinking = true;
			finger.BlinkRate = 0.5f;
			// The tutorial starts inactive.
			tutorialObject.SetActive(false);

			Transform calloutStart = SceneKit.Child(ui, "PriceCalloutStart", new Vector3(180f, -200f, 0f)).transform;
			Transform calloutEnd = SceneKit.Child(ui, "PriceCalloutEnd", new Vector3(180f, 0f, 0f)).transform;
			// The callout starts at its start marker; it is given both markers and an ease-in-out
			// curve.
			UIRect calloutRect = SceneKit.Rect<UIRect>(ui, "PriceCallout", 200f, 100f, calloutStart.localPosition);
			PriceCallout callout = calloutRect.gameObject.AddComponent<PriceCallout>();
			callout.StartRef = calloutStart;
			callout.EndRef = calloutEnd;
			callout.MovementCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			callout.PriceRef = SceneKit.Text(calloutRect.transform, "PriceCalloutPrice", string.Empty, 200f, 50f, new Vector3(0f, 20f, 0f));
			callout.ComboRef = SceneKit.Text(calloutRect.transform, "PriceCalloutCombo", "Combo!", 200f, 40f, new Vector3(0f, -30f, 0f));

			UIRect newHighScore = SceneKit.Rect<UIRect>(ui, "NewHighScore", 400f, 80f, new Vector3(0f, 250f, 0f));
			SceneKit.Text(newHighScore.transform, "NewHighScoreText", "New high score!", 400f, 80f, Vector3.zero);
			newHighScore.gameObject.SetActive(false);

			UIRect levelUpRect = SceneKit.Rect<UIRect>(ui, "LevelUp", 500f, 200f, new Vector3(0f, 100f, 0f));
			LevelUpUI levelUp = levelUpRect.gameObject.AddComponent<LevelUpUI>();
			// The level-up animation swaps to the new rank partway through.
			levelUpRect.gameObject.AddComponent<Animator>().AddClipEvent("LevelUp", 1.5f, "ShowNew");
			levelUp.OldRankRefs = new UITextRect[] { SceneKit.Text(levelUpRect.transform, "OldRank", string.Empty, 500f, 60f, new Vector3(0f, 40f, 0f)) };
			levelUp.NewRankRefs = new UITextRect[] { SceneKit.Text(levelUpRect.transform, "NewRank", string.Empty, 500f, 60f, new Vector3(0f, -40f, 0f)) };
			levelUp.Celebration = SceneKit.Child(levelUpRect.transform, "LevelUpCelebration").AddComponent<ParticleSystem>();
			levelUpRect.gameObject.SetActive(false);

			// Hidden at first; its Animator becomes the logic's combo scan animator.
			UIRect frenzyBanner = SceneKit.Rect<UIRect>(ui, "FrenzyBanner", 400f, 100f, new Vector3(0f, 300f, 0f));
			Animator comboScanAnimator = frenzyBanner.gameObject.AddComponent<Animator>();
			SceneKit.Text(frenzyBanner.transform, "FrenzyLabel", "Frenzy!", 400f, 100f, Vector3.zero);
			frenzyBanner.gameObject.SetActive(false);

			ctx.ChallengeUI = BuildChallengeUI(ui);

			// ---- the game logic ----
			GameObject logicObject = SceneKit.Child(main, "GameLogic");
			GameLogicManager logic = logicObject.AddComponent<GameLogicManager>();
			ctx.Logic = logic;
			// The ground trigger reports to the object that holds the game logic.
			groundTrigger.Target = logicObject;
			logic.GrabberRef = grabber;
			logic.SpinnerRef = spinner;
			logic.Conveyors = belts;
			logic.ScanlineRef = scanline;
			logic.ChallengeUIRef = ctx.ChallengeUI;
			logic.LevelUpRef = levelUpRect.gameObject;
			logic.NewHighScoreRootRef = newHighScore.gameObject;
			logic.NewHighScoreConfettis = highScoreConfettis;
			logic.NewHighScoreConfettiDrop = highScoreConfettiDrop;
			logic.FailCameraRootRef = failCameraRoot.transform;
			logic.FailCameraRef = failCamera;
			logic.FailCameraOffsetTransform = failCameraOffset.transform;
			logic.FailCameraMovementCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			logic.FailCameraLookCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			logic.FailParticles = failParticles;
			logic.GroundRef = ground.transform;
			logic.ScoreTextRef = scoreText;
			logic.PriceCalloutRef = callout;
			// Two game-over paths: one to the Sign state and one to ProductUnlock.
			logic.GameOverSignal = SceneKit.Signal(logicObject, ctx.States["Sign"]);
			logic.GameOverWithUnlockSignal = SceneKit.Signal(logicObject, ctx.States["ProductUnlock"]);
			logic.TutorialRef = tutorial;
			logic.BlurRef = blur;
			logic.BlurStrengthCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			logic.ShadeMaterialRef = shadeMaterial;
			logic.ShadeObjRef = shade;
			logic.DontBlurLayer = LayerMask.NameToLayer("DontBlur");
			logic.HilightDontBlurLayer = LayerMask.NameToLayer("HilightDontBlur");
			logic.FrenzyProductLayer = LayerMask.NameToLayer("FrenzyProduct");
			// Per-difficulty belt speeds; the belts themselves start at the normal speed from
			// Belt.
			logic.ConveyorSpeed_Easy = BELT_SPEED_EASY;
			logic.ConveyorSpeed_Normal = BELT_SPEED_NORMAL;
			logic.ConveyorSpeed_Hard = BELT_SPEED_HARD;
			logic.ComboScanAnimator = comboScanAnimator;
			// Four scans in a row fill the meter, which loses a scan's worth in a minute.
			logic.ComboGainPerScan = 0.26f;
			// Three scans give 0.78 and fall short; a fourth brings the meter to 1.04.
			logic.ComboDrainSpeed = 0.004f;
			// The extra drain rises linearly from 0 at curve time 0 to 0.02 at 10, so it is 0.01
			// at 5.
			logic.ComboDrainSpeedUpPerFrenzy = AnimationCurve.Linear(0f, 0f, 10f, 0.02f);
			logic.FrenzyEffectRoot = frenzyEffects;
			logic.FrenzyLightMeters = lightMeters;
			logic.DiscoRef = discoParty;
			logic.SparkleParticles = sparkles;
			logic.SparkleConfetti = sparkleConfetti;
			logic.BagTransforms = new Transform[] { bag.transform };

			// ---- the InGame screen ----
			FlowInGameState inGame = inGameScreen.AddComponent<FlowInGameState>();
			// The logic and the InGame state hold references to each other.
			logic.InGameState = inGame;
			inGame.GameMenuRootRef = inGameMenu.gameObject;
			inGame.PauseSignal = SceneKit.Signal(inGameScreen, ctx.States["Pause"]);
			inGame.BurstlyAdSignal = SceneKit.Signal(inGameScreen, ctx.States["BurstlyAd"]);
			inGame.PauseState = ctx.States["Pause"];
			inGame.m_BurstlyAdState = ctx.States["BurstlyAd"];
			// Every new round comes back from the ad detour; only that entry resets the game.
			inGame.ResetGameFromStates = new State[] { ctx.States["BurstlyAd"] };
			inGame.GrabberRef = grabber;
			inGame.SpinnerRef = spinner;
			inGame.IntroTextRoot = introRoot.gameObject;
			inGame.IntroTexts = new UITextRect[] { introLabel };
			inGame.GameUISlides = new SimpleUISlide[] { hudSlide };
			inGame.ChallengeUIRef = ctx.ChallengeUI;
			inGame.GroundRenderer = floorRenderer;
			// The ground renderer is given a transparent and an opaque shader, found by name at
			// build time.
			inGame.GroundShaderTransparent = Shader.Find("Transparent/Diffuse");
			inGame.GroundShaderOpaque = Shader.Find("Diffuse");
			// The entrance floor is handed over as the state's ground object.
			inGame.GroundObjects = new GameObject[] { entranceFloor };

			// ---- the Pause screen ----
			FlowInGamePauseState pause = pauseScreen.AddComponent<FlowInGamePauseState>();
			UIRect pauseMenu = SceneKit.Rect<UIRect>(ui, "PauseMenu", Screen.width, Screen.height, Vector3.zero);
			pause.PauseMenuRootRef = pauseMenu.gameObject;
			pause.ResumeSignal = SceneKit.Signal(pauseScreen, ctx.States["InGame"]);
			pause.BackToMenuSignal = SceneKit.Signal(pauseScreen, ctx.States["MainMenu"]);
			pause.HowToPlaySignal = SceneKit.Signal(pauseScreen, ctx.States["HowToPlay"]);
			// The pause state holds the InGame state it returns to.
			pause.FlowGameRef = inGame;
			SceneKit.Button(pauseMenu.transform, "Resume", GameButton.ButtonFunction.Resume, pauseScreen, 300f, 80f, new Vector3(0f, 300f, 0f), "Resume");
			SceneKit.Button(pauseMenu.transform, "Menu", GameButton.ButtonFunction.Exit, pauseScreen, 300f, 80f, new Vector3(0f, 200f, 0f), "Menu");
			SceneKit.Button(pauseMenu.transform, "HowToPlayButton", GameButton.ButtonFunction.HowToPlay, pauseScreen, 300f, 80f, new Vector3(0f, 100f, 0f), "How to play");
			// Both toggles send their function to the game-logic object.
			pause.ToggleSFXRef = SoundToggle(pauseMenu.transform, "Sound", GameButton.ButtonFunction.SFXToggle, logicObject, new Vector3(-120f, 0f, 0f), "Sound");
			pause.ToggleMusicRef = SoundToggle(pauseMenu.transform, "Music", GameButton.ButtonFunction.MusicToggle, logicObject, new Vector3(120f, 0f, 0f), "Music");
			pause.ChallengeItems = new ChallengeUI_Item[3];
			// Three fixed rows 90 units apart, at y -120, -210 and -300; unlike the panel's rows
			// they do not slide.
			for (int i = 0; i < pause.ChallengeItems.Length; i++)
				pause.ChallengeItems[i] = GoalRow(pauseMenu.transform, "PauseGoal" + (i + 1), new Vector3(0f, -120f - 90f * i, 0f), false);
		}

		/// <summary>A belt along -z from zFar to zNear, its top at y 1.</summary>
		static ConveyorBelt Belt(Transform parent, string name, float zNear, float zFar)
		{
			// Centred halfway along its span at y 0.9; the 0.2-high collider then puts the top at
			// 1.0, as stated above.
			GameObject go = SceneKit.Child(parent, name, new Vector3(0f, 0.9f, (zNear + zFar) / 2f));
			// A half turn about y makes its forward point along -z, toward the camera.
			go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			SceneKit.Blank(go, name);
			// Collider length equals the span: Belt1 from 4.5 to 10 is 5.5 long, centred at z
			// 7.25.
			go.AddComponent<BoxCollider>().size = new Vector3(1.6f, 0.2f, zFar - zNear);
			ConveyorBelt belt = go.AddComponent<ConveyorBelt>();
			belt.Speed = BELT_SPEED_NORMAL;
			return belt;
		}

		static LightMeter Meter(Transform parent, string name, Vector3 position)
		{
			GameObject go = SceneKit.Child(parent, name, position);
			SceneKit.Blank(go, name);
			LightMeter meter = go.AddComponent<LightMeter>();
			meter.LightSize = new Vector2(0.1f, 0.1f);
			meter.ValueGradient = new Gradient();
			// The value gradient runs green at 0 to red at 1, both fully opaque.
			meter.ValueGradient.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.green, 0f), new GradientColorKey(Color.red, 1f) },
				new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
			meter.VegasGradient = new Gradient();
			// A second, magenta-to-cyan gradient, also fully opaque, under the Vegas name.
			meter.VegasGradient.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.magenta, 0f), new GradientColorKey(Color.cyan, 1f) },
				new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
			return meter;
		}

		/// <summary>A Scanline under the parent (a camera), with its background line behind it.</summary>
		static Scanline ScanlineUnder(Transform parent, string name)
		{
			GameObject go = SceneKit.Child(parent, name);
			Scanline scanline = go.AddComponent<Scanline>();
			scanline.MaxScanDistance = 1.5f;
			// The background line sits 10 units ahead along the scanline's local forward.
			GameObject bgLine = SceneKit.Child(go.transform, name + "Background", new Vector3(0f, 0f, 10f));
			SceneKit.Blank(bgLine, name + "Background");
			scanline.BGLineRef = bgLine.transform;
			return scanline;
		}

		static SimpleUISlide Slide(GameObject go, Vector3 outOffset)
		{
			SimpleUISlide slide = go.AddComponent<SimpleUISlide>();
			slide.OutOffset = outOffset;
			return slide;
		}

		/// <summary>A rect the width of the screen and that high, centred, with its origin at its top-left corner
		/// (the spinner measures finger positions from there).</summary>
		static UIRect TouchArea(Transform parent, string name, float height)
		{
			// The origin is the top-left corner, so x at -W/2 and y at +h/2 leave the rect centred
			// on the parent.
			return SceneKit.UpperLeftRect<UIRect>(parent, name, Screen.width, height, new Vector3(-Screen.width / 2f, height / 2f, 0f));
		}

		/// <summary>A toggle whose label shows its state.</summary>
		static UIToggle SoundToggle(Transform parent, string name, GameButton.ButtonFunction function, GameObject target, Vector3 position, string label)
		{
			UIToggle toggle = SceneKit.Toggle(parent, name, function, target, 200f, 80f, position, label);
			// Depends on SceneKit.Toggle creating a child named name + "Label"; without it Find
			// returns null and GetComponent throws.
			toggle.TextRect = toggle.transform.Find(name + "Label").GetComponent<UITextRect>();
			// The label reads "Sound on" or "Sound off", the toggle's label with its state.
			toggle.OnText = label + " on";
			toggle.OffText = label + " off";
			return toggle;
		}

		/// <summary>One goal's row: its description, progress and check mark (with the animator that celebrates it).</summary>
		static ChallengeUI_Item GoalRow(Transform parent, string name, Vector3 position, bool slides)
		{
			UIRect row = SceneKit.Rect<UIRect>(parent, name, 560f, 80f, position);
			// Only rows of the goals panel slide, 800 units to the left.
			if (slides)
				Slide(row.gameObject, new Vector3(-800f, 0f, 0f));
			ChallengeUI_Item item = row.gameObject.AddComponent<ChallengeUI_Item>();
			item.DescriptionRef = SceneKit.Text(row.transform, name + "Text", string.Empty, 440f, 40f, new Vector3(-40f, 15f, 0f));
			item.ProgressRef = SceneKit.Text(row.transform, name + "Progress", string.Empty, 440f, 30f, new Vector3(-40f, -22f, 0f));
			item.CheckRef = SceneKit.Image(row.transform, name + "Check", 60f, 60f, new Vector3(240f, 0f, 0f));
			// The check image gets its own Animator.
			item.CheckRef.gameObject.AddComponent<Animator>();
			return item;
		}

		/// <summary>The goals panel (shown at round end and from the main menu), the toast shown in play and
		/// the mini panel shown at a round's start.</summary>
		static ChallengeUI BuildChallengeUI(Transform ui)
		{
			GameObject go = SceneKit.Child(ui, "ChallengeUI");
			ChallengeUI challengeUI = go.AddComponent<ChallengeUI>();

			UIRect panel = SceneKit.Rect<UIRect>(go.transform, "GoalsPanel", 600f, 600f, Vector3.zero);
			Slide(panel.gameObject, new Vector3(0f, -1000f, 0f));
			challengeUI.ChallengeUIRoot = panel.gameObject;
			// The level label at the panel's top; the three goal rows below are 100 units apart,
			// from y 140.
			SceneKit.Text(panel.transform, "GoalsLevel", string.Empty, 560f, 50f, new Vector3(0f, 240f, 0f)).gameObject.AddComponent<PlayerLevelLabel>();
			challengeUI.ChallengeUIs = new ChallengeUI_Item[3];
			for (int i = 0; i < challengeUI.ChallengeUIs.Length; i++)
				challengeUI.ChallengeUIs[i] = GoalRow(panel.transform, "Goal" + (i + 1), new Vector3(0f, 140f - 100f * i, 0f), true);
			// The OK and Back buttons share one position and both send Back to the ChallengeUI
			// object.
			challengeUI.ChallengeDismiss_Forward = SceneKit.Button(panel.transform, "GoalsOK", GameButton.ButtonFunction.Back, go, 200f, 80f, new Vector3(-100f, -230f, 0f), "OK");
			challengeUI.ChallengeDismiss_Back = SceneKit.Button(panel.transform, "GoalsBack", GameButton.ButtonFunction.Back, go, 200f, 80f, new Vector3(-100f, -230f, 0f), "Back");
			challengeUI.PlatformLeaderboardButton = SceneKit.Button(panel.transform, "GoalsAchievements", GameButton.ButtonFunction.PlatformLeaderboard, go, 160f, 80f, new Vector3(190f, -230f, 0f));
			// Depends on SceneKit.Button creating a child named "GoalsAchievementsImage" when it
			// is given no label.
			challengeUI.PlatformLeaderboardRect = challengeUI.PlatformLeaderboardButton.transform.Find("GoalsAchievementsImage").GetComponent<UIImageRect>();
			// Two blank materials for the platform button, one per native service.
			challengeUI.NativeOSbuttonMaterial_IOS = SceneKit.BlankMaterial("GameCenterButton");
			challengeUI.NativeOBbuttonMaterial_Google = SceneKit.BlankMaterial("GooglePlayButton");
			panel.gameObject.SetActive(false);

			// The goal toast above the play area slides 400 up and starts inactive.
			UIRect toast = SceneKit.Rect<UIRect>(go.transform, "GoalToast", 600f, 80f, new Vector3(0f, 330f, 0f));
			challengeUI.ChallengeProgressSlide = Slide(toast.gameObject, new Vector3(0f, 400f, 0f));
			challengeUI.ChallengeProgressText = SceneKit.Text(toast.transform, "GoalToastText", string.Empty, 500f, 60f, new Vector3(-30f, 0f, 0f));
			challengeUI.ChallengeProgressCheckObjects = new GameObject[] { SceneKit.Image(toast.transform, "GoalToastCheck", 50f, 50f, new Vector3(260f, 0f, 0f)).gameObject };
			toast.gameObject.SetActive(false);

			UIRect mini = SceneKit.Rect<UIRect>(go.transform, "GoalsMini", 600f, 300f, new Vector3(0f, -250f, 0f));
			challengeUI.ChallengeMiniRoot = mini.gameObject;
			// The mini panel slides 800 down and starts inactive.
			challengeUI.ChallengeMiniSlide = Slide(mini.gameObject, new Vector3(0f, -800f, 0f));
			challengeUI.ChallengeMiniUIs = new ChallengeUI_Item[3];
			for (int i = 0; i < challengeUI.ChallengeMiniUIs.Length; i++)
				challengeUI.ChallengeMiniUIs[i] = GoalRow(mini.transform, "MiniGoal" + (i + 1), new Vector3(0f, 100f - 90f * i, 0f), false);
			mini.gameObject.SetActive(false);
			return challengeUI;
		}

		/// <summary>
		/// ChallengeManager with its tiers; tier n holds the goals of player level n-1, one per flavour slot
		/// (grind: rounds played, skill: frenzies, shopping: products and recipes).
		/// </summary>
		static ChallengeManager BuildGoals(Transform main, Dictionary<string, Product> products)
		{
			GameObject go = SceneKit.Child(main, "ChallengeManager");
			ChallengeManager manager = go.AddComponent<ChallengeManager>();

			// Tier 1 is for player level 0: one round played, one frenzy in a round, two milks in
			// a round.
			GameObject tier = SceneKit.Child(go.transform, "Tier_1");
			Goal<Challenge_RoundsPlayed>(tier, "T1_ROUNDS", Challenge.ChallengeFlavor.Grind, Challenge.ChallengeScope.CumulativeLifetime).Rounds = 1;
			Goal<Challenge_Frenzy>(tier, "T1_FRENZY", Challenge.ChallengeFlavor.Skill, Challenge.ChallengeScope.OneRound).Count = 1;
			Challenge_ProductCount milk = Goal<Challenge_ProductCount>(tier, "T1_MILK", Challenge.ChallengeFlavor.Shopping, Challenge.ChallengeScope.OneRound);
			milk.ProductRef = products["Milk"];
			milk.ScanCount = 2;

			tier = SceneKit.Child(go.transform, "Tier_2");
			Goal<Challenge_RoundsPlayed>(tier, "T2_ROUNDS", Challenge.ChallengeFlavor.Grind, Challenge.ChallengeScope.CumulativeSinceActivated).Rounds = 3;
			Goal<Challenge_Frenzy>(tier, "T2_FRENZY", Challenge.ChallengeFlavor.Skill, Challenge.ChallengeScope.CumulativeLifetime).Count = 3;
			// Milk and Bread form this goal's recipe list.
			Goal<Challenge_Recipe>(tier, "T2_RECIPE", Challenge.ChallengeFlavor.Shopping, Challenge.ChallengeScope.OneRound).RecipeList =
				new Product[] { products["Milk"], products["Bread"] };

			tier = SceneKit.Child(go.transform, "Tier_3");
			// Tier 3 has two shopping goals, so tiers are not limited to one goal per flavour.
			Goal<Challenge_RoundsPlayed>(tier, "T3_ROUNDS", Challenge.ChallengeFlavor.Grind, Challenge.ChallengeScope.CumulativeLifetime).Rounds = 10;
			Goal<Challenge_Frenzy>(tier, "T3_FRENZY", Challenge.ChallengeFlavor.Skill, Challenge.ChallengeScope.CumulativeSinceActivated).Count = 2;
			Challenge_ProductCount steak = Goal<Challenge_ProductCount>(tier, "T3_STEAK", Challenge.ChallengeFlavor.Shopping, Challenge.ChallengeScope.OneRound);
			steak.ProductRef = products["Steak"];
			steak.ScanCount = 3;
			Goal<Challenge_Recipe>(tier, "T3_RECIPE", Challenge.ChallengeFlavor.Shopping, Challenge.ChallengeScope.OneRound).RecipeList =
				new Product[] { products["Bread"], products["Ketchup"], products["Soup"] };

			tier = SceneKit.Child(go.transform, "Tier_4");
			Goal<Challenge_RoundsPlayed>(tier, "T4_ROUNDS", Challenge.ChallengeFlavor.Grind, Challenge.ChallengeScope.CumulativeSinceActivated).Rounds = 5;
			Goal<Challenge_Frenzy>(tier, "T4_FRENZY", Challenge.ChallengeFlavor.Skill, Challenge.ChallengeScope.OneRound).Count = 2;
			Challenge_ProductCount sword = Goal<Challenge_ProductCount>(tier, "T4_SWORD", Challenge.ChallengeFlavor.Shopping, Challenge.ChallengeScope.OneRound);
			// The product lookups throw KeyNotFoundException if a name here is missing from
			// PRODUCTS.
			sword.ProductRef = products["GlowSword"];
			sword.ScanCount = 2;
			return manager;
		}

		static T Goal<T>(GameObject tier, string id, Challenge.ChallengeFlavor flavor, Challenge.ChallengeScope scope) where T : Challenge
		{
			// Each goal is a component on its tier's object, with ID, flavour and scope set and
			// the type-specific value left to the caller.
			T goal = tier.AddComponent<T>();
			goal.ID = id;
			goal.ChallengeType = flavor;
			goal.Scope = scope;
			return goal;
		}

		/// <summary>
		/// A product prefab: a blank box with a collider and a body; scannable ones have barcode areas on
		/// their four upright faces (each area's forward points into the product, so a printed barcode faces out).
		/// </summary>
		static Product ProductPrefab(Transform holder, ProductDef def, GameObject barcode)
		{
			GameObject go = SceneKit.Child(holder, def.Name);
			Material material = SceneKit.Blank(go, def.Name).sharedMaterial;
			go.AddComponent<BoxCollider>().size = def.Size;
			// Each product has a Rigidbody together with a PausableRigidBody.
			go.AddComponent<Rigidbody>();
			go.AddComponent<PausableRigidBody>();
			go.AddComponent<ImpactSound>().ImpactMaterial = def.Impact;
			Product p = go.AddComponent<Product>();
			p.ProductName = def.Name;
			p.PriceInCents = def.Price;
			p.ProductCode = def.Code;
			p.TapRadius = 1f;
			p.ProductCategory = def.Category;
			p.CatalogCategory = def.Page;
			p.BarcodePrefabRef = barcode;
			// The scan material is a separate blank one named after the product with "Scan"
			// appended.
			p.NormalMaterialA = material;
			p.ScanMaterialA = SceneKit.BlankMaterial(def.Name + "Scan");
			p.LookTransform = SceneKit.Child(go.transform, "Look").transform;

			List<BarcodePlacementArea> areas = new List<BarcodePlacementArea>();
			// Produce gets no barcode areas, only an empty array, because its code is typed on the
			// keypad.
			if (def.Category == Product.Category.Scannable)
			{
				Vector3 half = def.Size / 2f;
				Vector3[] normals = { Vector3.forward, Vector3.back, Vector3.right, Vector3.left };
				for (int i = 0; i < normals.Length; i++)
				{
					Vector3 n = normals[i];
					// Scaling the face normal by the half size puts each area at a face centre:
					// Milk (0.5, 0.8, 0.5) has its front area at (0, 0, 0.25).
					GameObject areaObject = SceneKit.Child(go.transform, "BarcodeArea" + (i + 1), Vector3.Scale(n, half));
					areaObject.transform.localRotation = Quaternion.LookRotation(-n, Vector3.up);
					BarcodePlacementArea area = areaObject.AddComponent<BarcodePlacementArea>();
					// Front and back faces take the product's x width, side faces its z depth.
					float width = n.z != 0f ? def.Size.x : def.Size.z;
					// Each area is 40% of that face's width and 0.1 high: Milk's is 0.2 by 0.1.
					area.Size = new Vector2(width * 0.4f, 0.1f);
					areas.Add(area);
				}
			}
			p.BarcodePlacementAreas = areas.ToArray();
			return p;
		}
	}
}
