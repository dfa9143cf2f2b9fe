/*
 * Tests the Unity.Ads interstitial library on its own against the ad service held by the base
 * class: session start, showing, tapping, caching, creative choice and how service replies turn
 * into error texts. Each test starts from a reset engine and an app object whose attribute
 * supplies the id and signature. The library's callbacks are recorded as short strings in
 * m_Events, so tests assert on their order. RunUntil pumps frames with a short sleep so HTTP
 * replies, which arrive on worker threads, can land, and ShowAd is the common opening that puts
 * one ad on screen with one impression.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using AdService;
using Unity.Ads;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The configuration auth asserted in ShownAdOpensTargetUrlWhenBodyIsTapped is built from these
	/// two values.
	/// </summary>
	[Unity.AppIdentification("test-app", "test-signature")]
	public class AdsTestApp : MonoBehaviour
	{
	}

	public class AdsTests : AdServiceRun
	{
		readonly List<string> m_Events = new List<string>();

		public AdsTests() : base("ads-tests")
		{
			// Time.timeScale is static and a shown ad sets it to 0, so it is put back to 1 before
			// each test.
			Engine.Reset();
			Time.timeScale = 1f;
			new GameObject("App").AddComponent<AdsTestApp>();
			// The callbacks are static, so each test assigns them again to record into its own
			// m_Events list.
			Interstitial.onError = e => m_Events.Add("error " + e.Message);
			Interstitial.onStartSessionSuccess = () => m_Events.Add("session");
			Interstitial.onShowInterstitialSuccess = key => m_Events.Add("shown");
			Interstitial.onHideInterstitialSuccess = key => m_Events.Add("hidden");
		}

		static bool RunUntil(Func<bool> done)
		{
			for (int i = 0; i < 1000 && !done(); i++)
			{
				Engine.Frame();
				// The sleep gives the request threads time to answer between frames; 1000 rounds
				// make roughly a five second ceiling beyond frame time.
				Thread.Sleep(5);
			}
			return done();
		}

		/// <summary>
		/// A tap is a press, one frame, then a release at the same position.
		/// </summary>
		static void Tap(Vector2 position)
		{
			Engine.PointerDown(position);
			Engine.Frame();
			Engine.PointerUp();
		}

		void ShowAd()
		{
			Interstitial.Show();
			// Waits for both the showing flag and the first impression, since they can be reached
			// on different frames.
			Assert.True(RunUntil(() => Interstitial.showing && m_Service.impressions.Count == 1));
			Assert.Equal(new[] { "session", "shown" }, m_Events);
			Assert.Equal(0f, Time.timeScale);
			// The first impression is recorded as "local-1 0"; a click on the body adds "local-1
			// 2", while closing adds nothing.
			Assert.Equal("local-1 0", m_Service.impressions[0]);
		}

		[Fact]
		public void ShownAdOpensTargetUrlWhenBodyIsTapped()
		{
			ShowAd();
			Assert.Single(m_Service.startPings);
			Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("test-app:test-signature")), m_Service.configurationAuth[0]);

			// A tap on the body counts as a click: the ad hides, time resumes and the target link
			// opens.
			Tap(new Vector2(640, 360));

			Assert.True(RunUntil(() => m_Events.Contains("hidden")));
			Assert.False(Interstitial.showing);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(new[] { "local-1 0", "local-1 2" }, m_Service.impressions);
			Assert.Equal(new[] { m_Service.targetUrl }, Engine.OpenedUrls);
		}

		[Fact]
		public void TapOnCloseDismissesAdWithoutClick()
		{
			ShowAd();
			Camera camera = GameObject.Find("UnityCloudCamera").GetComponent<Camera>();
			// The static presenter creates its quads in the order close, body, frame, back.
			Vector3 close = camera.WorldToScreenPoint(GameObject.Find("UnityCloudInterstitial").transform.GetChild(0).position);

			Tap(new Vector2(close.x, close.y));

			Assert.True(RunUntil(() => m_Events.Contains("hidden")));
			Assert.False(Interstitial.showing);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(new[] { "local-1 0" }, m_Service.impressions);
			Assert.Empty(Engine.OpenedUrls);
		}

		[Fact]
		public void TouchThatLiftsOverTheBodyIsNoClick()
		{
			ShowAd();

			// Pressed away from the body and lifted over it: a touch must start and end on the
			// body to count as a click.
			Engine.PointerDown(new Vector2(40, 40));
			Engine.Frame();
			Engine.PointerUp(new Vector2(640, 360));
			// Ten steps give the presenter time to react; the ad is still up afterwards.
			Engine.Step(10);

			Assert.True(Interstitial.showing);
			Assert.Equal(new[] { "local-1 0" }, m_Service.impressions);
			Assert.Empty(Engine.OpenedUrls);
		}

		[Fact]
		public void CreativeWithAWholeNumberScaleIsShown()
		{
			// The creative's scale comes as the whole number text "1" instead of a decimal.
			m_Service.creativeScale = "1";
			ShowAd();
		}

		[Fact]
		public void SceneAdRunsItsPulseScriptsAndClosesThroughThePresenter()
		{
			m_Service.sceneBundle = AdServiceStandIn.SceneAd;
			ShowAd();
			// Start relays to the spawner.
			Assert.True(RunUntil(() => GameObject.Find("Snowflake(Clone)") != null));

			// A tap passes the gate: the ad closes and its link opens.
			Tap(new Vector2(640, 360));
			Assert.True(RunUntil(() => m_Events.Contains("hidden")));
			Assert.Null(GameObject.Find("UnityCloudAdRoot"));
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(new[] { "local-1 0", "local-1 2" }, m_Service.impressions);
			Assert.Equal(new[] { m_Service.targetUrl }, Engine.OpenedUrls);
		}

		[Fact]
		public void SecondShowWhileOneIsShowingIsRefused()
		{
			ShowAd();

			Interstitial.Show();

			// The refused show adds a third event, an error, after "session" and "shown".
			Assert.True(RunUntil(() => m_Events.Count == 3));
			Assert.Equal("error Already showing an interstitial", m_Events[2]);
			Assert.True(Interstitial.showing);
			// The refusal sends no second ad request.
			Assert.Single(m_Service.adRequests);
		}

		[Fact]
		public void CachedAdsAreKeptReadyUpToTheLimitAndShownWithoutANewRequest()
		{
			var cached = new List<string>();
			Interstitial.onCacheInterstitialSuccess = key => cached.Add(key);

			// Ids are trimmed and each run of whitespace becomes one underscore, so these two collide.
			Interstitial.Cache(" my \t ad ");
			Interstitial.Cache("my ad");
			// Four unnamed caches join "my_ad" to reach five, the limit; the sixth gives null.
			for (int i = 0; i < 4; i++)
			{
				Assert.NotNull(Interstitial.Cache());
			}
			Assert.Null(Interstitial.Cache());

			// Both refusals are reported synchronously, before any download, in call order.
			Assert.Equal(new[] { "error Interstitial already cached: my ad", "error Reached maximum number of cached interstitials" }, m_Events);
			// The session event counts in m_Events, not here, so cached reaching 5 means every
			// download finished.
			Assert.True(RunUntil(() => cached.Count == 5));
			Assert.Contains("my_ad", cached);
			// Only this screen's display class (phone) is downloaded, in both orientations, then marked ready.
			string folder = Path.Combine(Application.temporaryCachePath, "CachedInterstitials", "my_ad");
			Assert.True(File.Exists(Path.Combine(folder, "__READY__")));
			var creatives = new List<string>(Directory.GetDirectories(folder));
			creatives.Sort();
			Assert.Equal(new[] { Path.Combine(folder, "phoneLandscape"), Path.Combine(folder, "phonePortrait") }, creatives);

			Interstitial.Show("my ad");

			Assert.True(RunUntil(() => Interstitial.showing));
			// Showing the cached ad sends no further request: all five come from caching, and the
			// shown ad's folder is removed.
			Assert.Equal(5, m_Service.adRequests.Count);
			Assert.False(Directory.Exists(folder));
		}

		[Fact]
		public void CacheFailsWhenACreativeImageIsNotServed()
		{
			var cached = new List<string>();
			Interstitial.onCacheInterstitialSuccess = key => cached.Add(key);

			// A 404 carries the transport's error text, a 401 reply none.
			m_Service.imageStatus = 404;
			Interstitial.Cache("a");
			// The sum is 2 once the session event and one outcome for "a", error or success, have
			// arrived.
			Assert.True(RunUntil(() => m_Events.Count + cached.Count == 2));
			m_Service.imageStatus = 401;
			Interstitial.Cache("b");
			Assert.True(RunUntil(() => m_Events.Count + cached.Count == 3));

			Assert.Equal(new[] { "session", "error 404 Not Found", "error Image download failed with status 401" }, m_Events);
			Assert.Empty(cached);
			// Failed caches leave no folder behind.
			Assert.Empty(Directory.GetDirectories(Path.Combine(Application.temporaryCachePath, "CachedInterstitials")));
		}

		[Fact]
		public void AdWithoutACreativeForThisDisplayClassAndOrientationIsNotShown()
		{
			// The creative list has no phone landscape entry, the class and orientation this
			// screen reports.
			m_Service.creatives = new[] { "tablet landscape", "phone portrait" };

			Interstitial.Show();

			Assert.True(RunUntil(() => m_Events.Count == 2));
			Assert.Equal("error No creative for display class: phone, current display orientation: LandscapeLeft", m_Events[1]);
			Assert.False(Interstitial.showing);
			Assert.Empty(Directory.GetDirectories(Path.Combine(Application.temporaryCachePath, "CachedInterstitials")));
		}

		[Fact]
		public void ServiceRepliesAreJudgedByStatusLineAndBody()
		{
			// Configuration status, body, and the error the session start reports.
			string[][] cases =
			{
				// An HTTP error keeps the transport's text as details and ignores the body.
				new[] { "500", "{\"message\":\"m\",\"details\":[]}", "Internal Server Error (ads,500): 500 Internal Server Error" },
				// Other non-OK replies take message and details from the body: details entries joined, else the whole body.
				new[] { "203", "{\"message\":\"Bad\",\"details\":[{\"field\":\"a\"},{\"field\":\"b\"}]}", "Bad (ads,203): {\"field\":\"a\"},{\"field\":\"b\"}" },
				new[] { "302", "{\"message\":\"Moved\",\"details\":\"x\"}", "Moved (ads,302): {\"message\":\"Moved\",\"details\":\"x\"}" },
				new[] { "302", "", "Found (ads,302): " },
			};
			// Each case starts a new session and expects exactly one error event from it.
			foreach (string[] reply in cases)
			{
				m_Events.Clear();
				m_Service.configurationStatus = int.Parse(reply[0]);
				m_Service.configurationBody = reply[1];
				Interstitial.StartSession();
				Assert.True(RunUntil(() => m_Events.Count == 1));
				Assert.Equal("error " + reply[2], m_Events[0]);
			}

			// A reply without a status line is a fake 203 when its body has both message and details, else a fake 200.
			Assert.Equal("Fake 203 Non-Authoritative Information", StatusOfReplyWithoutStatusLine("{\"message\":\"m\",\"details\":[]}"));
			Assert.Equal("Fake 200 OK", StatusOfReplyWithoutStatusLine("{\"message\":\"m\"}"));
		}

		// The engine's WWW always reports a status line, so this reply is set up by hand and parsed by REST.Response.
		static string StatusOfReplyWithoutStatusLine(string body)
		{
			// The scheme "none" fails host mapping at once, so no request is sent and the
			// properties can be overwritten through their private setters.
			var www = new WWW("none:reply");
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			typeof(WWW).GetProperty("error").SetValue(www, null);
			typeof(WWW).GetProperty("bytes").SetValue(www, bytes);
			typeof(WWW).GetProperty("responseHeaders").SetValue(www, new Dictionary<string, string>
			{
				{ "CONTENT-TYPE", "application/json" }, { "CONTENT-LENGTH", bytes.Length.ToString() }
			});
			// REST.Response is a nested type reached by name; Set parses the prepared reply and
			// status gives the resulting status line.
			Type type = typeof(Interstitial).Assembly.GetType("Unity.Ads.REST+Response");
			object response = Activator.CreateInstance(type);
			type.GetMethod("Set").Invoke(response, new object[] { www, 15000L });
			return (string)type.GetProperty("status").GetValue(response);
		}

		[Fact]
		public void UnknownAppSignatureFailsTheSessionAndTheShow()
		{
			m_Service.configurationStatus = 401;

			Interstitial.Show();

			Assert.True(RunUntil(() => m_Events.Count == 2));
			// A 401 on configuration gives this message with empty details, then the show reports
			// that the session failed, and no ad is requested.
			Assert.Equal("error Unknown \"App Id\" or invalid \"App Signature\" (ads,401): ", m_Events[0]);
			Assert.Equal("error Failed to start a session", m_Events[1]);
			Assert.False(Interstitial.showing);
			Assert.Empty(m_Service.adRequests);
		}
	}
}
