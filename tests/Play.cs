using System;
using System.IO;
using RensaVel.CoreUnitySystems.FSM;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>What many tests do as the player: start (past the age gate, or typing an age at it), go into a
	/// round, wait for the game, read the screen, grab a product and turn it until it scans.</summary>
	public static class Play
	{
		/// <summary>The game started on a data folder whose PlayerPrefs already hold an age given at the gate
		/// and the player's level; nothing has run past the start.</summary>
		public static TestGame PastTheAgeGate(int age = 25, int level = 0)
		{
			string path = TestGame.NewDataPath();
			File.WriteAllText(Path.Combine(path, "PlayerPrefs.json"),
				"{\"ints\":{\"PlayerAge\":" + age + ",\"ShownAgeGate\":1,\"PlayerLevel_0\":" + level + "},\"floats\":{},\"strings\":{}}");
			return new TestGame(path);
		}

		/// <summary>Started past the age gate, the main menu revealed.</summary>
		public static TestGame AtMainMenu(int age = 25, int level = 0)
		{
			TestGame game = PastTheAgeGate(age, level);
			game.Run("wait 4");
			AnswerLicenceAlert(game);
			return game;
		}

		/// <summary>The player answers the alert that the refused licence check raises at every start (once per
		/// receiver: the game's static events keep the receivers of earlier tests' sessions too).</summary>
		public static void AnswerLicenceAlert(TestGame game)
		{
			string licence = RensaVel.Localization.LocUtil.Localize("{LICENSE_ERROR}");
			Assert.Equal(licence, AlertDialog.AlertDialog.Pending);
			while (AlertDialog.AlertDialog.Pending == licence)
				game.Run("alert ok");
		}

		/// <summary>A new player who types that age at the gate, through to the revealed main menu.</summary>
		public static TestGame NewPlayer(string age)
		{
			TestGame game = new TestGame();
			game.Run("wait 1");
			foreach (char digit in age)
				game.Run("tap Key" + digit);
			game.Run("tap Enter", "wait 6");
			Assert.Equal("MainMenu", CurrentScreen());
			AnswerLicenceAlert(game);
			return game;
		}

		/// <summary>From the main menu into a round at that difficulty, past the pre-game ad and the count-in.</summary>
		public static void IntoRound(TestGame game, string difficulty)
		{
			game.Run("tap Play", "wait 1", "tap " + difficulty);
			Until(game, () => CurrentScreen() == "InGame", 5f);
			game.Run("wait 7.5");
		}

		/// <summary>The belts run until a product falls; once the goals panel (shown when the round met a
		/// goal) has ticked off its goals it is closed, and the round ends.</summary>
		public static void LetAProductFall(TestGame game)
		{
			Until(game, () => GameObject.Find("GoalsOK") != null || CurrentScreen() != "InGame", 40f);
			game.Run("wait 4", "tap GoalsOK", "wait 1");
			Until(game, () => CurrentScreen() != "InGame", 5f);
		}

		/// <summary>Runs the game half a second at a time until the condition holds (at most that long).</summary>
		public static void Until(TestGame game, Func<bool> condition, float seconds)
		{
			for (float t = 0f; t < seconds && !condition(); t += 0.5f)
				game.Run("wait 0.5");
			Assert.True(condition(), "timed out on " + CurrentScreen());
		}

		public static string CurrentScreen()
		{
			return StateMachine.Instance.CurrentState.name;
		}

		public static string TextOf(string name)
		{
			return GameObject.Find(name).GetComponent<UITextRect>().Text;
		}

		/// <summary>What the player sees riding the belts: the name of the first product there.</summary>
		public static string ProductOnBelt()
		{
			foreach (GameObject item in ProductSpawner.Instance.SpawnedItems)
			{
				if (item.activeInHierarchy)
					return item.name;
			}
			return null;
		}

		public static Product Prefab(string name)
		{
			return ProductSpawner.Instance.ProductPrefabs.Find(go => go.name == name).GetComponent<Product>();
		}

		/// <summary>Grabs the first product on the belts; returns it, now held.</summary>
		public static Product Grab(TestGame game)
		{
			string name = ProductOnBelt();
			Product p = GameObject.Find(name).GetComponent<Product>();
			game.Run("drag " + name + " 0 0", "wait 1.2");
			Assert.Same(p, GameLogicManager.Instance.SpinnerRef.SpinProduct);
			return p;
		}

		/// <summary>
		/// Turns the held product until the scanner beeps, as a player watching its barcode would: produce has
		/// no barcode, so its code is read off the code sheet and typed; otherwise each try reads how the barcode
		/// faces the camera, and drags (up-down turns it about the screen's x, left-right about its y) to bring
		/// it face-on and level, then waits for the sweeping scan line, until the product has left the hand.
		/// </summary>
		public static void ScanHeld(TestGame game, UIProductSpinner spinner = null)
		{
			spinner = spinner ?? GameLogicManager.Instance.SpinnerRef;
			Product p = spinner.SpinProduct;
			if (p.ProductCategory == Product.Category.Produce)
			{
				foreach (char digit in TextOf("CodeSheet" + p.ProductName + "Code"))
					game.Run("tap Code" + digit);
				return;
			}
			// Degrees turned per pixel dragged, signed about the screen's x (up-down drags) and y (left-right ones).
			float perPixelX = 1.4f, perPixelY = -1.4f;
			for (int attempt = 0; attempt < 6 && Holds(spinner, p); attempt++)
			{
				Quaternion seen = Quaternion.Inverse(Camera.main.transform.rotation) * p.Barcode.transform.rotation;
				Quaternion level = (seen * Vector3.right).x >= 0f ? Quaternion.identity : Quaternion.AngleAxis(180f, Vector3.forward);
				// The spinner turns the product about the screen's axes (in the world), each drag after the
				// turns before it; in the screen's basis the turn needed is y(a) x(b) y(c), c dragged first.
				Quaternion m = level * Quaternion.Inverse(seen);
				Vector3 col0 = m * Vector3.right, col1 = m * Vector3.up, col2 = m * Vector3.forward;
				float b = Mathf.Acos(Mathf.Clamp(col1.y, -1f, 1f)) * Mathf.Rad2Deg;
				bool gimbal = Mathf.Abs(Mathf.Sin(b * Mathf.Deg2Rad)) < 1e-3f;
				float a = gimbal ? Mathf.Atan2(-col0.z, col0.x) * Mathf.Rad2Deg : Mathf.Atan2(col1.x, col1.z) * Mathf.Rad2Deg;
				float c = gimbal ? 0f : Mathf.Atan2(col0.y, -col2.y) * Mathf.Rad2Deg;
				perPixelY = Spin(game, spinner, p, Vector3.up, c, perPixelY);
				perPixelX = Spin(game, spinner, p, Vector3.right, b, perPixelX);
				perPixelY = Spin(game, spinner, p, Vector3.up, a, perPixelY);
				game.Run("wait 2");
			}
			Assert.False(Holds(spinner, p));
		}

		/// <summary>The spinner is on screen and holds the product.</summary>
		static bool Holds(UIProductSpinner spinner, Product p)
		{
			return spinner.SpinProduct == p && spinner.gameObject.activeInHierarchy;
		}

		/// <summary>One drag turning the held product by about that many degrees about that axis of the screen
		/// (up-down for its x, left-right for its y); returns the signed turn per pixel it made.</summary>
		static float Spin(TestGame game, UIProductSpinner spinner, Product p, Vector3 axis, float degrees, float degreesPerPixel)
		{
			float pixels = degrees / degreesPerPixel;
			if (Mathf.Abs(pixels) < 2f || !Holds(spinner, p))
				return degreesPerPixel;
			Quaternion camera = Camera.main.transform.rotation;
			Quaternion before = p.transform.rotation;
			game.Run(FormattableString.Invariant($"drag {spinner.name} {(axis.y != 0f ? pixels : 0f):0.#} {(axis.x != 0f ? pixels : 0f):0.#}"), "wait 2");
			float turned;
			Vector3 turnAxis;
			(Quaternion.Inverse(camera) * p.transform.rotation * Quaternion.Inverse(before) * camera).ToAngleAxis(out turned, out turnAxis);
			if (turned > 180f)
				turned -= 360f;
			turned *= Vector3.Dot(turnAxis, axis);
			return Holds(spinner, p) && Mathf.Abs(turned) > 5f && Mathf.Abs(turned) < 175f ? turned / pixels : degreesPerPixel;
		}
	}
}
