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
	[Unity.AppIdentification("test-app", "test-signature")]
	public class AdsTestApp : MonoBehaviour
	{
	}

	public class AdsTests : IDisposable
	{
		// A scene creative: its bundle is a scene file whose pulse scripts show a panel on start and close the ad on a tap.
		const string SceneBundle = @"# scene UnityCloudInterstitialScene
UnityCloudAdRoot : PulseOnStart
UnityCloudAdRoot.PulseOnStart.pulseTargets.targets = @UnityCloudAdRoot/Panel
UnityCloudAdRoot/Panel : ActivateOnPulse
UnityCloudAdRoot/Panel.GameObject.active = false
UnityCloudAdRoot/Close : BoxCollider, PulseOnTap, CloseInterstitialOnPulse
UnityCloudAdRoot/Close.PulseOnTap.pulseTargets.targets = @UnityCloudAdRoot/Close
UnityCloudAdRoot/Close.Transform.localScale = 0.1 0.1 0.1
";

		// Interstitial keeps its manager in a static field for the whole run: each test starts and ends without one.
		static readonly FieldInfo s_Manager = typeof(Interstitial).GetField("m_Manager", BindingFlags.NonPublic | BindingFlags.Static);

		readonly AdServiceStandIn m_Service = new AdServiceStandIn();
		readonly List<string> m_Events = new List<string>();
		readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "ads-tests-" + Guid.NewGuid());

		public AdsTests()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataDir);
			Environment.SetEnvironmentVariable("GAME_HOSTS", "ads.example.invalid=127.0.0.1:" + m_Service.Start());
			Engine.Reset();
			Time.timeScale = 1f;
			s_Manager.SetValue(null, null);
			new GameObject("App").AddComponent<AdsTestApp>();
			Interstitial.onError = e => m_Events.Add("error " + e.Message);
			Interstitial.onStartSessionSuccess = () => m_Events.Add("session");
			Interstitial.onShowInterstitialSuccess = key => m_Events.Add("shown");
			Interstitial.onHideInterstitialSuccess = key => m_Events.Add("hidden");
		}

		public void Dispose()
		{
			m_Service.Stop();
			Environment.SetEnvironmentVariable("GAME_HOSTS", null);
			s_Manager.SetValue(null, null);
			Time.timeScale = 1f;
			Directory.Delete(m_DataDir, true);
		}

		static bool RunUntil(Func<bool> done)
		{
			for (int i = 0; i < 1000 && !done(); i++)
			{
				Engine.Frame();
				Thread.Sleep(5);
			}
			return done();
		}

		static void Tap(Vector2 position)
		{
			Engine.PointerDown(position);
			Engine.Frame();
			Engine.PointerUp();
		}

		void ShowAd()
		{
			Interstitial.Show();
			Assert.True(RunUntil(() => Interstitial.showing && m_Service.impressions.Count == 1));
			Assert.Equal(new[] { "session", "shown" }, m_Events);
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal("local-1 0", m_Service.impressions[0]);
		}

		[Fact]
		public void ShownAdOpensTargetUrlWhenBodyIsTapped()
		{
			ShowAd();
			Assert.Single(m_Service.startPings);
			Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("test-app:test-signature")), m_Service.configurationAuth[0]);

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
		public void SceneAdRunsItsPulseScriptsAndClosesThroughThePresenter()
		{
			m_Service.sceneBundle = SceneBundle;
			ShowAd();
			Assert.True(RunUntil(() => GameObject.Find("UnityCloudAdRoot/Panel") != null));

			Tap(new Vector2(640, 360));

			Assert.True(RunUntil(() => m_Events.Contains("hidden")));
			Assert.Null(GameObject.Find("UnityCloudAdRoot"));
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(new[] { "local-1 0" }, m_Service.impressions);
		}

		[Fact]
		public void UnknownAppSignatureFailsTheSessionAndTheShow()
		{
			m_Service.configurationStatus = 401;

			Interstitial.Show();

			Assert.True(RunUntil(() => m_Events.Count == 2));
			Assert.Equal("error Unknown \"App Id\" or invalid \"App Signature\" (ads,401): ", m_Events[0]);
			Assert.Equal("error Failed to start a session", m_Events[1]);
			Assert.False(Interstitial.showing);
			Assert.Empty(m_Service.adRequests);
		}
	}
}
