// Stand-in for the remote configuration server the GCS client asks (lastupdated and getconfig, API V1 and V2), on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using LoopbackServerStandIn;

namespace GcsServerStandIn
{
	/// <summary>
	/// One request the server got, as it arrived.
	/// </summary>
	public class ConfigRequest
	{
		public string Path;
		public string Query;
		public Dictionary<string, string> Headers;
	}

	/// <summary>
	/// Serves "&lt;deployment&gt;lastupdated/&lt;app&gt;" and "&lt;deployment&gt;getconfig/&lt;app&gt;?propertyStatus=..."
	/// from its data file, which is read again on every request. The data's last-modified time is
	/// the file's write time (whole seconds, UTC). A deployment is a base path such as "/dev/gcs/v1/"
	/// with the API key it accepts in the Authorization header ("FD &lt;key&gt;"); V2 deployments also
	/// check the gcs-api-key header: SHA-1 of the app secret + "/api" + the URL from "/v2/" on.
	/// V1 answers HTTP 200 with a "response" block carrying status, message and timestamp;
	/// V2 answers errors with an HTTP error status.
	/// </summary>
	public class ConfigServer : LoopbackServer<ConfigRequest>
	{
		public static string DefaultDataFilePath
		{
			get { return System.IO.Path.Combine(AppContext.BaseDirectory, "GcsServer", "GcsData.json"); }
		}

		private string m_dataFilePath;

		public ConfigServer(string dataFilePath)
		{
			m_dataFilePath = dataFilePath;
		}

		public DateTime LastModified
		{
			get
			{
				DateTime t = File.GetLastWriteTimeUtc(m_dataFilePath);
				return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			}
		}

		protected override void Fail(HttpListenerContext context, Exception e)
		{
			Write(context.Response, 500, new JsonObject { ["message"] = e.Message });
		}

		protected override void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string rawUrl = request.RawUrl;
			int q = rawUrl.IndexOf('?');
			string path = q < 0 ? rawUrl : rawUrl.Substring(0, q);
			string query = q < 0 ? string.Empty : rawUrl.Substring(q + 1);

			ConfigRequest seen = new ConfigRequest();
			seen.Path = path;
			seen.Query = query;
			seen.Headers = HeadersOf(request);
			Record(seen);

			JsonObject data = (JsonObject)JsonNode.Parse(File.ReadAllText(m_dataFilePath));
			DateTime lastModified = LastModified;

			// the deployment is the path up to "/gcs/v1/" or "/gcs/v2/"
			int v = path.IndexOf("/gcs/v");
			string deployment = (v < 0 || path.Length < v + 8) ? null : path.Substring(0, v + 8);
			JsonObject deployments = (JsonObject)data["deployments"];
			if (deployment == null || !deployments.ContainsKey(deployment))
			{
				Write(context.Response, 404, new JsonObject { ["message"] = "Not found: " + path });
				return;
			}
			bool v1 = deployment.EndsWith("/v1/");
			string apiKey = (string)deployments[deployment];

			string[] call = path.Substring(deployment.Length).Split('/');
			if (call.Length != 2 || (call[0] != "lastupdated" && call[0] != "getconfig"))
			{
				Fail(context.Response, v1, 404, "Not found: " + path, lastModified);
				return;
			}

			string authorization;
			seen.Headers.TryGetValue("Authorization", out authorization);
			if (authorization == null || authorization.Trim() != "FD " + apiKey)
			{
				Fail(context.Response, v1, 401, "Missing or wrong Authorization", lastModified);
				return;
			}

			JsonObject apps = (JsonObject)data["apps"];
			JsonObject app = apps.ContainsKey(call[1]) ? (JsonObject)apps[call[1]] : null;
			if (app == null)
			{
				Fail(context.Response, v1, 404, "Unknown app: " + call[1], lastModified);
				return;
			}

			if (!v1)
			{
				string expected = Sha1((string)app["appSecret"] + "/api" + rawUrl.Substring(rawUrl.IndexOf("/v2/")));
				string gcsKey;
				seen.Headers.TryGetValue("gcs-api-key", out gcsKey);
				if (gcsKey != expected)
				{
					Fail(context.Response, v1, 401, "Missing or wrong gcs-api-key", lastModified);
					return;
				}
			}

			JsonObject result = new JsonObject { ["meta"] = new JsonObject { ["dateLastModified"] = lastModified.ToString(TimeFormat, CultureInfo.InvariantCulture) } };
			if (call[0] == "getconfig")
			{
				result["sections"] = Sections((JsonArray)app["sections"], StatusesAsked(query));
			}

			JsonObject body = new JsonObject();
			if (v1)
			{
				body["response"] = new JsonObject { ["status"] = "OK", ["timestamp"] = Now() };
			}
			body["result"] = result;
			Write(context.Response, 200, body);
		}

		/// <summary>
		/// The propertyStatus values of the query; a property without a status is live.
		/// </summary>
		private static List<string> StatusesAsked(string query)
		{
			List<string> statuses = new List<string>();
			foreach (string pair in query.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && Uri.UnescapeDataString(pair.Substring(0, eq)) == "propertyStatus")
				{
					statuses.Add(Uri.UnescapeDataString(pair.Substring(eq + 1)));
				}
			}
			return statuses;
		}

		private static JsonArray Sections(JsonArray sections, List<string> statuses)
		{
			JsonArray outSections = new JsonArray();
			foreach (JsonNode section in sections)
			{
				JsonArray outGroups = new JsonArray();
				foreach (JsonNode group in (JsonArray)section["propertyGroups"])
				{
					JsonArray outProperties = new JsonArray();
					foreach (JsonNode property in (JsonArray)group["properties"])
					{
						string status = property["status"] != null ? (string)property["status"] : "live";
						if (statuses.Contains(status))
						{
							outProperties.Add(property.DeepClone());
						}
					}
					outGroups.Add(new JsonObject { ["code"] = (string)group["code"], ["properties"] = outProperties });
				}
				outSections.Add(new JsonObject { ["code"] = (string)section["code"], ["propertyGroups"] = outGroups });
			}
			return outSections;
		}

		private static void Fail(HttpListenerResponse response, bool v1, int httpStatus, string message, DateTime lastModified)
		{
			if (v1)
			{
				JsonObject body = new JsonObject();
				body["response"] = new JsonObject { ["status"] = "ERROR", ["message"] = message, ["timestamp"] = Now() };
				body["result"] = new JsonObject { ["meta"] = new JsonObject { ["dateLastModified"] = lastModified.ToString(TimeFormat, CultureInfo.InvariantCulture) } };
				Write(response, 200, body);
			}
			else
			{
				Write(response, httpStatus, new JsonObject { ["message"] = message });
			}
		}

		private static void Write(HttpListenerResponse response, int httpStatus, JsonObject body)
		{
			JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			WriteJson(response, httpStatus, body.ToJsonString(options));
		}
	}
}
