/*
 * Checks the results screen, saved level bests and both leaderboards against an HTTP server run on
 * this machine. xUnit builds a new instance for each test. The constructor starts m_Server and
 * maps a host to its port through GAME_HOSTS, and Dispose undoes both. Results come from a real
 * race (Race) or a hand-built result (BronzeIn80s) shown through ShowResults. Both paths first
 * fill the session through OnNode1. Leaderboard tests poll frames with short sleeps while replies
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameServer;
using Rules;
using TalviNia;
using Tutorial;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameStart;

public class ResultsTests : IDisposable
{
	readonly GameServerStandIn m_Server = new GameServerStandIn();

	// The high-score server the leaderboard posts to, as a stand-in on this machine.
	public ResultsTests()
	{
		// Start returns the port that the mapping points the game's requests at.
		Environment.SetEnvironmentVariable("GAME_HOSTS", "203.0.113.10=127.0.0.1:" + m_Server.Start());
	}

	public void Dispose()
	{
		m_Server.Stop();
		// Clearing GAME_HOSTS keeps the mapping from reaching the next test.
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
	}

	static GameManager Boot()
	{
		return GameStart.Boot("results-tests");
	}

	// Node 1 as the campaign and pre-race screens hand it to the race, without a ghost.
	static void OnNode1(GameManager gm)
	{
		Campaign campaign = RulesManager.Instance().GetByName<Campaign>("ForgeWorld");
		gm.SessionData.currentCampaign = campaign;
		gm.SessionData.currentNode = campaign.nodeList[0];
		gm.SessionData.currentMission = campaign.nodeList[0].missionList[0];
		gm.SessionData.sceneDefinitionName = "track_1";
		gm.SessionData.raceSetupData.type = SessionData.RaceSetupData.RaceType.Campaign;
		gm.SessionData.raceSetupData.enableGhost = false;
		// Characters are cleared first, so only main_player's character remains.
		gm.SessionData.ClearCharacterData();
		gm.SessionData.SetCharacterData("main_player", "userCharacter");
	}

	// Node 1 raced untouched after the start tap until the race hands over to the results screen,
	// whose reveal is then played out.
	static SessionData.RaceResultsData Race(GameManager gm)
	{
		OnNode1(gm);
		gm.TransitionScene("prototype_level", true);
		Engine.Step(10);
		// The release comes in the first frame of the loop. Up to 6000 frames then run until the
		// results scene loads, and 400 more play the reveal.
		Engine.PointerDown(new Vector2(640, 360));
		Engine.Frame();
		Engine.PointerUp();
		for (int i = 0; i < 6000 && Application.loadedLevelName != "level_results_screen"; i++)
		{
			Engine.Frame();
		}
		Assert.Equal("level_results_screen", Application.loadedLevelName);
		Engine.Step(400);
		return gm.SessionData.raceResultsData;
	}

	// The results screen for a race result as the race leaves it.
	static void ShowResults(GameManager gm, SessionData.RaceResultsData results)
	{
		OnNode1(gm);
		gm.SessionData.raceResultsData = results;
		gm.TransitionScene("level_results_screen", true);
		Engine.Step(400);
	}

	// A first bronze in 80 s, as the race leaves it (the new best already in the level's stats).
	static SessionData.RaceResultsData BronzeIn80s(GameManager gm)
	{
		Mission bronze = RulesManager.Instance().GetByName<Campaign>("ForgeWorld").nodeList[0].missionList[0];
		SessionData.RaceResultsData results = new SessionData.RaceResultsData();
		results.levelTime = 80f;
		// float.MaxValue as the earlier best means there was none, so 80 s counts as a new best.
		results.levelBestTime = float.MaxValue;
		results.completedRaceIDs = new List<int> { 0 };
		results.newCompletedRaceIDs = new List<int> { 0 };
		results.completedMissions = new List<Mission> { bronze };
		results.newCompletedMissions = new List<Mission> { bronze };
		results.allObstacleStats = new LevelEventStats();
		results.win = true;
		results.setBestTime = true;
		// The saved stats already hold the new best and rating 1, as the race leaves them before
		// the results screen.
		gm.SavedData.LevelResults[1].bestTime = 80f;
		gm.SavedData.LevelResults[1].ratingAchieved = 1;
		return results;
	}

	// An object under the screen's UI root, shown or not.
	static GameObject Find(string path)
	{
		// Substring(3) drops the leading "UI/". The lookup goes through the UI root's Transform so
		// that inactive objects are found.
		return GameObject.Find("UI").transform.Find(path.Substring(3)).gameObject;
	}

	static bool Shown(string path, string child)
	{
		// The parent path must be active for GameObject.Find, and only the child may be inactive.
		return GameObject.Find(path).transform.Find(child).gameObject.activeSelf;
	}

	// Node 1's stats as read back from its save file.
	static LevelResultsStats SavedBest(GameManager gm)
	{
		// The cache is flushed and LevelResults rebuilt, so what is checked is what was saved, not
		// the fields set earlier in memory.
		PersistenceManager.Instance.FlushCache();
		gm.SavedData.InitializeLevelResults();
		return gm.SavedData.LevelResults[1];
	}

	static List<string> Rows(string column)
	{
		List<string> rows = new List<string>();
		// Each child of the grid is one row, in display order.
		foreach (Transform row in GameObject.Find("UI/LeaderboardContainer/Leaderboard/List/Grid").transform)
		{
			rows.Add(row.Find(column).GetComponent<UILabel>().text);
		}
		return rows;
	}

	[Fact]
	public void AfterARaceTheScreenShowsTheTimeTheMedalsWonAndTheNewBestAndPaysEachNewMedalsReward()
	{
		GameManager gm = Boot();
		PlayerData player = gm.SavedData.PersistentPlayerData;
		int loot = player.loot, premium = player.premiumCurrency;

		SessionData.RaceResultsData results = Race(gm);

		// A first run completes all three missions, so each medal shows active. The new rewards
		// add 100 and 150 loot and 2 premium currency.
		Assert.Equal(3, results.newCompletedMissions.Count);
		// The label shows minutes, seconds and milliseconds; 80 s, for example, reads 01:20.000.
		Assert.Equal(TimeSpan.FromSeconds(results.levelTime).ToString(@"mm\:ss\.fff"), Text("UI/Stats/Time/VALUE"));
		Assert.True(Find("UI/Stats/NewBestTime").activeSelf);
		Assert.True(Shown("UI/Stats/Medals/BRONZE", "ACTIVE"));
		Assert.True(Shown("UI/Stats/Medals/SILVER", "ACTIVE"));
		Assert.True(Shown("UI/Stats/Medals/GOLD", "ACTIVE"));
		Assert.Equal("You passed " + LocManager.Instance.GetLocString("track_1_id") + "!", Text("UI/Stats/TrackPass"));
		Assert.Equal(loot + 100 + 150, player.loot);
		Assert.Equal(premium + 2, player.premiumCurrency);
		Assert.Equal(results.levelTime, SavedBest(gm).bestTime);
		Assert.Equal(3, SavedBest(gm).ratingAchieved);
	}

	[Fact]
	public void ASlowerRunKeepsTheSavedBestAndPaysNothingForMedalsAlreadyWon()
	{
		GameManager gm = Boot();
		// A saved best of 12 s with rating 3 is written first. The real run is then slower and
		// every medal was already won.
		gm.SavedData.LevelResults[1].bestTime = 12f;
		gm.SavedData.LevelResults[1].ratingAchieved = 3;
		gm.SavedData.SaveLevelResults(1, null, true);
		PlayerData player = gm.SavedData.PersistentPlayerData;
		int loot = player.loot;

		Race(gm);

		Assert.False(Find("UI/Stats/NewBestTime").activeSelf);
		Assert.True(Shown("UI/Stats/Medals/GOLD", "OBTAINED"));
		// Time to beat shows the saved best to three decimals.
		Assert.Equal("12.000", Text("UI/Stats/TimeToBeat/VALUE"));
		Assert.Equal(loot, player.loot);
		Assert.Equal(12f, SavedBest(gm).bestTime);
	}

	[Fact]
	public void APerfectRunPaysThePerfectRewardsPerEventAndTheUllrRewardOnce()
	{
		GameManager gm = Boot();
		Singleton<TutorialManager>.Instance.Unlock("Creds");
		Singleton<TutorialManager>.Instance.Unlock("PerfectRace");
		PlayerData player = gm.SavedData.PersistentPlayerData;
		player.ticketCount = 5;
		int loot = player.loot;
		SessionData.RaceResultsData results = BronzeIn80s(gm);
		// A skill average of 100 and 4 of 4 successful events make the run perfect. The perfect
		// reward of 40 for four events is 10 each, and the Ullr medal adds one ticket.
		results.levelSkillAverage = 100f;
		results.allObstacleStats.numSuccessfulEvents = 4;
		results.allObstacleStats.numEvents = 4;

		ShowResults(gm, results);

		Assert.Equal("4/4", Text("UI/Stats/Content/Perfect/COUNTER"));
		Assert.Equal("40", Text("UI/Stats/Content/Perfect/VALUE"));
		Assert.True(Shown("UI/Stats/Medals/ULLR", "ACTIVE"));
		Assert.Equal(loot + 100 + 40 + 50, player.loot);
		Assert.Equal(6, player.ticketCount);
		Assert.True(SavedBest(gm).perfectUllr);

		// Shown again without the perfect stats, the Ullr medal reads obtained and no second
		// ticket is paid.
		ShowResults(gm, BronzeIn80s(gm));
		Assert.True(Shown("UI/Stats/Medals/ULLR", "OBTAINED"));
		Assert.Equal(6, player.ticketCount);
	}

	[Fact]
	public void RetryGoesBackToThePreRaceScreenAndContinueToTheInventoryOneLevelUp()
	{
		GameManager gm = Boot();
		int progress = gm.SavedData.CampaignData.myCampaignProgress;
		ShowResults(gm, BronzeIn80s(gm));

		Tap("UI/Retry");
		Assert.Equal("pre_race_screen", Application.loadedLevelName);

		// Retry left the results screen, so it is shown again before Continue.
		ShowResults(gm, BronzeIn80s(gm));
		// With no ad break left this session (AdScreenTests take the way through them).
		gm.SessionData.adScreenSetup = new SessionData.AdScreenSetup();
		Tap("UI/Continue");
		Assert.Equal("inventory_screen", Application.loadedLevelName);
		// Continue hands the inventory screen a campaign level one above the saved progress.
		Assert.Equal(progress + 1, gm.SessionData.inventoryScreenSetup.campaignLevel);
	}

	[Fact]
	public void TheLeaderboardListsThePlayersBestAmongTheHighScoreServersRows()
	{
		// Server scores are in milliseconds; 50000 and 70000 show as 00:50.000 and 01:10.000.
		m_Server.highScores.Add(new[] { "track_1_id", "ann", "50000" });
		m_Server.highScores.Add(new[] { "track_1_id", "bob", "70000" });
		GameManager gm = Boot();
		PlayerPrefs.SetString("UGC_UserName", "me");
		SessionData.RaceResultsData results = BronzeIn80s(gm);
		// A local best of 60 s places the player's row between the two server rows, at rank 2.
		gm.SavedData.LevelResults[1].bestTime = 60f;

		ShowResults(gm, results);
		// The reply comes over real HTTP while frames run.
		for (int i = 0; i < 500 && Rows("NAME").Count < 3; i++)
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(10);
		}

		Assert.Equal(new[] { "ann", "Personal Best", "bob" }, Rows("NAME"));
		Assert.Equal(new[] { "00:50.000", "01:00.000", "01:10.000" }, Rows("SCORE"));
		Assert.Equal("2", Rows("RANK")[1]);
		// The player's best is posted as 60000 under the user name from PlayerPrefs.
		Assert.Contains(m_Server.highScores, delegate(string[] row) { return row[1] == "me" && row[2] == "60000"; });
		// The first row, the fastest, shows the gold medal.
		Assert.True(GameObject.Find("UI/LeaderboardContainer/Leaderboard/List/Grid").transform.GetChild(0).Find("MEDAL/GOLD").gameObject.activeSelf);
	}

	[Fact]
	public void AnUnreachableHighScoreServerLeavesTheLocalRow()
	{
		// Without the mapping the server cannot be reached. Only the local row appears and nothing
		// is posted.
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
		GameManager gm = Boot();
		PlayerPrefs.SetString("UGC_UserName", "me");

		ShowResults(gm, BronzeIn80s(gm));
		Engine.Step(30);

		Assert.Equal(new[] { "Personal Best" }, Rows("NAME"));
		Assert.Equal(new[] { "1" }, Rows("RANK"));
		Assert.Empty(m_Server.highScores);
	}

	[Fact]
	public void ALevelBestOfAnotherSaveVersionIsRejected()
	{
		LevelResultsStats stats = new LevelResultsStats();
		Dictionary<string, object> saved = new Dictionary<string, object> { { "versionNumber", 0f }, { "bestTime", 12f } };

		// A stored versionNumber of 0 against expected 1 throws OldVersionException, and so does
		// empty data. In both cases bestTime keeps float.MaxValue.
		Assert.Throws<PersistenceManager.OldVersionException>(delegate { stats.OnLoadPersistentData(saved, 1); });
		Assert.Throws<PersistenceManager.OldVersionException>(delegate { stats.OnLoadPersistentData(new Dictionary<string, object>(), 1); });
		Assert.Equal(float.MaxValue, stats.bestTime);
	}

	// A guest session on the game server stand-in, where Ann ("f:7") is a friend with 50 s on node 1.
	void LogInAsGuestBesideAnn()
	{
		// The friend is registered with a 50 s time on node 1. Both hosts map to m_Server's port,
		// so login and leaderboard requests reach it.
		m_Server.players["f:7"] = new GameServerStandIn.Player { name = "Ann" };
		m_Server.players["f:7"].scores[1] = new Dictionary<string, object> { { "Time", 50f } };
		Environment.SetEnvironmentVariable("GAME_HOSTS", "gameserver.invalid=127.0.0.1:" + m_Server.port + ",203.0.113.10=127.0.0.1:" + m_Server.port);
		FRSOnlineManager.FRSInstance.DeviceSessionLogin();
		// Login completes over later frames. Up to 500 frames with 10 ms sleeps run until the
		// state is ONLINE. Nothing is asserted here, so a failed login shows up in the caller's
		// checks.
		for (int i = 0; i < 500 && FRSOnlineManager.FRSInstance.State != SocialWrapper.OnlineState.ONLINE; i++)
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(10);
		}
	}

	// Frames run until the pre-race leaderboard's rows are built (the replies come over real HTTP).
	static Transform PreRaceRows()
	{
		Transform grid = GameObject.Find("UI/Leaderboard/List/Grid").transform;
		// The loop waits while the grid is empty or the loading sign still shows. The 500-frame
		// cap keeps a lost reply from hanging the test.
		for (int i = 0; i < 500 && (grid.childCount == 0 || Find("UI/Leaderboard/Loading").activeSelf); i++)
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(10);
		}
		return grid;
	}

	[Fact]
	public void OnlineThePreRaceLeaderboardListsAFriendsServerTimeAndPicksTheirGhost()
	{
		GameManager gm = Boot();
		LogInAsGuestBesideAnn();
		OnNode1(gm);

		Enter("pre_race_screen");
		// The friend's server time fills the first row, with its ghost marker shown.
		Transform ann = PreRaceRows().GetChild(0);

		Assert.Equal("Ann", ann.Find("NAME").GetComponent<UILabel>().text);
		Assert.Equal("00:50.000", ann.Find("SCORE").GetComponent<UILabel>().text);
		Assert.True(ann.Find("GHOST").gameObject.activeSelf);
	}

	[Fact]
	public void OnlineTheLeaderboardIsAnnouncedAsPopulatedOnceThePlayersRowIsPlaced()
	{
		GameManager gm = Boot();
		LogInAsGuestBesideAnn();
		PlayerPrefs.SetString("UGC_UserName", "me");
		OnNode1(gm);
		gm.SavedData.LevelResults[1].bestTime = 60f;
		Enter("pre_race_screen");
		PreRaceRows();
		LeaderboardManager manager = GameObject.Find("UI/Leaderboard").GetComponent<LeaderboardManager>();
		// The value -2 marks that the populated event has not fired yet. The handler records the
		// placement at that moment.
		int selfPlace = -2;
		manager.OnLeaderboardPopulated += delegate { selfPlace = manager.GetPlacement("Self"); };

		// Refresh is called after the handler is attached, so this request's event is caught.
		manager.Refresh();
		for (int i = 0; i < 500 && selfPlace == -2; i++)
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(10);
		}

		// With the friend's 50 s ahead of the 60 s best, the player's row is second, which
		// GetPlacement reports as 1.
		Assert.Equal(1, selfPlace);
	}

	[Fact]
	public void AFailedLeaderboardRequestHidesTheLoadingSignAndShowsTheLocalBest()
	{
		GameManager gm = Boot();
		LogInAsGuestBesideAnn();
		// Clearing the mapping after login makes the leaderboard request itself fail.
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
		OnNode1(gm);
		gm.SavedData.LevelResults[1].bestTime = 60f;

		Enter("pre_race_screen");
		Transform rows = PreRaceRows();

		Assert.False(Find("UI/Leaderboard/Loading").activeSelf);
		Assert.Equal("Personal Best", rows.GetChild(0).Find("NAME").GetComponent<UILabel>().text);
	}

	[Fact]
	public void ALeftLeaderboardWhoseFacebookLoginWasTappedNoLongerRefreshesOnFriendUpdates()
	{
		GameManager gm = Boot();
		OnNode1(gm);
		Enter("pre_race_screen");
		// The login button is tapped, then the pre-race screen is left. When friend updates later
		// fire, no getleaderboard command may reach the server.
		Tap("UI/Leaderboard/Facebook/Login");
		Enter("campaign_screen");
		LogInAsGuestBesideAnn();
		bool updated = false;
		FRSOnlineManager.FRSInstance.FriendListUpdated += delegate { updated = true; };

		FRSOnlineManager.FRSInstance.UpdateFriendWinLoss();
		for (int i = 0; i < 500 && !updated; i++)
		{
			Engine.Frame();
			System.Threading.Thread.Sleep(10);
		}

		Assert.True(updated);
		Assert.DoesNotContain("c=getleaderboard", m_Server.commands);
	}
}
