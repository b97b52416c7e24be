/*
 * Builds a hidden scene of UI toolkit components under an orthographic UI camera, switches it on,
 * then drives each component in turn through the engine host and prints what it did. ToolkitTarget
 * is the object the slide pad and spinner report to; it sums their movement so the drag results
 * can be printed. Every object and reference is set while the root is inactive; one activation and
 * a frame step then bring all components up together. Each later section advances time or queues
 * input through EngineHost or the HostSession and reads state back.
 */
using System;
using System.Reflection;
using Host;
using RensaVel.CoreUnitySystems;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The Target of the slide pad and the spinner: adds up what they report.
	/// </summary>
	public class ToolkitTarget : MonoBehaviour
	{
		/// <summary>
		/// Sum of the pad's FingerMovement over every slide reported.
		/// </summary>
		public Vector3 Slid;
		/// <summary>
		/// Sum of the spinner's delta angles, in radians, as the Rad2Deg conversion in Run implies.
		/// </summary>
		public float Spun;

		/// <summary>
		/// Private and unreferenced in code: the pad reaches it by message name on its Target
		/// object.
		/// </summary>
		void SlidePadOnSlide(UISlidePad pad)
		{
			Slid += pad.FingerMovement;
		}

		void OnSpinnerSpin(UISpinner spinner)
		{
			Spun += spinner.getDeltaAngle();
		}
	}

	/// <summary>
	/// The UI toolkit's parts that no screen places, put on objects under a UI camera on the engine
	/// stand-in and set going one by one, printing what each did.
	/// </summary>
	public static class Toolkit
	{
		public static int Run()
		{
			// Clears the engine host first so the demo starts from a fresh engine state.
			EngineHost.Reset();
			HostSession session = new HostSession(Console.Out);
			GameObject root = new GameObject("Toolkit");
			// Unity runs Awake and OnEnable of components on an inactive object only once it is
			// activated, so every field below is set before any component starts.
			root.SetActive(false);
			root.layer = SceneKit.UI_LAYER;
			GameObject cameraObject = SceneKit.Child(root.transform, "UI Camera", new Vector3(0f, 0f, -100f));
			cameraObject.tag = "UICamera";
			Camera uiCamera = cameraObject.AddComponent<Camera>();
			uiCamera.orthographic = true;
			// Half the screen height as orthographic size gives one world unit per pixel: a
			// 640-pixel-high screen gives size 320.
			uiCamera.orthographicSize = Screen.height / 2f;
			// The UI camera draws only the UI layer the root was put on.
			uiCamera.cullingMask = 1 << SceneKit.UI_LAYER;
			SceneKit.Child(root.transform, "InputManager").AddComponent<InputManager>();
			SceneKit.Font(root.transform);

			// UIScreenAnchor keeps the screen's rect at the screen's shape and the camera on it; a child is
			// anchored 20 pixels in from its right edge.
			UIRect screenRect = SceneKit.UpperLeftRect<UIRect>(root.transform, "ScreenRect", Screen.width, Screen.height, Vector3.zero);
			UIScreenAnchor screenAnchor = screenRect.gameObject.AddComponent<UIScreenAnchor>();
			screenAnchor.UICameraRef = uiCamera;
			screenAnchor.UpdateCheckEnabled = true;
			UIPositionAnchor anchor = SceneKit.Child(screenRect.transform, "Anchored").AddComponent<UIPositionAnchor>();
			anchor.UnitPosition = new Vector2(1f, 0.5f);
			anchor.PixelPosition = new Vector2(-20f, 0f);

			// A 400 by 400 grid placed below the other parts; the section heading reports it as 10
			// divisions.
			UIGrid grid = SceneKit.UpperLeftRect<UIRect>(root.transform, "Grid", 400f, 400f, new Vector3(0f, -500f, 0f)).gameObject.AddComponent<UIGrid>();

			// A second camera, not drawing, for the framer to size.
			Camera framedCamera = SceneKit.Child(root.transform, "FramedCamera").AddComponent<Camera>();
			framedCamera.orthographic = true;
			// Disabled so it draws nothing; only its orthographicSize is read back after the
			// framer sets it.
			framedCamera.enabled = false;
			UICameraFramer framer = framedCamera.gameObject.AddComponent<UICameraFramer>();
			// The 800x600 Board is the rect the framer sizes the camera to, first with its default
			// behaviour and then with Fill.
			framer.UIRootRect = SceneKit.Rect<UIRect>(root.transform, "Board", 800f, 600f, Vector3.zero);

			ToolkitTarget target = SceneKit.Child(root.transform, "Target").AddComponent<ToolkitTarget>();
			UISlidePad pad = SceneKit.UpperLeftRect<UIRect>(root.transform, "SlidePad", 300f, 100f, new Vector3(20f, -100f, 0f)).gameObject.AddComponent<UISlidePad>();
			pad.Target = target.gameObject;
			UISpinner spinner = SceneKit.Rect<UIRect>(root.transform, "Spinner", 200f, 200f, new Vector3(500f, -200f, 0f)).gameObject.AddComponent<UISpinner>();
			spinner.Target = target.gameObject;
			// The Dial's z rotation is printed after the spinner drag to show the turn it was
			// given.
			Transform dial = SceneKit.Child(spinner.transform, "Dial").transform;

			UIScrollView scrollView = SceneKit.UpperLeftRect<UIRect>(root.transform, "ScrollView", 300f, 300f, new Vector3(20f, -300f, 0f)).gameObject.AddComponent<UIScrollView>();
			SceneKit.UpperLeftRect<UIRect>(scrollView.transform, "Item", 300f, 600f, Vector3.zero);
			UIScrollViewBoundsSetting backdrop = SceneKit.UpperLeftRect<UIRect>(scrollView.transform, "Backdrop", 1000f, 1000f, new Vector3(-350f, 350f, 0f)).gameObject.AddComponent<UIScrollViewBoundsSetting>();
			// Starts excluded; the bounds section switches it to included and prints the content
			// bounds both ways.
			backdrop.CalculationSetting = UIScrollViewBoundsSetting.BoundsCalculation.ExcludeFromCalculation;

			SpringUI spring = SceneKit.Child(root.transform, "Spring", new Vector3(100f, -800f, 0f)).AddComponent<SpringUI>();
			UITextRect clock = SceneKit.Text(root.transform, "Clock", "", 200f, 40f, new Vector3(320f, -900f, 0f));

			UIButton swapButton = SceneKit.Rect<UIRect>(root.transform, "SwapButton", 200f, 80f, new Vector3(160f, -700f, 0f)).gameObject.AddComponent<UIButton>();
			UIImageRect swapImage = SceneKit.Image(swapButton.transform, "SwapImage", 200f, 80f, Vector3.zero);
			ButtonMaterialSwap swap = swapButton.gameObject.AddComponent<ButtonMaterialSwap>();
			swap.Material_Off = SceneKit.BlankMaterial("Off");
			swap.Material_On = SceneKit.BlankMaterial("On");

			// Registers a scene named "Level" whose load creates a LevelContent object, so the
			// load button has something to load.
			EngineHost.RegisterScene("Level", delegate { new GameObject("LevelContent"); });
			UIButton loadButton = SceneKit.Rect<UIRect>(root.transform, "LoadButton", 200f, 80f, new Vector3(480f, -700f, 0f)).gameObject.AddComponent<UIButton>();
			loadButton.gameObject.AddComponent<ButtonLoadLevel>().levelToLoad = "Level";

			UIImageRect sign = SceneKit.Image(root.transform, "Sign", 100f, 50f, new Vector3(500f, -850f, 0f));
			LocalizedImageRect signMaterials = sign.gameObject.AddComponent<LocalizedImageRect>();
			// The sign has French and English materials, the banner only French, so the two show
			// what each resolves to in the current language.
			signMaterials.MaterialList.Add(new LocalizedImageRect.LanguageMaterial { material = SceneKit.BlankMaterial("SignFrench"), lang = "fr" });
			signMaterials.MaterialList.Add(new LocalizedImageRect.LanguageMaterial { material = SceneKit.BlankMaterial("SignEnglish"), lang = "en" });
			UIImageRect banner = SceneKit.Image(root.transform, "Banner", 100f, 50f, new Vector3(500f, -920f, 0f));
			banner.gameObject.AddComponent<LocalizedImageRect>().MaterialList.Add(new LocalizedImageRect.LanguageMaterial { material = SceneKit.BlankMaterial("BannerFrench"), lang = "fr" });

			GameObject spark = SceneKit.Child(root.transform, "Spark");
			// Lives one second; the checks at 0.9 s and 1.1 s fall on either side of it.
			spark.AddComponent<LifetimeComponent>().lifetimeInSeconds = 1f;
			ScreenshotHelper screenshots = SceneKit.Child(root.transform, "Screenshots").AddComponent<ScreenshotHelper>();

			// Activating the root starts every component at once; the single step runs their first
			// frame before any test reads them.
			root.SetActive(true);
			EngineHost.Step();

			Console.WriteLine("== UIGrid (10 divisions of 400)");
			foreach (Vector3 at in new[] { new Vector3(13f, -27f, 0f), new Vector3(58f, -91f, 0f), new Vector3(187f, -222f, 0f) })
			{
				Transform cell = SceneKit.Child(grid.transform, "Cell", at).transform;
				// Snaps in world space and prints the local position, so the cell's offset inside
				// the grid shows directly.
				cell.position = grid.snapInWorldSpace(cell.position);
				Console.WriteLine("> child put at " + at + " snapped to " + cell.localPosition);
			}

			Console.WriteLine("== UICameraFramer (800x600 rect, screen " + Screen.width + "x" + Screen.height + ")");
			Console.WriteLine("> Fit: orthographicSize " + framedCamera.orthographicSize);
			framer.Behavior = UICameraFramer.FrameBehavior.Fill;
			// Changing Behavior alone is not read back here; Recalculate is called so the Fill
			// size is printed.
			framer.Recalculate();
			Console.WriteLine("> Fill: orthographicSize " + framedCamera.orthographicSize);

			Console.WriteLine("== UISlidePad, UISpinner");
			session.Drag("SlidePad", 80f, 0f, Vector2.zero);
			Console.WriteLine("> pad: finger moved " + target.Slid + " in all");
			session.Drag("Spinner", -80f, 80f, new Vector2(80f, 0f));
			Console.WriteLine("> spinner: reported " + target.Spun + " in all (" + target.Spun * Mathf.Rad2Deg + " degrees); Dial turned to " + dial.localEulerAngles.z + " degrees");

			Console.WriteLine("== UIScrollViewBoundsSetting");
			// getScrollRect is non-public and reached by reflection; if it is renamed GetMethod
			// returns null and Invoke throws.
			MethodInfo contentBounds = typeof(UIScrollView).GetMethod("getScrollRect", BindingFlags.Instance | BindingFlags.NonPublic);
			Console.WriteLine("> content bounds, Backdrop skipped: " + contentBounds.Invoke(scrollView, null));
			backdrop.CalculationSetting = UIScrollViewBoundsSetting.BoundsCalculation.IncludeInCalculation;
			Console.WriteLine("> content bounds, Backdrop counted: " + contentBounds.Invoke(scrollView, null));

			Console.WriteLine("== SpringUI (rest " + spring.transform.localPosition + ")");
			spring.Shake(new Vector2(40f, 0f), Vector2.zero);
			// Six samples, 0 to 500 ms, each followed by 0.1 s of engine time.
			for (int i = 0; i <= 5; i++)
			{
				Console.WriteLine("> " + i * 100 + " ms after Shake: " + spring.transform.localPosition);
				EngineHost.RunFor(0.1f);
			}

			Console.WriteLine("== TimeCounter");
			// Added only now, so its count starts from this point and the label shows about three
			// seconds' worth.
			clock.gameObject.AddComponent<TimeCounter>();
			EngineHost.RunFor(3f);
			Console.WriteLine("> label after 3 s: " + clock.Text);

			Console.WriteLine("== ButtonMaterialSwap");
			// The button's world position converted to a screen point, so the queued touch lands
			// on it.
			Vector3 press = uiCamera.WorldToScreenPoint(swapButton.transform.position);
			EngineHost.QueueTouch(0, TouchPhase.Began, press);
			// One step after each touch phase lets the button react before its image's material
			// name is read.
			EngineHost.Step();
			Console.WriteLine("> finger down: " + swapImage.renderer.sharedMaterial.name);
			EngineHost.QueueTouch(0, TouchPhase.Ended, press);
			EngineHost.Step();
			Console.WriteLine("> finger up: " + swapImage.renderer.sharedMaterial.name);

			Console.WriteLine("== LocalizedImageRect (language " + LanguageController.GetInstance().GetCurrentLanguage() + ")");
			Console.WriteLine("> Sign (fr, en materials): " + sign.renderer.sharedMaterial.name);
			Console.WriteLine("> Banner (fr material only): " + banner.renderer.sharedMaterial.name);

			Console.WriteLine("== LifetimeComponent (1 s)");
			// DontRequireReceiver keeps SendMessage from logging an error if no component handles
			// OnSpawn.
			spark.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);
			EngineHost.RunFor(0.9f);
			// Unity's overloaded equality makes a destroyed object compare equal to null, which is
			// how "gone" is detected.
			Console.WriteLine("> Spark after 0.9 s: " + (spark == null ? "gone" : "there"));
			EngineHost.RunFor(0.2f);
			Console.WriteLine("> Spark after 1.1 s: " + (spark == null ? "gone" : "there"));

			Console.WriteLine("== ScreenshotHelper");
			// Three calls in one expression show how successive file names advance.
			Console.WriteLine("> " + screenshots.GetNextScreenshotFilename(true) + ", " + screenshots.GetNextScreenshotFilename(true) + ", " + screenshots.GetNextScreenshotFilename(true));

			Console.WriteLine("== UIScreenAnchor, UIPositionAnchor (unit (1, 0.5), pixel (-20, 0))");
			Console.WriteLine("> screen " + Screen.width + "x" + Screen.height + ": ScreenRect " + screenRect.Size + ", UI camera at " + uiCamera.transform.position + " size " + uiCamera.orthographicSize);
			Console.WriteLine(">   Anchored at " + anchor.transform.localPosition + ", on the screen at " + (Vector2)uiCamera.WorldToScreenPoint(anchor.transform.position));
			// The host turns the phone; the anchor looks at the screen's size once a second.
			EngineHost.ScreenWidth = 960;
			EngineHost.ScreenHeight = 640;
			EngineHost.RunFor(1f);
			Console.WriteLine("> screen " + Screen.width + "x" + Screen.height + ": ScreenRect " + screenRect.Size + ", UI camera at " + uiCamera.transform.position + " size " + uiCamera.orthographicSize);
			Console.WriteLine(">   Anchored at " + anchor.transform.localPosition + ", on the screen at " + (Vector2)uiCamera.WorldToScreenPoint(anchor.transform.position));

			Console.WriteLine("== ButtonLoadLevel");
			// The tap reaches ButtonLoadLevel, which loads the "Level" scene registered above; its
			// name is then read back.
			session.Tap("LoadButton");
			Console.WriteLine("> loaded level " + Application.loadedLevelName);

			// Writes PlayerPrefs out before the demo returns its exit code.
			PlayerPrefs.Save();
			return 0;
		}
	}
}
