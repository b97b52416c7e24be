// Stand-in servers' common part (the GCS configuration server, the MIGS server): an HTTP listener on 127.0.0.1.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LoopbackServerStandIn
{
	/// <summary>
	/// Listens on 127.0.0.1 on its own thread and hands each request to the server that derives from it.
	/// </summary>
	public abstract class LoopbackServer
	{
		private HttpListener m_listener;
		private Thread m_thread;

		public int Port { get; private set; }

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
