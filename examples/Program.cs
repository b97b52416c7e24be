/*
 * Runs a console walk-through of the game-services client against a local MigsServer, or the UI
 * toolkit demo when the first argument is "toolkit". Caller receives every delegate reply, prints
 * it and bumps a shared Answers counter, and sets RensaVelId once an account is known. Main
 * advances the engine through Until, Wait and Call, which step frames in real time until a
 * condition holds, a delay passes or Answers grows. The order matters: the engine session and its
 * init manager first, then the server and its host mapping, then the library with its delegates,
 * then account-dependent calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Cytera.MIGS;
using Host;
using MigsServerStandIn;
using RensaVel.CoreUnitySystems;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The caller the framework's game-services calls were written for: it hands in the profile,
	/// friends and IAP delegates and prints what comes back.
	/// </summary>
	public class Caller : IPlatformPlayerProfileServiceDelegate, IPlatformFriendsServiceDelegate, IDMOIAPDelegate
	{
		/// <summary>
		/// Stays null until OnSetRensaVelId runs; Main polls it for non-null to know that account
		/// find-or-create has finished.
		/// </summary>
		public volatile string RensaVelId;
		/// <summary>
		/// Counts every delegate reply; Call and the leaderboard loop compare it against a snapshot
		/// taken before a request to see that a new reply came in.
		/// </summary>
		public volatile int Answers;

		void Print(string line)
		{
			Console.WriteLine("> " + line);
			// The counter goes up after the line is printed, so a waiter that sees it rise also
			// has the reply on screen.
			Answers++;
		}

		public void OnSetRensaVelId(string rensaVelId) { RensaVelId = rensaVelId; Print("OnSetRensaVelId " + rensaVelId); }
		public void OnSetFacebookId(int errorCode) { Print("OnSetFacebookId error " + errorCode); }
		public void OnConsumeGift(int giftId, int errorCode) { Print("OnConsumeGift " + giftId + " error " + errorCode); }
		public void OnGetRewardsBalance(int amount, int errorCode) { Print("OnGetRewardsBalance " + amount + " error " + errorCode); }
		public void OnConsumeRewards(int amount, int errorCode) { Print("OnConsumeRewards balance " + amount + " error " + errorCode); }
		public void OnGetServerTime(string serverTime, int errorCode) { Print("OnGetServerTime " + serverTime + " error " + errorCode); }
		public void OnGetFriends(string friendsJSON, int errorCode) { Print("OnGetFriends " + friendsJSON + " error " + errorCode); }
		public void OnGetLeaderboard(string leaderboardJSON, int errorCode) { Print("OnGetLeaderboard " + leaderboardJSON + " error " + errorCode); }
		/// <summary>
		/// Only the purchase-failed error code gets the " (not paid)" suffix; any other code prints
		/// just its number.
		/// </summary>
		public void OnVerifyPurchase(string internalId, int errorCode) { Print("OnVerifyPurchase " + internalId + " error " + errorCode + (errorCode == MIGSClient.kErrorCodeAppStorePurchaseFailed ? " (not paid)" : "")); }

		/// <summary>
		/// When the reset dates don't decide: the profile with the higher bestScore, the local one on a tie.
		/// </summary>
		public string SelectProfile(string localProfileJSON, string serverProfileJSON)
		{
			Dictionary<string, object> local = localProfileJSON.dictionaryFromMIGSJson();
			Dictionary<string, object> server = serverProfileJSON.dictionaryFromMIGSJson();
			// The comparison is strict, so equal scores keep the local profile: server 500 against
			// local 500 returns local, server 600 against local 500 returns server.
			return MIGSUtils.getIntFromDictionary(server, "bestScore") > MIGSUtils.getIntFromDictionary(local, "bestScore") ? serverProfileJSON : localProfileJSON;
		}

		/// <summary>
		/// Adds each factory field the profile lacks.
		/// </summary>
		public string EnsureProfileContainsFactorySettings(string localProfileJSON, string factoryProfileJSON)
		{
			// A profile that fails to parse to a dictionary becomes an empty one, so the result is
			// then just the factory fields.
			Dictionary<string, object> local = localProfileJSON.dictionaryFromMIGSJson() ?? new Dictionary<string, object>();
			Dictionary<string, object> factory = factoryProfileJSON.dictionaryFromMIGSJson() ?? new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> field in factory)
			{
				// Keys already in the local profile keep their values: local {"coins":250} with
				// factory {"coins":0,"bestScore":0} gives {"coins":250,"bestScore":0}.
				if (!local.ContainsKey(field.Key))
				{
					local.Add(field.Key, field.Value);
				}
			}
			return local.toMIGSJson();
		}
	}

	/// <summary>
	/// Brings Main's bootstrap up as host/ does, starts the MIGS server stand-in, then makes each
	/// call. The data folder (PERSISTENT_DATA_PATH, else ~/.checkout-game-example) keeps the stored
	/// account and the stand-in server's accounts, so a second run reuses the account.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Registered as the account's friends on the server in Main; the first one is also the
		/// sender of the seeded gift.
		/// </summary>
		static readonly string[] FRIEND_IDS = { "5200a1c0e4b0f1a2b3c4d001", "5200a1c0e4b0f1a2b3c4d002", "5200a1c0e4b0f1a2b3c4d003", "5200a1c0e4b0f1a2b3c4d004", "5200a1c0e4b0f1a2b3c4d005" };

		static Caller s_Caller = new Caller();

		public static int Main(string[] args)
		{
			// An unset or empty PERSISTENT_DATA_PATH falls back to a folder under the user
			// profile.
			string dataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
			if (string.IsNullOrEmpty(dataPath))
			{
				dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".checkout-game-example");
			}
			// Set before either branch so the toolkit demo and the service walk-through both use
			// the same folder.
			EngineHost.PersistentDataPath = dataPath;
			// Only an exact "toolkit" first argument runs the demo; its return value becomes the
			// process exit code.
			if (args.Length > 0 && args[0] == "toolkit")
			{
				return Toolkit.Run();
			}
			HostSession session = new HostSession(Console.Out);
			session.Start();
			// Without the controller nothing else can be configured, so the run stops with exit
			// code 1.
			if (BaseGameController.Instance == null)
			{
				Console.WriteLine("Main has no bootstrap (BaseGameController)");
				return 1;
			}
			// Services read their configuration from the bootstrap, so nothing below runs before
			// the init manager is complete, or ten seconds pass.
			Until(() => BaseGameController.Instance.InitManager.IsComplete);

			// Keeping the server's state in the data folder lets the account it creates survive to
			// the next run.
			MigsServer server = new MigsServer(MigsServer.DefaultDataFilePath, Path.Combine(dataPath, "migs-server-state.json"));
			server.Start();
			// Each host name the server answers for is routed to its local port, so the client's
			// web requests reach it.
			foreach (string host in server.Hosts)
			{
				WWWHosts.Map(host, "127.0.0.1:" + server.Port);
			}

			Console.WriteLine("== account");
			// Read before the library initializes, so the message tells whether an account was
			// already stored when this run began.
			bool stored = File.Exists(Path.Combine(dataPath, "MIGS", "data.json"));
			MIGSLibraryInstance library = new MIGSLibraryInstance();
			library.Configure(BaseGameController.Instance.Configurator.GetDictionaryForSystem(typeof(MIGSLibraryInstance)));
			// Both delegates are set before Initialize so that its first replies, including
			// OnSetRensaVelId, reach s_Caller.
			MIGSLibraryInstance.SetPlatformPlayerProfileServiceDelegate(s_Caller);
			MIGSLibraryInstance.SetDMOIAPDelegate(s_Caller);
			library.Initialize();
			PlatformFriendsService friends = new PlatformFriendsService(s_Caller);
			MIGSClient client = MIGSLibraryInstance.GetInstance();
			Until(() => s_Caller.RensaVelId != null);
			string id = s_Caller.RensaVelId;
			Console.WriteLine("> account " + id + (stored ? " (stored id reused)" : " (find-or-create)"));
			// The A/B user id is only set when none is stored, so an existing one is kept.
			if (ABTestManager.GetUserID() == string.Empty)
			{
				ABTestManager.SetUserID(id);
			}
			// The other side: friends from the social network, a friend's gift, an offer partner's credit.
			foreach (string friendId in FRIEND_IDS)
			{
				// Server-side seeding needs the account id, which is why it waits for the login
				// above.
				server.AddFriend(id, friendId);
			}
			server.SendGift(FRIEND_IDS[0], id, "coins", 50);
			server.CreditReward(id, 30);

			Console.WriteLine("== profile");
			Console.WriteLine("> getProfile " + client.getProfileNoExceptions(null));
			Console.WriteLine("> updateProfile " + client.updateProfileNoExceptions("{\"bestScore\":500,\"coins\":250}"));
			client.flushProfile();
			// Polls the server's own copy until it holds the flushed score; the match is a plain
			// text search for "500".
			Until(() => server.GetProfile(id, "checkout") != null && server.GetProfile(id, "checkout").Contains("500"));
			Console.WriteLine("> after flushProfile " + client.getProfileNoExceptions(new string[] { "nickname", "bestScore", "coins" }));

			Console.WriteLine("== leaderboard");
			// Two rounds: each prints the cached answer the call returns and then waits for the
			// delegate's reply before the next request.
			for (int i = 0; i < 2; i++)
			{
				int answers = s_Caller.Answers;
				Console.WriteLine("> GetLeaderboard (cached) " + friends.GetLeaderboard(new string[] { "nickname", "bestScore" }, "bestScore", ListSortDirection.Descending, 3, 1));
				Until(() => s_Caller.Answers > answers);
			}

			Console.WriteLine("== store");
			// Subscribed before the first request so a refresh that changes the items is printed.
			client.StoreItemsChanged += delegate { Console.WriteLine("> StoreItemsChanged"); };
			Console.WriteLine("> getStoreItems (cached) " + client.getStoreItems(null, true));
			// These replies only refresh the client's cache and call no delegate, so a fixed wait
			// stands in for an answer.
			Wait(0.5f);
			Console.WriteLine("> getStoreItems coins " + client.getStoreItems("coins", true));
			Console.WriteLine("> getStoreItem no_ads " + client.getStoreItemNoExceptions("no_ads"));
			Wait(0.5f);

			Console.WriteLine("== news");
			Console.WriteLine("> getNews (cached) " + client.getNews());
			Wait(0.5f);
			Console.WriteLine("> getNews " + client.getNews());

			Console.WriteLine("== gifts");
			Console.WriteLine("> getGifts (cached) " + client.getGifts());
			Wait(0.5f);
			string gifts = client.getGifts();
			Console.WriteLine("> getGifts " + gifts);
			// The first listed gift is consumed only when the reply has a non-empty "gifts" list;
			// otherwise the step is skipped.
			List<Dictionary<string, object>> giftList = MIGSUtils.getListFromDictionary(gifts.dictionaryFromMIGSJson(), "gifts");
			if (giftList != null && giftList.Count > 0)
			{
				Call(() => client.consumeGiftNoExceptions(MIGSUtils.getIntFromDictionary(giftList[0], "giftId")));
			}

			Console.WriteLine("== rewards");
			// Each call answers through a delegate, so Call waits for that reply before the next
			// request.
			Call(() => client.getRewardsBalance());
			Call(() => client.consumeRewards(20));

			Console.WriteLine("== server time");
			Call(() => client.getServerTime());

			Console.WriteLine("== customer-support e-mail");
			client.emailCustomerSupport("Checkout support", "The belt stopped.");
			Wait(0.5f);
			// The result callback is registered before sending so the outcome of this send is
			// printed.
			EmailManager.SetResultCallback(delegate(bool success, string message) { Console.WriteLine("> e-mail result " + success + " " + message); });
			EmailManager.Instance.SendCustomerSupportEmail(id);
			Wait(0.5f);

			Console.WriteLine("== purchases");
			Dictionary<string, object> receipt = new Dictionary<string, object>();
			receipt.Add("errorCode", 0);
			receipt.Add("internalId", "coins_small");
			receipt.Add("receiptData", "{\"orderId\":\"order-1\",\"productId\":\"checkout.coins_small\"}");
			receipt.Add("transactionId", "order-1");
			receipt.Add("price", "0.99");
			// The billing check answers unpaid, so nothing is recorded: the client records only a paid purchase.
			Call(() => client.verifyAppStoreReceipt("googleStoreId", receipt));

			Console.WriteLine("== A/B values");
			Console.WriteLine("> GetInt beltSpeed " + ABTestManager.GetInt("checkout", "beltSpeed", 3));
			Console.WriteLine("> GetFloat frenzyRate " + ABTestManager.GetFloat("checkout", "frenzyRate", 1.5f));
			Console.WriteLine("> GetString cashierNote " + ABTestManager.GetString("checkout", "cashierNote", "Thank you!"));

			Console.WriteLine("== add-ons");
			Console.WriteLine("> GetAllAddOnsWithInterface(IConfigurable) " + AddOnManager.Instance.GetAllAddOnsWithInterface(typeof(IConfigurable)).Count + " add-ons");

			Console.WriteLine("== profile reset");
			client.resetProfile();
			Wait(0.5f);
			Console.WriteLine("> getProfile " + client.getProfileNoExceptions(null));

			// The engine session stops before the server it talks to.
			session.Stop();
			server.Stop();
			return 0;
		}

		/// <summary>
		/// Makes a call that answers through a delegate and runs frames until it has.
		/// </summary>
		static void Call(Action call)
		{
			// The snapshot is taken before the call so a reply that arrives during call() still
			// counts.
			int answers = s_Caller.Answers;
			call();
			Until(() => s_Caller.Answers > answers);
		}

		/// <summary>
		/// Runs frames, in real time, until done (at most ten seconds).
		/// </summary>
		static void Until(Func<bool> done)
		{
			// The ten-second cap keeps a reply that never comes from hanging the run.
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!done() && DateTime.UtcNow < end)
			{
				// Each pass steps one engine frame and sleeps 5 ms so real time moves for network
				// replies and timers.
				EngineHost.Step();
				System.Threading.Thread.Sleep(5);
			}
			// A timeout only prints a line; the caller goes on with its next step.
			if (!done())
			{
				Console.WriteLine("> (no answer)");
			}
		}

		/// <summary>
		/// Runs frames for that much real time, for the replies that only refresh the client's cache.
		/// </summary>
		static void Wait(float seconds)
		{
			// Built on Until, so waits longer than ten seconds stop at ten and print "(no
			// answer)".
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			Until(() => DateTime.UtcNow >= end);
		}
	}
}
