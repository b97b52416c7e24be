// Stand-in for the Google Play Game Services Java bridge: its licence check always refuses; it signs in a local player, keeps the achievements and scores it is sent (with the player's sign-in, in one file of the data folder, as the service keeps them for the player), and answers the manager's On* methods.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine;

namespace GooglePlayGames
{
	[AndroidJavaStandIn("com.cytera.glendale.googleplaygameservices.GooglePlayGameServicesBridge")]
	public class GooglePlayGameServicesBridge
	{
		/// <summary>The GameObject the bridge answers: the Android manager's, named after its type at start-up.</summary>
		public const string CallbackGameObjectName = "GooglePlayGameServicesAndroidManager";
		public const string LocalPlayerName = "Local Player";

		// Codes as the manager reads them: state 0 UNLOCKED, 1 REVEALED, 2 HIDDEN; type 0 STANDARD, 1 INCREMENTAL.
		public const int STATE_UNLOCKED = 0;
		public const int STATE_REVEALED = 1;
		public const int STATE_HIDDEN = 2;
		public const int TYPE_STANDARD = 0;
		public const int TYPE_INCREMENTAL = 1;

		public class Achievement
		{
			public string Id;
			public int State = STATE_HIDDEN;
			public int Type = TYPE_STANDARD;
			public int CurrentSteps;
			public long LastUpdatedTimestamp;
		}

		public class Score
		{
			public string LeaderboardId;
			public long Value;
		}

		/// <summary>What the service keeps for the player, across launches.</summary>
		class PlayerRecord
		{
			public bool SignedIn;
			public Dictionary<string, Achievement> Achievements;
			public List<Score> Scores;
		}

		static readonly JsonSerializerOptions s_RecordOptions = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>Test-only: while set, sign-in attempts fail (as with no network or account).</summary>
		public static bool SignInUnavailable;

		static GooglePlayGameServicesBridge s_Instance;

		bool m_SignedIn;
		public readonly Dictionary<string, Achievement> Achievements = new Dictionary<string, Achievement>();
		public readonly List<Score> Scores = new List<Score>();

		public static GooglePlayGameServicesBridge instance()
		{
			if (s_Instance == null)
			{
				s_Instance = new GooglePlayGameServicesBridge();
			}
			s_Instance.Load();
			// The bridge checks the game's licence when the game takes it up, answering a moment
			// later; no licence service answers here, so the check always refuses.
			new GameObject("LicenceCheck").AddComponent<LicenceCheck>();
			return s_Instance;
		}

		public void beginUserInitiatedSignIn()
		{
			if (SignInUnavailable)
			{
				Debug.Log("GooglePlayGameServices: sign-in failed");
				Send("OnSignInFailed", string.Empty);
				return;
			}
			SignIn();
		}

		/// <summary>The player's record: whether they signed in and did not sign out, their achievements and scores.</summary>
		static string PlayerFile { get { return System.IO.Path.Combine(Application.persistentDataPath, "google-play-games.json"); } }

		bool m_Account;

		void Load()
		{
			PlayerRecord record = System.IO.File.Exists(PlayerFile) ? JsonSerializer.Deserialize<PlayerRecord>(System.IO.File.ReadAllText(PlayerFile), s_RecordOptions) : new PlayerRecord();
			m_Account = record.SignedIn;
			Achievements.Clear();
			foreach (KeyValuePair<string, Achievement> a in record.Achievements ?? new Dictionary<string, Achievement>())
			{
				Achievements[a.Key] = a.Value;
			}
			Scores.Clear();
			Scores.AddRange(record.Scores ?? new List<Score>());
		}

		void Save()
		{
			PlayerRecord record = new PlayerRecord();
			record.SignedIn = m_Account;
			record.Achievements = Achievements;
			record.Scores = Scores;
			System.IO.File.WriteAllText(PlayerFile, JsonSerializer.Serialize(record, s_RecordOptions));
		}

		/// <summary>Signs in again without asking only a player who signed in before and did not sign out.</summary>
		public void attemptAutoSignIn()
		{
			if (!m_Account || SignInUnavailable)
			{
				Debug.Log("GooglePlayGameServices: auto sign-in ignored");
				Send("OnAutoSignInIgnored", string.Empty);
				return;
			}
			SignIn();
		}

		public bool isSignedIn()
		{
			return m_SignedIn;
		}

		public void signOut()
		{
			m_SignedIn = false;
			m_Account = false;
			Save();
			Debug.Log("GooglePlayGameServices: signed out");
		}

		public void unlockAchievement(string achievementId)
		{
			if (!m_SignedIn)
			{
				Debug.Log("GooglePlayGameServices: unlock " + achievementId + " failed, not signed in");
				Send("OnAchievementUnlockFailed", achievementId);
				return;
			}
			Achievement a = Get(achievementId);
			a.State = STATE_UNLOCKED;
			Save();
			Debug.Log("GooglePlayGameServices: achievement " + achievementId + " unlocked");
			Send("OnAchievementUnlocked", achievementId);
		}

		public void revealAchievement(string achievementId)
		{
			if (!Connected("reveal " + achievementId))
			{
				return;
			}
			Achievement a = Get(achievementId);
			if (a.State == STATE_HIDDEN)
			{
				a.State = STATE_REVEALED;
			}
			Save();
			Debug.Log("GooglePlayGameServices: achievement " + achievementId + " revealed");
			Send("OnAchievementRevealed", achievementId);
		}

		public void incrementAchievement(string achievementId, int numSteps)
		{
			if (!Connected("increment " + achievementId))
			{
				return;
			}
			Achievement a = Get(achievementId);
			a.Type = TYPE_INCREMENTAL;
			a.CurrentSteps += numSteps;
			Save();
			Debug.Log("GooglePlayGameServices: achievement " + achievementId + " incremented by " + numSteps + " to " + a.CurrentSteps);
			Send("OnAchievementIncremented", achievementId);
		}

		/// <summary>Steps only ever rise: a lower count leaves the achievement as it is.</summary>
		public void setStepsForAchievement(string achievementId, int numSteps)
		{
			if (!Connected("set steps " + achievementId))
			{
				return;
			}
			Achievement a = Get(achievementId);
			a.Type = TYPE_INCREMENTAL;
			if (numSteps > a.CurrentSteps)
			{
				a.CurrentSteps = numSteps;
			}
			Save();
			Debug.Log("GooglePlayGameServices: achievement " + achievementId + " steps " + a.CurrentSteps);
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["achievementId"] = achievementId;
			answer["currentValue"] = a.CurrentSteps;
			Send("OnAchievementStepsSet", JsonSerializer.Serialize(answer));
		}

		/// <summary>
		/// Answers with every achievement it keeps; numbers are sent as strings, as the manager reads them. Without the
		/// game's console entries the stand-in knows no step totals, names or images: those keys are null.
		/// </summary>
		public void fetchAllAchievementMetaData(bool forceReload)
		{
			if (!Connected("fetch achievements"))
			{
				return;
			}
			List<object> list = new List<object>();
			foreach (Achievement a in Achievements.Values)
			{
				Dictionary<string, object> d = new Dictionary<string, object>();
				d["achievementId"] = a.Id;
				d["name"] = a.Id;
				d["description"] = null;
				d["state"] = a.State.ToString(CultureInfo.InvariantCulture);
				d["type"] = a.Type.ToString(CultureInfo.InvariantCulture);
				d["currentSteps"] = a.CurrentSteps.ToString(CultureInfo.InvariantCulture);
				d["formattedCurrentSteps"] = a.CurrentSteps.ToString(CultureInfo.InvariantCulture);
				d["lastUpdatedTimestamp"] = a.LastUpdatedTimestamp.ToString(CultureInfo.InvariantCulture);
				// The stand-in has no game console entries: totals and images are unknown.
				d["totalSteps"] = null;
				d["formattedTotalSteps"] = null;
				d["revealedImageUri"] = null;
				d["unlockedImageUri"] = null;
				list.Add(d);
			}
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["achievements"] = list;
			Debug.Log("GooglePlayGameServices: achievement metadata, " + list.Count + " achievements");
			Send("OnAchievementMetaDataReceived", JsonSerializer.Serialize(answer));
		}

		public void submitScore(string leaderboardId, long score)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			result["leaderboardId"] = leaderboardId;
			if (!m_SignedIn)
			{
				result["error"] = "not signed in";
				Debug.Log("GooglePlayGameServices: score " + score + " for " + leaderboardId + " failed, not signed in");
				Send("OnSubmitScoreFailed", JsonSerializer.Serialize(Wrap(result)));
				return;
			}
			long best;
			bool newBest = !TryGetBest(leaderboardId, out best) || score > best;
			Score s = new Score();
			s.LeaderboardId = leaderboardId;
			s.Value = score;
			Scores.Add(s);
			Save();
			result["newBest"] = newBest;
			result["rawScore"] = score.ToString(CultureInfo.InvariantCulture);
			result["formattedScore"] = score.ToString(CultureInfo.InvariantCulture);
			Debug.Log("GooglePlayGameServices: score " + score + " submitted to " + leaderboardId + (newBest ? " (new best)" : ""));
			Send("OnSubmitScoreSucceeded", JsonSerializer.Serialize(Wrap(result)));
		}

		public void showLeaderboard(string leaderboardId)
		{
			if (!Connected("show leaderboard " + leaderboardId))
			{
				return;
			}
			long best;
			Debug.Log("GooglePlayGameServices: leaderboard " + leaderboardId + ": " + LocalPlayerName + " " + (TryGetBest(leaderboardId, out best) ? best.ToString(CultureInfo.InvariantCulture) : "no score"));
		}

		public void showAllLeaderboards()
		{
			if (!Connected("show all leaderboards"))
			{
				return;
			}
			List<string> shown = new List<string>();
			foreach (Score s in Scores)
			{
				if (!shown.Contains(s.LeaderboardId))
				{
					shown.Add(s.LeaderboardId);
				}
			}
			Debug.Log("GooglePlayGameServices: all leaderboards (" + shown.Count + ")");
			foreach (string id in shown)
			{
				showLeaderboard(id);
			}
		}

		public void showAchievements()
		{
			if (!Connected("show achievements"))
			{
				return;
			}
			Debug.Log("GooglePlayGameServices: achievements (" + Achievements.Count + ")");
			foreach (Achievement a in Achievements.Values)
			{
				Debug.Log("GooglePlayGameServices:   " + a.Id + " state " + a.State + (a.Type == TYPE_INCREMENTAL ? " steps " + a.CurrentSteps : ""));
			}
		}

		public bool TryGetBest(string leaderboardId, out long best)
		{
			bool found = false;
			best = 0;
			foreach (Score s in Scores)
			{
				if (s.LeaderboardId == leaderboardId && (!found || s.Value > best))
				{
					best = s.Value;
					found = true;
				}
			}
			return found;
		}

		void SignIn()
		{
			m_SignedIn = true;
			m_Account = true;
			Save();
			Debug.Log("GooglePlayGameServices: signed in as " + LocalPlayerName);
			Send("OnSignInSucceeded", string.Empty);
		}

		/// <summary>Calls made while signed out need the client to reconnect first.</summary>
		bool Connected(string what)
		{
			if (m_SignedIn)
			{
				return true;
			}
			Debug.Log("GooglePlayGameServices: " + what + " needs sign-in");
			Send("OnReconnectRequired", string.Empty);
			return false;
		}

		Achievement Get(string achievementId)
		{
			Achievement a;
			if (!Achievements.TryGetValue(achievementId, out a))
			{
				a = new Achievement();
				a.Id = achievementId;
				Achievements[achievementId] = a;
			}
			a.LastUpdatedTimestamp = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			return a;
		}

		static Dictionary<string, object> Wrap(Dictionary<string, object> result)
		{
			Dictionary<string, object> d = new Dictionary<string, object>();
			d["result"] = result;
			return d;
		}

		static void Send(string methodName, string message)
		{
			MainThreadQueue.UnitySendMessage(CallbackGameObjectName, methodName, message);
		}
	}

	/// <summary>The licence check in progress: it refuses after LicenceCheck.Seconds of game time.</summary>
	public class LicenceCheck : MonoBehaviour
	{
		public const float Seconds = 1f;
		float m_Elapsed;

		void Update()
		{
			m_Elapsed += Time.deltaTime;
			if (m_Elapsed >= Seconds)
			{
				Debug.Log("GooglePlayGameServices: licence check failed");
				MainThreadQueue.UnitySendMessage(GooglePlayGameServicesBridge.CallbackGameObjectName, "OnLicenseCheckFailed", string.Empty);
				Object.Destroy(gameObject);
			}
		}
	}
}
