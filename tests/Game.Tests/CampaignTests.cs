/*
 * Exercises the campaign map, the pre-race screen and the linked shop and login paths through the
 * GameStart helpers Boot, Enter and Tap. Tests set saved level results, rules missions or session
 * setup on the GameManager first and enter a screen afterwards, because the screens read that
 * state as they open. PreRace is the shared path to node 1's pre-race screen with chosen ticket,
 * wax and ullr counts. Where a test changes a shared rules mission, such as its cooldown or
 * collect flag, it sets the value back after the tap that needs it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rules;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameStart;

public class CampaignTests
{
	static GameManager Boot()
	{
		return GameStart.Boot("campaign-tests");
	}

	// Taps an object as the host does, then lets a scene change finish.
	static bool Shown(string path, string child)
	{
		return GameObject.Find(path).transform.Find(child).gameObject.activeSelf;
	}

	static Node NodeNamed(string name)
	{
		return RulesManager.Instance().GetByName<Node>(name);
	}

	// The pre-race screen of node 1, reached by tapping it on the map.
	static GameManager PreRace(int tickets, int wax, int ullr)
	{
		GameManager gm = Boot();
		PlayerData player = gm.SavedData.PersistentPlayerData;
		// The counts are set after the boot and before the map opens, so the pre-race screen reads
		// them; "w" and "u" are the boost entries the later tests read back.
		player.ticketCount = tickets;
		player.boosts["w"].Num = wax;
		player.boosts["u"].Num = ullr;
		Enter("campaign_screen");
		Tap("Map/Node1");
		// The tap must have loaded the pre-race screen, meaning node 1 was open for the given
		// setup.
		Assert.Equal("pre_race_screen", Application.loadedLevelName);
		return gm;
	}

	[Fact]
	public void StartTutorialOnTheLandingScreenStartsTheTutorialAndOpensTheMap()
	{
		Boot();
		// After 40 settling frames on a first run, Play is hidden and only the tutorial button
		// leads on.
		Engine.Step(40);
		Assert.False(Shown("UI/GoRace", "Play"));

		Tap("UI/GoRace/Tutorial");

		Assert.Equal("campaign_screen", Application.loadedLevelName);
		// Right after the tutorial starts, only its welcome step is active.
		Assert.Equal(new[] { "welcomeToFreeride" }, Tutorial.TutorialManager.Instance.ActiveTutorialSteps.Keys);
		Assert.True(Shown("Map/Node1", "InProgress"));
	}

	[Fact]
	public void TheGearShopTellsOfNewGearOnceTheTutorialReachesTheTrackThatOpensIt()
	{
		GameManager gm = Boot();
		Tap("UI/GoRace/Tutorial");
		// A tutorial event plus a rating on the next track moves the tutorial on. The gear message
		// stays hidden after track 1 and appears once track 2 has a rating.
		Tutorial.TutorialManager.TrySendEvent("tap_start");
		gm.SavedData.LevelResults[1].ratingAchieved = 1;
		Enter("campaign_screen");
		Enter("inventory_screen");
		Assert.False(Shown("UI/Popups/new_gear_message", "Panel"));

		Tutorial.TutorialManager.TrySendEvent("tap_start");
		gm.SavedData.LevelResults[2].ratingAchieved = 1;
		Enter("campaign_screen");
		Enter("inventory_screen");

		Assert.True(Shown("UI/Popups/new_gear_message", "Panel"));
		// The message's first line is a count of 1 and the localized unlock text. The next line
		// checks that this text is a real translation and not the id returned for a missing key.
		Assert.Equal("1 " + LocManager.Instance.GetLocString("gear_update_pant_unlocked_id"), Text("UI/Popups/new_gear_message/Panel/ExtraInfo").Split('\n')[0]);
		Assert.NotEqual("gear_update_pant_unlocked_id", LocManager.Instance.GetLocString("gear_update_pant_unlocked_id"));
	}

	[Fact]
	public void MapShowsEachNodeStateFromTheRulesCampaignAndSavedResults()
	{
		GameManager gm = Boot();
		gm.SavedData.LevelResults[1].ratingAchieved = 1;
		// The map takes the setup object as it opens and clears it, so it is null afterwards.
		gm.SessionData.campaignScreenSetup = new SessionData.CampaignScreenSetup();
		gm.SessionData.campaignScreenSetup.playUnlockedNewNodeAnimation = true;

		Enter("campaign_screen");

		Assert.Null(gm.SessionData.campaignScreenSetup);
		Assert.True(Shown("Map", "Trail2"));
		// A rating of 1 on track 1 counts as one bronze medal.
		Assert.Equal("1", Text("UI/MedalCount/BRONZE_COUNTER"));
		Assert.Equal("0", Text("UI/MedalCount/SILVER_COUNTER"));
		Assert.True(Shown("Map/Node1", "InProgress"));
		Assert.False(Shown("Map/Node1", "Locked"));
		// The count is missions done out of three. Node 1 has its bronze, and node 2 shows 0/3.
		Assert.Equal("1/3", Text("Map/Node1/Count"));
		Assert.True(Shown("Map/Node1/Medals", "MEDAL_0"));
		Assert.False(Shown("Map/Node1/Medals", "MEDAL_1"));
		Assert.True(Shown("Map/Node2", "InProgress"));
		Assert.Equal("0/3", Text("Map/Node2/Count"));
		Assert.True(Shown("Map/Node3", "Locked"));
		// Node 3 stays locked while node 2 has no rating, and tapping it leaves the player on the
		// map.
		Assert.Equal(NodeState.UNAVAILABLE, NodeNamed("3").state);
		Assert.False(GameObject.Find("UI").transform.Find("Refresh").gameObject.activeSelf);

		Tap("Map/Node3");
		Assert.Equal("campaign_screen", Application.loadedLevelName);
	}

	[Fact]
	public void CompletedNodeShowsCompleteAndACooldownMissionItsTimeLeft()
	{
		GameManager gm = Boot();
		gm.SavedData.LevelResults[1].ratingAchieved = 3;
		gm.SavedData.LevelResults[2].ratingAchieved = 3;
		// A one-hour cooldown that started 600 seconds ago leaves 3000 seconds, shown as 50m 00s,
		// or as 49m 5xs if a few seconds pass first. The progress value maps the mission name to
		// the Unix time its cooldown began.
		RulesManager.Instance().GetByName<Mission>("2_gold").cooldown = 3600;
		uint now = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		gm.SavedData.CampaignData.SetProgressionValue(CampaignScreenContext.PROGRESS_KEY, "{\"2_gold\":\"" + (now - 600) + "\"}");

		Enter("campaign_screen");

		Assert.True(Shown("Map/Node1", "Complete"));
		Assert.Equal(NodeState.AVAILABLE, NodeNamed("1").state);
		Assert.Equal(NodeState.COOLDOWN, NodeNamed("2").state);
		Assert.Matches("^(50m 00s|49m 5[0-9]s)$", Text("Map/Node2/Count"));
		Tap("Map/Node2");
		// Reset after the tap, which saw the cooldown and so stayed on the map.
		RulesManager.Instance().GetByName<Mission>("2_gold").cooldown = 0;
		Assert.Equal("campaign_screen", Application.loadedLevelName);
	}

	[Fact]
	public void CollectingAFirstCollectRewardCompletesItsMission()
	{
		GameManager gm = Boot();
		gm.SavedData.LevelResults[1].ratingAchieved = 3;
		// With collect set, node 1's gold is won but not yet counted, so it shows 2/3 until a tap
		// on the node collects it.
		RulesManager.Instance().GetByName<Mission>("1_gold").collect = true;
		Enter("campaign_screen");
		Assert.Equal("2/3", Text("Map/Node1/Count"));

		Tap("Map/Node1");
		RulesManager.Instance().GetByName<Mission>("1_gold").collect = false;

		// Collecting pays 2 premium currency, counts the third mission and raises campaign
		// progress to 1.
		Assert.Equal(2, gm.SavedData.PersistentPlayerData.premiumCurrency);
		Assert.Equal("3/3", Text("Map/Node1/Count"));
		Assert.Equal(1, gm.SavedData.CampaignData.myCampaignProgress);
	}

	[Fact]
	public void LoginWithABetterServerResultStoresItsGhostLocally()
	{
		GameServer.GameServerStandIn server = new GameServer.GameServerStandIn();
		// The server starts and returns its port; GAME_HOSTS maps the game's server host to it for
		// this test.
		Environment.SetEnvironmentVariable("GAME_HOSTS", "gameserver.invalid=127.0.0.1:" + server.Start());
		try
		{
			Boot();
			string path = PersistenceManager.Instance.GetPath();
			GhostCreator uploaded = new GhostCreator(path + "uploaded");
			uploaded.SetInputEvents(new List<LevelEvent> { new LevelEvent("jump", 0.5f, new Dictionary<string, object>(), 0) });
			string ghost = System.Text.Encoding.UTF8.GetString(uploaded.SaveGhost());
			server.players[""] = new GameServer.GameServerStandIn.Player();
			// The score for track 1 carries the ghost GhostCreator serialized above, as a UTF-8
			// string.
			server.players[""].scores[1] = new Dictionary<string, object> { { "TrackID", 1 }, { "Time", 20f }, { "Score", 5f }, { "Stars", 3 }, { "Ghost", ghost } };

			Singleton<OnlineManager>.Instance.DeviceSessionLogin();
			// Login and the ghost download finish over later frames, so frames and 5 ms sleeps
			// alternate until the file appears or 400 rounds pass.
			for (int i = 0; i < 400 && !File.Exists(path + "1_ghostData.dat"); i++)
			{
				Engine.Frame();
				System.Threading.Thread.Sleep(5);
			}

			Assert.True(File.Exists(path + "1_ghostData.dat"));
			// The path is given without its suffix: "1" reads 1_ghostData.dat.
			GhostCreator stored = new GhostCreator(path + "1");
			stored.LoadGhost();
			Assert.Equal("jump", stored.GetInputEvents()[0].ID);
		}
		finally
		{
			// Runs even when an assertion fails, so the server stops and the host mapping is
			// cleared.
			server.Stop();
			Environment.SetEnvironmentVariable("GAME_HOSTS", null);
		}
	}

	[Fact]
	public void VisitingTheMapSavesTheCampaignProgress()
	{
		GameManager gm = Boot();
		gm.SavedData.LevelResults[1].ratingAchieved = 1;

		Enter("campaign_screen");

		// A new CampaignData read straight from the file shows the map wrote progress on entry:
		// bronze is recorded and silver is not.
		CampaignData loaded = new CampaignData();
		Assert.True(PersistenceManager.Instance.LoadObject(PersistenceManager.Instance.GetPath() + "CampaignProgress.dat", loaded));
		Assert.Equal(1, loaded.myCampaignProgress);
		Assert.Contains("1_bronze", loaded.GetProgressionValue(CampaignScreenContext.PROGRESS_KEY));
		Assert.DoesNotContain("1_silver", loaded.GetProgressionValue(CampaignScreenContext.PROGRESS_KEY));
	}

	[Fact]
	public void PickingAnAvailableNodeOpensThePreRaceScreenForItsTrack()
	{
		GameManager gm = PreRace(5, 0, 0);

		Assert.Equal("1", gm.SessionData.currentNode.name);
		Assert.Equal("track_1", gm.SessionData.sceneDefinitionName);
		Assert.Equal(LocManager.Instance.GetLocString("track_1_id"), Text("UI/Title"));
		Assert.Equal("1", Text("UI/label_track_cost"));
		Assert.Equal("01:30.000", Text("UI/TimeToBeat/VALUE"));
		Assert.Equal("100", Text("UI/Prize/VALUE"));
		// Node 1's bronze mission is the default target, 90 seconds, shown above as 01:30.000.
		Assert.Equal("1_bronze", gm.SessionData.raceSetupData.targetGoal.mission.name);
		Assert.Equal(90f, gm.SessionData.raceSetupData.targetGoal.goalValue);
	}

	[Fact]
	public void PressingAMedalShowsItsGoal()
	{
		GameManager gm = PreRace(5, 0, 0);

		// Pressing MEDAL_2 switches the target to the gold mission at 60 seconds.
		GameObject.Find("UI/MedalContainerModule/MEDAL_2").SendMessage("OnPress", true);

		Assert.Equal("01:00.000", Text("UI/TimeToBeat/VALUE"));
		Assert.Equal(GameConst.Enums.MissionTypes.Gold, gm.SessionData.raceSetupData.targetGoal.missionType);
	}

	[Fact]
	public void TooFewTicketsStartsNoRaceAndShowsTheCostFailPopup()
	{
		GameManager gm = PreRace(0, 0, 0);

		// With 0 tickets the cost of 1 cannot be paid, so no race loads, the count stays 0 and the
		// cost_fail popup opens.
		Tap("UI/Play");

		Assert.Equal("pre_race_screen", Application.loadedLevelName);
		Assert.True(Shown("UI/Popups/cost_fail", "Panel"));
		Assert.Equal(0, gm.SavedData.PersistentPlayerData.ticketCount);
	}

	[Fact]
	public void EnoughTicketsPaysTheCostAndLoadsTheRaceWithItsSetup()
	{
		GameManager gm = PreRace(5, 1, 1);

		// After these taps the race uses ullr, spending the only one, but not wax, whose count
		// stays at 1; the cost of 1 leaves 4 tickets.
		Tap("UI/WaxToggleButton");
		Tap("UI/Ullr_Button");
		Tap("UI/Play");

		Assert.Equal("prototype_level", Application.loadedLevelName);
		PlayerData player = gm.SavedData.PersistentPlayerData;
		Assert.Equal(4, player.ticketCount);
		Assert.Equal(1, player.boosts["w"].Num);
		Assert.Equal(0, player.boosts["u"].Num);
		SessionData.RaceSetupData setup = gm.SessionData.raceSetupData;
		Assert.Equal(SessionData.RaceSetupData.RaceType.Campaign, setup.type);
		Assert.False(setup.usingWax);
		Assert.True(setup.usingUllr);
		Assert.Equal("userCharacter", gm.SessionData.characterData["main_player"]);
		Assert.Contains("UGCOnstart_chapter(track_1_id)", Engine.AndroidCalls);
	}

	[Fact]
	public void WaxButtonWithoutWaxLeadsToTheBoostShop()
	{
		PreRace(5, 0, 0);

		// With no wax the button opens the boost shop on its Wax category. The NotEqual check
		// rules out simply landing on category 0.
		Tap("UI/WaxToggleButton");

		Assert.Equal("boost_screen", Application.loadedLevelName);
		CommonInventoryManager shop = Singleton<CommonInventoryManager>.Instance;
		Assert.NotEqual(0, shop.GetCurrentCategory());
		Assert.Equal(shop.GetCategoryIndex("Wax"), shop.GetCurrentCategory());
	}

	[Fact]
	public void BackReturnsToTheMap()
	{
		GameManager gm = PreRace(5, 0, 0);

		Tap("UI/Back");

		Assert.Equal("campaign_screen", Application.loadedLevelName);
		// Leaving resets the race type to NoneSelected.
		Assert.Equal(SessionData.RaceSetupData.RaceType.NoneSelected, gm.SessionData.raceSetupData.type);
	}

	[Fact]
	public void FriendsStandAtTheNodeOfTheirCampaignLevel()
	{
		Boot();
		Enter("campaign_screen");
		OnlineUser friend = new OnlineUser();
		friend.socialID = "f1";
		friend.username = "Ann";
		friend.CampaignLevel = 1;
		CampaignManager manager = CampaignManager.Instance;

		// CampaignLevel 1 places the friend at Node2's position, and the avatar object is named
		// from the username and social id.
		manager.SetupCampaignAvatarData(new List<OnlineUser> { friend }, GameObject.Find("Map/Avatars").GetComponent<UIPanel>(), Resources.Load("Campaign/AvatarCluster") as GameObject, Vector3.zero);
		manager.SetupOnlineUserAvatars();

		Assert.Equal(GameObject.Find("Map/Node2").transform.position, manager.GetAvatarPosition(1));
		Assert.NotNull(GameObject.Find("Avatar : Ann : f1"));
	}

	[Fact]
	public void TimeLeftIsWrittenInItsTwoLargestUnits()
	{
		// 90061 seconds is 1d 1h 1m 1s, and only the two largest units are written. The first
		// argument is the start: 3825 - 100 = 3725 seconds gives 1h 02m. Below an hour, minutes
		// and seconds are shown even when minutes are 0.
		Assert.Equal("1d 01h", CampaignManager.GetTimeBetween(0, 90061));
		Assert.Equal("1h 02m", CampaignManager.GetTimeBetween(100, 3825));
		Assert.Equal("2m 05s", CampaignManager.GetTimeBetween(0, 125));
		Assert.Equal("0m 42s", CampaignManager.GetTimeBetween(0, 42));
	}
}
