/*
 * Tests the friend challenge screens: the hub, the new-challenge screen and the last-chance
 * summary in its created, accepted and results forms. Friend adds a user to the online manager's
 * friend list. Challenge fills the session's friend challenge data with the player, a friend, a
 * rules track and the screen context, which the summary reads when it is entered. Ghost builds a
 * serialized ghost with one start tap for the accepted case, where the race loads it as a second
 * player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rules;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameStart;

public class ChallengeTests
{
	static GameManager Boot()
	{
		return GameStart.Boot("challenge-tests");
	}

	// An object under the screen's UI root, shown or not.
	static GameObject Find(string path)
	{
		// Substring(3) drops "UI/", and transform.Find searches the rest under the UI root, so
		// inactive objects are found too.
		return GameObject.Find("UI").transform.Find(path.Substring(3)).gameObject;
	}

	static bool Active(string path)
	{
		// activeInHierarchy is false when any parent is hidden, unlike activeSelf.
		return Find(path).activeInHierarchy;
	}

	// A friend as the server login leaves it in the friend list.
	static FRSOnlineUser Friend(string socialID, string name, int rating)
	{
		FRSOnlineUser friend = new FRSOnlineUser();
		friend.socialID = socialID;
		friend.username = name;
		friend.Rating = rating;
		// Entries are keyed by social id, so a repeat id replaces the earlier friend.
		FRSOnlineManager.FRSInstance.Friends[socialID] = friend;
		return friend;
	}

	// The player and a friend on a challenge track, as the hub sets them before the summary.
	static SessionData.FriendChallengeData Challenge(GameManager gm, LastChanceScreenContext.Context context, int trackID, float? friendTime)
	{
		FRSOnlineUser me = (FRSOnlineUser)FRSOnlineManager.FRSInstance.User;
		me.username = "Me";
		SessionData.FriendChallengeData challenge = gm.SessionData.friendChallengeData;
		challenge.user1.user = me;
		// The challenge keeps its own rating per side, apart from the user's Rating.
		challenge.user1.rating = 3;
		challenge.user2.user = Friend("f:2", "Ann", 5);
		challenge.user2.rating = 5;
		challenge.user2.time = friendTime;
		challenge.challengeID = 7;
		challenge.trackSelected = RulesManager.Instance().GetByID<ChallengeTracks.TrackData>(trackID);
		challenge.screenContext = context;
		return challenge;
	}

	// The challenger's ghost as the race saves it: one start tap.
	static string Ghost()
	{
		GhostCreator ghost = new GhostCreator(PersistenceManager.Instance.GetPath() + "challenger");
		ghost.SetInputEvents(new List<LevelEvent> { new LevelEvent("0", 0f, new Dictionary<string, object> { { "IE", "tap_start" } }, 0) });
		ghost.SetGear(new List<string>());
		// The saved bytes become the string the challenge data carries as ghostData.
		return Encoding.Default.GetString(ghost.SaveGhost());
	}

	[Fact]
	public void OfflineTheHubShowsOnlyTheLoginPromptAndBackGoesToTheCampaign()
	{
		Boot();
		Enter("friend_challenges");

		Assert.True(Active("UI/LoginToFacebook"));
		Assert.False(Active("UI/Loading"));
		Assert.False(Active("UI/Refresh"));
		Assert.Equal(0, GameObject.Find("UI/Information/Grid").transform.childCount);
		// While offline, NewChallenge does nothing and the hub stays loaded.
		Tap("UI/NewChallenge");
		Assert.Equal("friend_challenges", Application.loadedLevelName);

		Tap("UI/Back");
		Assert.Equal("campaign_screen", Application.loadedLevelName);
	}

	[Fact]
	public void WithoutFriendsTheNewChallengeScreenListsNothingAndKeepsNextLocked()
	{
		Boot();
		Enter("create_challenge_screen");

		Assert.Equal(0, Find("UI/Tracks/SCROLL_LIST/Grid").transform.childCount);
		Assert.Equal("Select a friend", Text("UI/Friends/HEADER/TITLE"));
		// With no friend selected, Next shows its locked image, and tapping it keeps the screen.
		Assert.True(Active("UI/Next/LOCKED_IMAGE"));
		Assert.False(Active("UI/Next/IMAGE"));
		Tap("UI/Next/BUTTON");
		Assert.Equal("create_challenge_screen", Application.loadedLevelName);

		Tap("UI/Back");
		Assert.Equal("friend_challenges", Application.loadedLevelName);
	}

	[Fact]
	public void ANewChallengePicksTheFirstTrackAndAFriendThenItsSummaryRacesWithoutAGhost()
	{
		GameManager gm = Boot();
		Friend("f:2", "Ann", 5);
		Enter("friend_challenges");

		Tap("UI/NewChallenge");
		Assert.Equal("create_challenge_screen", Application.loadedLevelName);
		// Two tracks are listed, and the first is picked with a prize of 200. The title shows the
		// picked friend with their rating in brackets.
		Assert.Equal(2, Find("UI/Tracks/SCROLL_LIST/Grid").transform.childCount);
		Assert.Equal("Ann (5)", Text("UI/Friends/HEADER/TITLE"));
		Assert.Equal("200", Text("UI/Prize/VALUE"));
		Assert.True(Active("UI/Next/IMAGE"));

		Tap("UI/Next/BUTTON");
		Assert.Equal("last_chance_screen", Application.loadedLevelName);
		Assert.Equal("Challenge Created", Text("UI/Title"));
		Assert.Equal("Ann", Text("UI/Player2/USER_NAME"));
		// The friend has not raced yet, so their time shows as ???.
		Assert.Equal("???", Text("UI/Player2/TIME"));
		Assert.True(Active("UI/Created"));
		Assert.True(Active("UI/MatchGear/MATCH_RATINGS_OFF"));

		Tap("UI/Action");
		Assert.Equal("prototype_level", Application.loadedLevelName);
		Assert.True(gm.SessionData.friendChallengeData.sendChallenge);
		Assert.Equal("track_1", gm.SessionData.sceneDefinitionName);
		// A new challenge has nothing to race against, so no ghost character is set.
		Assert.False(gm.SessionData.characterData.ContainsKey("ghost"));
	}

	[Fact]
	public void ARematchWithAFriendNoLongerListedPicksAListedFriend()
	{
		GameManager gm = Boot();
		// With the earlier opponent's rating set to 0, the rematch selects the other listed
		// friend.
		Challenge(gm, LastChanceScreenContext.Context.Results, 1, 55f).user2.user.Rating = 0;
		Friend("f:3", "Bob", 4);
		Enter("last_chance_screen");

		Tap("UI/Results/Rematch");
		Assert.Equal("create_challenge_screen", Application.loadedLevelName);
		Assert.Equal("Bob (4)", Text("UI/Friends/HEADER/TITLE"));
		Assert.True(Active("UI/Next/IMAGE"));
	}

	[Fact]
	public void AnAcceptedChallengeShowsBothPlayersAndThePrizeAndRacesTheChallengersGhost()
	{
		GameManager gm = Boot();
		Challenge(gm, LastChanceScreenContext.Context.Accepted, 2, 55.5f).ghostData = Ghost();
		// One wax is given, so the wax button turns wax on instead of opening the shop.
		gm.SavedData.PersistentPlayerData.boosts["w"].Num = 1;
		Enter("last_chance_screen");

		Assert.Equal("Challenge Accepted", Text("UI/Title"));
		Assert.Equal("Me", Text("UI/Player1/USER_NAME"));
		Assert.Equal("???", Text("UI/Player1/TIME"));
		Assert.Equal("Ann", Text("UI/Player2/USER_NAME"));
		// The friend's 55.5 seconds is written as 00:55.500.
		Assert.Equal("00:55.500", Text("UI/Player2/TIME"));
		Assert.Equal("5", Text("UI/Prize/VALUE"));
		Assert.Equal("icon_premium", GameObject.Find("UI/Prize/ICON").GetComponent<UISlicedSprite>().spriteName);
		Assert.True(Active("UI/Accepted"));
		Assert.False(Active("UI/Results"));

		Tap("UI/WaxToggleButton");
		Tap("UI/Action");
		// Ten frames let the race scene create its players, including the ghost.
		Engine.Step(10);

		Assert.Equal("prototype_level", Application.loadedLevelName);
		Assert.Equal(SessionData.RaceSetupData.RaceType.Challenge, gm.SessionData.raceSetupData.type);
		Assert.True(gm.SessionData.raceSetupData.usingWax);
		Assert.Equal("Ann", gm.SessionData.raceSetupData.targetGoal.opponent.username);
		Assert.Equal(55.5f, gm.SessionData.raceSetupData.targetGoal.goalValue);
		Assert.Equal("track_1", gm.SessionData.sceneDefinitionName);
		Assert.Equal("ghostCharacter", gm.SessionData.characterData["ghost"]);
		// Player slot 1 holds the GhostController that replays the challenger's ghost.
		Assert.NotNull(Singleton<LevelManager>.Instance.Players[1].GetComponent<GhostController>());
	}

	[Fact]
	public void TheWinnersResultsPayThePrizeOnceAndBackReturnsToTheHub()
	{
		GameManager gm = Boot();
		SessionData.FriendChallengeData challenge = Challenge(gm, LastChanceScreenContext.Context.Results, 1, 55f);
		// The player's 50 beats the friend's 55, and winnerResults names the player as winner.
		challenge.user1.time = 50f;
		challenge.winnerResults = challenge.user1.user;
		PlayerData player = gm.SavedData.PersistentPlayerData;
		int loot = player.loot;
		Enter("last_chance_screen");

		Assert.Equal("Challenge Results", Text("UI/Title"));
		Assert.Equal("Me", Text("UI/Results/Winner/NAME"));
		// The prize is paid on entry, claimReward is set and winnerResults is cleared.
		Assert.Equal(loot + 200, player.loot);
		Assert.True(challenge.claimReward);
		Assert.Null(challenge.winnerResults);

		Tap("UI/Back");
		Assert.Equal("friend_challenges", Application.loadedLevelName);
	}
}
