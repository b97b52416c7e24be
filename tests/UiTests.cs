/*
 * Builds a small UI scene under an inactive root, adds widgets, activates it, then feeds touches
 * one engine step at a time through EngineHost. Each test checks what the widgets send to
 * UiReceiver and how they move. Build must run first and Activate last, after the widgets exist,
 * so every component starts with its camera and parents already in place. ScreenPoint turns a
 * widget's rect into the point the UI camera sees, so touches land on the widget whatever its
 * layout. SharedUvQuads and the font and text tests check mesh and text building rather than
 * touch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Host;
using RensaVel.Localization;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Records what the widgets send their Target.</summary>
	public class UiReceiver : MonoBehaviour
	{
		/// <summary>
		/// Each handler only records, so tests compare exactly which widgets fired and how often.
		/// </summary>
		public List<UIButton> Presses = new List<UIButton>();
		public List<UIToggle> Toggles = new List<UIToggle>();
		public int Scrolls;
		public int PageTurns;
		public int PageCancels;

		public void OnButtonPress(UIButton button)
		{
			Presses.Add(button);
		}

		public void OnToggle(UIToggle toggle)
		{
			Toggles.Add(toggle);
		}

		public void OnScroll(UIScrollView view)
		{
			Scrolls++;
		}

		public void OnPageTurn(UILivePage page)
		{
			PageTurns++;
		}

		public void OnPageTurnCancel(UILivePage page)
		{
			PageCancels++;
		}
	}

	/// <summary>Two quads from one UV array, the first sticking out of the rect's right and bottom.</summary>
	public class SharedUvQuads : UIQuadBuilder
	{
		/// <summary>
		/// The array is readonly but its contents are not, so the clipping test compares against
		/// these values afterwards.
		/// </summary>
		public static readonly Vector2[] UVS = { new Vector2(0f, 1f), Vector2.zero, Vector2.one, new Vector2(1f, 0f) };

		protected override void rebuildQuads()
		{
			// Both quads get the same copy. Clipping the first in place would show up in the
			// second quad's UVs.
			Vector2[] uvs = (Vector2[])UVS.Clone();
			addQuad(new Rect(50f, 50f, 100f, 100f), uvs, Color.white);
			// This quad lies fully inside the rect, so its UVs should reach the mesh unchanged, as
			// vertices 4 to 7.
			addQuad(new Rect(0f, 0f, 50f, 50f), uvs, Color.white);
		}
	}

	/// <summary>The widgets taking touches through the real InputManager, in a small scene built like MainScene's UI.</summary>
	public class UiTests
	{
		/// <summary>
		/// The UI sits far from the world origin, so tests pass only if points go through the
		/// transforms and the camera rather than assuming zero.
		/// </summary>
		static readonly Vector3 UI_ORIGIN = new Vector3(10000f, 0f, 0f);

		GameObject m_Root;
		Transform m_UI;
		Camera m_Camera;
		UiReceiver m_Receiver;

		/// <summary>A fresh engine with an inactive root holding the UI camera, the UI parent, an
		/// InputManager and the receiver; fill m_UI, then call Activate.</summary>
		void Build()
		{
			EngineHost.Reset();
			m_Root = new GameObject("UiTestRoot");
			// Unity runs no Awake or OnEnable on objects under an inactive parent, so the widgets
			// added later all start together at Activate.
			m_Root.SetActive(false);

			// The camera sits 100 units in front of the UI on z, looking at it.
			GameObject cam = SceneKit.Child(m_Root.transform, "UI Camera", UI_ORIGIN + new Vector3(0f, 0f, -100f));
			cam.tag = "UICamera";
			cam.layer = SceneKit.UI_LAYER;
			m_Camera = cam.AddComponent<Camera>();
			m_Camera.orthographic = true;
			// Half the screen height makes one world unit one pixel. A 1080-pixel-high screen
			// gives a size of 540.
			m_Camera.orthographicSize = Screen.height / 2f;
			// The camera renders only the UI layer.
			m_Camera.cullingMask = 1 << SceneKit.UI_LAYER;

			GameObject ui = SceneKit.Child(m_Root.transform, "UI", UI_ORIGIN);
			ui.layer = SceneKit.UI_LAYER;
			m_UI = ui.transform;
			SceneKit.Child(m_Root.transform, "InputManager").AddComponent<InputManager>();
			m_Receiver = SceneKit.Child(m_Root.transform, "Receiver").AddComponent<UiReceiver>();
		}

		void Activate()
		{
			m_Root.SetActive(true);
			// One step after activation lets the components finish starting before any touch
			// arrives.
			EngineHost.Step();
		}

		/// <summary>Where the UI camera sees the centre of that rect.</summary>
		Vector2 ScreenPoint(Component c)
		{
			// The clipping rect runs y down, so its centre's y is negated before it goes into the
			// transform's y-up space.
			Rect clip = c.GetComponent<UIRect>().getClippingRect();
			Vector3 world = c.transform.TransformPoint(new Vector3(clip.center.x, -clip.center.y, 0f));
			Vector3 screen = m_Camera.WorldToScreenPoint(world);
			return new Vector2(screen.x, screen.y);
		}

		static void Touch(int finger, TouchPhase phase, Vector2 pos)
		{
			EngineHost.QueueTouch(finger, phase, pos);
			// Each touch phase gets its own step, so the InputManager sees it in a frame of its
			// own.
			EngineHost.Step();
		}

		/// <summary>A finger from start 50 pixels up, in steps of 10, then lifted.</summary>
		static void DragUp(Vector2 start)
		{
			Touch(0, TouchPhase.Began, start);
			for (int i = 1; i <= 5; i++)
				Touch(0, TouchPhase.Moved, start + new Vector2(0f, 10f * i));
			Touch(0, TouchPhase.Ended, start + new Vector2(0f, 50f));
			// One more frame after the release lets the widgets finish reacting before the
			// asserts.
			EngineHost.Step();
		}

		/// <summary>A 300x300 list scrolling up and down over a 300x1000 page; an item put at (150, -150) is
		/// in its middle.</summary>
		UIScrollView List()
		{
			// The view measures its content from its upper left corner, y down.
			UIRect window = SceneKit.UpperLeftRect<UIRect>(m_UI, "List", 300f, 300f, new Vector3(-150f, 150f, 0f));
			// The page is 700 pixels taller than the 300-pixel window, which gives the list room
			// to scroll.
			SceneKit.UpperLeftRect<UIRect>(window.transform, "Page", 300f, 1000f, Vector3.zero);
			UIScrollView view = window.gameObject.AddComponent<UIScrollView>();
			view.AllowedMovement = (int)UIScrollView.MovementDirection.UpDown;
			// A lower number is served first, as LowerPriorityNumberTakesTouch checks.
			view.Priority = 10;
			view.Target = m_Receiver.gameObject;
			return view;
		}

		static void Tap(Vector2 pos)
		{
			Touch(0, TouchPhase.Began, pos);
			Touch(0, TouchPhase.Ended, pos);
			EngineHost.Step();
		}

		UIButton Button(string name, int priority)
		{
			// Every button here is 200x100 at the UI origin, so they overlap fully and only
			// priority and enabled state decide which one takes the touch.
			UIButton button = SceneKit.Button(m_UI, name, GameButton.ButtonFunction.None, m_Receiver.gameObject, 200f, 100f, Vector3.zero);
			button.Priority = priority;
			return button;
		}

		[Fact]
		public void DragScrollsWithoutFiringButtonUnderIt()
		{
			Build();
			UIScrollView view = List();
			UIButton button = SceneKit.Button(view.transform, "Item", GameButton.ButtonFunction.None, m_Receiver.gameObject, 200f, 100f, new Vector3(150f, -150f, 0f));
			Activate();

			Vector2 start = ScreenPoint(button);
			float before = button.transform.localPosition.y;
			Touch(0, TouchPhase.Began, start);
			for (int i = 1; i <= 5; i++)
				Touch(0, TouchPhase.Moved, start + new Vector2(0f, 10f * i));
			// Read before the release, so it shows the content tracking the finger rather than
			// settling afterwards.
			float during = button.transform.localPosition.y;
			Touch(0, TouchPhase.Ended, start + new Vector2(0f, 50f));
			EngineHost.Step();

			Assert.True(during > before, "content did not follow the finger up: " + before + " -> " + during);
			Assert.True(m_Receiver.Scrolls > 0);
			Assert.Empty(m_Receiver.Presses);
		}

		[Fact]
		public void LowerPriorityNumberTakesTouch()
		{
			Build();
			UIButton back = Button("Back", 30);
			UIButton front = Button("Front", 20);
			Activate();

			Tap(ScreenPoint(front));

			// Both buttons cover the point. Front, with 20, wins over Back with 30, and Back gets
			// nothing.
			Assert.Equal(new[] { front }, m_Receiver.Presses);
		}

		[Fact]
		public void RefusedTouchPassesOn()
		{
			Build();
			UIButton top = Button("Top", 10);
			// The disabled top button refuses the touch, so it goes on to Below, at 50.
			top.ButtonEnabled = false;
			UIButton below = Button("Below", 50);
			Activate();

			Tap(ScreenPoint(top));

			Assert.Equal(new[] { below }, m_Receiver.Presses);
		}

		[Fact]
		public void ToggleFlipsAndReports()
		{
			Build();
			UIToggle toggle = SceneKit.Toggle(m_UI, "Sound", GameButton.ButtonFunction.None, m_Receiver.gameObject, 200f, 100f, Vector3.zero);
			Activate();
			Assert.False(toggle.IsOn);

			Tap(ScreenPoint(toggle));

			Assert.True(toggle.IsOn);
			Assert.Equal(new[] { toggle }, m_Receiver.Toggles);
		}

		[Fact]
		public void InstantaneousButtonPressesOnce()
		{
			Build();
			UIButton button = SceneKit.Button(List().transform, "Item", GameButton.ButtonFunction.None, m_Receiver.gameObject, 200f, 100f, new Vector3(150f, -150f, 0f));
			// In all three gestures below, exactly one press is recorded, whether the finger lifts
			// on the button, slides off it or is taken by the list.
			button.Instantaneous = true;
			Activate();
			Vector2 at = ScreenPoint(button);

			Tap(at);
			Assert.Single(m_Receiver.Presses);

			// Pressed, then slid off the list altogether.
			m_Receiver.Presses.Clear();
			Touch(0, TouchPhase.Began, at);
			// 400 pixels to the right is past the edge of the 300-wide list.
			Touch(0, TouchPhase.Moved, at + new Vector2(400f, 0f));
			Touch(0, TouchPhase.Ended, at + new Vector2(400f, 0f));
			EngineHost.Step();
			Assert.Single(m_Receiver.Presses);

			// Pressed, then the list takes the finger to scroll.
			m_Receiver.Presses.Clear();
			DragUp(at);
			Assert.Single(m_Receiver.Presses);
		}

		[Fact]
		public void ToggleKeepsStateWhenListTakesFinger()
		{
			Build();
			UIToggle toggle = SceneKit.Toggle(List().transform, "Sound", GameButton.ButtonFunction.None, m_Receiver.gameObject, 200f, 100f, new Vector3(150f, -150f, 0f));
			Activate();

			DragUp(ScreenPoint(toggle));

			Assert.True(m_Receiver.Scrolls > 0);
			// The list taking the finger leaves the toggle unchanged and reported nowhere.
			Assert.False(toggle.IsOn);
			Assert.Empty(m_Receiver.Toggles);
		}

		[Fact]
		public void CameraRefreshLetsHeldFingerGo()
		{
			Build();
			UIButton button = Button("Held", 50);
			Activate();
			Vector2 at = ScreenPoint(button);

			Touch(0, TouchPhase.Began, at);
			(Object.FindObjectOfType(typeof(InputManager)) as InputManager).RefreshCameraList();
			Touch(0, TouchPhase.Moved, at + new Vector2(5f, 0f));
			Assert.False(button.IsPressed);
			Touch(0, TouchPhase.Ended, at + new Vector2(5f, 0f));
			EngineHost.Step();

			Assert.Empty(m_Receiver.Presses);
		}

		[Fact]
		public void PageDraggedBackPastItsStartCancelsTheTurn()
		{
			Build();
			UIRect rect = SceneKit.Rect<UIRect>(m_UI, "Page", 600f, 400f, Vector3.zero);
			UILivePage page = rect.gameObject.AddComponent<UILivePage>();
			page.Target = m_Receiver.gameObject;
			page.Pages = new[] { SceneKit.Rect<UIPage>(rect.transform, "Live", 600f, 400f, Vector3.zero), SceneKit.Rect<UIPage>(rect.transform, "Snapshot", 600f, 400f, Vector3.zero) };
			page.ContentCameraRef = SceneKit.Child(m_Root.transform, "Content").AddComponent<Camera>();
			page.ContentCameraRef.enabled = false;
			Activate();
			// The touch starts 120 pixels right of the page's centre.
			Vector2 at = ScreenPoint(page) + new Vector2(120f, 0f);

			// 60 pixels forward turns a fifth of the page; 450 back would turn it the other way in full.
			Touch(0, TouchPhase.Began, at);
			// Three moves of 20 take the finger to +60.
			for (int i = 1; i <= 3; i++)
				Touch(0, TouchPhase.Moved, at + new Vector2(20f * i, 0f));
			// Ten moves of 45 take it back to 60 - 450 = -390, past the start.
			for (int i = 1; i <= 10; i++)
				Touch(0, TouchPhase.Moved, at + new Vector2(60f - 45f * i, 0f));
			// Lets the page animate before the release. The receiver then counts one turn begun
			// and one cancelled.
			EngineHost.RunFor(0.2f);
			Touch(0, TouchPhase.Ended, at + new Vector2(-390f, 0f));
			EngineHost.RunFor(0.5f);

			Assert.Equal(1, m_Receiver.PageTurns);
			Assert.Equal(1, m_Receiver.PageCancels);
		}

		[Fact]
		public void ScreenAnchorCentresCameraOnMiddlePivot()
		{
			Build();
			// The rect is the size of the screen, offset by (100, 50) from the UI origin. The
			// anchor must move the camera onto its centre.
			UIRect rect = SceneKit.Rect<UIRect>(m_UI, "Screen", Screen.width, Screen.height, new Vector3(100f, 50f, 0f));
			rect.gameObject.AddComponent<UIScreenAnchor>().UICameraRef = m_Camera;
			Activate();

			Assert.Equal(rect.transform.position.x, m_Camera.transform.position.x, 3);
			Assert.Equal(rect.transform.position.y, m_Camera.transform.position.y, 3);
		}

		[Fact]
		public void ClippedQuadLeavesSharedUvsAlone()
		{
			Build();
			SharedUvQuads quads = SceneKit.Rect<SharedUvQuads>(m_UI, "Quads", 100f, 100f, Vector3.zero);
			Activate();

			Vector2[] uv = quads.GetComponent<MeshFilter>().sharedMesh.uv;
			// Vertices 4 to 7 belong to the second quad. They must still hold the original UVs
			// after the first quad was clipped.
			Assert.Equal(SharedUvQuads.UVS, new[] { uv[4], uv[5], uv[6], uv[7] });
		}

		[Fact]
		public void SecondFingerLeavesSpinnerTurning()
		{
			Build();
			UISpinner spinner = SceneKit.Rect<UIRect>(m_UI, "Spinner", 300f, 300f, Vector3.zero).gameObject.AddComponent<UISpinner>();
			Transform dial = SceneKit.Child(spinner.transform, "Dial").transform;
			Activate();
			Vector2 centre = ScreenPoint(spinner);

			// Finger 0 takes the spinner. Finger 1 touching down and lifting elsewhere must not
			// take it away.
			Touch(0, TouchPhase.Began, centre + new Vector2(100f, 0f));
			Touch(1, TouchPhase.Began, centre - new Vector2(100f, 0f));
			Touch(1, TouchPhase.Ended, centre - new Vector2(100f, 0f));
			// A quarter turn anticlockwise in two steps.
			Touch(0, TouchPhase.Moved, centre + new Vector2(70.71f, 70.71f));
			Touch(0, TouchPhase.Moved, centre + new Vector2(0f, 100f));

			// The dial must read 90 degrees, to one decimal place.
			Assert.Equal(90f, dial.localEulerAngles.z, 1);
		}

		[Fact]
		public void SlidePadFollowsOnlyItsFinger()
		{
			Build();
			UISlidePad pad = SceneKit.Rect<UIRect>(m_UI, "Pad", 400f, 300f, Vector3.zero).gameObject.AddComponent<UISlidePad>();
			Activate();
			Vector2 centre = ScreenPoint(pad);

			Touch(0, TouchPhase.Began, centre);
			Touch(1, TouchPhase.Began, centre + new Vector2(100f, 0f));
			// Finger 1 moves 20 pixels, but the pad belongs to finger 0, so its movement stays
			// zero.
			Touch(1, TouchPhase.Moved, centre + new Vector2(120f, 0f));
			Assert.Equal(0f, pad.FingerMovement.magnitude, 3);

			Touch(1, TouchPhase.Ended, centre + new Vector2(120f, 0f));
			// Lifting the other finger leaves the pad holding finger 0.
			Assert.True(pad.HasFinger);
		}

		[Fact]
		public void ScribblePadKeepsPenThicknessWhenResized()
		{
			Build();
			UIImageRect image = SceneKit.Image(m_UI, "Pad", 200f, 100f, Vector3.zero);
			UIScribblePad pad = image.gameObject.AddComponent<UIScribblePad>();
			pad.PenThickness = 3f;
			Activate();
			// The thickness reads 6 after activation, from the 3 that was set.
			Assert.Equal(6f, pad.PenThickness, 3);

			image.setSize(new Vector2(300f, 100f));
			image.setSize(new Vector2(400f, 100f));

			// Two resizes leave it at 6, so resizing does not rescale the pen again.
			Assert.Equal(6f, pad.PenThickness, 3);
		}

		[Fact]
		public void DestroyedFontLeavesSharedFontCallbacks()
		{
			Build();
			UIFont font = SceneKit.Font(m_Root.transform);
			Activate();
			// The underlying font is shared and outlives the UIFont's object, so the callback is
			// read after the object is gone.
			Font shared = font.UnityFontList[0].font;

			Object.DestroyImmediate(font.gameObject);

			Assert.Null(shared.textureRebuildCallback);
		}

		[Fact]
		public void TextDrawsTagsAsNothingAndWrapsLongWordsOnce()
		{
			Build();
			SceneKit.Font(m_Root.transform);
			UITextRect text = SceneKit.Text(m_UI, "Label", "ab abcdefghij", 400f, 100f, Vector3.zero);
			UITextRect flat = SceneKit.Text(m_UI, "Flat", string.Empty, 400f, 0f, Vector3.zero);
			Activate();

			// Two glyphs, four vertices each: after two tags together, and before a tag ending the text.
			text.SetText("<c:255,0,0><c:0,0,255>ab");
			Assert.Equal(8, text.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
			text.SetText("ab</>");
			Assert.Equal(8, text.GetComponent<MeshFilter>().sharedMesh.vertices.Length);

			// A word wider than the line goes to a line of its own, once.
			string wrapped;
			// With a 60-wide line, "abcdefghij" cannot fit, so it moves to a line of its own after
			// "ab " and is not broken further.
			text.wrapString("ab abcdefghij", 1f, 60f, 1000f, out wrapped);
			Assert.Equal("ab \nabcdefghij", wrapped);

			// No scale fits a rect of no height.
			flat.WrapText = true;
			flat.ShrinkToFit = true;
			// Runs on another thread with a 10-second limit, so a shrink loop that never ends
			// fails the test instead of hanging it.
			Assert.True(Task.Run(() => flat.SetText("ab")).Wait(10000), "shrinking to fit did not end");
		}

		[Fact]
		public void LocalizeFillsArguments()
		{
			// The three arguments fill the entry's placeholders in order.
			Assert.Equal("Scan Milk 3 times: 2 to go", LocUtil.Localize("{CHALLENGE_TOAST_PRODUCT_SCAN}", "Milk", 3, 2));
		}
	}
}
