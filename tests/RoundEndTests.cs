using System.IO;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
	/// <summary>
	/// The end of a round in the scene host/ builds: product unlock, the signature pad, the results
	/// receipt with its ad detour, and the high-score table kept per difficulty.
	/// </summary>
	public class RoundEndTests
	{
		static string Dollars(int cents)
		{
			return string.Format("${0}.{1:00}", cents / 100, cents % 100);
		}

		/// <summary>Grabs the product the tutorial puts on the belt and turns it until the scanner beeps; returns
		/// the price rung up.</summary>
		static int ScanFirstProduct(TestGame game)
		{
			Product p = Grab(game);
			ScanHeld(game);
			return p.PriceInCents;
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
			using (TestGame game = AtMainMenu())
			{
				IntoRound(game, "Normal");
				int price = ScanFirstProduct(game);
				LetAProductFall(game);

				Assert.Equal("Sign", CurrentScreen());
				Assert.Equal("Bag Packer", TextOf("Rank"));
				game.Run("drag Pad 200 60", "tap OK");
				string signature = Path.Combine(game.DataPath, "Scores_Normal_0.png");
				Assert.Contains("saved texture to: " + signature, game.Log.ToString());
				Assert.True(InkedPixels(signature) > 100);
				Assert.True(File.Exists(Path.Combine(game.DataPath, "LastSignature.png")));

				game.Run("wait 2");
				Assert.Equal("Results", CurrentScreen());
				Assert.StartsWith("Your cashier today was ", TextOf("CashierNote"));
				Assert.Equal(Dollars(price), TextOf("TotalScore"));
				UITextRect first = GameObject.Find("ScoreItem").GetComponent<ScoreItemUI>().ScoreRef;
				Assert.Equal(Dollars(price), first.Text);
				Assert.Equal(new Color(0.9f, 0.1f, 0.1f, 1f), first.TextColor);

				int shares = Share.ShareHelper.Shares.Count;
				game.Run("tap Share");
				Assert.Equal(shares + 1, Share.ShareHelper.Shares.Count);
				Assert.Contains(Dollars(price), Share.ShareHelper.Shares[shares].Text);

				game.Run("tap Replay", "wait 2");
				Assert.Contains("State Results -> InGame", game.Log.ToString());
				Assert.Equal("InGame", CurrentScreen());
				Assert.Equal(0, GameLogicManager.Instance.Score);

				// The next high score's pad shows the last signature as a guide; the blank default stays blank.
				Until(game, () => ProductOnBelt() != null, 10f);
				ScanFirstProduct(game);
				LetAProductFall(game);
				Assert.Equal("Sign", CurrentScreen());
				Assert.Equal(4, Object.FindObjectOfType<FlowSignState>().DefaultSignatureTex.width);
			}
		}

		[Fact]
		public void ProductUnlockIsPresentedThenSign()
		{
			using (TestGame game = AtMainMenu(level: 1))
			{
				IntoRound(game, "Normal");
				LetAProductFall(game);

				Assert.Equal("ProductUnlock", CurrentScreen());
				game.Run("wait 0.5");
				Assert.Matches("^New product unlocked: .+!$", TextOf("UnlockDescription"));
				Assert.Contains("Fabric: PlaySound UI/UnlockProduct", game.Log.ToString());
				foreach (string shown in new[] { "Steak", "Ketchup", "Apple" })
					Assert.Equal(1, PlayerPrefs.GetInt("ShowedProductUnlock_" + shown));

				// The catalogue and back: presented again, quickly.
				game.Run("tap CatalogButton", "wait 1");
				Assert.Equal("Catalog", CurrentScreen());
				game.Run("tap Back", "wait 1");
				Assert.Equal("ProductUnlock", CurrentScreen());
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
			using (TestGame game = AtMainMenu())
			{
				dataPath = game.DataPath;
				IntoRound(game, "Easy");
				price = ScanFirstProduct(game);
				LetAProductFall(game);
				game.Run("drag Pad -150 40", "tap OK", "wait 2", "tap ScoresButton", "wait 1");
				Assert.Equal("Scores", CurrentScreen());
				Assert.Equal(price, PlayerPrefs.GetInt("Scores_Easy_0"));
				Assert.False(PlayerPrefs.HasKey("Scores_Normal_0"));
			}

			using (TestGame game = new TestGame(dataPath))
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
	}
}
