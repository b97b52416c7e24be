// Stand-in for UnityEngine.WWW (Unity 4): a real HTTP request on a background task, results handed to the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Not Unity API: where requests to a host go instead (host name to "address:port"), so the servers the code names
	/// can be stand-ins on this machine. Read first from UNITY_WWW_HOSTS = "host1=127.0.0.1:8201;host2=127.0.0.1:8202".
	/// </summary>
	public static class WWWHosts
	{
		static readonly Dictionary<string, string> s_Map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static bool s_Loaded;

		public static void Map(string host, string target)
		{
			lock (s_Map)
			{
				Load();
				s_Map[host] = target;
			}
		}

		/// <summary>Forgets the mappings made in code; the environment variable's are read again.</summary>
		public static void Clear()
		{
			lock (s_Map)
			{
				s_Map.Clear();
				s_Loaded = false;
			}
		}

		internal static string Lookup(string host)
		{
			lock (s_Map)
			{
				Load();
				string target;
				return s_Map.TryGetValue(host, out target) ? target : null;
			}
		}

		static void Load()
		{
			if (s_Loaded) return;
			s_Loaded = true;
			string setting = Environment.GetEnvironmentVariable("UNITY_WWW_HOSTS");
			if (string.IsNullOrEmpty(setting)) return;
			foreach (string entry in setting.Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq <= 0) continue;
				s_Map[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim();
			}
		}
	}

	/// <summary>
	/// GET without a body, POST with one. When the answer is in, text, bytes, error and responseHeaders are set at the
	/// start of a frame and then isDone turns true. A status other than 2xx sets error to "404 Not Found" and the like
	/// (text and headers still filled); a failed connection sets error to the exception's message.
	/// </summary>
	public sealed class WWW : IDisposable, IEngineYield
	{
		static readonly HttpClient s_Client = new HttpClient();

		/// <summary>How long (real time) a frame waits for a request in flight: game time runs faster
		/// than the clock, so without the wait no answer would ever arrive within a game timeout.</summary>
		const int FRAME_WAIT_MS = 2000;
		static readonly List<DateTime> s_InFlight = new List<DateTime>();

		readonly string m_Url;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		bool m_Disposed;
		string m_Text;
		byte[] m_Bytes;
		string m_Error;
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_Url = url;
			List<KeyValuePair<string, string>> headerList = new List<KeyValuePair<string, string>>();
			if (headers != null)
			{
				foreach (DictionaryEntry entry in headers)
				{
					headerList.Add(new KeyValuePair<string, string>(entry.Key.ToString(), entry.Value == null ? "" : entry.Value.ToString()));
				}
			}
			DateTime started = DateTime.UtcNow;
			lock (s_InFlight) s_InFlight.Add(started);
			Task.Run(async delegate
			{
				await Request(postData, headerList);
				lock (s_InFlight)
				{
					s_InFlight.Remove(started);
					System.Threading.Monitor.PulseAll(s_InFlight);
				}
			});
		}

		/// <summary>Called before each frame: waits until the requests in flight are answered, each for at
		/// most FRAME_WAIT_MS after it was sent (a server that does not answer then runs into game timeouts).</summary>
		internal static void AwaitInFlight()
		{
			lock (s_InFlight)
			{
				while (true)
				{
					DateTime now = DateTime.UtcNow;
					double wait = 0;
					foreach (DateTime started in s_InFlight)
						wait = Math.Max(wait, (started.AddMilliseconds(FRAME_WAIT_MS) - now).TotalMilliseconds);
					if (wait <= 0) return;
					System.Threading.Monitor.Wait(s_InFlight, (int)Math.Ceiling(wait));
				}
			}
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Done; } }
		public string text { get { return m_Text; } }
		public string error { get { return m_Error; } }

		/// <summary>Header names upper-cased as Unity 4 gave them, with "STATUS" holding the status line.</summary>
		public Dictionary<string, string> responseHeaders { get { return m_ResponseHeaders; } }

		bool IEngineYield.IsDone { get { return m_Done; } }

		/// <summary>Aborts the request; a disposed WWW never completes.</summary>
		public void Dispose()
		{
			m_Disposed = true;
			m_Cancel.Cancel();
		}

		async Task Request(byte[] postData, List<KeyValuePair<string, string>> headers)
		{
			string text = "";
			byte[] bytes = new byte[0];
			string error = null;
			Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
			try
			{
				Uri uri = new Uri(m_Url);
				Uri target = uri;
				string mapped = WWWHosts.Lookup(uri.Host);
				if (mapped != null)
				{
					target = new Uri("http://" + mapped + uri.PathAndQuery);
					headers.Add(new KeyValuePair<string, string>("X-Original-Host", uri.Authority));
				}

				HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						if (request.Content == null) continue;
						request.Content.Headers.Remove(header.Key);
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
					else
					{
						request.Headers.Remove(header.Key);
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}

				using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token))
				{
					bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
					string statusText = (int)response.StatusCode + " " + response.ReasonPhrase;
					responseHeaders["STATUS"] = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + statusText;
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					text = Decode(bytes, response.Content.Headers.ContentType != null ? response.Content.Headers.ContentType.CharSet : null);
					if (!response.IsSuccessStatusCode) error = statusText;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}

			MainThreadQueue.Enqueue(delegate
			{
				if (m_Disposed) return;
				m_Text = text;
				m_Bytes = bytes;
				m_Error = error;
				m_ResponseHeaders = responseHeaders;
				m_Done = true;
			});
		}

		static string Decode(byte[] data, string charset)
		{
			Encoding encoding = Encoding.UTF8;
			if (!string.IsNullOrEmpty(charset))
			{
				try
				{
					encoding = Encoding.GetEncoding(charset.Trim('"'));
				}
				catch (ArgumentException)
				{
				}
			}
			using (StreamReader reader = new StreamReader(new MemoryStream(data), encoding, true))
			{
				return reader.ReadToEnd();
			}
		}
	}

	/// <summary>Fields for a POST, url-encoded as "name=value&amp;...".</summary>
	public sealed class WWWForm
	{
		readonly StringBuilder m_Data = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (m_Data.Length > 0) m_Data.Append('&');
			m_Data.Append(System.Net.WebUtility.UrlEncode(fieldName)).Append('=').Append(System.Net.WebUtility.UrlEncode(value ?? ""));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(m_Data.ToString()); } }
	}
}
