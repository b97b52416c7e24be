using System.Collections.Generic;
using Host;
using RensaVel.Localization;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Records what the widgets send their Target.</summary>
	public class UiReceiver : MonoBehaviour
	{
		public List<UIButton> Presses = new List<UIButton>();
		public List<UIToggle> Toggles = new List<UIToggle>();
		public int Scrolls;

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
	}

	/// <summary>The widgets taking touches through the real InputManager, in a small scene built like MainScene's UI.</summary>
	public class UiTests
	{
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
			m_Root.SetActive(false);

			GameObject cam = SceneKit.Child(m_Root.transform, "UI Camera", UI_ORIGIN + new Vector3(0f, 0f, -100f));
			cam.tag = "UICamera";
			cam.layer = SceneKit.UI_LAYER;
			m_Camera = cam.AddComponent<Camera>();
			m_Camera.orthographic = true;
			m_Camera.orthographicSize = Screen.height / 2f;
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
			EngineHost.Step();
		}

		/// <summary>Where the UI camera sees the centre of that rect.</summary>
		Vector2 ScreenPoint(Component c)
		{
			Rect clip = c.GetComponent<UIRect>().getClippingRect();
			Vector3 world = c.transform.TransformPoint(new Vector3(clip.center.x, -clip.center.y, 0f));
			Vector3 screen = m_Camera.WorldToScreenPoint(world);
			return new Vector2(screen.x, screen.y);
		}

		static void Tap(Vector2 pos)
		{
			EngineHost.QueueTouch(0, TouchPhase.Began, pos);
			EngineHost.Step();
			EngineHost.QueueTouch(0, TouchPhase.Ended, pos);
			EngineHost.Step();
			EngineHost.Step();
		}

		UIButton Button(string name, int priority)
		{
			UIButton button = SceneKit.Button(m_UI, name, GameButton.ButtonFunction.None, m_Receiver.gameObject, 200f, 100f, Vector3.zero);
			button.Priority = priority;
			return button;
		}

		[Fact]
		public void DragScrollsWithoutFiringButtonUnderIt()
		{
			Build();
			// The view measures its content from its upper left corner, y down: a 300x300 window on a 300x1000 page.
			UIRect window = SceneKit.Rect<UIRect>(m_UI, "List", 300f, 300f, new Vector3(-150f, 150f, 0f));
			window.PivotAnchor = TextAnchor.UpperLeft;
			SceneKit.Rect<UIRect>(window.transform, "Page", 300f, 1000f, Vector3.zero).PivotAnchor = TextAnchor.UpperLeft;
			UIScrollView view = window.gameObject.AddComponent<UIScrollView>();
			view.AllowedMovement = (int)UIScrollView.MovementDirection.UpDown;
			view.Priority = 10;
			view.Target = m_Receiver.gameObject;
			UIButton button = SceneKit.Button(view.transform, "Item", GameButton.ButtonFunction.None, m_Receiver.gameObject, 200f, 100f, new Vector3(150f, -150f, 0f));
			Activate();

			Vector2 start = ScreenPoint(button);
			float before = button.transform.localPosition.y;
			EngineHost.QueueTouch(0, TouchPhase.Began, start);
			EngineHost.Step();
			for (int i = 1; i <= 5; i++)
			{
				EngineHost.QueueTouch(0, TouchPhase.Moved, start + new Vector2(0f, 10f * i));
				EngineHost.Step();
			}
			float during = button.transform.localPosition.y;
			EngineHost.QueueTouch(0, TouchPhase.Ended, start + new Vector2(0f, 50f));
			EngineHost.Step();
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

			Assert.Equal(new[] { front }, m_Receiver.Presses);
		}

		[Fact]
		public void RefusedTouchPassesOn()
		{
			Build();
			UIButton top = Button("Top", 10);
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
		public void LocalizeFillsArguments()
		{
			Assert.Equal("Scan Milk 3 times: 2 to go", LocUtil.Localize("{CHALLENGE_TOAST_PRODUCT_SCAN}", "Milk", 3, 2));
		}
	}
}
