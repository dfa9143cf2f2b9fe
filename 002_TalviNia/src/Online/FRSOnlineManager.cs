using System;
using System.Collections.Generic;
using System.Globalization;
using SocialWrapper;
using UnityEngine;

/// <summary>
/// The game's online manager: Facebook (Kongregate when chosen) as the primary network plus Google
/// Play Games, and the game server's player data: rating, friends' records, friend challenges,
/// scores, ghosts, inventory and tutorial data.
/// </summary>
public class FRSOnlineManager : OnlineManager
{
	// Named by host only: the GAME_HOSTS setting points the name at a machine.
	private const string SERVER_URL = "http://gameserver.invalid/{0}/server.php";

	private List<ChallengeData> m_friendChallenges = new List<ChallengeData>();
	private List<Dictionary<string, object>> m_loginScores;
	private string m_tutorialsRawData;

	public static FRSOnlineManager FRSInstance
	{
		get { return Instance as FRSOnlineManager; }
	}

	/// <summary>
	/// Puts an FRSOnlineManager in place of the plain OnlineManager, on the same object.
	/// </summary>
	public static void HijackCreate()
	{
		OnlineManager plain = Create();
		if (!(plain is FRSOnlineManager))
		{
			GameObject holder = plain.gameObject;
			DestroyImmediate(plain);
			s_instance = holder.AddComponent<FRSOnlineManager>();
		}
	}

	public bool isProduction
	{
		get { return m_Server == ServerType.Production; }
	}

	public List<ChallengeData> FriendChallenges
	{
		get { return m_friendChallenges; }
	}

	public bool PlayerDataReset { get; set; }

	private void Awake()
	{
		mPHPServer = string.Format(SERVER_URL, m_Server.ToString().ToLower());
		mFriends = new Dictionary<string, OnlineUser>();
		mUserFactory = delegate { return new FRSOnlineUser(); };
	}

	public override void Initialize()
	{
		base.Initialize();
		ISocialNetwork primary = m_SocialNetwork == SocialNetwork.Kongregate ? (ISocialNetwork)new KongregateSN() : gameObject.AddComponent<FacebookSN>();
		AddNetwork(primary);
		mPrimarySocialNetwork = primary;
		AddNetwork(new GooglePlayGameSocialNetwork());
	}

	private void AddNetwork(ISocialNetwork network)
	{
		network.Initialize(mWWWHelper);
		network.Index = mSocialNetworkList.Count;
		network.LoggedIn += socialNetworkSessionOpenedEvent;
		network.LoggedOut += socialNetworkLoggedOut;
		network.NetworkTested += delegate(ISocialNetwork tested, bool result) { logSNState(tested); };
		mSocialNetworkList.Add(network);
	}

	/// <summary>
	/// Takes the player, friends, challenges, best scores and tutorial data from the login reply
	/// before the base handler announces the login.
	/// </summary>
	public override void LoginHandler(object r, int error)
	{
		Dictionary<string, object> dic = r as Dictionary<string, object>;
		if (error == (int)WWWCallHelper.ErrorType.NONE && dic != null)
		{
			mUser.socialID = mPlayerSID;
			foreach (Dictionary<string, object> row in Rows(Value(dic, "user")))
			{
				((FRSOnlineUser)mUser).Fill(row);
			}
			mFriends.Clear();
			foreach (Dictionary<string, object> row in Rows(Value(dic, "friends")))
			{
				FRSOnlineUser friend = new FRSOnlineUser();
				friend.Fill(row);
				mFriends[friend.socialID] = friend;
			}
			UpdateChallengeData(Value(dic, "challenges"));
			m_loginScores = new List<Dictionary<string, object>>(Rows(Value(dic, "scores")));
			m_tutorialsRawData = Value(dic, "tutorials") as string;
		}
		base.LoginHandler(r, error);
	}

	public void GetChallenges(WWWCallHelper.CallResponse handler)
	{
		Send(handler, "getchallenges");
	}

	public void UpdateChallengeData(object r)
	{
		m_friendChallenges.Clear();
		foreach (Dictionary<string, object> row in Rows(r))
		{
			m_friendChallenges.Add(new ChallengeData(row));
		}
	}

	public void UpdateFriendWinLoss()
	{
		Send(HandleFriendRows, "getwinloss");
	}

	public void UpdateFriendProgress()
	{
		Send(HandleFriendRows, "getfriendprogress");
	}

	/// <summary>
	/// Updates the friends the rows name and announces the friend list only on success.
	/// </summary>
	private void HandleFriendRows(object r, int error)
	{
		if (error != (int)WWWCallHelper.ErrorType.NONE)
		{
			return;
		}
		foreach (Dictionary<string, object> row in Rows(r))
		{
			OnlineUser friend;
			if (mFriends.TryGetValue(Convert.ToString(Value(row, "SocialID")), out friend))
			{
				((FRSOnlineUser)friend).Fill(row);
			}
		}
		AnnounceFriendListUpdated();
	}

	public void AcceptChallenge(int challengeID, WWWCallHelper.CallResponse handler)
	{
		Send(handler, "acceptchallenge", "cid", challengeID);
	}

	public void WithdrawChallenge(int challengeID)
	{
		Forget(challengeID);
		Send(null, "withdrawchallenge", "cid", challengeID);
	}

	public void RejectChallenge(int challengeID, string otherSocialID)
	{
		Forget(challengeID);
		Send(null, "rejectchallenge", "cid", challengeID, "o", otherSocialID);
	}

	public void ClearChallenge(int challengeID)
	{
		Forget(challengeID);
		Send(null, "clearchallenge", "cid", challengeID);
	}

	private void Forget(int challengeID)
	{
		m_friendChallenges.RemoveAll(delegate(ChallengeData c) { return c.challengeID == challengeID; });
	}

	public void ClaimReward(int challengeID, WWWCallHelper.CallResponse handler)
	{
		Send(handler, "claimreward", "cid", challengeID);
	}

	public void Challenge(string socialID, string details, float time, bool matchGear, int rating, string ghost, WWWCallHelper.CallResponse handler)
	{
		Send(handler, "challenge", "o", socialID, "d", details, "t", time, "mg", matchGear ? 1 : 0, "r", rating, "g", ghost);
	}

	public void ReportScore(float time, int stars, float score, int sceneId, int rating, WWWCallHelper.CallResponse handler, string ghost, int challengeID)
	{
		Send(handler, "reportscore", "t", time, "st", stars, "sc", score, "tid", sceneId, "r", rating, "g", ghost, "cid", challengeID);
	}

	public void GetLeaderboard(int nodeId, WWWCallHelper.CallResponse handler)
	{
		Send(handler, "getleaderboard", "tid", nodeId);
	}

	public void GetGhost(int levelId, WWWCallHelper.CallResponse handler, string ghostID)
	{
		Send(handler, "getghost", "tid", levelId, "gid", ghostID);
	}

	/// <summary>
	/// The best-score rows {TrackID, Time, Score, Stars} of the last login; null before one.
	/// </summary>
	public List<Dictionary<string, object>> GetScoresOnLogin()
	{
		return m_loginScores;
	}

	public void ClearLoginScores()
	{
		m_loginScores = null;
	}

	public void SetRating(int rating)
	{
		Send(null, "setrating", "r", rating);
	}

	public void GetInventory(string socialID, WWWCallHelper.CallResponse handler)
	{
		Send(handler, "getinventory", "sid", socialID);
	}

	public void SaveTutorials(string data)
	{
		Send(null, "savetutorials", "d", data);
	}

	/// <summary>
	/// The tutorial data of the last login, "{}" when there is none.
	/// </summary>
	public string GetTutorialsRawData()
	{
		return string.IsNullOrEmpty(m_tutorialsRawData) ? "{}" : m_tutorialsRawData;
	}

	/// <summary>
	/// PlayerDataReset turns true once the server has answered, whatever the answer.
	/// </summary>
	public void ResetPlayerData()
	{
		PlayerDataReset = false;
		Send(delegate(object r, int error) { PlayerDataReset = true; }, "resetplayer");
	}

	/// <summary>
	/// The common fields plus name/value pairs, numbers in invariant form.
	/// </summary>
	private void Send(WWWCallHelper.CallResponse handler, string command, params object[] fields)
	{
		WWWForm form = CreateWWWForm(command);
		for (int i = 0; i < fields.Length; i += 2)
		{
			form.AddField((string)fields[i], Convert.ToString(fields[i + 1], CultureInfo.InvariantCulture));
		}
		mWWWHelper.Call(mPHPServer, handler, form);
	}

	private static object Value(Dictionary<string, object> dic, string key)
	{
		object value;
		dic.TryGetValue(key, out value);
		return value;
	}

	private static Dictionary<string, object>[] Rows(object r)
	{
		return r as Dictionary<string, object>[] ?? new Dictionary<string, object>[0];
	}
}
