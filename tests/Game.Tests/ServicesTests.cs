/*
 * Starts the game's services offline and checks what they keep across pauses, quits, logins and
 * restarts: tutorial progress, scheduled reminders, analytics events, the social UI and the
 * reset-progress flow. Each test gets its own data directory through GAME_DATA_DIR, and the
 * SwrveSDK and EtceteraAndroid recorders are cleared first, so saved files and recorded calls come
 * only from that test. Boot repeats the start-up order the services need. Calling it a second time
 * inside one test acts as a restart that reads back the saves written by the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rules;
using TalviNia;
using Tutorial;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ServicesTests : IDisposable
{
	/// <summary>
	/// The Guid gives each test its own directory; xUnit builds a new test-class instance for every
	/// test.
	/// </summary>
	readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "services-tests-" + Guid.NewGuid());

	public ServicesTests()
	{
		// This is set in the constructor, before any Boot, so every save the test writes goes to
		// m_DataDir.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataDir);
		SwrveSDK.calls.Clear();
		EtceteraAndroid.scheduled.Clear();
	}

	public void Dispose()
	{
		// The recursive delete removes whatever saves the test wrote.
		Directory.Delete(m_DataDir, true);
	}

	// The services as GameLoader starts them, offline: rules, saves, session, tutorial, notifications.
	static void Boot()
	{
		Engine.Reset();
		// Registering this scene text lets TransitionScene and LoadScene reach "services_screen".
		Engine.Scenes["services_screen"] = "Screen : ScreenContext";
		LocManager.Create();
		Singleton<OnlineManager>.Create();
		FRSOnlineManager.HijackCreate();
		PersistenceManager.Create();
		LocManager.Instance.Initialize();
		Singleton<TutorialManager>.Create();
		RulesSystemCallbacks.Init();
		foreach (IncludeFile inc in RulesSystemCallbacks.rulesIncludeFilesToProcess)
		{
			RulesSystemCallbacks.RulesManager.ReadXMLFile(inc.href);
		}
		// GameManager is initialised only after all rules includes have been read.
		Singleton<GameManager>.Instance.Initialize();
		Singleton<OnlineManager>.Instance.Initialize();
		Singleton<OnlineManager>.Instance.AnalyzeSocialNetworks();
		// Persistence is initialised and flushed before SavedData.Initialize, which comes next.
		PersistenceManager.Instance.Initialize();
		PersistenceManager.Instance.FlushCache();
		Singleton<GameManager>.Instance.SavedData.Initialize();
		Singleton<GameManager>.Instance.SessionData.Initialize();
		// The tutorial starts after saved and session data, since it restores the tutorial step
		// and unlocks kept in the saves.
		Singleton<TutorialManager>.Instance.Intitialize(new TutorialCallbacks(), new UnlockCallbacks());
		Singleton<SwrveAnalyticsWrapper>.Instance.Initialize(new SwrveEventsCallbacks());
		Singleton<GameManager>.Instance.SessionData.InitializeGameSideNotifications();
		// The five services are marked with Unity's DontDestroyOnLoad so that they outlive scene
		// loads such as TransitionScene.
		foreach (MonoBehaviour service in new MonoBehaviour[] { Singleton<GameManager>.Instance, Singleton<OnlineManager>.Instance,
			Singleton<SwrveAnalyticsWrapper>.Instance, Singleton<NotificationManager>.Instance, Singleton<TutorialManager>.Instance })
		{
			UnityEngine.Object.DontDestroyOnLoad(service);
		}
	}

	[Fact]
	public void NewPlayersTutorialStartsAtItsFirstStepAndItsUnlocksSurviveARestart()
	{
		Boot();
		TutorialManager tutorial = Singleton<TutorialManager>.Instance;

		Assert.True(tutorial.StartTutorial());
		Assert.Equal(new[] { "welcomeToFreeride" }, tutorial.ActiveTutorialSteps.Keys);
		Assert.False(tutorial.IsUnlocked(UnlockType.LandingScreenRaceButton.ToString()));

		// tap_start finishes the first step: it unlocks the race button, moves the tutorial to
		// gameplay2-1 and sets the main branch's progress to 1.
		TutorialManager.TrySendEvent("tap_start");
		Assert.True(tutorial.IsUnlocked(UnlockType.LandingScreenRaceButton.ToString()));
		Assert.Equal(new[] { "gameplay2-1" }, tutorial.ActiveTutorialSteps.Keys);
		Assert.Equal(1, tutorial.BranchProgression["mainTutorialBranch"]);
		Singleton<GameManager>.Instance.TransitionScene("services_screen", true);

		// The second Boot reads the saves from the same m_DataDir, so StartTutorial returns false
		// and the step, unlock and branch progress are restored.
		Boot();
		tutorial = Singleton<TutorialManager>.Instance;
		Assert.False(tutorial.StartTutorial());
		Assert.Equal(new[] { "gameplay2-1" }, tutorial.ActiveTutorialSteps.Keys);
		Assert.True(tutorial.IsUnlocked(UnlockType.LandingScreenRaceButton.ToString()));
		Assert.False(tutorial.IsUnlocked(UnlockType.TutorialComplete.ToString()));
		Assert.Equal(1, tutorial.BranchProgression["mainTutorialBranch"]);
	}

	[Fact]
	public void PauseSchedulesTheSessionsRemindersAndResumeCancelsThem()
	{
		Boot();
		PlayerData player = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
		// Three tickets short of the maximum; the last reminder below is three regeneration ticks
		// away, one tick per missing ticket.
		player.ticketCount = player.maxTicketCount - 3;
		int regen = RulesSystemCallbacks.RulesManager.GetAllOfType<GameTuningData>()[0].gameplayData.ticketRegenerationTick;

		Engine.Pause(true);
		List<int> delays = EtceteraAndroid.scheduled.ConvertAll(n => n.secondsFromNow);
		// Seven days, two days and one day in seconds (one day is 86400), then the ticket
		// reminder.
		Assert.Equal(new[] { 7 * 24 * 3600, 2 * 24 * 3600, 24 * 3600, 3 * regen }, delays);
		// The ids of the scheduled reminders are saved, joined with "|", so that a later resume
		// can cancel them.
		Assert.Equal(string.Join("|", EtceteraAndroid.scheduled.ConvertAll(n => n.id.ToString())), player.localNotifications);

		Engine.Pause(false);
		// Resuming cancels every scheduled reminder and clears the saved id string.
		Assert.Empty(EtceteraAndroid.scheduled);
		Assert.Equal(string.Empty, player.localNotifications);
	}

	[Fact]
	public void QuittingWhileInTheBackgroundLeavesOneBatchOfRemindersToCancel()
	{
		Boot();
		Engine.Pause(true);
		int batch = EtceteraAndroid.scheduled.Count;

		// Quitting while paused neither schedules a second batch nor cancels the first, and the
		// saved ids still match what is scheduled.
		Engine.Quit();

		Assert.Equal(batch, EtceteraAndroid.scheduled.Count);
		Assert.Equal(string.Join("|", EtceteraAndroid.scheduled.ConvertAll(n => n.id.ToString())),
			Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.localNotifications);
	}

	[Fact]
	public void AGuestLoginWithNoOnlineTutorialKeepsTheSavedTutorialStep()
	{
		GameServer.GameServerStandIn server = new GameServer.GameServerStandIn();
		Environment.SetEnvironmentVariable("GAME_HOSTS", "gameserver.invalid=127.0.0.1:" + server.Start());
		try
		{
			Boot();
			Singleton<GameManager>.Instance.gameObject.AddComponent<PushNotificationsAndroid>();
			Singleton<TutorialManager>.Instance.StartTutorial();
			TutorialManager.TrySendEvent("tap_start");
			bool loggedIn = false;
			FRSOnlineManager.FRSInstance.loginSucceededEvent += delegate { loggedIn = true; };
			FRSOnlineManager.FRSInstance.DeviceSessionLogin();
			// Waits at most 400 frames for loginSucceededEvent.
			for (int i = 0; i < 400 && !loggedIn; i++)
			{
				Engine.Frame();
			}
			Assert.True(loggedIn);
			Singleton<GameManager>.Instance.TransitionScene("services_screen", true);

			Boot();
			// The guest login leaves the saved step gameplay2-1 in place after a restart.
			Assert.Equal(new[] { "gameplay2-1" }, Singleton<TutorialManager>.Instance.ActiveTutorialSteps.Keys);
		}
		finally
		{
			server.Stop();
			Environment.SetEnvironmentVariable("GAME_HOSTS", null);
		}
	}

	[Fact]
	public void FirstFacebookLoginReachesAnalyticsOnceWithItsAttributes()
	{
		Boot();
		// Loading the scene supplies the currentScene attribute that is checked below.
		Engine.LoadScene("services_screen");

		Singleton<SwrveAnalyticsWrapper>.Instance.SwrveEventCallbacks.OnFacebookLoggedIn();
		// The second login callback must not send another event: exactly one Facebook event is
		// expected.
		Singleton<SwrveAnalyticsWrapper>.Instance.SwrveEventCallbacks.OnFacebookLoggedIn();

		Assert.Equal(new[] { "NamedEvent(Facebook.FirstLogin,campaignLevel=0,currentScene=services_screen)" },
			SwrveSDK.calls.FindAll(c => c.Contains("Facebook")));
	}

	[Fact]
	public void NewStartShowsNoSocialNetworkAsConnected()
	{
		GameStart.Boot(null);
		// Forty engine steps let the start screen build its UI before the social icons are
		// checked.
		Engine.Step(40);

		Assert.NotNull(GameObject.Find("UI/Social"));
		Assert.Null(GameObject.Find("UI/Social/FacebookEnabled"));
		Assert.Null(GameObject.Find("UI/Social/GooglePlayEnabled"));
		Assert.Null(GameObject.Find("UI/Social/GameCenterEnabled"));
	}

	[Fact]
	public void ResetProgressFromTheSettingsAsksFirstThenClearsTheSavesAndWaitsForTheServer()
	{
		GameManager gm = GameStart.Boot(null);
		gm.SavedData.PersistentPlayerData.ticketCount = 1;
		// A saved file is needed so the test can tell that No keeps it and Yes deletes it.
		gm.SavedData.SavePlayerData(false);
		GameStart.Tap("UI/Options");
		GameStart.Tap("UI/Popups/settings/Panel/Reset");
		Assert.Equal("Reset all progress? This cannot be undone.", GameStart.Text("UI/Popups/confirmation_reset/Title"));

		// No closes the confirmation, leaves the settings panel open and keeps the save file.
		GameStart.Tap("UI/Popups/confirmation_reset/No");
		Assert.Null(GameObject.Find("UI/Popups/confirmation_reset"));
		Assert.NotNull(GameObject.Find("UI/Popups/settings/Panel/Reset"));
		Assert.True(File.Exists(Path.Combine(m_DataDir, "PersistentPlayerData.dat")));

		GameStart.Tap("UI/Popups/settings/Panel/Reset");
		// Yes is clicked through UICamera.Notify; the saves are deleted at once while a Loading
		// element is shown.
		UICamera.Notify(GameObject.Find("UI/Popups/confirmation_reset/Yes"), "OnClick", null);
		Assert.Empty(Directory.GetFiles(m_DataDir));
		Assert.NotNull(GameObject.Find("UI/Popups/confirmation_reset/Loading"));

		// Waits up to 200 frames, sleeping 5 ms between them, for the confirmation to close.
		for (int i = 0; i < 200 && GameObject.Find("UI/Popups/confirmation_reset") != null; i++)
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.Null(GameObject.Find("UI/Popups/confirmation_reset"));
		// After the reset the ticket count is no longer the saved value of 1.
		Assert.NotEqual(1, gm.SavedData.PersistentPlayerData.ticketCount);
	}
}
