using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using GcsServerStandIn;
using Host;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.GCS;
using RensaVel.Localization;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The GCS client against the configuration-server stand-in. The client keeps static state: GCS.Instance, the
	/// requester's queue and flags, and isUsingAPIV1. So every test (run one after
	/// another, see TestGame.cs) starts a fresh engine (EngineHost.Reset destroys the last GCS, so the next one becomes
	/// Instance), uses a data folder of its own, and first puts the requester's static flags back as a new process
	/// has them (FreshProcess); any order of the tests then works.
	/// </summary>
	public class GcsTests : IDisposable
	{
		const string HOST = "api.configservice.example";
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own GUID folder, and no
		/// test's caches can feed another.
		/// </summary>
		readonly string m_Dir = Path.Combine(Path.GetTempPath(), "checkout-gcs-tests", Guid.NewGuid().ToString("N"));
		/// <summary>
		/// All console output, from the client and from the game, lands here. Tests search it for
		/// log lines, sometimes only from a saved length onwards.
		/// </summary>
		readonly StringWriter m_Log = new StringWriter();
		readonly TextWriter m_PreviousOut = Console.Out;
		/// <summary>
		/// TimeOutTime is static and one test lowers it, so it is saved here and put back in
		/// Dispose.
		/// </summary>
		readonly float m_PreviousTimeOut = GCS.TimeOutTime;
		HostSession m_Session;
		ConfigServer m_Server;
		/// <summary>
		/// The game time, in Time.time seconds, that the last Sync took.
		/// </summary>
		float m_Took;

		public GcsTests()
		{
			Directory.CreateDirectory(m_Dir);
			Console.SetOut(m_Log);
			// GcsRequester and its fields are reached by name through NonPublic reflection. If
			// either is renamed, GetType or GetField gives null and this constructor throws, so
			// every test fails.
			Type requester = typeof(GCS).Assembly.GetType("RensaVel.GCS.GcsRequester");
			requester.GetField("processRequest", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			requester.GetField("isUsingAPIV1", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
		}

		public void Dispose()
		{
			// A test may start a session, a server or neither, so each one is stopped only if it
			// exists.
			if (m_Session != null) m_Session.Stop();
			if (m_Server != null) m_Server.Stop();
			GCS.TimeOutTime = m_PreviousTimeOut;
			Console.SetOut(m_PreviousOut);
		}

		// ---- the jobs, through InitActionGCS as the game starts ----

		[Fact]
		public void StartFetchesTheConfigurationAndWritesTheCaches()
		{
			// In a new data folder the client has no cache, so it asks lastupdated and then
			// getconfig.
			StartGame(WriteData("v1", DateTime.UtcNow.AddMinutes(-1)));

			List<ConfigRequest> asked = m_Session.ConfigServer.Requests;
			Assert.Equal(new[] { "/gcs/v2/lastupdated/checkout", "/gcs/v2/getconfig/checkout" }, asked.Select(r => r.Path));
			Assert.Equal("appVersionCode=1.0.0&propertyStatus=live", asked[1].Query);
			// Only the length of the API key header is checked, not its value.
			Assert.Equal(40, asked[1].Headers["gcs-api-key"].Length);
			Assert.Contains("InitActionGCS GCSInitDone success = True", m_Log.ToString());
			// The server's links were moved to tests.example/v1, so finding them in GCS.cache
			// shows that the fetched data was written, not the seed.
			Assert.Contains("tests.example/v1/terms", File.ReadAllText(m_Dir + "/Caches/GCS/GCS.cache"));
			Assert.Contains("Last Modified~", File.ReadAllText(m_Dir + "/Caches/GCS/Version.txt"));
			Assert.Equal("https://tests.example/v1/terms", GCS.Instance.queryValue("parameters", "LINK_TOS", false, "en"));
		}

		[Fact]
		public void SecondStartWithNothingNewerAsksOnlyLastUpdated()
		{
			string data = WriteData("v1", DateTime.UtcNow.AddMinutes(-1));
			StartGame(data);
			// The log length before the second start lets the later checks read only the second
			// run's output.
			int mark = m_Log.ToString().Length;
			// The second StartGame stops the first session and starts a new one on the same
			// folder. The asserted requests are those of the new session's server. The data is
			// unchanged, so lastupdated reports nothing newer and no getconfig follows.
			StartGame(data);

			Assert.Equal(new[] { "/gcs/v2/lastupdated/checkout" }, m_Session.ConfigServer.Requests.Select(r => r.Path));
			string second = m_Log.ToString().Substring(mark);
			Assert.Contains("No new DB", second);
			Assert.Contains("InitActionGCS GCSInitDone success = True", second);
			Assert.Equal("https://tests.example/v1/terms", GCS.Instance.queryValue("parameters", "LINK_TOS", false, "en"));
		}

		[Fact]
		public void WithoutTheServerStartUpCompletesWithinTimeOutTimeAndThePlayGoesOn()
		{
			StartGame(null);

			// Time.time is game time, so start-up without a server must finish within 10 game
			// seconds.
			Assert.True(Time.time < 10f);
			Assert.Contains("InitActionGCS GCSInitDone success = True", m_Log.ToString());
			Assert.Contains("All init actions complete", m_Log.ToString());
			Assert.Equal("AgeGate", StateMachine.Instance.CurrentState.name);
			// the seed copied out of Resources still has the links
			Assert.Equal("https://www.checkout-game.example/terms", GCS.Instance.queryValue("parameters", "LINK_TOS", false, "en"));
		}

		[Fact]
		public void WithGcsDisabledStartUpCompletes()
		{
			// ForceDisableGCS is static, so the finally block turns it off again even when the
			// start fails and later tests would otherwise inherit it.
			GCS.ForceDisableGCS = true;
			try
			{
				StartGame(null);
			}
			finally
			{
				GCS.ForceDisableGCS = false;
			}
			Assert.Contains("All init actions complete", m_Log.ToString());
		}

		[Fact]
		public void AboutOpensTheLinksOfTheServersDataAfterTheConfirm()
		{
			StartGame(WriteData("v1", DateTime.UtcNow.AddMinutes(-1)));
			// Terms is tapped twice: the cancelled confirm opens nothing, so only three URLs are
			// logged, one per ok.
			foreach (string c in new[] { "tap Key2", "tap Key5", "tap Enter", "wait 3", "tap OptionsButton", "wait 2", "tap AboutButton", "wait 2",
				"tap Terms", "alert cancel", "tap Terms", "alert ok", "tap Privacy", "alert ok", "tap Support", "alert ok" })
			{
				m_Session.Execute(c);
				// The refused licence check's alert is answered first.
				while (AlertDialog.AlertDialog.Pending == LocUtil.Localize("{LICENSE_ERROR}"))
					m_Session.Execute("alert ok");
			}

			Assert.Equal("About", StateMachine.Instance.CurrentState.name);
			Assert.Equal("Version 1.0.0", GameObject.Find("Version").GetComponent<UITextRect>().Text);
			// The logged prefix "Application.OpenURL: " is 21 characters, so Substring(21) keeps
			// the URL, and Trim drops a trailing '\r' left by splitting on '\n'.
			string[] opened = m_Log.ToString().Split('\n').Where(l => l.StartsWith("Application.OpenURL: ")).Select(l => l.Substring(21).Trim()).ToArray();
			Assert.Equal(new[] { "https://tests.example/v1/terms", "https://tests.example/v1/privacy", "https://tests.example/v1/support" }, opened);
		}

		// ---- what the client rests on, through the GCS component ----

		[Fact]
		public void NewerDataIsFetchedNotNewerIsNot()
		{
			// WriteData stamps the data file with this time. The later rewrite is only one second
			// newer, which this test shows is enough to bring a fetch.
			DateTime written = DateTime.UtcNow.AddMinutes(-10);
			GCS gcs = StartClient(WriteData("v1", written));
			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V2)));
			// Request counts grow by two per fetch and by one per sync with nothing new: 2, then
			// 3, then 5 after the rewrite.
			Assert.Equal(2, m_Server.Requests.Count);

			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V2)));
			Assert.Equal(3, m_Server.Requests.Count);

			WriteData("v2", written.AddSeconds(1));
			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V2)));
			Assert.Equal(5, m_Server.Requests.Count);
			Assert.Equal("https://tests.example/v2/terms", gcs.queryValue("parameters", "LINK_TOS", false, "en"));

			// a V1 server after the V2 one
			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V1)));
			// Requests[5] is the sixth request, the first of the V1 sync, and it must use the v1
			// path.
			Assert.Equal("/gcs/v1/lastupdated/checkout", m_Server.Requests[5].Path);
		}

		[Fact]
		public void V1ErrorStatusEndsTheSync()
		{
			GCS gcs = StartClient(WriteData("v1", DateTime.UtcNow.AddMinutes(-1)));

			// An unknown app name gets an error answer to lastupdated, which ends that sync with
			// only one request, yet Sync still reports GCS_INIT_SUCCESS. A V1 request carries no
			// gcs-api-key header.
			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V1, "no-such-app")));
			Assert.Contains("Bad request to Server Unknown app: no-such-app", m_Log.ToString());
			Assert.Equal(new[] { "/gcs/v1/lastupdated/no-such-app" }, m_Server.Requests.Select(r => r.Path));
			Assert.False(m_Server.Requests[0].Headers.ContainsKey("gcs-api-key"));

			// the next sync is sent
			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V1)));
			// A following sync with the right name reaches getconfig, so the error left nothing
			// behind that blocks requests.
			Assert.Equal("/gcs/v1/getconfig/checkout", m_Server.Requests.Last().Path);
		}

		[Fact]
		public void ServerThatNeverAnswersIsGivenUpAfterTimeOutTime()
		{
			// accepts the connection (the system's backlog) but never answers
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			try
			{
				GCS gcs = StartClient(null);
				// The host is mapped after StartClient, because StartClient clears WWWHosts.
				WWWHosts.Map(HOST, "127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
				GCS.TimeOutTime = 3f;

				Assert.Equal(GCS.GCS_INIT_CANCELED, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V2)));
				// With TimeOutTime at 3, the game time measured by Sync must land between 2.9 and
				// 3.2, which allows for the size of an engine step.
				Assert.InRange(m_Took, 2.9f, 3.2f);
				Assert.Contains("[ELVOFEN_GCS] Server Timeout", m_Log.ToString());
			}
			finally
			{
				silent.Stop();
			}
		}

		[Fact]
		public void SeedFilesAreCopiedOverAnOlderCacheAndAnswerWithoutTheServer()
		{
			// The prepared cache holds version 0 and unrelated JSON. After the sync, all three
			// files must equal the seeds from Resources/GCS, with the seed GCS.txt written as
			// GCS.cache.
			Directory.CreateDirectory(m_Dir + "/Caches/GCS");
			File.WriteAllText(m_Dir + "/Caches/DataVersion.txt", "version = 0;");
			File.WriteAllText(m_Dir + "/Caches/GCS/GCS.cache", "{\"old\":{}}");
			// a port nobody listens on: the request fails at once
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			GCS gcs = StartClient(null);
			WWWHosts.Map(HOST, "127.0.0.1:" + port);

			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V2)));
			string seeds = Path.Combine(AppContext.BaseDirectory, "Resources", "GCS");
			Assert.Equal(File.ReadAllText(seeds + "/DataVersion.txt"), File.ReadAllText(m_Dir + "/Caches/DataVersion.txt"));
			Assert.Equal(File.ReadAllText(seeds + "/Version.txt"), File.ReadAllText(m_Dir + "/Caches/GCS/Version.txt"));
			Assert.Equal(File.ReadAllText(seeds + "/GCS.txt"), File.ReadAllText(m_Dir + "/Caches/GCS/GCS.cache"));
			Assert.Equal("https://www.checkout-game.example/terms", gcs.queryValue("parameters", "LINK_TOS", false, "en"));
		}

		[Fact]
		public void QueryValueConvertsOnlyWithEnforceType()
		{
			// The extra properties are SPEED, numeric "2.5"; SOUND, boolean with a JSON true;
			// NAME, numeric but not a number; and PLAIN, with no type and the number 7.
			GCS gcs = StartClient(WriteData("v1", DateTime.UtcNow.AddMinutes(-1),
				Property("SPEED", "numeric", "2.5"), Property("SOUND", "boolean", true), Property("NAME", "numeric", "fast"),
				new JsonObject { ["code"] = "PLAIN", ["values"] = new JsonArray(new JsonObject { ["language"] = "en", ["value"] = 7 }) }));
			Assert.Equal(GCS.GCS_INIT_SUCCESS, Sync(gcs, Settings(ServerStatus.ServerStatus_Prod_V2)));

			// Without enforceType, values come back as stored: "2.5" stays a string and SOUND
			// stays a bool.
			Assert.Equal("2.5", gcs.queryValue("parameters", "SPEED", false, "en"));
			// With enforceType, a numeric value is parsed to a float.
			Assert.Equal(2.5f, gcs.queryValue("parameters", "SPEED", true, "en"));
			// A null language gives the same answer as "en", the default language in Settings.
			Assert.Equal(2.5f, gcs.queryValue("parameters", "SPEED", true, null));
			Assert.Equal(true, gcs.queryValue("parameters", "SOUND", false, "en"));
			// A boolean value comes back as the string "True", NAME's "fast" cannot be parsed and
			// stays as it is, and the untyped 7 becomes "7".
			Assert.Equal("True", gcs.queryValue("parameters", "SOUND", true, "en"));
			Assert.Equal("fast", gcs.queryValue("parameters", "NAME", true, "en"));
			// "fr" gives null, because each property has only an English value.
			Assert.Null(gcs.queryValue("parameters", "SPEED", true, "fr"));
			Assert.Null(gcs.queryValue("parameters", "NONE", true, "en"));
			Assert.Equal("7", gcs.queryValue("parameters", "PLAIN", true, "en"));
		}

		[Fact]
		public void FirstSaveWithoutVersionFileWritesTheCacheFile()
		{
			// Here the JSON response handler is driven directly through reflection: onUpdate gets
			// an empty sections list, then onUpdateDone runs. The folder is new, so there is no
			// Version.txt, and the cache file must still be written, as "{}".
			Type type = typeof(GCS).Assembly.GetType("RensaVel.GCS.GcsResponseHandlerJson");
			object handler = Activator.CreateInstance(type, Settings(ServerStatus.ServerStatus_Prod_V2));
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			type.GetMethod("onUpdate", flags).Invoke(handler, new object[] { new Dictionary<string, object> { ["sections"] = new List<object>() }, EventArgs.Empty });
			type.GetMethod("onUpdateDone", flags).Invoke(handler, new object[] { EventArgs.Empty });

			Assert.Equal("{}", File.ReadAllText(m_Dir + "/Caches/GCS/GCS.cache"));
		}

		// ---- helpers ----

		/// <summary>The stand-in's own data, its links moved to https://tests.example/&lt;tag&gt;/..., extra properties
		/// added, written at that time.</summary>
		string WriteData(string tag, DateTime writtenUtc, params JsonObject[] extra)
		{
			string file = Path.Combine(m_Dir, "GcsData.json");
			JsonNode data = JsonNode.Parse(File.ReadAllText(ConfigServer.DefaultDataFilePath));
			JsonArray properties = (JsonArray)data["apps"]["checkout"]["sections"][0]["propertyGroups"][0]["properties"];
			foreach (JsonNode p in properties)
				p["values"][0]["value"] = ((string)p["values"][0]["value"]).Replace("www.checkout-game.example", "tests.example/" + tag);
			foreach (JsonObject p in extra)
				properties.Add(p);
			File.WriteAllText(file, data.ToJsonString());
			// The time is set after writing, because writing sets the file's time to now.
			File.SetLastWriteTimeUtc(file, writtenUtc);
			return file;
		}

		static JsonObject Property(string code, string type, JsonNode value)
		{
			// Builds a property with one English value.
			return new JsonObject { ["code"] = code, ["type"] = type, ["values"] = new JsonArray(new JsonObject { ["language"] = "en", ["value"] = value }) };
		}

		/// <summary>Starts the game as host/ does, on this test's data folder (no server when dataFile is null).</summary>
		void StartGame(string dataFile)
		{
			// The previous session is stopped first, so two starts in one test share the folder
			// but never run at the same time.
			if (m_Session != null)
				m_Session.Stop();
			// This is set before the session starts, so the game's caches go under this test's
			// folder.
			EngineHost.PersistentDataPath = m_Dir;
			m_Session = new HostSession(m_Log);
			m_Session.Start(dataFile);
		}

		/// <summary>A fresh engine with one GCS component, and the server on the host the client names.</summary>
		GCS StartClient(string dataFile)
		{
			EngineHost.Reset();
			// Clearing WWWHosts drops earlier mappings. When dataFile is null, no host is mapped
			// here, and the caller maps its own.
			WWWHosts.Clear();
			EngineHost.PersistentDataPath = m_Dir;
			if (dataFile != null)
			{
				m_Server = new ConfigServer(dataFile);
				m_Server.Start();
				WWWHosts.Map(HOST, "127.0.0.1:" + m_Server.Port);
			}
			return new GameObject("GCS").AddComponent<GCS>();
		}

		GcsSettings Settings(ServerStatus server, string appName = "checkout")
		{
			GcsSettings settings = new GcsSettings();
			settings.appName = appName;
			settings.gcsAppVersion = "1.0.0";
			settings.server = server;
			settings.dataStatuses = new List<DataStatus> { DataStatus.DataStatus_Live };
			// The API version is chosen by enum order: every ServerStatus from ServerStatus_Dev_V2
			// upward gives 2, and every one below gives 1.
			settings.APIVersion = server >= ServerStatus.ServerStatus_Dev_V2 ? 2 : 1;
			settings.appSecret = "checkout-app-secret";
			settings.defaultLanguage = "en";
			// These cache paths are the ones the tests read files from.
			settings.appDataCacheDirectory = m_Dir + "/Caches";
			settings.gcsAppDataCacheDirectory = m_Dir + "/Caches/GCS";
			return settings;
		}

		/// <summary>One sync as InitActionGCS runs it (init, unlock, process new data); the init callback's result.</summary>
		string Sync(GCS gcs, GcsSettings settings)
		{
			string result = null;
			// When new data has arrived, the result is recorded only after process finishes, so
			// Sync returns with the data already processed.
			gcs.init(settings, delegate (bool success, string r)
			{
				if (gcs.hasUnprocessedData)
					gcs.process(delegate { result = r; });
				else
					result = r;
			});
			gcs.lockCache(false);
			float start = Time.time;
			// The loop gives up after 900 steps and returns null if the callback never ran. m_Took
			// records the game time that passed.
			for (int i = 0; i < 900 && result == null; i++)
				EngineHost.Step();
			m_Took = Time.time - start;
			return result;
		}
	}
}
