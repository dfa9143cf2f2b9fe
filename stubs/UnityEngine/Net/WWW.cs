// Stand-in for UnityEngine (engine): WWW, real HTTP through HttpClient; outside hosts only through GAME_HOSTS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable, StandIn.IWaitable
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		// Requests sent and not yet answered: while there are any, frames take their real time (Engine.Frame).
		internal static int s_InFlight;

		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; }
		public bool isDone { get { return m_Done; } }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

		public WWW(string url) : this(url, (byte[])null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			responseHeaders = new Dictionary<string, string>();
			Uri target = MapHost(url);
			if (target == null)
			{
				error = "Could not resolve host: " + url;
				m_Done = true;
				return;
			}
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
			// One connection a request, as the phone's WWW: no pooled connection outlives a stopped server.
			request.Headers.ConnectionClose = true;
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
			{
				foreach (DictionaryEntry header in headers)
				{
					string name = header.Key.ToString(), value = header.Value.ToString();
					if (request.Content != null && name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						request.Content.Headers.Remove(name);
						request.Content.Headers.TryAddWithoutValidation(name, value);
					}
					else
					{
						request.Headers.TryAddWithoutValidation(name, value);
					}
				}
			}
			Interlocked.Increment(ref s_InFlight);
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage reply = await s_Client.SendAsync(request, m_Cancel.Token))
				{
					bytes = await reply.Content.ReadAsByteArrayAsync();
					var result = new Dictionary<string, string>();
					result["STATUS"] = "HTTP/" + reply.Version.ToString(2) + " " + (int)reply.StatusCode + " " + reply.ReasonPhrase;
					foreach (var header in reply.Headers)
					{
						result[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					}
					foreach (var header in reply.Content.Headers)
					{
						result[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					}
					responseHeaders = result;
					if ((int)reply.StatusCode >= 400)
					{
						error = (int)reply.StatusCode + " " + reply.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			Interlocked.Decrement(ref s_InFlight);
			m_Done = true;
		}

		// GAME_HOSTS = "name=host:port,..."; a name is a host or host:port. Unmapped outside hosts are unreachable.
		static Uri MapHost(string url)
		{
			Uri uri;
			// Any scheme but http or https fails at once with the resolve error, where Unity's WWW
			// also reads file urls.
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
			{
				return null;
			}
			foreach (string entry in (Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "").Split(','))
			{
				string[] pair = entry.Trim().Split(new[] { '=' }, 2);
				if (pair.Length == 2 && (pair[0] == uri.Host || pair[0] == uri.Host + ":" + uri.Port))
				{
					// A mapped host is always reached over plain http, whatever the url's scheme;
					// only the path and query are carried over.
					return new Uri("http://" + pair[1] + uri.PathAndQuery);
				}
			}
			return uri.Host == "127.0.0.1" || uri.Host == "localhost" ? uri : null;
		}

		public void Dispose()
		{
			m_Cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			return WebUtility.UrlDecode(s);
		}
	}
}
