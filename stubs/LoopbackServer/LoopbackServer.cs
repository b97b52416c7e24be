// Stand-in servers' common part (the GCS configuration server, the MIGS server): an HTTP listener on 127.0.0.1 that keeps the requests it got.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace LoopbackServerStandIn
{
	/// <summary>
	/// Listens on 127.0.0.1 on its own thread and hands each request to the server that derives from it,
	/// which records it as a TRequest.
	/// </summary>
	public abstract class LoopbackServer<TRequest>
	{
		protected const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

		private HttpListener m_listener;
		private Thread m_thread;
		private readonly List<TRequest> m_requests = new List<TRequest>();

		public int Port { get; private set; }

		/// <summary>
		/// The requests it got, in order.
		/// </summary>
		public List<TRequest> Requests
		{
			get
			{
				lock (m_requests)
				{
					return new List<TRequest>(m_requests);
				}
			}
		}

		/// <summary>
		/// Port 0 picks a free port.
		/// </summary>
		public void Start(int port = 0)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			m_listener = new HttpListener();
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_listener.Start();
			m_thread = new Thread(Listen);
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		public virtual void Stop()
		{
			if (m_listener != null)
			{
				m_listener.Close();
				m_listener = null;
			}
			if (m_thread != null)
			{
				m_thread.Join();
				m_thread = null;
			}
		}

		/// <summary>Answers one request.</summary>
		protected abstract void Answer(HttpListenerContext context);

		/// <summary>Answers a request whose handling threw.</summary>
		protected abstract void Fail(HttpListenerContext context, Exception e);

		protected void Record(TRequest seen)
		{
			lock (m_requests)
			{
				m_requests.Add(seen);
			}
		}

		/// <summary>
		/// The request's headers, by name in any case.
		/// </summary>
		protected static Dictionary<string, string> HeadersOf(HttpListenerRequest request)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string name in request.Headers.AllKeys)
			{
				headers[name] = request.Headers[name];
			}
			return headers;
		}

		protected static string Now()
		{
			return DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture);
		}

		protected static string Sha1(string input)
		{
			return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
		}

		/// <summary>
		/// Answers with that status and JSON body, and closes the response.
		/// </summary>
		protected static void WriteJson(HttpListenerResponse response, int httpStatus, string json)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			response.StatusCode = httpStatus;
			response.ContentType = "application/json; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		private void Listen()
		{
			HttpListener listener = m_listener;
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					// closed by Stop
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					try
					{
						Fail(context, e);
					}
					catch (Exception)
					{
						// the client is gone
					}
				}
			}
		}
	}
}
