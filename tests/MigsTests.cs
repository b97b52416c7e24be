/*
 * Exercises the game's MIGS client against a local MigsServer. MigsSession starts the game, points
 * the server's hosts at the local port through WWWHosts, and initializes MIGSLibraryInstance from
 * the game's configuration. It also registers itself as the profile and IAP delegate and records
 * every callback as a line in Answers. Tests call the client or the friends service, then either
 * read the synchronous result or pump frames with Answer and Until until a callback or a
 * server-side change appears. The server's recorded Requests expose each call's path, headers,
 * data and reply, which lets the tests check caching, handshakes and error codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cytera.MIGS;
using MigsServerStandIn;
using RensaVel.CoreUnitySystems;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The game started as host/ does, the MIGS server stand-in with the client's hosts pointed at
	/// it, and MIGSLibraryInstance initialized from the configuration with this caller's delegates,
	/// which record every answer.
	/// </summary>
	public sealed class MigsSession : IPlatformPlayerProfileServiceDelegate, IPlatformFriendsServiceDelegate, IDMOIAPDelegate, IDisposable
	{
		/// <summary>
		/// The private key the handshake test appends to the request data when computing the
		/// expected header.
		/// </summary>
		public const string KEY = "checkout-migs-private-key";
		/// <summary>
		/// Ids added as friends of the account in the leaderboard test and used as a gift sender in
		/// the gift test.
		/// </summary>
		public static readonly string[] FRIEND_IDS = { "5200a1c0e4b0f1a2b3c4d001", "5200a1c0e4b0f1a2b3c4d002", "5200a1c0e4b0f1a2b3c4d003", "5200a1c0e4b0f1a2b3c4d004", "5200a1c0e4b0f1a2b3c4d005" };

		public readonly TestGame Game;
		public readonly MigsServer Server;
		public readonly MIGSClient Client;
		public readonly PlatformFriendsService Friends;
		/// <summary>
		/// Every access goes through a lock on the list itself, in Add, Count and Last.
		/// </summary>
		public readonly List<string> Answers = new List<string>();
		/// <summary>
		/// Declared volatile because the id callback writes it while Account polls it between
		/// frames.
		/// </summary>
		public volatile string RensaVelId;
		/// <summary>
		/// Supplies SelectProfile's answer. By default it keeps the local profile; a test may
		/// replace it before flushing.
		/// </summary>
		public Func<string, string, string> Select = (local, server) => local;
		/// <summary>
		/// True only when this session created the server, so Dispose never stops a server that was
		/// passed in and shared across sessions.
		/// </summary>
		readonly bool m_OwnsServer;

		public MigsSession(MigsServer server = null, string dataPath = null, string privateKey = null)
		{
			Game = new TestGame(dataPath);
			m_OwnsServer = server == null;
			Server = server ?? new MigsServer(MigsServer.DefaultDataFilePath);
			if (m_OwnsServer)
				Server.Start();
			// Every host the server answers for is redirected to the loopback address at the
			// server's port.
			foreach (string host in Server.Hosts)
				WWWHosts.Map(host, "127.0.0.1:" + Server.Port);
			// The configuration dictionary comes from BaseGameController's Configurator, so the
			// session waits until its InitManager has completed.
			Assert.True(RunUntil(() => BaseGameController.Instance != null && BaseGameController.Instance.InitManager.IsComplete));
			MIGSLibraryInstance library = new MIGSLibraryInstance();
			library.Configure(BaseGameController.Instance.Configurator.GetDictionaryForSystem(typeof(MIGSLibraryInstance)));
			if (privateKey != null)
				library.Configure(new Dictionary<string, object> { { "values", new Dictionary<string, object> { { "mPrivateKey", privateKey } } } });
			// Both delegates are set before Initialize so that callbacks from initialization, such
			// as the account id, reach this session.
			MIGSLibraryInstance.SetPlatformPlayerProfileServiceDelegate(this);
			MIGSLibraryInstance.SetDMOIAPDelegate(this);
			library.Initialize();
			Friends = new PlatformFriendsService(this);
			Client = MIGSLibraryInstance.GetInstance();
		}

		public string MigsFile(string name)
		{
			// Reads a cache file from DataPath/MIGS. A missing file reads as an empty string, so
			// Contains checks simply keep failing until the file appears.
			string path = Path.Combine(Game.DataPath, "MIGS", name);
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		public List<MigsRequest> Calls(string call)
		{
			return Server.Requests.Where(r => r.Call == call).ToList();
		}

		public bool Until(Func<bool> done)
		{
			return RunUntil(done);
		}

		/// <summary>Runs frames in real time until done, at most ten seconds.</summary>
		public static bool RunUntil(Func<bool> done)
		{
			// Steps the engine and then sleeps 5 ms on each loop, stopping when done is true or
			// ten seconds have passed. done is checked once more at the end, so a condition met on
			// the last step still counts.
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!done() && DateTime.UtcNow < end)
			{
				EngineHost.Step();
				System.Threading.Thread.Sleep(5);
			}
			return done();
		}

		public void Wait(float seconds)
		{
			// A real-time delay that keeps frames running; Wait(0.2f) steps for about 200 ms.
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			Until(() => DateTime.UtcNow >= end);
		}

		/// <summary>Makes a call that answers through a delegate; returns that answer, or null.</summary>
		public string Answer(Action call)
		{
			// The count is taken before the call, so a callback fired inside call is also seen.
			// Once the count grows, only the newest answer is returned.
			int count = Count;
			call();
			return Until(() => Count > count) ? Last : null;
		}

		public int Count { get { lock (Answers) return Answers.Count; } }
		public string Last { get { lock (Answers) return Answers[Answers.Count - 1]; } }

		public string Account()
		{
			// Fails the test if no id arrives within RunUntil's ten seconds.
			Assert.True(Until(() => RensaVelId != null));
			return RensaVelId;
		}

		void Add(string answer) { lock (Answers) Answers.Add(answer); }

		public void OnSetRensaVelId(string rensaVelId) { RensaVelId = rensaVelId; Add("OnSetRensaVelId " + rensaVelId); }
		public void OnSetFacebookId(int errorCode) { Add("OnSetFacebookId " + errorCode); }
		public void OnConsumeGift(int giftId, int errorCode) { Add("OnConsumeGift " + giftId + " " + errorCode); }
		public void OnGetRewardsBalance(int amount, int errorCode) { Add("OnGetRewardsBalance " + amount + " " + errorCode); }
		public void OnConsumeRewards(int amount, int errorCode) { Add("OnConsumeRewards " + amount + " " + errorCode); }
		public void OnGetServerTime(string serverTime, int errorCode) { Add("OnGetServerTime " + serverTime + " " + errorCode); }
		public void OnGetFriends(string friendsJSON, int errorCode) { Add("OnGetFriends " + friendsJSON + " " + errorCode); }
		public void OnGetLeaderboard(string leaderboardJSON, int errorCode) { Add("OnGetLeaderboard " + leaderboardJSON + " " + errorCode); }
		public void OnVerifyPurchase(string internalId, int errorCode) { Add("OnVerifyPurchase " + internalId + " " + errorCode); }
		public string SelectProfile(string localProfileJSON, string serverProfileJSON) { Add("SelectProfile"); return Select(localProfileJSON, serverProfileJSON); }

		public string EnsureProfileContainsFactorySettings(string localProfileJSON, string factoryProfileJSON)
		{
			// Adds each factory field missing from the local profile and keeps local values where
			// both sides have the key. A local {coins:250} merged with factory nickname, bestScore
			// and coins gives all three fields, with coins still 250.
			Dictionary<string, object> local = localProfileJSON.dictionaryFromMIGSJson();
			foreach (KeyValuePair<string, object> field in factoryProfileJSON.dictionaryFromMIGSJson())
				if (!local.ContainsKey(field.Key))
					local.Add(field.Key, field.Value);
			return local.toMIGSJson();
		}

		public void Dispose()
		{
			// The game is disposed first; the server is stopped only when this session started it.
			Game.Dispose();
			if (m_OwnsServer)
				Server.Stop();
		}
	}

	public class MigsTests
	{
		/// <summary>The nicknames in a leaderboard, or in an "OnGetLeaderboard &lt;json&gt; &lt;error&gt;" answer.</summary>
		static string Names(string leaderboard)
		{
			// 17 is the length of "OnGetLeaderboard ". The JSON runs up to the last space, which
			// comes right before the error code, so spaces inside the JSON are kept.
			if (leaderboard.StartsWith("OnGetLeaderboard "))
				leaderboard = leaderboard.Substring(17, leaderboard.LastIndexOf(' ') - 17);
			List<Dictionary<string, object>> entries = MIGSUtils.getListFromDictionary(leaderboard.dictionaryFromMIGSJson(), "leaderboard");
			return string.Join(",", entries.Select(e => (string)e["nickname"]));
		}

		static string Sha1(string text)
		{
			// Lower-case hex SHA-1 of the UTF-8 bytes, the form the handshake header is compared
			// against.
			return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		[Fact]
		public void MigsJsonArrayOfObjectsReadsAsAListOfDictionaries()
		{
			Assert.Equal("Cleo", "[{\"nickname\":\"Cleo\"}]".dictionaryListFromMIGSJson()[0]["nickname"]);
		}

		[Fact]
		public void MigsAccountIsFoundOrCreatedThenReusedFromTheStoredId()
		{
			// Both sessions share one data path and one server. Because the server's Requests span
			// both sessions, a single find-or-create call at the end proves the second session
			// reused the stored id.
			string dataPath = TestGame.NewDataPath();
			MigsServer server = new MigsServer(MigsServer.DefaultDataFilePath);
			server.Start();
			string first;
			using (MigsSession s = new MigsSession(server, dataPath))
			{
				first = s.Account();
				Assert.Single(s.Calls("user/find-or-create-dmoid"));
				Assert.Contains("\"_id\":\"" + first + "\"", s.Calls("user/find-or-create-dmoid")[0].Answer);
			}
			using (MigsSession s = new MigsSession(server, dataPath))
			{
				Assert.Equal(first, s.Account());
				Assert.Single(s.Calls("user/find-or-create-dmoid"));
			}
			// The sessions do not own this server, so it has to be stopped here.
			server.Stop();
		}

		[Fact]
		public void MigsProfileGetUpdateFlushAndReset()
		{
			using (MigsSession s = new MigsSession())
			{
				string id = s.Account();
				// getProfile(null) returns every field, while a field list returns only those
				// fields. Invalid JSON makes updateProfileNoExceptions return false. Flushing is
				// asynchronous, so the server copy is polled; after resetProfile, coins read 0 and
				// lastResetDate is added.
				Assert.Equal("{\"nickname\":\"Cashier\",\"bestScore\":0,\"coins\":0}", s.Client.getProfile(null));
				Assert.True(s.Client.updateProfileNoExceptions("{\"coins\":250}"));
				Assert.Equal("{\"coins\":250}", s.Client.getProfile(new string[] { "coins" }));
				Assert.False(s.Client.updateProfileNoExceptions("not json"));
				s.Client.flushProfile();
				Assert.True(s.Until(() => s.Server.GetProfile(id, "checkout") == "{\"nickname\":\"Cashier\",\"bestScore\":0,\"coins\":250}"));
				s.Client.resetProfile();
				Assert.Contains("\"coins\":0,\"lastResetDate\":", s.Client.getProfile(null));
				Assert.True(s.Until(() => (s.Server.GetProfile(id, "checkout") ?? "").Contains("lastResetDate")));
			}
		}

		[Fact]
		public void MigsProfileConflictGoesToTheLaterLastResetDate()
		{
			using (MigsSession s = new MigsSession())
			{
				string id = s.Account();
				// SelectProfile answers are counted before the conflict. The later lastResetDate
				// wins without asking the caller: the server's on the first flush, the local one
				// on the second.
				int selections = s.Answers.Count(a => a == "SelectProfile");
				s.Server.SetProfile(id, "checkout", "{\"nickname\":\"Cashier\",\"bestScore\":0,\"coins\":900,\"lastResetDate\":\"2020-01-01 00:00:00\"}");
				s.Client.updateProfile("{\"coins\":5,\"lastResetDate\":\"2019-06-01 00:00:00\"}");
				s.Client.flushProfile();
				Assert.True(s.Until(() => s.Client.getProfile(new string[] { "coins" }) == "{\"coins\":900}"));
				s.Client.updateProfile("{\"coins\":6,\"lastResetDate\":\"2021-01-01 00:00:00\"}");
				s.Client.flushProfile();
				Assert.True(s.Until(() => s.Server.GetProfile(id, "checkout").Contains("\"coins\":6")));
				Assert.Equal(selections, s.Answers.Count(a => a == "SelectProfile"));
			}
		}

		[Fact]
		public void MigsUpdateProfileSendsTheProfileTheCallerChose()
		{
			using (MigsSession s = new MigsSession())
			{
				string id = s.Account();
				s.Server.SetProfile(id, "checkout", "{\"nickname\":\"Cashier\",\"bestScore\":300,\"coins\":90}");
				s.Client.updateProfile("{\"bestScore\":700,\"coins\":5}");
				// The caller merges: the higher of each number.
				s.Select = delegate(string local, string server)
				{
					Dictionary<string, object> merged = local.dictionaryFromMIGSJson();
					foreach (KeyValuePair<string, object> f in server.dictionaryFromMIGSJson())
						if (f.Value is long && (!merged.ContainsKey(f.Key) || (long)f.Value > (long)merged[f.Key]))
							merged[f.Key] = f.Value;
					return merged.toMIGSJson();
				};
				// Select is replaced before flushProfile. The merge keeps bestScore 700 from the
				// local profile and coins 90 from the server, and both the server and the client
				// end up holding it.
				s.Client.flushProfile();
				Assert.True(s.Until(() => s.Calls("user/update-profile").Count > 0));
				Assert.True(s.Until(() => s.Server.GetProfile(id, "checkout") == "{\"nickname\":\"Cashier\",\"bestScore\":700,\"coins\":90}"));
				Assert.Equal("{\"nickname\":\"Cashier\",\"bestScore\":700,\"coins\":90}", s.Client.getProfile(null));
			}
		}

		[Fact]
		public void MigsLeaderboardMovesToTheUserAndAnswersFromTheCacheWhenNotModified()
		{
			using (MigsSession s = new MigsSession())
			{
				string id = s.Account();
				foreach (string friend in MigsSession.FRIEND_IDS)
					s.Server.AddFriend(id, friend);
				s.Client.updateProfile("{\"bestScore\":500}");
				string[] fields = { "nickname", "bestScore" };
				// The answer ends with error code 0. The three names have Cashier in the middle,
				// marked migsLeaderboardIsUser with rank 4, so the list follows the user rather
				// than starting from first place.
				string answer = s.Answer(() => s.Friends.GetLeaderboard(fields, "bestScore", ListSortDirection.Descending, 3, 1));
				Assert.EndsWith(" 0", answer);
				Assert.Equal("Cleo,Cashier,Dev", Names(answer));
				Assert.Contains("\"migsLeaderboardIsUser\":1,\"migsLeaderboardRank\":4", answer);

				string cached = null;
				// The second request carries If-None-Match and gets 304. The call returns the
				// cached list at once, and the delegate still answers with the same names.
				answer = s.Answer(() => cached = s.Friends.GetLeaderboard(fields, "bestScore", ListSortDirection.Descending, 3, 1));
				Assert.Equal("Cleo,Cashier,Dev", Names(cached));
				List<MigsRequest> asked = s.Calls("user/get-friends");
				Assert.Equal(2, asked.Count);
				Assert.False(asked[0].Headers.ContainsKey("If-None-Match"));
				Assert.True(asked[1].Headers.ContainsKey("If-None-Match"));
				Assert.Contains("\"responseCode\":304", asked[1].Answer);
				Assert.NotNull(answer);
				Assert.Equal("Cleo,Cashier,Dev", Names(answer));
			}
		}

		[Fact]
		public void MigsStoreAndNewsComeFromTheServerThenFromTheCache()
		{
			using (MigsSession s = new MigsSession())
			{
				s.Account();
				// Before the server's data is saved, the reads find no no_ads item and an empty
				// news list. Once store.json and news.json hold that data, the same calls read it,
				// and the fourth store request is answered with 304.
				Assert.Contains("coins_small", s.Client.getStoreItems(null, true));
				Assert.Null(s.Client.getStoreItemNoExceptions("no_ads"));
				Assert.Equal("{\"news\":[]}", s.Client.getNews().Trim());
				Assert.True(s.Until(() => s.MigsFile("store.json").Contains("no_ads") && s.MigsFile("news.json").Contains("Weekend frenzy")));
				Assert.Equal(2, MIGSUtils.getListFromDictionary(s.Client.getStoreItems("coins", true).dictionaryFromMIGSJson(), "storeItems").Count);
				Assert.Contains("\"title\":\"No more ads\"", s.Client.getStoreItemNoExceptions("no_ads"));
				Assert.True(s.Until(() => s.Calls("store").Count == 4 && s.Calls("store")[3].Answer != null));
				Assert.Contains("\"responseCode\":304", s.Calls("store")[3].Answer);
				Assert.Contains("Weekend frenzy", s.Client.getNews());
			}
		}

		[Fact]
		public void MigsGiftsRewardsAndServerTime()
		{
			using (MigsSession s = new MigsSession())
			{
				string id = s.Account();
				int giftId = s.Server.SendGift(MigsSession.FRIEND_IDS[0], id, "coins", 50);
				s.Server.CreditReward(id, 30);
				// getGifts returns null until gifts.json is written.
				Assert.Null(s.Client.getGifts());
				Assert.True(s.Until(() => s.MigsFile("gifts.json").Contains("\"giftId\":" + giftId)));
				Assert.Contains("\"amount\":50", s.Client.getGifts());
				Assert.Equal("OnConsumeGift " + giftId + " 0", s.Answer(() => s.Client.consumeGift(giftId)));
				// An error responseCode: the gift is gone.
				Assert.Equal("OnConsumeGift " + giftId + " " + MIGSClient.kErrorCodeInternalError, s.Answer(() => s.Client.consumeGift(giftId)));
				Assert.Contains("\"responseCode\":404", s.Calls("gift/consume-gift")[1].Answer);

				Assert.Equal("OnGetRewardsBalance 30 0", s.Answer(() => s.Client.getRewardsBalance()));
				// Consuming 20 of a balance of 30 answers 10, the amount left. Asking for 50 with
				// 10 left fails with the internal error code and an amount of 0.
				Assert.Equal("OnConsumeRewards 10 0", s.Answer(() => s.Client.consumeRewards(20)));
				Assert.Equal("OnConsumeRewards 0 " + MIGSClient.kErrorCodeInternalError, s.Answer(() => s.Client.consumeRewards(50)));

				// The time is the second space-separated part of the answer and must lie within a
				// minute of now.
				string time = s.Answer(() => s.Client.getServerTime()).Split(' ')[1];
				Assert.InRange(DateTime.Parse(time).ToUniversalTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
			}
		}

		[Fact]
		public void MigsCustomerSupportEmailThroughMigsAndThroughEmailManager()
		{
			using (MigsSession s = new MigsSession())
			{
				string id = s.Account();
				s.Client.emailCustomerSupport("Help & more", "Stuck belt.");
				// The mailto parameters are percent-encoded: a space as %20, & as %26 and <br/> as
				// %3Cbr%2F%3E. The body ends with the marker line, the account id and the game
				// version.
				Assert.True(s.Until(() => s.Game.Log.ToString().Contains("Application.OpenURL: mailto:support@checkout-game.example?subject=Help%20%26%20more&body=Stuck%20belt.%3Cbr%2F%3E")));
				Assert.Contains("-----Do%20Not%20Delete%20Below%20This%20Line-----%3Cbr%2F%3E" + id + "%3Cbr%2F%3EGame%20Version%3A%201.0.0", s.Game.Log.ToString());

				// The count before sending locates the new message in Sent.
				int sent = Email.EmailManager.Sent.Count;
				string result = null;
				EmailManager.SetResultCallback(delegate(bool success, string message) { result = success + " " + message; });
				EmailManager.Instance.SendCustomerSupportEmail(id);
				Assert.True(s.Until(() => result != null));
				Email.EmailManager.Message mail = Email.EmailManager.Sent[sent];
				Assert.Equal("support@checkout-game.example", mail.To);
				Assert.Equal("\"Checkout\" Support", mail.Subject);
				Assert.Contains(id + "<br/>Game Version: 1.0.0", mail.Body);
			}
		}

		[Fact]
		public void MigsUnpaidReceiptReachesTheIAPDelegateAsAnErrorAndPurchasesAreRecordedAndAcknowledged()
		{
			using (MigsSession s = new MigsSession())
			{
				s.Account();
				Dictionary<string, object> receipt = new Dictionary<string, object> { { "errorCode", 0 }, { "internalId", "coins_small" }, { "receiptData", "receipt-1" }, { "transactionId", "order-1" }, { "price", "0.99" } };
				// The receipt is not yet valid, so verification answers the purchase-failed code
				// with a 412 reply and records no purchase. After SetReceiptValid, the same
				// receipt verifies under another store id, and a record-purchase call carries its
				// transactionId.
				Assert.Equal("OnVerifyPurchase coins_small " + MIGSClient.kErrorCodeAppStorePurchaseFailed, s.Answer(() => s.Client.verifyAppStoreReceipt("googleStoreId", receipt)));
				Assert.Contains("\"responseCode\":412", s.Calls("verify-purchase/google")[0].Answer);
				Assert.Empty(s.Calls("user/record-purchase"));

				s.Server.SetReceiptValid("receipt-1");
				Assert.Equal("OnVerifyPurchase coins_small 0", s.Answer(() => s.Client.verifyAppStoreReceipt("amazonStoreId", receipt)));
				Assert.True(s.Until(() => s.Calls("user/record-purchase").Count == 1 && s.Calls("user/record-purchase")[0].Answer != null));
				Assert.Contains("\"transactionId\":\"order-1\"", s.Calls("user/record-purchase")[0].Data);
				Assert.Contains("\"querySuccess\":true", s.Calls("user/record-purchase")[0].Answer);

				s.Client.acknowledgePurchase("order-1");
				Assert.True(s.Until(() => s.Calls("user/acknowledge-purchase").Count == 1 && s.Calls("user/acknowledge-purchase")[0].Answer != null));
				Assert.Contains("\"querySuccess\":true", s.Calls("user/acknowledge-purchase")[0].Answer);
			}
		}

		[Fact]
		public void MigsNetworkSwitchedOffAnswersFromTheCacheOnly()
		{
			using (MigsSession s = new MigsSession())
			{
				s.Account();
				// The short wait lets the switch take effect. The request count taken afterwards
				// must not grow while store, news, leaderboard and flush are used; store and news
				// come from the cache, and the leaderboard returns null.
				s.Client.setCanUseNetwork(false);
				s.Wait(0.2f);
				int asked = s.Server.Requests.Count;
				Assert.Contains("coins_small", s.Client.getStoreItems(null, true));
				Assert.Equal("{\"news\":[]}", s.Client.getNews().Trim());
				Assert.Null(s.Friends.GetLeaderboard(null, "bestScore", ListSortDirection.Descending, 3, 1));
				s.Client.flushProfile();
				s.Wait(0.5f);
				Assert.Equal(asked, s.Server.Requests.Count);
				Assert.False(s.Friends.GetCanUseNetwork());
			}
		}

		[Fact]
		public void MigsHandshakeHeaderIsTheSha1OfTheDataAndThePrivateKey()
		{
			using (MigsSession s = new MigsSession())
			{
				s.Account();
				MigsRequest request = s.Calls("user/find-or-create-dmoid")[0];
				// The handshake header is the SHA-1 of "data=", then the posted data, then the
				// key. With a wrong key the server answers 401 and the account id is never set.
				Assert.Equal(Sha1("data=" + request.Data + MigsSession.KEY), request.Headers["migs-handshake"]);
				Assert.Equal("FD YOUR_PRODUCTION_API_KEY:YOUR_PRODUCTION_API_SECRET", request.Headers["Authorization"]);
			}
			using (MigsSession s = new MigsSession(privateKey: "not-the-key"))
			{
				Assert.True(s.Until(() => s.Calls("user/find-or-create-dmoid").Count == 1 && s.Calls("user/find-or-create-dmoid")[0].Answer != null));
				s.Wait(0.3f);
				Assert.Contains("\"responseCode\":401", s.Calls("user/find-or-create-dmoid")[0].Answer);
				Assert.Null(s.RensaVelId);
			}
		}

		[Fact]
		public void MigsABValuesComeFromTheServiceOnceAUserIsSet()
		{
			string dataPath = TestGame.NewDataPath();
			using (TestGame game = new TestGame(dataPath))
			{
				Assert.True(MigsSession.RunUntil(() => BaseGameController.Instance.InitManager.IsComplete));
				// Before any user is set, the default is returned.
				Assert.Equal(3, ABTestManager.GetInt("checkout", "beltSpeed", 3));
				ABTestManager.SetUserID("5200a1c0e4b0f1a2b3c4d0aa");
			}
			// With a user, the values the service holds for the app (its data file); a key it does not hold gives the default.
			using (TestGame game = new TestGame(dataPath))
			{
				Assert.True(MigsSession.RunUntil(() => BaseGameController.Instance.InitManager.IsComplete));
				Assert.True(MigsSession.RunUntil(() => ABTestManager.IsDataReady));
				Assert.Equal(4, ABTestManager.GetInt("checkout", "beltSpeed", 3));
				Assert.Equal(1.25f, ABTestManager.GetFloat("checkout", "frenzyRate", 1.5f));
				Assert.Equal("Thanks for shopping with us!", ABTestManager.GetString("checkout", "cashierNote", "Thank you!"));
				Assert.Equal("Thank you!", ABTestManager.GetString("checkout", "receiptFooter", "Thank you!"));
			}
		}
	}
}
