// Stand-in for the interstitial ad service (start ping, configuration, ads, creative images, impressions) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace AdService
{
	public class AdServiceStandIn : StandInServers.LocalServer
	{
		// Image name -> pixel size; close sits at the frame's top right corner.
		static readonly Dictionary<string, int[]> s_Images = new Dictionary<string, int[]>
		{
			{ "body", new[] { 400, 240 } }, { "frame", new[] { 440, 280 } }, { "close", new[] { 40, 40 } }
		};

		public int configurationStatus = 200;
		// Configuration reply body; null answers "{}".
		public string configurationBody;
		// "<display_class> <orientation>" of each creative in the ad.
		public string[] creatives = { "phone landscape", "phone portrait", "tablet landscape", "tablet portrait", "desktop landscape", "desktop portrait" };
		// The static creatives' "scale" (JSON number text); null leaves it out.
		public string creativeScale;
		// Status of the creative image replies.
		public int imageStatus = 200;
		// The scene ad: start relays to a spawn; a tap passes the nth-pulse gate to show a panel, animate the logo,
		// close the ad and open its link.
		public const string SceneAd = @"# scene UnityCloudInterstitialScene
UnityCloudAdRoot : PulseOnStart
UnityCloudAdRoot.PulseOnStart.pulseTargets.targets = @UnityCloudAdRoot/Relay
UnityCloudAdRoot/Relay : RelayPulse
UnityCloudAdRoot/Relay.RelayPulse.pulseTargets.targets = @UnityCloudAdRoot/Spawner
UnityCloudAdRoot/Spawner : InstatiateOnPulse
UnityCloudAdRoot/Spawner.InstatiateOnPulse.thingToInstantiate = @UnityCloudAdRoot/Snowflake
UnityCloudAdRoot/Snowflake : UILabel
UnityCloudAdRoot/Snowflake.UILabel.text = *
UnityCloudAdRoot/Snowflake.GameObject.active = false
UnityCloudAdRoot/Body : BoxCollider, PulseOnTap, UILabel
UnityCloudAdRoot/Body.UILabel.text = Ride the new skis: tap here
UnityCloudAdRoot/Body.PulseOnTap.pulseTargets.targets = @UnityCloudAdRoot/Nth
UnityCloudAdRoot/Nth : PulseOnNthIncomingPulse
UnityCloudAdRoot/Nth.PulseOnNthIncomingPulse.countUntil = 1
UnityCloudAdRoot/Nth.PulseOnNthIncomingPulse.pulseTargets.targets = @UnityCloudAdRoot/Thanks @UnityCloudAdRoot/Logo @UnityCloudAdRoot/Close @UnityCloudAdRoot/Open
UnityCloudAdRoot/Thanks : ActivateOnPulse
UnityCloudAdRoot/Thanks.GameObject.active = false
UnityCloudAdRoot/Logo : Animator, SetAnimatorParameterOnPulse
UnityCloudAdRoot/Logo.SetAnimatorParameterOnPulse.parameterName = Tapped
UnityCloudAdRoot/Close : CloseInterstitialOnPulse
UnityCloudAdRoot/Open : OpenTargetURLOnPulse
";

		// Scene file text served as the creative bundle; null serves the static ad. AD_CREATIVE=scene serves SceneAd.
		public string sceneBundle = Environment.GetEnvironmentVariable("AD_CREATIVE") == "scene" ? SceneAd : null;
		public readonly List<string> startPings = new List<string>();
		public readonly List<string> configurationAuth = new List<string>();
		public readonly List<string> adRequests = new List<string>();
		// "<interstitial_id> <event>": Displayed 0, Closed 1, Clicked 2.
		public readonly List<string> impressions = new List<string>();

		public string targetUrl
		{
			get { return "http://127.0.0.1:" + port + "/landing"; }
		}

		protected override void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string body = new StreamReader(request.InputStream).ReadToEnd();
			string path = request.Url.AbsolutePath;
			string name = Path.GetFileNameWithoutExtension(path);
			int status = 200;
			string type = "application/json";
			byte[] reply = Encoding.UTF8.GetBytes("{}");
			lock (this)
			{
				if (path.EndsWith("/start"))
				{
					startPings.Add(body);
				}
				else if (path.EndsWith("/configuration"))
				{
					configurationAuth.Add(request.Headers["Authorization"]);
					status = configurationStatus;
					reply = Encoding.UTF8.GetBytes(configurationBody ?? "{}");
				}
				else if (path.EndsWith("/interstitials"))
				{
					adRequests.Add(body);
					reply = Encoding.UTF8.GetBytes(AdJson());
				}
				else if (path.EndsWith("/impressions"))
				{
					JObject impression = JObject.Parse(body);
					impressions.Add(impression["interstitial_id"] + " " + impression["event"]);
					Console.WriteLine("Ad service stand-in: impression " + impressions[impressions.Count - 1]);
					reply = new byte[0];
				}
				else if (path == "/bundle" && sceneBundle != null)
				{
					type = "application/octet-stream";
					reply = Encoding.UTF8.GetBytes(sceneBundle);
				}
				else if (path.StartsWith("/images/") && s_Images.ContainsKey(name))
				{
					status = imageStatus;
					type = "image/png";
					reply = Png(s_Images[name][0], s_Images[name][1]);
				}
				else
				{
					status = 404;
				}
			}
			HttpListenerResponse response = context.Response;
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = reply.Length;
			response.OutputStream.Write(reply, 0, reply.Length);
			response.Close();
		}

		string AdJson()
		{
			string root = "http://127.0.0.1:" + port;
			var list = new List<string>();
			foreach (string creative in creatives)
			{
				string[] parts = creative.Split(' ');
				list.Add(sceneBundle != null
					? string.Format("{{\"display_class\":\"{0}\",\"orientation\":\"{1}\",\"url\":\"{2}/bundle\"}}", parts[0], parts[1], root)
					: string.Format("{{\"display_class\":\"{0}\",\"orientation\":\"{1}\",{3}\"base\":{{\"url\":\"{2}/images/body.png\"}},"
						+ "\"frame\":{{\"url\":\"{2}/images/frame.png\"}},\"close\":{{\"url\":\"{2}/images/close.png\",\"offset\":{{\"x\":180,\"y\":100}}}}}}",
						parts[0], parts[1], root, creativeScale == null ? "" : "\"scale\":" + creativeScale + ","));
			}
			return string.Format("{{\"interstitial_id\":\"local-1\",\"target_url\":\"{0}\",\"kind\":\"{1}\",\"creatives\":[{2}]}}",
				targetUrl, sceneBundle != null ? "scene" : "static", string.Join(",", list));
		}

		// A plain grey PNG of the given size (8-bit greyscale, one zlib-compressed IDAT).
		static byte[] Png(int width, int height)
		{
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest))
			{
				zlib.Write(new byte[height * (width + 1)], 0, height * (width + 1));
			}
			var header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			var chunk = new byte[data.Length + 12];
			WriteInt(chunk, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			data.CopyTo(chunk, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			WriteInt(chunk, data.Length + 8, (int)~crc);
			png.Write(chunk, 0, chunk.Length);
		}

		static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}
}
