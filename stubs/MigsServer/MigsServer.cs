// Stand-in for the game-services (MIGS) server and the billing check behind it, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using LoopbackServerStandIn;

namespace MigsServerStandIn
{
	/// <summary>
	/// One request the server got: the call (the path after the deployment, e.g. "user/get-profile"),
	/// its headers, its posted data field and the body it was answered.
	/// </summary>
	public class MigsRequest
	{
		public string Call;
		public Dictionary<string, string> Headers;
		public string Data;
		public string Answer;
	}

	/// <summary>
	/// Answers the calls the client posts ("data=" + JSON) to "&lt;host&gt;&lt;deployment&gt;&lt;call&gt;". A
	/// deployment (from the data file) is a host and base path with the Authorization header it
	/// accepts; the migs-handshake header must be the SHA-1 of "data=" + the posted JSON + the game's
	/// private key. Wrong headers get HTTP 401, an unknown call HTTP 404; everything else HTTP 200
	/// with querySuccess, responseCode, dataPresent and message in the body. store, game/get-news,
	/// gift/get-gifts and user/get-friends carry an ETag and answer responseCode 304 without data
	/// when If-None-Match still matches. The games (key, store, news, support address) and the seed
	/// accounts come from the data file; accounts live in memory and, when a state file is given,
	/// are read from it at construction and written to it by Stop. No receipt is valid unless
	/// SetReceiptValid named it.
	/// </summary>
	public class MigsServer : LoopbackServer<MigsRequest>
	{
		public static string DefaultDataFilePath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "MigsServer", "MigsData.json"); }
		}

		private static readonly string[] ETagCalls = { "store", "game/get-news", "gift/get-gifts", "user/get-friends" };

		private readonly JsonObject m_data;
		private readonly JsonObject m_state;
		private readonly string m_stateFilePath;
		private readonly HashSet<string> m_validReceipts = new HashSet<string>();

		public MigsServer(string dataFilePath, string stateFilePath = null)
		{
			m_data = (JsonObject)JsonNode.Parse(File.ReadAllText(dataFilePath));
			m_stateFilePath = stateFilePath;
			if (stateFilePath != null && File.Exists(stateFilePath))
			{
				m_state = (JsonObject)JsonNode.Parse(File.ReadAllText(stateFilePath));
			}
			else
			{
				m_state = new JsonObject { ["accounts"] = m_data["accounts"].DeepClone(), ["nextGiftId"] = 1 };
			}
		}

		/// <summary>
		/// The host names the deployments answer for.
		/// </summary>
		public List<string> Hosts
		{
			get
			{
				List<string> hosts = new List<string>();
				foreach (KeyValuePair<string, JsonNode> d in (JsonObject)m_data["deployments"])
				{
					string host = d.Key.Substring(0, d.Key.IndexOf('/'));
					if (!hosts.Contains(host))
					{
						hosts.Add(host);
					}
				}
				return hosts;
			}
		}

		public override void Stop()
		{
			base.Stop();
			if (m_stateFilePath != null)
			{
				lock (m_state)
				{
					File.WriteAllText(m_stateFilePath, m_state.ToJsonString());
				}
			}
		}

		/// <summary>
		/// Makes two accounts friends (what the social network's friend list gives the real server).
		/// </summary>
		public void AddFriend(string rensaVelId, string friendId)
		{
			lock (m_state)
			{
				JsonObject a = Account(rensaVelId);
				JsonObject b = Account(friendId);
				if (a == null || b == null)
				{
					throw new ArgumentException("no such account");
				}
				if (!Contains(Field(a, "friends"), friendId))
				{
					Field(a, "friends").Add(friendId);
					Field(b, "friends").Add(rensaVelId);
				}
			}
		}

		/// <summary>
		/// One player sends another a gift; returns its giftId.
		/// </summary>
		public int SendGift(string fromId, string toId, string item, int amount)
		{
			lock (m_state)
			{
				JsonObject to = Account(toId);
				if (to == null || Account(fromId) == null)
				{
					throw new ArgumentException("no such account");
				}
				int giftId = (int)m_state["nextGiftId"];
				m_state["nextGiftId"] = giftId + 1;
				Field(to, "gifts").Add(new JsonObject { ["giftId"] = giftId, ["fromId"] = fromId, ["item"] = item, ["amount"] = amount, ["sent"] = Now() });
				return giftId;
			}
		}

		/// <summary>
		/// Adds to an account's reward balance (what an offer partner's credit does).
		/// </summary>
		public void CreditReward(string rensaVelId, int amount)
		{
			lock (m_state)
			{
				JsonObject account = Account(rensaVelId);
				if (account == null)
				{
					throw new ArgumentException("no such account");
				}
				account["rewards"] = Rewards(account) + amount;
			}
		}

		/// <summary>
		/// Test-only: the billing check will find this receipt paid.
		/// </summary>
		public void SetReceiptValid(string receiptData)
		{
			lock (m_state)
			{
				m_validReceipts.Add(receiptData);
			}
		}

		/// <summary>
		/// The account's profile for a game as JSON, or null.
		/// </summary>
		public string GetProfile(string rensaVelId, string gameId)
		{
			lock (m_state)
			{
				JsonObject account = Account(rensaVelId);
				JsonNode profile = account == null ? null : Games(account)[gameId];
				return profile == null ? null : profile.ToJsonString();
			}
		}

		public void SetProfile(string rensaVelId, string gameId, string profileJSON)
		{
			lock (m_state)
			{
				Games(Account(rensaVelId))[gameId] = JsonNode.Parse(profileJSON);
			}
		}

		protected override void Fail(HttpListenerContext context, Exception e)
		{
			Write(context.Response, 500, Result(false, 500, e.Message), null);
		}

		protected override void Answer(HttpListenerContext context)
		{
			lock (m_state)
			{
				AnswerCall(context);
			}
		}

		private void AnswerCall(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			Dictionary<string, string> headers = HeadersOf(request);
			string body;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			string dataText = null;
			foreach (string pair in body.Split('&'))
			{
				if (pair.StartsWith("data=", StringComparison.Ordinal))
				{
					dataText = WebUtility.UrlDecode(pair.Substring(5));
				}
			}

			string host;
			if (!headers.TryGetValue("X-Original-Host", out host))
			{
				headers.TryGetValue("Host", out host);
			}
			string where = host + request.Url.AbsolutePath;
			string deployment = null;
			foreach (KeyValuePair<string, JsonNode> d in (JsonObject)m_data["deployments"])
			{
				if (where.StartsWith(d.Key, StringComparison.Ordinal) && (deployment == null || d.Key.Length > deployment.Length))
				{
					deployment = d.Key;
				}
			}
			MigsRequest seen = new MigsRequest();
			seen.Call = deployment == null ? where : where.Substring(deployment.Length);
			seen.Headers = headers;
			seen.Data = dataText;
			Record(seen);
			if (deployment == null)
			{
				Reply(seen, context.Response, 404, Result(false, 404, "Not found: " + where), null);
				return;
			}

			string authorization;
			headers.TryGetValue("Authorization", out authorization);
			if (authorization != (string)m_data["deployments"][deployment])
			{
				Reply(seen, context.Response, 401, Result(false, 401, "Missing or wrong Authorization"), null);
				return;
			}

			JsonObject data = null;
			try
			{
				data = dataText == null ? null : JsonNode.Parse(dataText) as JsonObject;
			}
			catch (Exception)
			{
			}
			if (data == null)
			{
				Reply(seen, context.Response, 400, Result(false, 400, "No data object"), null);
				return;
			}

			string gameId = Text(data, "gameId");
			JsonObject game = gameId == null ? null : m_data["games"][gameId] as JsonObject;
			string handshake;
			headers.TryGetValue("migs-handshake", out handshake);
			if (game == null || handshake != Sha1("data=" + dataText + (string)game["privateKey"]))
			{
				Reply(seen, context.Response, 401, Result(false, 401, "Missing or wrong migs-handshake"), null);
				return;
			}

			JsonObject answer = Call(seen.Call, data, gameId, game);
			if (answer == null)
			{
				Reply(seen, context.Response, 404, Result(false, 404, "Not found: " + seen.Call), null);
				return;
			}

			string etag = null;
			if (Array.IndexOf(ETagCalls, seen.Call) >= 0 && (bool)answer["querySuccess"])
			{
				JsonObject payload = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> field in answer)
				{
					if (field.Key != "querySuccess" && field.Key != "responseCode" && field.Key != "dataPresent" && field.Key != "message")
					{
						payload[field.Key] = field.Value == null ? null : field.Value.DeepClone();
					}
				}
				etag = "\"" + Sha1(payload.ToJsonString()) + "\"";
				string ifNoneMatch;
				if (headers.TryGetValue("If-None-Match", out ifNoneMatch) && ifNoneMatch == etag)
				{
					answer = Result(true, 304, "Not modified");
				}
			}
			Reply(seen, context.Response, 200, answer, etag);
		}

		/// <summary>
		/// The answer to one call, or null for an unknown call.
		/// </summary>
		private JsonObject Call(string call, JsonObject data, string gameId, JsonObject game)
		{
			switch (call)
			{
			case "user/find-or-create-dmoid":
				return FindOrCreate(data, gameId);
			case "user/get-profile-with-external-id":
				return GetProfileWithExternalId(data, gameId);
			case "store":
				return Data(new JsonObject { ["storeItems"] = game["storeItems"].DeepClone() });
			case "game/get-news":
				JsonArray news = new JsonArray();
				foreach (JsonNode item in (JsonArray)game["news"])
				{
					if ((string)item["lang"] == Text(data, "lang"))
					{
						news.Add(item.DeepClone());
					}
				}
				return Data(new JsonObject { ["news"] = news });
			case "game/get-misc-configuration":
				return Data(new JsonObject { ["supportEmailAddress"] = (string)game["supportEmailAddress"] });
			case "time":
				return Data(new JsonObject { ["timestamp"] = Now() });
			case "verify-purchase":
			case "verify-purchase/amazon":
			case "verify-purchase/google":
			case "verify-purchase/facebook":
				string receipt = Text(data, "receiptData");
				if (receipt == null || !m_validReceipts.Contains(receipt))
				{
					return Result(false, 412, "Receipt is not paid");
				}
				return Data(new JsonObject { ["verified"] = true });
			}

			string[] accountCalls = { "user/get-profile", "user/update-profile", "user/get-friends", "user/update-friends", "user/assign-external-id",
				"gift/get-gifts", "gift/consume-gift", "offer-reward/get-reward", "offer-reward/consume-reward",
				"user/record-purchase", "user/get-new-facebook-purchases", "user/acknowledge-purchase" };
			if (Array.IndexOf(accountCalls, call) < 0)
			{
				return null;
			}
			JsonObject account = Account(Text(data, "ELVOFENId"));
			if (account == null)
			{
				return Result(false, 404, "No account " + Text(data, "ELVOFENId"));
			}

			switch (call)
			{
			case "user/get-profile":
				return Data(new JsonObject { ["account"] = AccountFor(account, gameId) });
			case "user/update-profile":
				JsonObject fields = data["gameFields"] as JsonObject;
				if (fields == null)
				{
					return Result(false, 400, "No gameFields object");
				}
				Games(account)[gameId] = fields.DeepClone();
				return Result(true, 200, "Profile updated");
			case "user/get-friends":
				return Data(new JsonObject { ["friends"] = Friends(account, gameId, Text(data, "friendFields"), Text(data, "sortBy"), Text(data, "sortDirection")) });
			case "user/update-friends":
				account["fbAuth"] = Text(data, "fbAuth");
				return Result(true, 200, "Friends updated");
			case "user/assign-external-id":
				string type = Text(data, "external_id_type");
				string id = Text(data, "external_id");
				JsonObject holder = ExternalAccount(type, id);
				if (type == null || id == null || (holder != null && holder != account))
				{
					return Result(false, 409, "External id missing or held by another account");
				}
				ExternalIds(account)[type] = id;
				return Result(true, 200, "External id assigned");
			case "gift/get-gifts":
				return Data(new JsonObject { ["gifts"] = Field(account, "gifts").DeepClone() });
			case "gift/consume-gift":
				JsonArray gifts = Field(account, "gifts");
				foreach (JsonNode gift in gifts)
				{
					if ((int)gift["giftId"] == Number(data, "giftId"))
					{
						gifts.Remove(gift);
						return Result(true, 200, "Gift consumed");
					}
				}
				return Result(false, 404, "No gift " + Number(data, "giftId"));
			case "offer-reward/get-reward":
				return Data(new JsonObject { ["currency"] = Rewards(account).ToString(CultureInfo.InvariantCulture) });
			case "offer-reward/consume-reward":
				int amount = Number(data, "currency");
				if (amount <= 0 || amount > Rewards(account))
				{
					return Result(false, 412, "Cannot consume " + amount + " of " + Rewards(account));
				}
				account["rewards"] = Rewards(account) - amount;
				return Data(new JsonObject { ["currency"] = Rewards(account).ToString(CultureInfo.InvariantCulture) });
			case "user/record-purchase":
				string transactionId = Text(data, "transactionId");
				if (transactionId == null || Text(data, "internalId") == null || Purchase(account, transactionId) != null)
				{
					return Result(false, 409, "Purchase missing or already recorded");
				}
				Field(account, "purchases").Add(new JsonObject { ["transactionId"] = transactionId, ["internalId"] = Text(data, "internalId"), ["total"] = Text(data, "total"), ["timestamp"] = Text(data, "timestamp"), ["acknowledged"] = false });
				return Result(true, 200, "Purchase recorded");
			case "user/get-new-facebook-purchases":
				// Nothing here has a separate checkout, so every recorded purchase not yet acknowledged is new.
				JsonArray unacknowledged = new JsonArray();
				foreach (JsonNode purchase in Field(account, "purchases"))
				{
					if (!(bool)purchase["acknowledged"])
					{
						unacknowledged.Add(purchase.DeepClone());
					}
				}
				return Data(new JsonObject { ["newPurchases"] = unacknowledged.ToJsonString() });
			case "user/acknowledge-purchase":
				// The client names the field "tranactionId".
				JsonObject acknowledged = Purchase(account, Text(data, "tranactionId"));
				if (acknowledged == null)
				{
					return Result(false, 404, "No purchase " + Text(data, "tranactionId"));
				}
				acknowledged["acknowledged"] = true;
				return Result(true, 200, "Purchase acknowledged");
			}
			return null;
		}

		private JsonObject FindOrCreate(JsonObject data, string gameId)
		{
			string deviceId = Text(data, "deviceId");
			if (string.IsNullOrEmpty(deviceId))
			{
				return Result(false, 400, "No deviceId");
			}
			foreach (JsonNode node in (JsonArray)m_state["accounts"])
			{
				if (Contains(Field((JsonObject)node, "deviceIds"), deviceId))
				{
					JsonObject found = Data(new JsonObject { ["account"] = AccountFor((JsonObject)node, gameId) });
					found["message"] = "Account found";
					return found;
				}
			}
			JsonObject account = new JsonObject { ["_id"] = Guid.NewGuid().ToString("N").Substring(0, 24), ["deviceIds"] = new JsonArray(deviceId) };
			((JsonArray)m_state["accounts"]).Add(account);
			JsonObject created = Data(new JsonObject { ["account"] = AccountFor(account, gameId) });
			created["message"] = "Account created";
			return created;
		}

		private JsonObject GetProfileWithExternalId(JsonObject data, string gameId)
		{
			JsonObject account = ExternalAccount(Text(data, "external_id_type"), Text(data, "external_id"));
			if (account == null)
			{
				return Result(false, 404, "No account with that external id");
			}
			return Data(new JsonObject { ["account"] = AccountFor(account, gameId) });
		}

		/// <summary>
		/// Each friend with a Facebook id: the asked profile fields (all when none are named), the sort
		/// field and fbId, sorted numerically on the sort field.
		/// </summary>
		private JsonArray Friends(JsonObject account, string gameId, string friendFields, string sortBy, string sortDirection)
		{
			List<JsonObject> friends = new List<JsonObject>();
			foreach (JsonNode friendId in Field(account, "friends"))
			{
				JsonObject friend = Account((string)friendId);
				string fbId = friend == null ? null : (string)ExternalIds(friend)["facebook"];
				if (fbId == null)
				{
					continue;
				}
				JsonObject profile = Games(friend)[gameId] as JsonObject ?? new JsonObject();
				JsonObject entry = new JsonObject();
				foreach (KeyValuePair<string, JsonNode> field in profile)
				{
					bool asked = string.IsNullOrEmpty(friendFields) || Array.IndexOf(friendFields.Split(','), field.Key) >= 0 || field.Key == sortBy;
					if (asked)
					{
						entry[field.Key] = field.Value == null ? null : field.Value.DeepClone();
					}
				}
				entry["fbId"] = fbId;
				friends.Add(entry);
			}
			friends.Sort(delegate(JsonObject a, JsonObject b)
			{
				int order = SortValue(a, sortBy).CompareTo(SortValue(b, sortBy));
				return sortDirection == "desc" ? -order : order;
			});
			JsonArray result = new JsonArray();
			foreach (JsonObject f in friends)
			{
				result.Add(f);
			}
			return result;
		}

		private static double SortValue(JsonObject entry, string field)
		{
			JsonNode value = field == null ? null : entry[field];
			double number;
			if (value == null || !double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return 0;
			}
			return number;
		}

		/// <summary>
		/// The account as the client sees it: its id and, under "game_&lt;gameId&gt;", that game's profile.
		/// </summary>
		private static JsonObject AccountFor(JsonObject account, string gameId)
		{
			JsonObject result = new JsonObject { ["_id"] = (string)account["_id"] };
			JsonNode profile = Games(account)[gameId];
			if (profile != null)
			{
				result["game_" + gameId] = profile.DeepClone();
			}
			return result;
		}

		private JsonObject Account(string rensaVelId)
		{
			foreach (JsonNode node in (JsonArray)m_state["accounts"])
			{
				if (rensaVelId != null && (string)node["_id"] == rensaVelId)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}

		private JsonObject ExternalAccount(string type, string id)
		{
			foreach (JsonNode node in (JsonArray)m_state["accounts"])
			{
				if (type != null && id != null && (string)ExternalIds((JsonObject)node)[type] == id)
				{
					return (JsonObject)node;
				}
			}
			return null;
		}

		private static JsonObject Purchase(JsonObject account, string transactionId)
		{
			foreach (JsonNode purchase in Field(account, "purchases"))
			{
				if ((string)purchase["transactionId"] == transactionId)
				{
					return (JsonObject)purchase;
				}
			}
			return null;
		}

		private static JsonObject Games(JsonObject account)
		{
			if (account["games"] == null)
			{
				account["games"] = new JsonObject();
			}
			return (JsonObject)account["games"];
		}

		private static int Rewards(JsonObject account)
		{
			return account["rewards"] == null ? 0 : (int)account["rewards"];
		}

		/// <summary>
		/// The account's list (friends, gifts, purchases, deviceIds), made empty when missing.
		/// </summary>
		private static JsonArray Field(JsonObject account, string name)
		{
			if (account[name] == null)
			{
				account[name] = new JsonArray();
			}
			return (JsonArray)account[name];
		}

		private static JsonObject ExternalIds(JsonObject account)
		{
			if (account["externalIds"] == null)
			{
				account["externalIds"] = new JsonObject();
			}
			return (JsonObject)account["externalIds"];
		}

		private static bool Contains(JsonArray list, string value)
		{
			foreach (JsonNode item in list)
			{
				if ((string)item == value)
				{
					return true;
				}
			}
			return false;
		}

		private static string Text(JsonObject data, string key)
		{
			JsonValue value = data[key] as JsonValue;
			string text;
			return value != null && value.TryGetValue(out text) ? text : null;
		}

		private static int Number(JsonObject data, string key)
		{
			JsonValue value = data[key] as JsonValue;
			int number;
			return value != null && value.TryGetValue(out number) ? number : 0;
		}

		private static JsonObject Result(bool success, int responseCode, string message)
		{
			return new JsonObject { ["querySuccess"] = success, ["responseCode"] = responseCode, ["dataPresent"] = false, ["message"] = message };
		}

		private static JsonObject Data(JsonObject fields)
		{
			JsonObject result = Result(true, 200, "OK");
			result["dataPresent"] = true;
			foreach (KeyValuePair<string, JsonNode> field in new List<KeyValuePair<string, JsonNode>>(fields))
			{
				fields.Remove(field.Key);
				result[field.Key] = field.Value;
			}
			return result;
		}

		private static void Reply(MigsRequest seen, HttpListenerResponse response, int httpStatus, JsonObject body, string etag)
		{
			seen.Answer = body.ToJsonString();
			Write(response, httpStatus, body, etag);
		}

		private static void Write(HttpListenerResponse response, int httpStatus, JsonObject body, string etag)
		{
			if (etag != null)
			{
				response.AddHeader("ETag", etag);
			}
			WriteJson(response, httpStatus, body.ToJsonString());
		}
	}
}
