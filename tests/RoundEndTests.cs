using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The end of a round in the scene host/ builds: product unlock, the signature pad, the results
	/// receipt with its ad detour, and the high-score table kept per difficulty.
	/// </summary>
	public class RoundEndTests
	{
		/// <summary>A player who has passed the age gate (25) and, when level > 0, reached that level.</summary>
		static TestGame StartAs(int level = 0, string dataPath = null)
		{
			if (dataPath == null)
			{
				dataPath = Path.Combine(Path.GetTempPath(), "checkout-tests", Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dataPath);
				File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.json"),
					"{ \"ints\": { \"ShownAgeGate\": 1, \"PlayerAge\": 25, \"PlayerLevel_0\": " + level + " } }");
			}
			return new TestGame(dataPath);
		}

		/// <summary>From the main menu into a round at that difficulty, past the count-in.</summary>
		static void Play(TestGame game, string difficulty)
		{
			game.Run("wait 6", "tap Play", "wait 1", "tap " + difficulty, "wait 7.5");
		}

		/// <summary>Lets the belts run until a product falls, then closes the goals panel the round end shows
		/// once its goals have been ticked off.</summary>
		static void LetAProductFall(TestGame game)
		{
			for (int i = 0; i < 40 && GameObject.Find("GoalsOK") == null && Screen() == "InGame"; i++)
				game.Run("wait 1");
			game.Run("wait 4", "tap GoalsOK", "wait 1");
		}

		static string Screen()
		{
			return RensaVel.CoreUnitySystems.FSM.StateMachine.Instance.CurrentState.name;
		}

		static string Text(string name)
		{
			return GameObject.Find(name).GetComponent<UITextRect>().Text;
		}

		static string Dollars(int cents)
		{
			return string.Format("${0}.{1:00}", cents / 100, cents % 100);
		}

		/// <summary>
		/// Grabs the product the tutorial puts on the belt and turns it until the scanner beeps, as a player
		/// watching its barcode would: each try reads how the barcode faces the camera and drags the
		/// spinner (up-down turns it about the screen's x, left-right about its y) to bring it face-on
		/// and level, then waits for the sweeping scan line. Returns the price rung up.
		/// </summary>
		static int ScanFirstProduct(TestGame game)
		{
			string name = null;
			foreach (GameObject item in ProductSpawner.Instance.SpawnedItems)
			{
				if (item.activeInHierarchy)
				{
					name = item.name;
					break;
				}
			}
			game.Run("drag " + name + " 0 0", "wait 1.2");
			UIProductSpinner spinner = GameLogicManager.Instance.SpinnerRef;
			Product p = spinner.SpinProduct;
			if (p.ProductCategory == Product.Category.Produce)
			{
				foreach (char digit in Text("CodeSheet" + p.ProductName + "Code"))
					game.Run("tap Code" + digit);
				return p.PriceInCents;
			}
			float degreesPerPixel = 1.4f;
			for (int attempt = 0; attempt < 6 && spinner.SpinProduct == p; attempt++)
			{
				Quaternion seen = Quaternion.Inverse(Camera.main.transform.rotation) * p.Barcode.transform.rotation;
				Quaternion onProduct = p.Barcode.transform.localRotation;
				Quaternion level = (seen * Vector3.right).x >= 0f ? Quaternion.identity : Quaternion.AngleAxis(180f, Vector3.forward);
				// In the screen's basis the turn needed is x(a) y(b) x(c).
				Quaternion m = onProduct * Quaternion.Inverse(seen) * level * Quaternion.Inverse(onProduct);
				Vector3 col0 = m * Vector3.right, col1 = m * Vector3.up, col2 = m * Vector3.forward;
				float b = Mathf.Acos(Mathf.Clamp(col0.x, -1f, 1f)) * Mathf.Rad2Deg;
				bool gimbal = Mathf.Abs(Mathf.Sin(b * Mathf.Deg2Rad)) < 1e-3f;
				float a = gimbal ? Mathf.Atan2(col1.z, col1.y) * Mathf.Rad2Deg : Mathf.Atan2(col0.y, -col0.z) * Mathf.Rad2Deg;
				float c = gimbal ? 0f : Mathf.Atan2(col1.x, col2.x) * Mathf.Rad2Deg;
				degreesPerPixel = Spin(game, p, 0f, a, degreesPerPixel);
				degreesPerPixel = Spin(game, p, -b, 0f, degreesPerPixel);
				degreesPerPixel = Spin(game, p, 0f, c, degreesPerPixel);
				game.Run("wait 2");
			}
			Assert.Null(spinner.SpinProduct);
			return p.PriceInCents;
		}

		/// <summary>One drag turning the held product by about that many degrees; returns the turn per pixel it made.</summary>
		static float Spin(TestGame game, Product p, float degreesX, float degreesY, float degreesPerPixel)
		{
			float pixels = (degreesX + degreesY) / degreesPerPixel;
			if (Mathf.Abs(pixels) < 2f || GameLogicManager.Instance.SpinnerRef.SpinProduct != p)
				return degreesPerPixel;
			Quaternion before = p.transform.rotation;
			game.Run(FormattableString.Invariant($"drag Spinner {(degreesX != 0f ? pixels : 0f):0.#} {(degreesY != 0f ? pixels : 0f):0.#}"), "wait 2");
			float turned = Quaternion.Angle(before, p.transform.rotation);
			return turned > 5f && turned < 175f ? turned / Mathf.Abs(pixels) : degreesPerPixel;
		}

		/// <summary>How many pixels of the PNG are inked (opaque enough to be a pen stroke).</summary>
		static int InkedPixels(string pngPath)
		{
			Texture2D tex = new Texture2D(4, 4);
			tex.LoadImage(File.ReadAllBytes(pngPath));
			int inked = 0;
			foreach (Color c in tex.GetPixels())
			{
				if (c.a > 0.5f)
					inked++;
			}
			return inked;
		}

		[Fact]
		public void HighScoreIsSignedThenTheReceiptShows()
		{
			using (TestGame game = StartAs())
			{
				Play(game, "Normal");
				int price = ScanFirstProduct(game);
				LetAProductFall(game);

				Assert.Equal("Sign", Screen());
				Assert.Equal("Bag Packer", Text("Rank"));
				game.Run("drag Pad 200 60", "tap OK");
				string signature = Path.Combine(game.DataPath, "Scores_Normal_0.png");
				Assert.Contains("saved texture to: " + signature, game.Log.ToString());
				Assert.True(InkedPixels(signature) > 100);
				Assert.True(File.Exists(Path.Combine(game.DataPath, "LastSignature.png")));

				game.Run("wait 2");
				Assert.Equal("Results", Screen());
				Assert.StartsWith("Your cashier today was ", Text("CashierNote"));
				Assert.Equal(Dollars(price), Text("TotalScore"));
				UITextRect first = GameObject.Find("ScoreItem").GetComponent<ScoreItemUI>().ScoreRef;
				Assert.Equal(Dollars(price), first.Text);
				Assert.Equal(new Color(0.9f, 0.1f, 0.1f, 1f), first.TextColor);

				int shares = Share.ShareHelper.Shares.Count;
				game.Run("tap Share");
				Assert.Equal(shares + 1, Share.ShareHelper.Shares.Count);
				Assert.Contains(Dollars(price), Share.ShareHelper.Shares[shares].Text);

				game.Run("tap Replay", "wait 2");
				Assert.Contains("State Results -> InGame", game.Log.ToString());
				Assert.Equal("InGame", Screen());
				Assert.Equal(0, GameLogicManager.Instance.Score);
			}
		}

		[Fact]
		public void ProductUnlockIsPresentedThenSign()
		{
			using (TestGame game = StartAs(1))
			{
				Play(game, "Normal");
				LetAProductFall(game);

				Assert.Equal("ProductUnlock", Screen());
				game.Run("wait 0.5");
				Assert.Matches("^New product unlocked: .+!$", Text("UnlockDescription"));
				Assert.Contains("Fabric: PlaySound UI/UnlockProduct", game.Log.ToString());
				foreach (string shown in new[] { "Steak", "Ketchup", "Apple" })
					Assert.Equal(1, PlayerPrefs.GetInt("ShowedProductUnlock_" + shown));

				// The catalogue and back: presented again, quickly.
				game.Run("tap CatalogButton", "wait 1");
				Assert.Equal("Catalog", Screen());
				game.Run("tap Back", "wait 1");
				Assert.Equal("ProductUnlock", Screen());
				Assert.Equal(10f, GameObject.Find("UnlockMenuRoot").GetComponent<Animator>().speed);

				game.Run("tap OK", "wait 1");
				Assert.Contains("State ProductUnlock -> Sign", game.Log.ToString());
				// Nothing was rung up, so there is nothing to sign: on to the results.
				Assert.Contains("State Sign -> Results", game.Log.ToString());
				Assert.Null(GameObject.Find("UnlockMenuRoot"));
			}
		}

		[Fact]
		public void HighScoreTakesItsPlaceInItsDifficultysTableAcrossARestart()
		{
			string dataPath;
			int price;
			using (TestGame game = StartAs())
			{
				dataPath = game.DataPath;
				Play(game, "Easy");
				price = ScanFirstProduct(game);
				LetAProductFall(game);
				game.Run("drag Pad -150 40", "tap OK", "wait 2", "tap ScoresButton", "wait 1");
				Assert.Equal("Scores", Screen());
				Assert.Equal(price, PlayerPrefs.GetInt("Scores_Easy_0"));
				Assert.False(PlayerPrefs.HasKey("Scores_Normal_0"));
			}

			using (TestGame game = StartAs(0, dataPath))
			{
				Assert.Contains("DIFFICULTY:Easy\n0. " + price + "\n", game.Log.ToString());
				Assert.Contains("DIFFICULTY:Normal\n0. 0\n", game.Log.ToString());
				Texture2D tex;
				int score;
				Assert.True(HighScoreManager.Instance.getTextureAndScoreForPlace(GameLogicManager.Difficulty.Easy, 0, out tex, out score));
				Assert.Equal(price, score);
				Assert.True(InkedPixels(Path.Combine(dataPath, "Scores_Easy_0.png")) > 100);
				// The place below is empty and unsigned.
				Assert.True(HighScoreManager.Instance.getTextureAndScoreForPlace(GameLogicManager.Difficulty.Easy, 1, out tex, out score));
				Assert.Equal(0, score);
				Assert.Null(tex);
				// The Scores screen shows the difficulty last played.
				game.Run("wait 6", "tap ScoresButton", "wait 1", "look");
				Assert.Contains("text Score: " + Dollars(price) + "\n", game.Log.ToString());
			}
		}

		[Fact]
		public void PostGameInterstitialShowsBeforeTheReceipt()
		{
			using (TestGame game = StartAs())
			{
				Play(game, "Normal");
				LetAProductFall(game);

				// Entered from Sign, the results go to the ad first; the receipt waits.
				Assert.Contains("State Sign -> Results", game.Log.ToString());
				Assert.Contains("State Results -> BurstlyAd", game.Log.ToString());
				Assert.Contains("BurstlyAds: interstitial Postgame Interstitial full screen (targeting gate=1,", game.Log.ToString());
				Assert.Equal("BurstlyAd", Screen());
				Assert.Null(GameObject.Find("CashierNote"));

				game.Run("wait 1.5");
				Assert.Contains("State BurstlyAd -> Results", game.Log.ToString());
				Assert.Equal("Results", Screen());
				Assert.StartsWith("Your cashier today was ", Text("CashierNote"));
				Assert.Equal("$0.00", Text("TotalScore"));
			}
		}
	}
}
