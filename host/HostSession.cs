using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GcsServerStandIn;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// One run of the game on the engine stand-in: the scenes registered, Intro loaded, and the typed
	/// commands carried out. The tests drive the game through this same class.
	/// </summary>
	public class HostSession
	{
		/// <summary>A tap holds the finger down this long before it is lifted.</summary>
		const int TAP_FRAMES = 1;
		/// <summary>A drag moves the finger over this many frames.</summary>
		const int DRAG_FRAMES = 10;
		/// <summary>A twist's fingers are this many pixels from the object's centre.</summary>
		const float TWIST_RADIUS = 80f;

		/// <summary>The hosts the GCS client names; the setting points them at the stand-in.</summary>
		static readonly string[] CONFIG_SERVER_HOSTS = { "int.configservice.example", "stage.configservice.example", "api.configservice.example" };

		readonly TextWriter m_Out;

		/// <summary>The configuration-server stand-in, or null when the run goes without it.</summary>
		public ConfigServer ConfigServer { get; private set; }

		public HostSession(TextWriter output)
		{
			m_Out = output;
		}

		/// <summary>Starts the configuration server (from its data file; none when null) and the game.</summary>
		public void Start(string configDataFile)
		{
			EngineHost.Reset();
			AlertDialog.AlertDialog.Clear();
			WWWHosts.Clear();
			if (configDataFile != null)
			{
				ConfigServer = new ConfigServer(configDataFile);
				ConfigServer.Start();
				foreach (string host in CONFIG_SERVER_HOSTS)
					WWWHosts.Map(host, "127.0.0.1:" + ConfigServer.Port);
			}
			Scenes.Register();
			Application.LoadLevel("Intro");
			// The intro waits a few frames, then loads Main; give it a second of game time.
			EngineHost.RunFor(1f);
		}

		public void Start()
		{
			Start(GcsServerStandIn.ConfigServer.DefaultDataFilePath);
		}

		public void Stop()
		{
			PlayerPrefs.Save();
			if (ConfigServer != null)
				ConfigServer.Stop();
		}

		/// <summary>Carries out one typed command; false when the session should end.</summary>
		public bool Execute(string line)
		{
			string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				return true;
			switch (parts[0].ToLowerInvariant())
			{
				case "quit":
					return false;
				case "wait":
					EngineHost.RunFor(parts.Length > 1 ? ParseFloat(parts[1]) : 1f);
					break;
				case "key":
					if (parts.Length < 2 || !Enum.TryParse(parts[1], true, out KeyCode key))
					{
						m_Out.WriteLine("usage: key <KeyCode>");
						break;
					}
					EngineHost.QueueKeyDown(key);
					EngineHost.Step();
					EngineHost.Step();
					break;
				case "tap":
					if (parts.Length < 2) { m_Out.WriteLine("usage: tap <GameObject name> | tap <x> <y>"); break; }
					float x, y;
					if (parts.Length == 3 && TryParseFloat(parts[1], out x) && TryParseFloat(parts[2], out y))
						Tap(new Vector2(x, y));
					else
						Tap(string.Join(" ", parts, 1, parts.Length - 1));
					break;
				case "drag":
					if (parts.Length < 4) { m_Out.WriteLine("usage: drag <name> <dx> <dy> [<fromX> <fromY>]"); break; }
					// With a start offset from the centre, the last four words are numbers.
					int numbers = parts.Length >= 6 && TryParseFloat(parts[parts.Length - 4], out _) && TryParseFloat(parts[parts.Length - 3], out _) ? 4 : 2;
					Vector2 from = numbers == 4 ? new Vector2(ParseFloat(parts[parts.Length - 2]), ParseFloat(parts[parts.Length - 1])) : Vector2.zero;
					Drag(string.Join(" ", parts, 1, parts.Length - 1 - numbers), ParseFloat(parts[parts.Length - numbers]), ParseFloat(parts[parts.Length - numbers + 1]), from);
					break;
				case "twist":
					if (parts.Length < 3) { m_Out.WriteLine("usage: twist <name> <degrees>"); break; }
					Twist(string.Join(" ", parts, 1, parts.Length - 2), ParseFloat(parts[parts.Length - 1]));
					break;
				case "background":
					EngineHost.Background();
					break;
				case "foreground":
					EngineHost.Foreground();
					EngineHost.Step();
					break;
				case "headphones":
					// The native side's message, as its plug-in sends it: to the EnvironmentManager's object, next frame.
					MainThreadQueue.UnitySendMessage(EnvironmentManager.Instance.name, "OnHeadphonesConnected", parts.Length > 1 && parts[1].ToLowerInvariant() == "in" ? "1" : "0");
					EngineHost.Step();
					break;
				case "look":
					Look();
					break;
				case "alert":
					if (AlertDialog.AlertDialog.Pending == null) { m_Out.WriteLine("no alert is shown"); break; }
					AlertDialog.AlertDialog.Answer(parts.Length > 1 && parts[1].ToLowerInvariant() == "ok");
					EngineHost.Step();
					break;
				default:
					m_Out.WriteLine("unknown command: " + parts[0] + " (tap, drag, twist, key, wait, look, alert, background, foreground, headphones, quit)");
					break;
			}
			m_Out.Flush();
			return !EngineHost.QuitRequested;
		}

		/// <summary>The plain stand-in for the screen: the current screen, the texts and active buttons in
		/// its cameras' view, the products on the checkout, the one held (how its barcode is seen) and those shown spinning,
		/// the named images, hidden objects and lights in view, and the debug overlay's buttons.</summary>
		public void Look()
		{
			StateMachine machine = StateMachine.Instance;
			m_Out.WriteLine("screen: " + (machine != null && machine.CurrentState != null ? machine.CurrentState.name : "(none)"));
			foreach (UITextRect text in UnityEngine.Object.FindObjectsOfType(typeof(UITextRect)))
			{
				if ((text.renderer == null || text.renderer.enabled) && InView(text.gameObject))
					m_Out.WriteLine("  text " + text.name + ": " + text.Text);
			}
			foreach (UIButton button in UnityEngine.Object.FindObjectsOfType(typeof(UIButton)))
			{
				if (button.enabled && InView(button.gameObject))
					m_Out.WriteLine("  button " + button.name);
			}
			foreach (Product product in UnityEngine.Object.FindObjectsOfType(typeof(Product)))
			{
				if (InView(product.gameObject))
					m_Out.WriteLine("  product " + product.name);
			}
			foreach (UIProductSpinner spinner in UnityEngine.Object.FindObjectsOfType(typeof(UIProductSpinner)))
			{
				Product held = spinner.SpinProduct;
				if (held == null)
					continue;
				if (held.Barcode == null)
				{
					m_Out.WriteLine("  held " + held.name + ": no barcode");
					continue;
				}
				// How the barcode is seen: its turn away from facing the screen, and its tilt from level.
				Quaternion seen = Quaternion.Inverse(spinner.MainCameraRef.transform.rotation) * held.Barcode.transform.rotation;
				Vector3 right = seen * Vector3.right;
				m_Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  held {0}: barcode turned {1:0} degrees from facing the screen, tilted {2:0} degrees from level",
					held.name, Vector3.Angle(seen * Vector3.forward, Vector3.forward), Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg));
			}
			foreach (ProductView view in UnityEngine.Object.FindObjectsOfType(typeof(ProductView)))
			{
				if (view.Product != null && view.Product.activeInHierarchy)
					m_Out.WriteLine("  product " + view.Product.name + " (shown spinning)");
			}
			foreach (UIImageRect image in UnityEngine.Object.FindObjectsOfType(typeof(UIImageRect)))
			{
				if (!string.IsNullOrEmpty(image.AtlasRectName) && (image.renderer == null || image.renderer.enabled) && InView(image.gameObject))
					m_Out.WriteLine("  image " + image.name + ": " + image.AtlasRectName);
			}
			foreach (HiddenTarget hidden in UnityEngine.Object.FindObjectsOfType(typeof(HiddenTarget)))
			{
				if (InView(hidden.gameObject))
					m_Out.WriteLine("  hidden " + hidden.name);
			}
			foreach (Light light in UnityEngine.Object.FindObjectsOfType(typeof(Light)))
			{
				if (light.enabled && InView(light.gameObject))
					m_Out.WriteLine("  light " + light.name + " on");
			}
			// The debug overlay's buttons, where `tap <x> <y>` presses them (origin bottom left).
			foreach (KeyValuePair<string, Rect> button in EngineHost.GuiButtons)
				m_Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  gui {0} at {1:0},{2:0}", button.Key, button.Value.center.x, Screen.height - button.Value.center.y));
			if (AlertDialog.AlertDialog.Pending != null)
				m_Out.WriteLine("  alert: " + AlertDialog.AlertDialog.Pending);
		}

		/// <summary>Active, and inside the view of a camera that draws its layer.</summary>
		static bool InView(GameObject go)
		{
			if (!go.activeInHierarchy)
				return false;
			foreach (Camera cam in Camera.allCameras)
			{
				if ((cam.cullingMask & (1 << go.layer)) == 0)
					continue;
				Vector3 v = cam.WorldToScreenPoint(go.transform.position);
				if (v.z > 0f && v.x >= 0f && v.x <= Screen.width && v.y >= 0f && v.y <= Screen.height)
					return true;
			}
			return false;
		}

		static float ParseFloat(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		static bool TryParseFloat(string s, out float value)
		{
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public void Tap(string name)
		{
			Vector2 pos;
			if (ScreenPointOf(name, out pos))
				Tap(pos);
		}

		/// <summary>A tap at a screen point (pixels, origin bottom left).</summary>
		public void Tap(Vector2 pos)
		{
			EngineHost.QueueTouch(0, TouchPhase.Began, pos);
			for (int i = 0; i < TAP_FRAMES; i++)
				EngineHost.Step();
			EngineHost.QueueTouch(0, TouchPhase.Ended, pos);
			EngineHost.Step();
			EngineHost.Step();
		}

		/// <summary>A finger put down at that offset from the object's centre, moved by dx, dy in a line, lifted.</summary>
		public void Drag(string name, float dx, float dy, Vector2 from)
		{
			Vector2 start;
			if (!ScreenPointOf(name, out start))
				return;
			start += from;
			EngineHost.QueueTouch(0, TouchPhase.Began, start);
			EngineHost.Step();
			for (int i = 1; i <= DRAG_FRAMES; i++)
			{
				EngineHost.QueueTouch(0, TouchPhase.Moved, start + new Vector2(dx, dy) * ((float)i / DRAG_FRAMES));
				EngineHost.Step();
			}
			EngineHost.QueueTouch(0, TouchPhase.Ended, start + new Vector2(dx, dy));
			EngineHost.Step();
			EngineHost.Step();
		}

		/// <summary>Two fingers put down either side of the object's centre, turned about it by that many
		/// degrees (counter-clockwise on the screen) over a few frames, then lifted.</summary>
		public void Twist(string name, float degrees)
		{
			Vector2 centre;
			if (!ScreenPointOf(name, out centre))
				return;
			Vector2 arm = Vector2.zero;
			for (int i = 0; i <= DRAG_FRAMES; i++)
			{
				float a = degrees * Mathf.Deg2Rad * i / DRAG_FRAMES;
				arm = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * TWIST_RADIUS;
				TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
				EngineHost.QueueTouch(0, phase, centre + arm);
				EngineHost.QueueTouch(1, phase, centre - arm);
				EngineHost.Step();
			}
			EngineHost.QueueTouch(0, TouchPhase.Ended, centre + arm);
			EngineHost.QueueTouch(1, TouchPhase.Ended, centre - arm);
			EngineHost.Step();
			EngineHost.Step();
		}

		/// <summary>Where on the screen the named active object is seen: the centre of its UIRect
		/// through the camera that draws its layer, else its position through the main camera.</summary>
		bool ScreenPointOf(string name, out Vector2 pos)
		{
			pos = Vector2.zero;
			GameObject go = GameObject.Find(name);
			if (go == null)
			{
				m_Out.WriteLine("no active object named " + name);
				return false;
			}
			Vector3 world = go.transform.position;
			UIRect rect = go.GetComponent<UIRect>();
			if (rect != null)
			{
				Rect clip = rect.getClippingRect();
				world = go.transform.TransformPoint(new Vector3(clip.center.x, -clip.center.y, 0f));
			}
			Camera cam = CameraFor(go);
			if (cam == null)
			{
				m_Out.WriteLine("no camera sees " + name);
				return false;
			}
			Vector3 screen = cam.WorldToScreenPoint(world);
			pos = new Vector2(screen.x, screen.y);
			return true;
		}

		static Camera CameraFor(GameObject go)
		{
			foreach (Camera c in Camera.allCameras)
			{
				if ((c.cullingMask & (1 << go.layer)) != 0 && (go.GetComponent<UIRect>() == null) == (c.gameObject.tag != "UICamera"))
					return c;
			}
			return Camera.main;
		}
	}
}
