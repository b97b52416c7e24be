using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
	/// <summary>
	/// The round in the scene host/ builds: count-in, tutorial, grab, spin and scan, a product reaching the
	/// ground, pause, belt speed by difficulty; and the rules the round rests on (frenzy meter, goals, level).
	/// </summary>
	public class RoundTests
	{
		/// <summary>A new player through the age gate and the menus to a round at that difficulty; returns once
		/// the count-in is over.</summary>
		static TestGame StartRound(string difficulty = "Normal")
		{
			TestGame game = NewPlayer("25");
			IntoRound(game, difficulty);
			return game;
		}

		[Fact]
		public void ScanAddsPriceAndReceiptItem()
		{
			using (TestGame game = StartRound())
			{
				Assert.Contains("Fabric: PlaySound VO/Ready", game.Log.ToString());
				Assert.Contains("Fabric: PlaySound VO/Scan", game.Log.ToString());
				Assert.Equal(RensaVel.Localization.LocUtil.Localize("{TUTORIAL_GRAB}"), TextOf("TutorialText"));
				Product p = Grab(game);
				// A product with a barcode, spun by drags until it is read.
				Assert.Equal(Product.Category.Scannable, p.ProductCategory);
				ScanHeld(game);
				game.Run("wait 2");

				Assert.Contains("Fabric: PlaySound SFX/Beep/Success", game.Log.ToString());
				Assert.Single(GameLogicManager.Instance.ReceiptItems);
				Assert.Equal(1, ProfileManager.Instance.ProductsScanned);
				Assert.Equal(p.PriceInCents, GameLogicManager.Instance.ReceiptItems[0].PriceInCents);
				Assert.Equal(string.Format("${0}.{1:00}", p.PriceInCents / 100, p.PriceInCents % 100), TextOf("Score"));
				// The tutorial is over and play goes on.
				Assert.Equal(1, PlayerPrefs.GetInt(GameLogicManager.PREF_HAS_SHOWN_TUTORIAL));
				Assert.Null(GameObject.Find("TutorialText"));
				Assert.True(ProductSpawner.Instance.enabled);
			}
		}

		[Fact]
		public void ProductReachingTheGroundEndsTheRound()
		{
			using (TestGame game = StartRound())
			{
				game.Run("wait 8");
				Assert.Contains("OOPS!", game.Log.ToString());
				// The first goal, a round played, is met as the round ends: its toast shows with the check.
				Assert.Equal("Play 1 rounds", TextOf("GoalToastText"));
				Assert.NotNull(GameObject.Find("GoalToastCheck"));
				Assert.Equal(1, ProfileManager.Instance.RoundsPlayed);
				// The goals panel waits for the player before the round ends.
				game.Run("wait 5");
				Assert.Equal("InGame", CurrentScreen());
				game.Run("tap GoalsOK", "wait 1");
				Assert.Contains("State InGame -> Sign", game.Log.ToString());
				Assert.Equal(0, ProfileManager.Instance.PlayerLevel);
			}
		}

		[Fact]
		public void PauseResumeAndLeave()
		{
			using (TestGame game = StartRound())
			{
				Transform product = GameObject.Find(ProductOnBelt()).transform;
				game.Run("tap PauseButton", "wait 0.5");
				Assert.Equal("Pause", CurrentScreen());
				Vector3 at = product.position;
				game.Run("wait 1");
				Assert.Equal(at, product.position);
				Assert.Equal("Sound on", TextOf("SoundLabel"));

				game.Run("tap Resume", "wait 0.5");
				Assert.Equal("InGame", CurrentScreen());
				Assert.True(product.position.z < at.z - 0.5f);

				game.Run("tap PauseButton", "wait 0.5", "tap Menu", "wait 1");
				Assert.Equal("MainMenu", CurrentScreen());
				Assert.Null(GameObject.Find("Score"));
			}
		}

		[Fact]
		public void LeavingARoundLogsItsItemsAndScore()
		{
			using (TestGame game = StartRound())
			{
				Product p = Grab(game);
				ScanHeld(game);
				game.Run("tap PauseButton", "wait 0.5", "tap Menu", "wait 1");
				Assert.Contains("action=quit message=1, " + p.PriceInCents + ", ", game.Log.ToString());
			}
		}

		[Fact]
		public void GoingToTheBackgroundPausesTheRound()
		{
			using (TestGame game = StartRound())
			{
				// No frames run in the background; the pause is taken once the app is back.
				game.Run("background", "wait 1");
				Assert.Equal("InGame", CurrentScreen());
				game.Run("foreground", "wait 0.5");
				Assert.Equal("Pause", CurrentScreen());
			}
		}

		[Fact]
		public void HeadphonesOutPausesTheRoundAndTurnsMusicOff()
		{
			using (TestGame game = StartRound())
			{
				Assert.True(GameLogicManager.Instance.MUSIC_Enabled);
				game.Run("headphones out", "wait 0.5");
				Assert.Equal("Pause", CurrentScreen());
				Assert.False(GameLogicManager.Instance.MUSIC_Enabled);
			}
		}

		[Fact]
		public void TwistTurnsTheHeldProductAboutTheViewAxis()
		{
			using (TestGame game = StartRound())
			{
				Product p = Grab(game);
				Quaternion before = Quaternion.Inverse(Camera.main.transform.rotation) * p.Barcode.transform.rotation;
				game.Run("twist Spinner 20");
				Quaternion after = Quaternion.Inverse(Camera.main.transform.rotation) * p.Barcode.transform.rotation;
				// Its facing (how far it is turned from the screen) stays; its tilt in the screen's plane changes.
				Assert.Equal((before * Vector3.forward).z, (after * Vector3.forward).z, 2);
				Assert.True(Vector3.Angle(before * Vector3.right, after * Vector3.right) > 10f);
			}
		}

		[Fact]
		public void ProductLandingOnTheBeltPostsItsImpactSound()
		{
			using (TestGame game = StartRound())
			{
				string name = ProductOnBelt();
				string impact = "SFX/Impact/" + GameObject.Find(name).GetComponent<ImpactSound>().ImpactMaterial;
				Assert.Contains("Fabric: SetVolume " + impact + " ", game.Log.ToString());
				Assert.Contains("Fabric: PlaySound " + impact + " on " + name, game.Log.ToString());
			}
		}

		[Fact]
		public void PerformanceMonitorKeepsBlurAndDiscoAtThePhonesRate()
		{
			using (TestGame game = AtMainMenu())
			{
				Assert.Equal(1, QualitySettings.GetQualityLevel());
				Assert.True(GameLogicManager.Instance.UseBlur);
				Assert.True(GameLogicManager.Instance.UseDisco);
			}
		}

		[Fact]
		public void BeltsRunAtTheDifficultysSpeed()
		{
			using (TestGame game = StartRound("Hard"))
			{
				Assert.Equal("HARD", PlayerPrefs.GetString("Difficulty"));
				foreach (ConveyorBelt belt in GameLogicManager.Instance.Conveyors)
					Assert.Equal(GameLogicManager.Instance.ConveyorSpeed_Hard, belt.Speed);
				Transform product = GameObject.Find(ProductOnBelt()).transform;
				float z = product.position.z;
				game.Run("wait 1");
				Assert.Equal(GameLogicManager.Instance.ConveyorSpeed_Hard, z - product.position.z, 1);
			}
		}

		[Fact]
		public void FrenzyMeterFillsDrainsAndRunsTheFrenzy()
		{
			using (TestGame game = StartRound("Easy"))
			{
				// The tutorial's product is held, so none reaches the ground while the meter is watched.
				game.Run("drag " + ProductOnBelt() + " 0 0");
				GameLogicManager logic = GameLogicManager.Instance;
				LightMeter meter = GameObject.Find("FrenzyMeterLeft").GetComponent<LightMeter>();
				Product milk = Prefab("Milk");
				logic.OnBeep(milk);
				game.Run("wait 2");
				// Each scan adds its share; outside frenzy the meter drains by the drain speed per second.
				Assert.Equal(logic.ComboGainPerScan - 2f * logic.ComboDrainSpeed, meter.Value, 3);
				logic.OnBeep(milk);
				logic.OnBeep(milk);
				Assert.Null(GameObject.Find("FrenzyBanner"));
				logic.OnBeep(milk);
				// Full: frenzy, the belts speed up to 2.6 times and products come 2.4 times as often.
				Assert.NotNull(GameObject.Find("FrenzyBanner"));
				Assert.Equal(1, ProfileManager.Instance.FrenzyCount);
				game.Run("wait 2");
				Assert.Equal(logic.ConveyorSpeed_Easy * 2.6f, logic.Conveyors[0].Speed, 3);
				Assert.Equal(2.4f, ProductSpawner.Instance.SpawnSpeedFactor);
				logic.OnBeep(milk);
				Assert.True(GameObject.Find("Sparkle2").GetComponent<ParticleSystem>().isPlaying);
				// The frenzy drains over its duration, then all goes back.
				game.Run("wait 3.5");
				Assert.Null(GameObject.Find("FrenzyBanner"));
				Assert.Equal(0f, meter.Value);
				Assert.Equal(logic.ConveyorSpeed_Easy, logic.Conveyors[0].Speed);
				Assert.Equal(1f, ProductSpawner.Instance.SpawnSpeedFactor);
			}
		}

		/// <summary>Sets the player's level and lets the goals be picked again, as the main menu does.</summary>
		static void AtLevel(int level)
		{
			ProfileManager.Instance.SetPlayerLevel(level);
			ChallengeManager.Instance.ResetChallenges();
		}

		static Challenge Goal(int slot)
		{
			return ChallengeManager.Instance.GetActiveChallenge(slot);
		}

		/// <summary>A frenzy as the game logic reports it: to the profile, then to the goals.</summary>
		static void Frenzy()
		{
			ProfileManager.Instance.FrenzyStart();
			ChallengeManager.Instance.OnFrenzyStart();
		}

		[Fact]
		public void FrenzyGoalsCountByTheirScope()
		{
			using (TestGame game = new TestGame())
			{
				game.Run("wait 1");
				// One round: reach frenzy once in a round; a new round starts the count again.
				Assert.Equal("T1_FRENZY", Goal(1).ID);
				Frenzy();
				Assert.True(Goal(1).Completed);
				ChallengeManager.Instance.OnGameReset();
				Assert.False(Goal(1).Completed);

				// Lifetime: three frenzies in all, counted by the profile (one so far).
				AtLevel(1);
				Assert.Equal("T2_FRENZY", Goal(1).ID);
				Assert.Equal("2 more frenzies to go", Goal(1).LocalisedProgress);
				Frenzy();
				Assert.False(Goal(1).Completed);
				Frenzy();
				Assert.True(Goal(1).Completed);

				// Since activated: two more than when it was first picked, the target kept across restarts.
				AtLevel(2);
				Assert.Equal("T3_FRENZY", Goal(1).ID);
				Assert.Equal(5, PlayerPrefs.GetInt(Goal(1).PrefSaveKey));
				Frenzy();
				Assert.False(Goal(1).Completed);
				Frenzy();
				Assert.True(Goal(1).Completed);
			}
		}

		[Fact]
		public void RoundsPlayedGoalsCountByTheirScope()
		{
			using (TestGame game = new TestGame())
			{
				game.Run("wait 1");
				ProfileManager profile = ProfileManager.Instance;
				// Lifetime: one round in all.
				Assert.Equal("Play 1 rounds", Goal(0).LocalisedDescription);
				profile.RoundFinished(100);
				ChallengeManager.Instance.OnRoundEnded(100);
				Assert.True(Goal(0).Completed);

				// Since activated: three more rounds than the one already played.
				AtLevel(1);
				Assert.Equal("Play 3 rounds", Goal(0).LocalisedDescription);
				for (int round = 2; round <= 4; round++)
				{
					Assert.False(Goal(0).Completed);
					Assert.Equal((5 - round) + " more rounds to go", Goal(0).LocalisedProgress);
					profile.RoundFinished(100);
					ChallengeManager.Instance.OnRoundEnded(100);
				}
				Assert.True(Goal(0).Completed);
			}
		}

		[Fact]
		public void ProductCountGoalCountsItsProductInOneRound()
		{
			using (TestGame game = new TestGame())
			{
				game.Run("wait 1");
				ChallengeManager goals = ChallengeManager.Instance;
				Assert.Equal("Scan Milk 2 times in one round", Goal(2).LocalisedDescription);
				goals.OnProductScanned(Prefab("Bread"));
				goals.OnProductScanned(Prefab("Milk"));
				game.Run("wait 0.5");
				Assert.Equal("Scan Milk 2 times: 1 to go", TextOf("GoalToastText"));
				Assert.Null(GameObject.Find("GoalToastCheck"));
				goals.OnGameReset();
				goals.OnProductScanned(Prefab("Milk"));
				Assert.False(Goal(2).Completed);
				goals.OnProductScanned(Prefab("Milk"));
				Assert.True(Goal(2).Completed);
				game.Run("wait 0.5");
				Assert.Equal("Scan Milk 2 times in one round", TextOf("GoalToastText"));
				Assert.NotNull(GameObject.Find("GoalToastCheck"));
			}
		}

		[Fact]
		public void RecipeGoalWantsItsProductsInARow()
		{
			using (TestGame game = new TestGame())
			{
				game.Run("wait 1");
				AtLevel(1);
				ChallengeManager goals = ChallengeManager.Instance;
				Assert.Equal("Scan in a row: Milk, Bread", Goal(2).LocalisedDescription);
				foreach (string name in new[] { "Bread", "Milk", "Chips", "Bread", "Milk", "Milk" })
					goals.OnProductScanned(Prefab(name));
				Assert.False(Goal(2).Completed);
				goals.OnProductScanned(Prefab("Bread"));
				Assert.True(Goal(2).Completed);
			}
		}

		[Fact]
		public void CompletingTheGoalsRaisesTheLevel()
		{
			using (TestGame game = StartRound())
			{
				// Two of the three first goals met in play; the third, a round played, as it ends.
				Frenzy();
				ChallengeManager.Instance.OnProductScanned(Prefab("Milk"));
				ChallengeManager.Instance.OnProductScanned(Prefab("Milk"));
				game.Run("wait 12");
				Assert.Equal(1, ProfileManager.Instance.PlayerLevel);
				Assert.Equal(1, PlayerPrefs.GetInt("Achievement_LV_0_Unlocked"));
				Assert.Equal("Bag Packer", TextOf("OldRank"));
				// The level-up animation has swapped to the new rank.
				Assert.False(GameObject.Find("OldRank").renderer.enabled);
				Assert.True(GameObject.Find("NewRank").renderer.enabled);
				game.Run("wait 4");
				// The next tier's goals, then the products unlocked at the new level.
				Assert.Equal("Play 3 rounds", TextOf("Goal1Text"));
				game.Run("tap GoalsOK", "wait 1");
				Assert.Equal("ProductUnlock", CurrentScreen());
				Assert.Equal(new[] { "Steak", "Ketchup", "Apple" }, GameLogicManager.Instance.ProductUnlockList);
			}
		}
	}
}
