using System;
using System.IO;
using System.Linq;
using System.Text;
using AdService;
using TalviNia;
using Unity.Ads;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class AdScreenTests : AdServiceRun
{
	public AdScreenTests() : base("adscreen-tests")
	{
	}

	static GameManager Boot()
	{
		return GameStart.Boot(null);
	}

	// Frames until done (the engine paces them while the ad service has not answered).
	static bool RunUntil(Func<bool> done)
	{
		// Capped at 1000 frames, so a break that never ends fails the assert instead of hanging;
		// done is checked once more after the loop, so the last frame counts.
		for (int i = 0; i < 1000 && !done(); i++)
		{
			Engine.Frame();
		}
		return done();
	}

	static int Events(string scene, string name)
	{
		return RulesEventsTracker.GetEventCount(scene, name);
	}

	// The results screen's Continue: a button that leads to the inventory screen.
	static void Continue()
	{
		// A new GameObject is created on every call, so each trip to the inventory gets its own
		// button.
		new GameObject("Continue").AddComponent<ButtonSceneChange>().sceneName = GameConst.SceneNames.INVENTORY_SCREEN;
		GameStart.Tap("Continue");
	}

	[Fact]
	public void OneSessionMeetsEachAdBreakOnceOnTheWayToTheInventory()
	{
		GameManager gm = Boot();
		AdColonyHelper.requestedZones.Clear();
		Continue();
		Assert.True(RunUntil(() => Interstitial.showing));
		Assert.Equal("UnityCloudAd", Application.loadedLevelName);
		Assert.Equal(1, Events("UnityCloudAd", "ad_start"));
		// The configuration request carries Basic auth over the app id and signature joined by a
		// colon.
		Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("YOUR_APP_ID:YOUR_APP_SIGNATURE")), m_Service.configurationAuth[0]);
		// Time stands still while the interstitial is up.
		Assert.Equal(0f, Time.timeScale);
		// The interstitial does not close by itself over 200 steps; only the tap below ends it.
		Engine.Step(200);
		Assert.Equal("UnityCloudAd", Application.loadedLevelName);
		Camera camera = GameObject.Find("UnityCloudCamera").GetComponent<Camera>();
		// The close button is the first child of the interstitial root; its world position is
		// projected to screen coordinates to tap it.
		Vector3 close = camera.WorldToScreenPoint(GameObject.Find("UnityCloudInterstitial").transform.GetChild(0).position);
		Engine.PointerDown(new Vector2(close.x, close.y));
		Engine.Frame();
		Engine.PointerUp();

		// The game resumes once the library's Displayed report has its reply, which may come after the scene change.
		Assert.True(RunUntil(() => Application.loadedLevelName == "inventory_screen" && Time.timeScale == 1f));
		Assert.Equal(1, Events("UnityCloudAd", "ad_finished"));

		// The next way to the inventory plays the video: asked a second after the screen starts, finished a moment later.
		Continue();
		// The second trip goes straight to the video scene instead of the cloud ad scene.
		Assert.Equal("ad", Application.loadedLevelName);
		Engine.Step(20);
		// No zone has been asked for yet 20 steps in.
		Assert.Empty(AdColonyHelper.requestedZones);
		Assert.True(RunUntil(() => Application.loadedLevelName == "inventory_screen"));
		Assert.Equal(new[] { "YOUR_ZONE_KEY" }, AdColonyHelper.requestedZones);
		Assert.Equal(1, Events("ad", "ad_start"));
		Assert.Equal(1, Events("ad", "ad_finished"));

		Continue();
		Assert.Equal("inventory_screen", Application.loadedLevelName);
		// The third trip meets no break, and the service still holds only the first trip's ad
		// request.
		Assert.Single(m_Service.adRequests);
	}

	[Fact]
	public void AdBreaksLeaveOnAServiceErrorOrAVideoWithoutZoneKey()
	{
		// A 401 on configuration makes the session fail, so the cloud break is left without
		// showing anything.
		m_Service.configurationStatus = 401;
		GameManager gm = Boot();
		AdColonyHelper.requestedZones.Clear();
		// With no zone key the video break still asks for a zone, with null, then leaves without
		// playing.
		gm.SessionData.adScreenSetup.zoneKey = null;
		Continue();

		Assert.True(RunUntil(() => Application.loadedLevelName == "inventory_screen"));
		Assert.Equal(0, Events("UnityCloudAd", "ad_start"));
		Assert.Empty(m_Service.adRequests);
		// The failed break clears its flag, so later trips skip it.
		Assert.False(gm.SessionData.adScreenSetup.playUnityCloudAd);

		Continue();
		Assert.True(RunUntil(() => Application.loadedLevelName == "inventory_screen"));
		Assert.Equal(new string[] { null }, AdColonyHelper.requestedZones);
		Assert.Equal(0, Events("ad", "ad_start"));
		Assert.False(gm.SessionData.adScreenSetup.playVideo);
	}

	[Fact]
	public void ChartboostInterstitialOnReturnFromTheCampaignAtMostOncePerMinute()
	{
		GameManager gm = Boot();
		Chartboost.calls.Clear();
		// The second return comes 40 steps after the first, inside the manager's minimum gap
		// between interstitials, so only the first return shows one.
		for (int visit = 0; visit < 2; visit++)
		{
			gm.TransitionScene("campaign_screen", false);
			Assert.True(RunUntil(() => Application.loadedLevelName == "campaign_screen"));
			gm.TransitionScene("LandingScreen", false);
			Assert.True(RunUntil(() => Application.loadedLevelName == "LandingScreen"));
			Engine.Step(40);
		}
		Assert.Equal(new[] { "showInterstitial(Campaign_To_Landing)" }, Chartboost.calls.Where(c => c.StartsWith("show")));

		// Shrinking the gap lets an explicit ShowInterstitial through; its call is recorded after
		// one frame.
		Singleton<ChartboostZalbeniaManager>.Instance.minimumTimeBetweenIntersitials = 0.01f;
		Singleton<ChartboostZalbeniaManager>.Instance.ShowInterstitial("Store");
		Engine.Frame();
		Assert.Equal("showInterstitial(Store)", Chartboost.calls.Last());
	}
}
