/*
 * Drives the menu screens end to end by feeding TestGame text commands such as tap, wait, key,
 * drag and alert. After each step it checks the current screen, shown texts, GameObjects found in
 * the scene, PlayerPrefs and the game's log. The helpers CurrentScreen, TextOf, AtMainMenu, Until,
 * LetAProductFall and ScanHeld are imported statically from Play. Each test owns a TestGame
 * disposed at the end of its using block. Tests that check what survives a restart pass the first
 * game's DataPath into a second TestGame.
 */
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
	/// <summary>The menu screens played through typed commands: age gate, main menu, difficulty select,
	/// options, about, how to play, scores, catalogue, the interstitial promo and the challenges overlay.</summary>
	public class MenuTests
	{
		/// <summary>
		/// Records the log's length before Session.Look and returns only the text appended after
		/// it, so lines from earlier steps or earlier Looks never reach the assertions that match
		/// "button Name" and "text Name: value" lines.
		/// </summary>
		static string Look(TestGame game)
		{
			int start = game.Log.ToString().Length;
			game.Session.Look();
			return game.Log.ToString().Substring(start);
		}

		// ---------------------------------------------------------------- age gate

		[Fact]
		public void GoodAgeIsStoredAndLeadsToTheMainMenu()
		{
			using (TestGame game = new TestGame())
			{
				game.Run("wait 1");
				Assert.Equal("AgeGate", CurrentScreen());
				// KeyBack removes the last digit, so 2, 7, 9 then KeyBack leaves 27 for Enter to
				// submit, which is what the PlayerAge check below expects.
				game.Run("tap Key2", "tap Key7", "tap Key9", "tap KeyBack", "tap Enter");
				Assert.Equal("MainMenu", CurrentScreen());
				Assert.Equal(27, PlayerPrefs.GetInt("PlayerAge"));
				Assert.Equal(1, PlayerPrefs.GetInt("ShownAgeGate"));
			}
		}

		[Fact]
		public void AgeAbove130FlashesErrAndIsNotStored()
		{
			using (TestGame game = new TestGame())
			{
				// Four taps of 9 show only 999, so the display keeps at most three digits.
				game.Run("wait 1", "tap Key9", "tap Key9", "tap Key9", "tap Key9");
				Assert.Equal("999", TextOf("AgeDisplay"));
				game.Run("tap Enter");
				// Enter on this age shows ERR; after one second the display is empty again, the
				// gate stays open and no PlayerAge key exists.
				Assert.Equal("ERR", TextOf("AgeDisplay"));
				game.Run("wait 1");
				Assert.Equal(string.Empty, TextOf("AgeDisplay"));
				Assert.Equal("AgeGate", CurrentScreen());
				Assert.False(PlayerPrefs.HasKey("PlayerAge"));
			}
		}

		[Fact]
		public void SecondStartSkipsTheAgeGate()
		{
			string data;
			using (TestGame first = new TestGame())
			{
				data = first.DataPath;
				// The first game passes the gate with 40, which is stored under its DataPath.
				first.Run("wait 1", "tap Key4", "tap Key0", "tap Enter");
			}
			// Opening a second game on the same data path acts as a restart with the stored prefs,
			// so it must go straight to the main menu.
			using (TestGame second = new TestGame(data))
			{
				second.Run("wait 1");
				Assert.Equal("MainMenu", CurrentScreen());
				// The gate's music is set only when the gate is shown.
				Assert.DoesNotContain("SetSwitch Music/Switch AgeGate", second.Log.ToString());
			}
		}

		/// <summary>Under 13 the banner is targeted gate=0, Google Play is neither signed in nor offered, and
		/// the Scores screen hides its leaderboard button; from 13 all of it is there.</summary>
		[Theory]
		[InlineData(12, "gate=0")]
		[InlineData(13, "gate=1")]
		public void AgeRuleAt13(int age, string gate)
		{
			// The two cases sit on either side of the limit: 12 is the last age treated as under
			// 13, and 13 is the first age with everything shown. The banner targeting and the auto
			// sign-in lines are written while reaching the menu, so they are read from the log
			// before any tap.
			using (TestGame game = AtMainMenu(age))
			{
				string log = game.Log.ToString();
				Assert.Contains("banner Xpromo Tile shown (targeting " + gate + ")", log);
				Assert.Equal(age >= 13, log.Contains("GooglePlayGameServices: auto sign-in"));
				game.Run("tap OptionsButton");
				// GameObject.Find returns only active objects, so a non-null result means the
				// button is shown in Options.
				Assert.Equal(age >= 13, GameObject.Find("GooglePlay") != null);
				Assert.Equal(age >= 13, Look(game).Contains("text GooglePlayCaption: Google Play"));
				// Back returns to the main menu first, so the leaderboard check runs on the Scores
				// screen itself.
				game.Run("tap Back", "tap ScoresButton");
				Assert.Equal(age >= 13, GameObject.Find("Leaderboard") != null);
			}
		}

		// ---------------------------------------------------------------- main menu

		[Fact]
		public void IntroRevealOpensTheDoorsAndShowsTheMenu()
		{
			using (TestGame game = AtMainMenu())
			{
				string look = Look(game);
				// Each name is matched together with its trailing newline, so "button Play" cannot
				// be satisfied by a longer button name that begins the same way.
				foreach (string button in new[] { "Play", "OptionsButton", "ScoresButton", "CatalogButton", "Challenges", "ReferralStore" })
					Assert.Contains("button " + button + "\n", look);
				Assert.Contains("text GameTitle: Supermarket Checkout", look);
				// Once the reveal has run, the intro doors are gone and the door sound is in the
				// log.
				Assert.Null(GameObject.Find("IntroDoors"));
				Assert.Contains("SFX/DoorOpen", game.Log.ToString());
			}
		}

		[Fact]
		public void BackOnTheMainMenuAsksWhetherToQuit()
		{
			using (TestGame game = AtMainMenu())
			{
				// Escape acts as back and leaves a pending quit alert. Cancel must neither quit
				// nor leave the menu; a second Escape followed by ok sets
				// EngineHost.QuitRequested.
				game.Run("key Escape");
				Assert.Equal("Quit the game?", AlertDialog.AlertDialog.Pending);
				game.Run("alert cancel");
				Assert.False(EngineHost.QuitRequested);
				Assert.Equal("MainMenu", CurrentScreen());
				game.Run("key Escape", "alert ok");
				Assert.True(EngineHost.QuitRequested);
			}
		}

		[Fact]
		public void ReferralStoreButtonOpensTheStore()
		{
			using (TestGame game = AtMainMenu())
			{
				// The store opens over the menu: the log shows Show (1) while the current screen
				// stays MainMenu.
				game.Run("tap ReferralStore");
				Assert.Contains("ReferralStoreManager: Show (1)", game.Log.ToString());
				Assert.Equal("MainMenu", CurrentScreen());
			}
		}

		[Fact]
		public void ChallengesOverlayShowsTheGoalsUntilDismissed()
		{
			using (TestGame game = AtMainMenu())
			{
				// While the overlay is up, Look lists no Play button. After GoalsOK and a wait,
				// the panel is gone and Play can be found again.
				game.Run("tap Challenges", "wait 1");
				string look = Look(game);
				Assert.Contains("text Goal1Text: Play 1 rounds", look);
				Assert.DoesNotContain("button Play\n", look);
				game.Run("tap GoalsOK", "wait 1");
				Assert.Null(GameObject.Find("GoalsPanel"));
				Assert.NotNull(GameObject.Find("Play"));
			}
		}

		// ---------------------------------------------------------------- difficulty select

		[Fact]
		public void DifficultyIsStoredAndTheRoundStarts()
		{
			using (TestGame game = AtMainMenu())
			{
				game.Run("tap Play");
				Assert.Equal("DifficultySelect", CurrentScreen());
				// Easy plus a three-second wait reaches InGame. The choice is kept in
				// GameLogicManager and as the string EASY in PlayerPrefs, and every ConveyorBelt
				// found must run at the easy speed.
				game.Run("tap Easy", "wait 3");
				Assert.Contains("State DifficultySelect -> InGame", game.Log.ToString());
				Assert.Equal(GameLogicManager.Difficulty.Easy, GameLogicManager.Instance.DifficultySetting);
				Assert.Equal("EASY", PlayerPrefs.GetString("Difficulty"));
				foreach (ConveyorBelt belt in UnityEngine.Object.FindObjectsOfType(typeof(ConveyorBelt)))
					Assert.Equal(GameLogicManager.Instance.ConveyorSpeed_Easy, belt.Speed);
			}
		}

		// ---------------------------------------------------------------- options, about, how to play

		[Fact]
		public void SoundAndMusicTogglesSurviveARestart()
		{
			string data;
			using (TestGame game = AtMainMenu())
			{
				data = game.DataPath;
				game.Run("tap OptionsButton");
				Assert.Equal("On", TextOf("SoundLabel"));
				// Both toggles start On, and one tap of each turns it Off.
				game.Run("tap Sound", "tap Music");
				Assert.Equal("Off", TextOf("SoundLabel"));
				Assert.Equal("Off", TextOf("MusicLabel"));
			}
			// A new game on the saved data path restarts the game. Both the manager flags and the
			// labels must still read Off.
			using (TestGame game = new TestGame(data))
			{
				game.Run("wait 4", "tap OptionsButton");
				Assert.False(GameLogicManager.Instance.SFX_Enabled);
				Assert.False(GameLogicManager.Instance.MUSIC_Enabled);
				Assert.Equal("Off", TextOf("SoundLabel"));
				Assert.Equal("Off", TextOf("MusicLabel"));
			}
		}

		[Fact]
		public void HowToPlayFromOptionsReturnsToOptions()
		{
			using (TestGame game = AtMainMenu())
			{
				// How to play opened from Options goes back to Options on Back, and a second Back
				// reaches the main menu, so the screen returns to whichever screen opened it.
				game.Run("tap OptionsButton", "tap HowToPlayButton");
				Assert.Contains("text HowToPlayGrab: Grab a product from the belt.", Look(game));
				game.Run("tap Back");
				Assert.Equal("Options", CurrentScreen());
				game.Run("tap Back");
				Assert.Equal("MainMenu", CurrentScreen());
			}
		}

		[Fact]
		public void HowToPlayFromPauseReturnsToPause()
		{
			using (TestGame game = AtMainMenu())
			{
				// Eight seconds into an easy round, Escape pauses it. How to play opened from the
				// pause must return to Pause on Escape.
				game.Run("tap Play", "tap Easy", "wait 8", "key Escape", "wait 1");
				Assert.Equal("Pause", CurrentScreen());
				game.Run("tap HowToPlayButton");
				Assert.Equal("HowToPlay", CurrentScreen());
				game.Run("key Escape");
				Assert.Equal("Pause", CurrentScreen());
			}
		}

		// ---------------------------------------------------------------- scores

		[Fact]
		public void ScoresFromTheMenuScrollThroughTenPlacesAndReturnToTheMenu()
		{
			using (TestGame game = AtMainMenu())
			{
				// Scores open through a difficulty choice, Hard here. The first view lists place 8
				// but not place 10 and shows a scroll arrow. Dragging the list by 300 and waiting
				// half a second brings place 10 into view and removes the arrow.
				game.Run("tap ScoresButton", "tap Hard");
				Assert.Equal("Scores", CurrentScreen());
				string look = Look(game);
				Assert.Contains("text Place: 8.", look);
				Assert.DoesNotContain("text Place: 10.", look);
				Assert.NotNull(GameObject.Find("ScrollArrow"));
				game.Run("drag ScoresList 0 300", "wait 0.5");
				Assert.Contains("text Place: 10.", Look(game));
				Assert.Null(GameObject.Find("ScrollArrow"));
				game.Run("tap Back");
				Assert.Equal("MainMenu", CurrentScreen());
			}
		}

		[Fact]
		public void ScoresFromTheResultsReturnToTheResults()
		{
			using (TestGame game = AtMainMenu())
			{
				// A Normal round is played until a product falls, which must reach Results within
				// ten seconds. Scores opened from Results must go back there, as the logged state
				// change shows.
				game.Run("tap Play", "tap Normal", "wait 8");
				LetAProductFall(game);
				Until(game, () => CurrentScreen() == "Results", 10f);
				game.Run("tap ScoresButton");
				Assert.Equal("Scores", CurrentScreen());
				game.Run("tap Back");
				Assert.Contains("State Scores -> Results", game.Log.ToString());
			}
		}

		// ---------------------------------------------------------------- catalogue

		[Fact]
		public void CatalogueTabsNextAndPreviousTurnThePages()
		{
			using (TestGame game = AtMainMenu())
			{
				// The catalogue opens on Dairy. When opened from the menu it shows Home and no
				// Back button. Previous from Dairy shows General, which holds two products, so
				// slot 2 is empty. Next returns to Dairy, and the Produce tab jumps straight to
				// its page.
				game.Run("tap CatalogButton", "wait 0.5");
				Assert.Equal("Dairy", TextOf("CatalogTitle"));
				Assert.Equal("Milk", ShownProduct(0));
				Assert.NotNull(GameObject.Find("Home"));
				Assert.Null(GameObject.Find("Back"));
				game.Run("tap Previous", "wait 0.5");
				Assert.Equal("General", TextOf("CatalogTitle"));
				Assert.Equal("GlowSword", ShownProduct(0));
				Assert.Equal("Snowman", ShownProduct(1));
				Assert.Null(ShownProduct(2));
				game.Run("tap Next", "wait 0.5");
				Assert.Equal("Dairy", TextOf("CatalogTitle"));
				game.Run("tap TabProduce", "wait 2");
				Assert.Equal("Produce", TextOf("CatalogTitle"));
				Assert.Equal("Banana", ShownProduct(0));
				game.Run("tap Home");
				Assert.Equal("MainMenu", CurrentScreen());
			}
		}

		/// <summary>The product the catalogue slot's view shows (its copy keeps the prefab's name), or null.</summary>
		static string ShownProduct(int slot)
		{
			// The slot number is the suffix of the CatalogView object's name.
			GameObject view = GameObject.Find("CatalogView" + slot);
			GameObject product = view.GetComponent<ProductView>().Product;
			// Removing "(Clone)" lets the tests compare against prefab names. A view with no
			// product gives null, as slot 2 on General does.
			return product == null ? null : product.name.Replace("(Clone)", string.Empty);
		}

		// ---------------------------------------------------------------- interstitial

		/// <summary>Plays from the menu into an easy round (nothing reaches the floor in its first seconds), then
		/// pauses and leaves it for the menu; a promo shown on the way in is skipped.</summary>
		static void PlayAndLeave(TestGame game, bool skipPromo = false)
		{
			// The half-second wait lets a due interstitial appear, and Back then skips it. The
			// remaining 7.5 seconds stay within the quiet opening of the round; then Escape pauses
			// it and Menu returns to the main menu. Each call therefore adds one more entry
			// through difficulty select.
			game.Run("tap Play", "tap Easy", "wait 0.5");
			if (skipPromo)
				game.Run("tap Back");
			game.Run("wait 7.5", "key Escape", "wait 1", "tap Menu", "wait 1");
		}

		/// <summary>The first round starts at once; later ones pass the interstitial, shown on every second
		/// entry (the entries between lead straight into the round), the sword's scan promo first. Shown, its
		/// product is spun until the scan line reads its barcode, which dismisses it into the round and opens
		/// the promoted game's page.</summary>
		[Fact]
		public void InterstitialShowsOnEverySecondLaterRoundAndIsDismissedByAScan()
		{
			using (TestGame game = AtMainMenu())
			{
				PlayAndLeave(game);
				PlayAndLeave(game);
				string log = game.Log.ToString();
				// Across the two cycles, each logged transition must appear exactly once: one
				// entry went straight into the round, and one passed through the interstitial into
				// it.
				Assert.Equal(1, Count(log, "State DifficultySelect -> InGame"));
				Assert.Equal(1, Count(log, "State DifficultySelect -> Interstitial"));
				Assert.Equal(1, Count(log, "State Interstitial -> InGame"));
				// The entry right after these two cycles must show the interstitial with the
				// sword's promo.
				game.Run("tap Play", "tap Easy", "wait 0.5");
				Assert.Equal("Interstitial", CurrentScreen());
				Assert.Equal("Play the space battle game now!", TextOf("PromoCallToAction"));
				Assert.Contains("product PromoSword\n", Look(game));
				// The sword's Saber button lights its blade, and puts it out.
				game.Run("tap Saber", "wait 0.5");
				Assert.Contains("light SaberLight on", Look(game));
				// Lit means a blade scale of one; put out means zero, and Look then lists no
				// SaberLight line at all.
				Assert.Equal(Vector3.one, GameObject.Find("SaberBlade").transform.localScale);
				game.Run("tap Saber", "wait 0.5");
				Assert.DoesNotContain("light SaberLight", Look(game));
				Assert.Equal(Vector3.zero, GameObject.Find("SaberBlade").transform.localScale);
				// Three quick presses (on, off, on) leave it lit.
				game.Run("tap Saber", "tap Saber", "tap Saber", "wait 0.5");
				Assert.Contains("light SaberLight on", Look(game));
				// After the scan, the log is searched only from the last DifficultySelect ->
				// Interstitial line onward, so an Interstitial -> InGame line from an earlier
				// cycle cannot satisfy the check.
				ScanHeld(game, GameObject.Find("PromoSpinner").GetComponent<UIProductSpinner>());
				log = game.Log.ToString();
				Assert.Contains("SFX/Beep/Success", log);
				Assert.Contains("State Interstitial -> InGame", log.Substring(log.LastIndexOf("State DifficultySelect -> Interstitial")));
				Assert.Contains("Application.OpenURL: http://www.", log);
			}
		}

		[Fact]
		public void InterstitialSkipLeadsIntoTheRound()
		{
			using (TestGame game = AtMainMenu())
			{
				PlayAndLeave(game);
				PlayAndLeave(game);
				game.Run("tap Play", "tap Easy", "wait 0.5");
				Assert.Equal("Interstitial", CurrentScreen());
				// Skipping with Back still enters the round, but no URL is opened and the promo
				// spinner is gone.
				game.Run("tap Back");
				string log = game.Log.ToString();
				Assert.Contains("State Interstitial -> InGame", log.Substring(log.LastIndexOf("State DifficultySelect -> Interstitial")));
				Assert.DoesNotContain("Application.OpenURL", log);
				Assert.Null(GameObject.Find("PromoSpinner"));
			}
		}

		/// <summary>The promo shown after the sword's is the hidden-object find: a wrong product tapped does
		/// nothing; the one the prompt asks for shows the results with it spinning, and Play Now dismisses
		/// into the round and opens the maker's page.</summary>
		[Fact]
		public void InterstitialHiddenObjectFoundShowsItThenPlayNowDismisses()
		{
			using (TestGame game = AtMainMenu())
			{
				PlayAndLeave(game);
				PlayAndLeave(game);
				// The third call skips the sword's promo with Back, so the entry after the fourth
				// call brings the next promo, the hidden-object find. The two-second wait lets it
				// load.
				PlayAndLeave(game, true);
				PlayAndLeave(game);
				game.Run("tap Play", "tap Easy", "wait 2");
				Assert.Equal("Interstitial", CurrentScreen());
				string prompt = TextOf("FindPrompt");
				string target = null, other = null;
				// The target is the HiddenTarget whose localized name, looked up with its name in
				// braces, completes the prompt. Any other target is kept as the wrong one; with
				// several wrong targets, the last one seen is kept.
				foreach (HiddenTarget t in Object.FindObjectsOfType(typeof(HiddenTarget)))
				{
					if (prompt == "Find the " + RensaVel.Localization.LocUtil.Localize("{" + t.name + "}") + "!")
						target = t.name;
					else
						other = t.name;
				}
				// A wrong tap shows no FoundText. The right tap shows the found text with its
				// clone spinning and removes the hidden scene.
				game.Run("tap " + other);
				Assert.Null(GameObject.Find("FoundText"));
				game.Run("tap " + target, "wait 1");
				string look = Look(game);
				Assert.Contains("text FoundText: You found it!", look);
				Assert.Contains("product " + target + "(Clone) (shown spinning)", look);
				Assert.Null(GameObject.Find("HiddenPromoScene"));
				// Play Now enters the round, opens a URL and removes the interstitial menu.
				game.Run("tap PlayNow");
				string log = game.Log.ToString();
				Assert.Contains("State Interstitial -> InGame", log.Substring(log.LastIndexOf("State DifficultySelect -> Interstitial")));
				Assert.Contains("Application.OpenURL: http://www.", log);
				Assert.Null(GameObject.Find("InterstitialMenu"));
			}
		}

		/// <summary>
		/// Counts occurrences of part in text, overlapping ones included, because each search
		/// restarts one character after the previous match; "aaa" holds "aa" twice. The result is 0
		/// when part is absent.
		/// </summary>
		static int Count(string text, string part)
		{
			int n = 0;
			for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1))
				n++;
			return n;
		}
	}
}
