/*
 * Runs the online manager against a local game server over real HTTP. Each test makes a fresh data
 * folder, points GAME_HOSTS at the server, resets the engine, clears static delegate fields on
 * GPGManager and FacebookManager, and creates the push component, OnlineManager and
 * FRSOnlineManager. Tests call manager methods, then run frames with Until until a callback fires
 * or the server changes. They check friends, challenges, state and the commands the server logged.
 * Two nested classes provide a signed-in network that records achievement reports and a local API
 * that always returns a fixed body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Achievement;
using GameServer;
using SocialWrapper;
using TalviNia;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class OnlineTests : IDisposable
{
	// A network that is signed in and keeps what it is told.
	class SignedInNetwork : ISocialNetwork
	{
		/// <summary>
		/// Each achievement passed to ReportAchievementProgress is added in order, so reported[0]
		/// is the first report.
		/// </summary>
		public List<AchievementInstance> reported = new List<AchievementInstance>();
		public event FriendListHandler FriendListReady;
		public event BooleanEvent LoggedIn, LoggedOut, NetworkTested;
		public void Initialize(WWWCallHelper callHelper) { }
		public void Destroy() { }
		public string Identifier { get { return "t"; } }
		public string UserID { get { return "t:1"; } }
		public string AccessToken { get { return "t:1"; } }
		public int Index { get; set; }
		public SocialNetworkStatus Status { get { return SocialNetworkStatus.LOGGED_IN_WITH_ACCESS; } }
		public bool HasAuthentication() { return true; }
		public bool HasAchievements() { return true; }
		public bool HasFriends() { return false; }
		public bool HasLeaderboards() { return false; }
		public void ReportAchievementProgress(AchievementInstance achievement) { reported.Add(achievement); }
		public void ReportLeaderboardScore(string id, string value) { }
		public void ShowAchievementUI() { }
		public void ShowLoaderboardUI() { }
		/// <summary>
		/// Both coroutines end at once without yielding anything.
		/// </summary>
		public IEnumerator CheckLoggedInAndPermitted(MonoBehaviour parent, OnlineUser user, string debugAccessToken = "") { yield break; }
		public IEnumerator DoLogin(MonoBehaviour parent, OnlineUser user, string debugAccessToken = "") { yield break; }
		public void DoLogout() { }
		public void RetrieveFriends(SocialWrapper.OnlineUserFactory factory) { }
		public void PackFriendIntoOnlineUser(OnlineUser user, object userInfo) { }
		public void PostMessage(string title, string contents, string imageURL, OnlineUser user = null) { }
	}

	// An outside API on this machine that answers every request with the same reply.
	class FixedReply : StandInServers.LocalServer
	{
		public string reply;
		/// <summary>
		/// Ignores the request and writes the UTF-8 bytes of reply, then closes. No status or
		/// content type is set, so HttpListener's defaults apply.
		/// </summary>
		protected override void Answer(HttpListenerContext context)
		{
			byte[] body = Encoding.UTF8.GetBytes(reply);
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	/// <summary>
	/// Logs each command in arrival order and holds the players and challenges that tests seed and
	/// read.
	/// </summary>
	readonly GameServerStandIn m_Server = new GameServerStandIn();
	readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "online-tests-" + Guid.NewGuid());
	readonly FRSOnlineManager m_Online;

	// The services as GameLoader makes them: the GameManager object with its push component, the online manager.
	public OnlineTests()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataDir);
		Environment.SetEnvironmentVariable("GAME_HOSTS", "gameserver.invalid=127.0.0.1:" + m_Server.Start());
		Engine.Reset();
		// Networks of earlier runs stay on the plug-ins' static events (Engine.Reset calls no OnDestroy).
		foreach (Type plugin in new[] { typeof(GPGManager), typeof(FacebookManager) })
		{
			// Every non-public static field of a delegate type is set to null, which drops all
			// handlers on those events at once.
			foreach (FieldInfo field in plugin.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			{
				if (typeof(Delegate).IsAssignableFrom(field.FieldType))
				{
					field.SetValue(null, null);
				}
			}
		}
		Singleton<GameManager>.Instance.gameObject.AddComponent<PushNotificationsAndroid>();
		Singleton<OnlineManager>.Create();
		FRSOnlineManager.HijackCreate();
		// The instance is read only after HijackCreate has run, and only then initialized.
		m_Online = FRSOnlineManager.FRSInstance;
		m_Online.Initialize();
	}

	public void Dispose()
	{
		m_Server.Stop();
		// Clearing GAME_HOSTS keeps the next test from reaching this run's stopped port.
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
		Directory.Delete(m_DataDir, true);
	}

	// Frames run until the condition holds; replies come over real HTTP.
	static void Until(Func<bool> done)
	{
		// Checks up to 400 times with one frame and a 5 ms sleep between checks. The final Assert
		// checks again, so a condition that never holds fails there.
		for (int i = 0; i < 400 && !done(); i++)
		{
			Engine.Frame();
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	// A friend on the server who challenged the guest. DeviceSessionLogin never initialises its
	// NoSocialNetwork, so the guest logs in with an empty id.
	void GuestLoginWithAChallengeFromAnn()
	{
		// Ann is f:7 with rating 12. Challenge 40 goes from her to the empty id, with time 31.5
		// and track 2 in its serialized details.
		m_Server.players["f:7"] = new GameServerStandIn.Player { name = "Ann", rating = 12 };
		m_Server.challenges.Add(new GameServerStandIn.Challenge
		{
			id = 40, from = "f:7", to = "", time = 31.5f, gear = 12, ghost = "{}",
			details = ChallengeData.SerializeChallengeDetails(2, false, false)
		});
		bool loggedIn = false;
		// The handler is attached before DeviceSessionLogin, so a login that finishes during the
		// call is still seen.
		m_Online.loginSucceededEvent += delegate { loggedIn = true; };
		m_Online.DeviceSessionLogin();
		Until(() => loggedIn);
	}

	[Fact]
	public void GuestLoginKeepsTheSessionFriendsAndChallenges()
	{
		GuestLoginWithAChallengeFromAnn();

		Assert.True(m_Online.ServerConnected());
		Assert.Equal(OnlineState.ONLINE, m_Online.State);
		Assert.Equal("c=login", m_Server.commands[0]);
		FRSOnlineUser ann = (FRSOnlineUser)m_Online.Friends["f:7"];
		Assert.Equal("Ann", ann.username);
		Assert.Equal(12, ann.Rating);
		ChallengeData challenge = m_Online.FriendChallenges[0];
		Assert.Equal(ChallengeData.ChallengeState.Inbound, challenge.status);
		Assert.Equal("f:7", challenge.otherSocialID);
		Assert.Equal(2, challenge.challengeTrackID);
		Assert.Empty(m_Online.GetScoresOnLogin());
		Assert.Equal("{}", m_Online.GetTutorialsRawData());
	}

	[Fact]
	public void AcceptedChallengeRacedFasterIsAWinInTheFriendsRecord()
	{
		GuestLoginWithAChallengeFromAnn();
		object accepted = null, scored = null, challenges = null;
		bool friendsUpdated = false;
		m_Online.FriendListUpdated += delegate { friendsUpdated = true; };

		m_Online.AcceptChallenge(40, (r, error) => accepted = r);
		Until(() => accepted != null);
		// The accept reply is an object array whose first element is the challenge's detail
		// dictionary.
		Dictionary<string, object> details = ((object[])accepted)[0] as Dictionary<string, object>;
		Assert.Equal("f:7", details["OtherSocialID"]);
		Assert.Equal(31.5f, Convert.ToSingle(details["ChallengeTime"]));
		// 30.25 beats Ann's 31.5, and the last argument, 40, ties the score to the accepted
		// challenge.
		m_Online.ReportScore(30.25f, 0, 30.25f, 5, 9, (r, error) => scored = r, string.Empty, 40);
		Until(() => scored != null);
		m_Online.UpdateFriendWinLoss();
		// FriendListUpdated marks when UpdateFriendWinLoss has finished its request.
		Until(() => friendsUpdated);
		m_Online.GetChallenges((r, error) => challenges = r);
		Until(() => challenges != null);
		// The fetched challenges are applied to the manager only by this explicit call.
		m_Online.UpdateChallengeData(challenges);

		FRSOnlineUser ann = (FRSOnlineUser)m_Online.Friends["f:7"];
		// Wins 1, Losses 0 and History 1 record the single win against Ann.
		Assert.Equal(1, ann.Wins);
		Assert.Equal(0, ann.Losses);
		Assert.Equal(1UL, ann.History);
		Assert.Equal(ChallengeData.ChallengeState.YouWon, m_Online.FriendChallenges[0].status);
		Assert.Equal(30.25f, m_Online.FriendChallenges[0].raceTime);
	}

	[Fact]
	public void RemovedChallengeLeavesTheListAndTheServer()
	{
		GuestLoginWithAChallengeFromAnn();

		m_Online.RejectChallenge(40, "f:7");
		// The challenge leaves FriendChallenges at once. The server's copy goes only when the
		// request arrives, which is why the wait below follows.
		Assert.Empty(m_Online.FriendChallenges);

		Until(() => m_Server.challenges.Count == 0);
		// Index 1 because the login is command 0.
		Assert.Equal("c=rejectchallenge", m_Server.commands[1]);
	}

	[Fact]
	public void ClientVersionComesFromTheServersArrayReply()
	{
		m_Online.GetVersion();
		// m_clientVersion stays -1 until the reply is parsed; the server's array reply gives 1.
		Until(() => m_Online.m_clientVersion != -1);

		Assert.Equal(1f, m_Online.m_clientVersion);
	}

	[Fact]
	public void UnreachableServerEndsInTheLoginFailure()
	{
		// With no host mapping, no request reaches m_Server, and the login ends in
		// loginFailedEvent.
		Environment.SetEnvironmentVariable("GAME_HOSTS", null);
		string failure = null;
		m_Online.loginFailedEvent += delegate(string reason) { failure = reason; };

		m_Online.DeviceSessionLogin();
		Until(() => failure != null);

		Assert.NotEqual(OnlineState.ONLINE, m_Online.State);
		Assert.Empty(m_Server.commands);
	}

	[Fact]
	public void ResetWaitsForTheServersAnswer()
	{
		m_Online.ResetPlayerData();
		// PlayerDataReset is still false right after the call and turns true only once the server
		// answers.
		Assert.False(m_Online.PlayerDataReset);

		Until(() => m_Online.PlayerDataReset);
		Assert.Equal("c=resetplayer", m_Server.commands[0]);
	}

	[Fact]
	public void SocialLoginsEndInTheirOwnSuccessOrFailurePaths()
	{
		List<string> logins = new List<string>();
		m_Online.socialNetworkLogin += delegate(string network, bool success) { logins.Add(network + success); };

		// The Play Game Services stand-in turns the sign-in down, then a test sign-in succeeds.
		m_Online.Login(typeof(GooglePlayGameSocialNetwork));
		// Network o's sign-in is reported as failed within two frames. Calling
		// GPGManager.authenticationSucceeded then reports oTrue and connects o.
		Engine.Step(2);
		Assert.Equal(new[] { "oFalse" }, logins);
		GPGManager.authenticationSucceeded("p1");
		Assert.Equal("oTrue", logins[1]);
		Assert.True(m_Online.SocialNetworkConnected("o"));

		// Facebook's token check cannot reach the Graph API, so an opened session is dropped.
		m_Online.Login(typeof(FacebookSN));
		Engine.Step(2);
		// sessionOpened raises the plug-in's static event that the Login call subscribed to.
		FacebookManager.sessionOpened();
		Engine.Step(3);
		// After three frames network f is still not connected, and logins holds only the two
		// earlier entries.
		Assert.False(m_Online.SocialNetworkConnected("f"));
		Assert.Equal(2, logins.Count);
	}

	[Fact]
	public void AFacebookSessionWhoseTokenFailsIsAFailedLoginBesideTheGuestSession()
	{
		GuestLoginWithAChallengeFromAnn();
		List<string> logins = new List<string>();
		m_Online.socialNetworkLogin += delegate(string network, bool success) { logins.Add(network + success); };

		m_Online.Login(typeof(FacebookSN));
		Engine.Step(2);
		FacebookManager.sessionOpened();
		Engine.Step(3);

		// Only fFalse is reported, and the guest login's ONLINE state is kept.
		Assert.Equal(new[] { "fFalse" }, logins);
		Assert.Equal(OnlineState.ONLINE, m_Online.State);
	}

	[Fact]
	public void KongregateFriendsComeFromTheReplysFriendRecords()
	{
		// The body holds one friend, user 8 named Bo. The network keys friends with a k: prefix,
		// which gives k:8.
		FixedReply api = new FixedReply { reply = "{\"friend_ids\":[{\"user_id\":\"8\",\"user_vars\":{\"user_id\":\"8\",\"username\":\"Bo\",\"avatar_url\":\"\"}}]}" };
		Environment.SetEnvironmentVariable("GAME_HOSTS", "www.kongregate.com=127.0.0.1:" + api.Start());
		KongregateSN kongregate = new KongregateSN();
		// The online manager's WWWCallHelper is passed in for the network's HTTP calls.
		kongregate.Initialize(m_Online.GetComponent<WWWCallHelper>());
		Dictionary<string, OnlineUser> friends = null;
		kongregate.FriendListReady += delegate(ISocialNetwork network, Dictionary<string, OnlineUser> users, Dictionary<string, object> raw) { friends = users; };

		// The factory creates one FRSOnlineUser per friend record.
		kongregate.RetrieveFriends(delegate { return new FRSOnlineUser(); });
		Until(() => friends != null);
		api.Stop();

		Assert.Equal("Bo", friends["k:8"].username);
	}

	[Fact]
	public void AFacebookButtonsLoginShowsItsSuccessWindowThatStartedHidden()
	{
		GameObject root = new GameObject("UI"), window = new GameObject("LoginWindow"), done = new GameObject("LoggedIn");
		window.transform.parent = root.transform;
		done.transform.parent = root.transform;
		done.SetActive(false);
		GameObject button = new GameObject("Facebook");
		button.transform.parent = window.transform;
		// A UI root holds LoginWindow, which contains the button, and a LoggedIn sibling that
		// starts inactive; OnLoginSuccessWindow names that sibling.
		button.AddComponent<ButtonFacebookLogin>().OnLoginSuccessWindow = "LoggedIn";
		// One frame runs after the button is added and before any login starts.
		Engine.Step(1);

		GuestLoginWithAChallengeFromAnn();

		// After the guest login, LoggedIn is active and LoginWindow is hidden.
		Assert.True(done.activeSelf);
		Assert.False(window.activeSelf);
	}

	[Fact]
	public void AchievementProgressIsReportedSavedAndRestored()
	{
		// The shipped rules data: completedChallenges2 is reached at 5.
		RulesSystemCallbacks.Init();
		// Rules are read from Data/game.xml after RulesSystemCallbacks.Init. The persistence
		// manager exists before achievements are initialized.
		Rules.RulesManager.Instance().ReadXMLFile("Data/game.xml");
		PersistenceManager.Create().Initialize();
		SignedInNetwork network = new SignedInNetwork();
		// Adding the network to GetAllNetworks lets GrantAchievement's report reach it.
		m_Online.GetAllNetworks().Add(network);

		Singleton<AchievementManager>.Instance.Initialize(new AchievementCallbacks());
		Singleton<AchievementManager>.Instance.GrantAchievement("completedChallenges2", 2);
		Assert.Equal(2, network.reported[0].instanceData.count);
		// Destroying and recreating the AchievementManager makes the second Initialize load the
		// saved progress, so count 2 comes back.
		Singleton<AchievementManager>.Destroy();
		Singleton<AchievementManager>.Instance.Initialize(new AchievementCallbacks());
		AchievementInstance restored = Singleton<AchievementManager>.Instance.GetAchievementInstance("completedChallenges2");

		Assert.Equal(2, restored.instanceData.count);
		Assert.False(restored.Completed());
		// Granting 9 on top of 2 completes the achievement, and the count stops at the target 5
		// instead of reaching 11.
		Singleton<AchievementManager>.Instance.GrantAchievement("completedChallenges2", 9);
		Assert.True(restored.Completed());
		Assert.Equal(5, restored.instanceData.count);
		// A name not in the rules gives null instead of a new instance.
		Assert.Null(Singleton<AchievementManager>.Instance.GetAchievementInstance("completedChallenges9"));
	}
}
