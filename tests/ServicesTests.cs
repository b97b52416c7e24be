/*
 * Plays whole game sessions through scripted taps and waits, then checks the platform services by
 * reading the game's text log and the state that the ad, sign-in, share and analytics recorders
 * keep. Those recorders hold static state that outlives one TestGame, so each service test resets
 * them first. A test that forces a no-fill or a failed sign-in must do it after that reset and
 * before the game starts. InOrder is the main check: it scans the log forward, so each expected
 * line has to come after the previous match. EndRound and SignIn are shared scripts that leave the
 * game on a known screen for the next step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cytera.ELVOFENAnalytics;
using GooglePlayGames;
using RensaVel.CoreUnitySystems;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
	/// <summary>
	/// The platform services on their stand-ins, through the real managers made by their init actions: the
	/// main-menu banner, the interstitials around a round, age-gated targeting, the Options Google Play toggle,
	/// the level achievement and the leaderboard score, the results' share, and the round's analytics.
	/// </summary>
	public class ServicesTests
	{
		/// <summary>
		/// These names are used both to force a placement to fail and to look up its shown state,
		/// so they must match the placements the game asks for.
		/// </summary>
		const string PREGAME = "Pregame Interstitial";
		const string POSTGAME = "Postgame Interstitial";

		/// <summary>The stand-ins keep static state across runs: back to a fresh device.</summary>
		static void ResetStandIns()
		{
			// The bridge is one shared instance across tests, so a session signed in by an earlier
			// test would otherwise carry over.
			GooglePlayGameServicesBridge bridge = GooglePlayGameServicesBridge.instance();
			if (bridge.isSignedIn())
				bridge.signOut();
			// Clears the forced failures that single tests switch on, so later tests get a working
			// sign-in and filled ads.
			GooglePlayGameServicesBridge.SignInUnavailable = false;
			BurstlyAds.SetNoFill(PREGAME, false);
			BurstlyAds.SetNoFill(POSTGAME, false);
			global::Share.ShareHelper.Shares.Clear();
			ELVOFENAnalytics.Events.Clear();
		}

		/// <summary>Each line appears in the log after the one before it.</summary>
		static void InOrder(TestGame game, params string[] lines)
		{
			string log = game.Log.ToString();
			// at moves past the end of each match, so a line listed twice must appear twice in the
			// log. For the log "A B A" and the lines A, A, the second search starts at 1 and finds
			// the later A.
			int at = 0;
			foreach (string line in lines)
			{
				// Ordinal comparison matches the text exactly, whatever the current culture.
				int found = log.IndexOf(line, at, StringComparison.Ordinal);
				Assert.True(found >= 0, "not in the log (in order): " + line);
				at = found + line.Length;
			}
		}

		/// <summary>The round runs until a product falls; the goals panel is dismissed; on to the results.</summary>
		static void EndRound(TestGame game)
		{
			LetAProductFall(game);
			// Each follow-up screen is dismissed only if it is the one showing, so a round that
			// earns no unlock or no goals skips that tap.
			if (CurrentScreen() == "ProductUnlock")
				game.Run("tap OK", "wait 1");
			if (CurrentScreen() == "Sign")
				game.Run("tap OK", "wait 1");
			// Waits up to 5 seconds for Results with the postgame ad gone, so callers read a log
			// that already holds the ad's dismissal.
			Until(game, () => CurrentScreen() == "Results" && BurstlyAds.GetPlacement(POSTGAME).IsShown == false, 5f);
		}

		[Fact]
		public void MainMenuBannerIsShownAndHidden()
		{
			ResetStandIns();
			using (TestGame game = NewPlayer("25"))
			{
				// The banner is looked up by name. On the main menu it must be both in view and
				// shown; after Play it must be neither.
				BurstlyAds.Placement banner = BurstlyAds.GetPlacement("Xpromo Tile");
				Assert.True(banner.IsInView && banner.IsShown);
				game.Run("tap Play", "wait 1");
				Assert.False(banner.IsInView || banner.IsShown);
				InOrder(game, "BurstlyAds: banner placement Xpromo Tile zone checkout-zone-banner",
					"State AgeGate -> MainMenu", "BurstlyAds: banner Xpromo Tile added to view", "BurstlyAds: banner Xpromo Tile shown",
					"State MainMenu -> DifficultySelect", "BurstlyAds: banner Xpromo Tile removed from view");
			}
		}

		[Fact]
		public void InterstitialsComeBeforeTheRoundAndBeforeTheResults()
		{
			ResetStandIns();
			using (TestGame game = NewPlayer("25"))
			{
				game.Run("tap Play", "wait 1", "tap Normal", "wait 0.5");
				// Half a second after choosing a difficulty, the pregame ad is on screen as its
				// own state. After one more second it has been dismissed and play has begun.
				Assert.Equal("BurstlyAd", CurrentScreen());
				Assert.True(BurstlyAds.GetPlacement(PREGAME).IsShown);
				game.Run("wait 1");
				Assert.Equal("InGame", CurrentScreen());
				EndRound(game);
				// "OOPS!" marks the product falling, between the two ads. The postgame targeting
				// text is matched only up to gameplaylength=, because the round length varies.
				InOrder(game, "State InGame -> BurstlyAd", "BurstlyAds: interstitial Pregame Interstitial full screen",
					"OnBurstlyInterstitialShown called", "BurstlyAds: interstitial Pregame Interstitial dismissed",
					"OnBurstlyFullScreenInterstitialDismissed called", "State BurstlyAd -> InGame", "OOPS!",
					"State Results -> BurstlyAd", "BurstlyAds: interstitial Postgame Interstitial full screen (targeting gate=1,gameplaylength=",
					"OnBurstlyInterstitialShown called", "BurstlyAds: interstitial Postgame Interstitial dismissed",
					"OnBurstlyFullScreenInterstitialDismissed called", "State BurstlyAd -> Results");
			}
		}

		[Fact]
		public void InterstitialThatFailsLetsTheRoundBegin()
		{
			ResetStandIns();
			// Set before the game starts, so the first pregame request finds no fill.
			BurstlyAds.SetNoFill(PREGAME, true);
			using (TestGame game = NewPlayer("25"))
			{
				// A wait of only 0.2 s is enough, because the failed ad hands straight back to the
				// round.
				game.Run("tap Play", "wait 1", "tap Normal", "wait 0.2");
				Assert.Equal("InGame", CurrentScreen());
				InOrder(game, "State InGame -> BurstlyAd", "BurstlyAds: interstitial Pregame Interstitial failed, no ad cached",
					"OnBurstlyInterstitialFailed called", "State BurstlyAd -> InGame");
			}
		}

		[Fact]
		public void InterstitialThatNeverEntersFullScreenLetsTheRoundBeginAfterTwoSeconds()
		{
			ResetStandIns();
			using (TestGame game = NewPlayer("25"))
			{
				// The SDK's messages go astray: it takes the ad but the game never hears it enter full screen.
				BurstlyAds.setCallbackGameObjectName("Elsewhere");
				// At 1.5 s after choosing a difficulty the game still waits in the ad state. Play
				// begins within the next second even though no shown callback ever arrives.
				game.Run("tap Play", "wait 1", "tap Normal", "wait 1.5");
				Assert.Equal("BurstlyAd", CurrentScreen());
				game.Run("wait 1");
				Assert.Equal("InGame", CurrentScreen());
				Assert.DoesNotContain("OnBurstlyInterstitialShown called", game.Log.ToString());
				InOrder(game, "BurstlyAds: interstitial Pregame Interstitial full screen", "UnitySendMessage: no GameObject named Elsewhere",
					"State BurstlyAd -> InGame");
			}
		}

		[Fact]
		public void OptionsToggleSignsInAndOut()
		{
			ResetStandIns();
			using (TestGame game = NewPlayer("25"))
			{
				GooglePlayGameServicesBridge bridge = GooglePlayGameServicesBridge.instance();
				game.Run("tap OptionsButton", "wait 1");
				// A fresh device starts signed out, so the label reads Off.
				Assert.Equal("Off", TextOf("GooglePlayLabel"));
				game.Run("tap GooglePlay", "wait 1");
				Assert.True(bridge.isSignedIn());
				Assert.Equal("On", TextOf("GooglePlayLabel"));
				game.Run("tap GooglePlay", "wait 1");
				Assert.False(bridge.isSignedIn());
				Assert.Equal("Off", TextOf("GooglePlayLabel"));
				InOrder(game, "GooglePlayGameServices: signed in as Local Player", "GooglePlayGameServicesAndroidManager: OnSignInSucceeded",
					"GooglePlayGameServices: signed out");
			}
		}

		[Fact]
		public void SignInFailureTurnsTheToggleOff()
		{
			ResetStandIns();
			// Sign-in is made to fail before launch, so the Options tap meets the failure.
			GooglePlayGameServicesBridge.SignInUnavailable = true;
			using (TestGame game = NewPlayer("25"))
			{
				game.Run("tap OptionsButton", "wait 1", "tap GooglePlay", "wait 1");
				Assert.False(GooglePlayGameServicesBridge.instance().isSignedIn());
				// The toggle itself is turned back off, not only its label, and the failure leaves
				// an alert waiting.
				Assert.False(GameObject.Find("GooglePlay").GetComponent<UIToggle>().IsOn);
				Assert.Equal("Off", TextOf("GooglePlayLabel"));
				Assert.NotNull(AlertDialog.AlertDialog.Pending);
				// "Alert: " matches any alert text. Only its place after the failure callback is
				// checked.
				InOrder(game, "GooglePlayGameServices: sign-in failed", "GooglePlayGameServicesAndroidManager: OnSignInFailed", "Alert: ");
			}
		}

		/// <summary>Signed in from Options, then back at the main menu.</summary>
		static void SignIn(TestGame game)
		{
			// Back returns to the main menu, where the callers go on from.
			game.Run("tap OptionsButton", "wait 1", "tap GooglePlay", "wait 1", "tap Back", "wait 1");
			Assert.True(GooglePlayGameServicesBridge.instance().isSignedIn());
		}

		[Fact]
		public void PlayerWhoSignedInIsSignedInAutomaticallyAtTheNextLaunch()
		{
			ResetStandIns();
			string data;
			using (TestGame game = NewPlayer("25"))
			{
				SignIn(game);
				// The data path is kept so that the next TestGame reopens the same saved data, as
				// a relaunch on the same device would.
				data = game.DataPath;
			}
			using (TestGame game = new TestGame(data))
			{
				game.Run("wait 5");
				Assert.Equal("MainMenu", CurrentScreen());
				Assert.True(GooglePlayGameServicesBridge.instance().isSignedIn());
				// The returning player's sign-in must not be ignored, only restored.
				Assert.DoesNotContain("auto sign-in ignored", game.Log.ToString());
				InOrder(game, "GooglePlayGameServices: signed in as Local Player", "GooglePlayGameServicesAndroidManager: OnSignInSucceeded");
			}
			// Another device (data folder) holds no account: nothing signs in by itself there.
			using (TestGame game = NewPlayer("25"))
				InOrder(game, "GooglePlayGameServices: auto sign-in ignored", "GooglePlayGameServicesAndroidManager: OnAutoSignInIgnored");
		}

		[Fact]
		public void LevelGainedUnlocksItsAchievementOnTheBridge()
		{
			ResetStandIns();
			using (TestGame game = NewPlayer("25"))
			{
				SignIn(game);
				IntoRound(game, "Normal");
				// The first goals met in play as the game logic reports them; the third, a round played, as it ends.
				ProfileManager.Instance.FrenzyStart();
				// The frenzy start and two Milk scans go straight to the managers instead of being
				// played.
				ChallengeManager.Instance.OnFrenzyStart();
				Product milk = Prefab("Milk");
				ChallengeManager.Instance.OnProductScanned(milk);
				ChallengeManager.Instance.OnProductScanned(milk);
				// No product is forced to fall. Up to 30 seconds allow one to fall by itself, end
				// the round and complete the third goal.
				Until(game, () => ProfileManager.Instance.PlayerLevel == 1, 30f);
				// Looked up by its id in the bridge's table. The indexer throws if the achievement
				// was never touched.
				GooglePlayGameServicesBridge.Achievement a = GooglePlayGameServicesBridge.instance().Achievements["achievement_level_1"];
				Assert.Equal(GooglePlayGameServicesBridge.STATE_UNLOCKED, a.State);
				InOrder(game, "OOPS!", "GooglePlayGameServices: achievement achievement_level_1 unlocked",
					"GooglePlayGameServicesAndroidManager: OnAchievementUnlocked");
			}
		}

		/// <summary>Only bananas ride the belts (the spawner's own forcing); one is grabbed and its code typed.</summary>
		static void ScanABanana(TestGame game)
		{
			// The spawner's own forcing switch, set before the round starts, so the first spawned
			// product is a banana.
			ProductSpawner.Instance.ForceSpawnPrefab = ProductSpawner.Instance.ProductPrefabs.Find(go => go.name == "Banana");
			ProductSpawner.Instance.ForceSpawning = true;
			IntoRound(game, "Normal");
			Until(game, () => GameObject.Find("Banana(Clone)") != null, 15f);
			// The banana is dragged to 0 0 and the code is typed key by key. A correct entry
			// scores exactly 79, the only points in the round.
			game.Run("drag Banana(Clone) 0 0", "wait 1.2", "tap Code4", "tap Code0", "tap Code1", "wait 2");
			Assert.Equal(79, GameLogicManager.Instance.Score);
		}

		[Fact]
		public void HighScoreIsPostedToTheLeaderboard()
		{
			ResetStandIns();
			string data;
			using (TestGame game = NewPlayer("25"))
			{
				SignIn(game);
				ScanABanana(game);
				// The next product falls, and the round goes to the Sign screen, where the score
				// is posted.
				LetAProductFall(game);
				Assert.Equal("Sign", CurrentScreen());
				long best;
				// TryGetBest returns false when the leaderboard holds no score for this player.
				Assert.True(GooglePlayGameServicesBridge.instance().TryGetBest("Leaderboard_Normal", out best));
				Assert.Equal(79, best);
				// "(new best)" marks the first score posted on this device.
				InOrder(game, "State InGame -> Sign", "GooglePlayGameServices: score 79 submitted to Leaderboard_Normal (new best)",
					"GooglePlayGameServicesAndroidManager: OnSubmitScoreSucceeded");
				data = game.DataPath;
			}
			// The service keeps the player's best: after a restart the leaderboard still shows it.
			using (TestGame game = new TestGame(data))
			{
				game.Run("wait 4");
				// Dismisses the licence alert that this launch shows before the menu can be used.
				AnswerLicenceAlert(game);
				game.Run("tap ScoresButton", "wait 1", "tap Leaderboard");
				Assert.Contains("GooglePlayGameServices: leaderboard Leaderboard_Normal: Local Player 79", game.Log.ToString());
			}
		}

		[Fact]
		public void DebugOverlayPausesAndCapturesTheScreen()
		{
			// No reset of the recorders is needed, because no platform service is used here.
			using (TestGame game = AtMainMenu())
			{
				game.Run("key P");
				float paused = Time.time;
				game.Run("wait 1", "key C", "wait 0.5");
				// Time stayed where the pause left it, through a second's wait and a capture.
				Assert.Equal(paused, Time.time);
				Texture2D shot = new Texture2D(1, 1);
				// LoadImage returns true only for a readable image. The capture is numbered 1 in
				// the data folder, and its width matches the screen.
				Assert.True(shot.LoadImage(System.IO.File.ReadAllBytes(System.IO.Path.Combine(game.DataPath, "screen_1.png"))));
				Assert.Equal(Screen.width, shot.width);
				// The overlay's own P button starts time again.
				game.Run("key G");
				Rect p = EngineHost.GuiButtons.First(b => b.Key == "P").Value;
				// GuiButtons rects run y down, so the tap flips y against Screen.height. Invariant
				// formatting keeps a decimal point in the tap command under any culture.
				game.Run(FormattableString.Invariant($"tap {p.center.x} {Screen.height - p.center.y}"), "wait 1");
				Assert.True(Time.time > paused);
			}
		}

		[Fact]
		public void SupportEmailLinkCarriesTheWholeSubjectAndBody()
		{
			// Application.OpenURL reports to the console, so output is captured. It is restored in
			// finally, even if composing throws.
			TextWriter previous = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				// A fresh engine with no game, so only the email component runs.
				EngineHost.Reset();
				new GameObject("Email").AddComponent<EmailManager>().ComposeEmail("help@checkout-game.example", "\"Checkout\" Support", "Fish & chips<br/>");
			}
			finally
			{
				Console.SetOut(previous);
			}
			// The quotes, spaces, ampersand, angle brackets and slash are all percent-encoded,
			// with spaces written as %20 and not +.
			Assert.Contains("Application.OpenURL: mailto:help@checkout-game.example?subject=%22Checkout%22%20Support&body=Fish%20%26%20chips%3Cbr%2F%3E", log.ToString());
		}

		[Fact]
		public void RoundAnalyticsAreKeptInOrder()
		{
			ResetStandIns();
			using (TestGame game = NewPlayer("25"))
			{
				IntoRound(game, "Normal");
				EndRound(game);
				List<string> seen = new List<string>();
				foreach (ELVOFENAnalytics.AnalyticsEvent e in ELVOFENAnalytics.Events)
				{
					// Every event must carry the device id as player_id.
					Assert.Equal(RensaVel.CoreUnitySystems.EnvironmentManager.UDID, e.Data["player_id"]);
					// Events with a context are keyed by context and type, or by location when
					// there is no type. Events without one are keyed by their context and action
					// fields. A missing location or action makes the indexer throw.
					seen.Add(e.Context != null ? e.Context + ":" + (e.Data.GetValueOrDefault("type") ?? e.Data["location"]) : e.Data["context"] + ":" + e.Data["action"]);
				}
				// An exact list, so any extra or reordered event fails the test.
				Assert.Equal(new[] { "social:age_gate", "ad_action:impression", "arcade:game_start", "goals:complete_goal", "arcade:fail", "timing:arcade" }, seen);
				InOrder(game, "LogGameAction context=social action=age_gate level=25", "LogAnalyticsEventWithContext [ad_action] creative=Main_Button",
					"LogGameAction context=arcade action=game_start", "LogGameAction context=goals action=complete_goal type=T1_ROUNDS",
					"LogGameAction context=arcade action=fail", "LogAnalyticsEventWithContext [timing] location=arcade elapsed_time=");
			}
		}
	}
}
