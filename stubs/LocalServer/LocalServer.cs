// Shared by the stand-in servers (ad service, game server): an HTTP listener on 127.0.0.1 at a free port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandInServers
{
	public abstract class LocalServer
	{
		HttpListener m_Listener;

		public int port { get; private set; }

		public int Start()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			m_Listener = new HttpListener();
			m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_Listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			return port;
		}

		public void Stop()
		{
			m_Listener.Close();
		}

		protected abstract void Answer(HttpListenerContext context);

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_Listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception)
				{
					// A request cut short (its client gone, a test stopping) must not end the process.
					context.Response.Abort();
				}
			}
		}
	}
}
