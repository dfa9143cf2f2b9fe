/*
 * Declares the contract that each social network follows, along with the enums and delegates it
 * shares with the online manager. The manager calls Initialize with its request helper, gives the
 * network its index and listens to LoggedIn, LoggedOut and NetworkTested. The Has methods tell
 * which features a network offers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SocialWrapper
{
	public enum SocialNetworkStatus
	{
		LOGGED_OUT,
		LOGGED_IN,
		LOGGED_IN_WITH_ACCESS
	}

	public enum OnlineState
	{
		NONE,
		OFFLINE,
		ONLINE,
		ANALYZING_NETWORKS,
		LOGGING_INTO_ZALBENIA,
		LOGGING_INTO_SOCIALNETWORK,
		NEW_USER,
		MISSING_NETWORKS
	}

	public delegate void FriendListHandler(ISocialNetwork network, Dictionary<string, OnlineUser> users, Dictionary<string, object> friends);
	/// <summary>
	/// Carries the network that raised the event, so one handler can serve every network in the
	/// manager's list.
	/// </summary>
	public delegate void BooleanEvent(ISocialNetwork network, bool result);
	public delegate OnlineUser OnlineUserFactory();

	/// <summary>
	/// One social network the OnlineManager logs into (device, Facebook, Google Play Games, Kongregate).
	/// </summary>
	public interface ISocialNetwork
	{
		event FriendListHandler FriendListReady;
		event BooleanEvent LoggedIn;
		event BooleanEvent LoggedOut;
		event BooleanEvent NetworkTested;

		void Initialize(WWWCallHelper callHelper);
		void Destroy();

		string Identifier { get; }
		string UserID { get; }
		string AccessToken { get; }
		/// <summary>
		/// The manager sets this after Initialize, to the network's position in its list.
		/// </summary>
		int Index { get; set; }
		SocialNetworkStatus Status { get; }

		bool HasAuthentication();
		bool HasAchievements();
		bool HasFriends();
		bool HasLeaderboards();

		void ReportAchievementProgress(Achievement.AchievementInstance achievement);
		void ReportLeaderboardScore(string id, string value);
		void ShowAchievementUI();
		void ShowLoaderboardUI();

		IEnumerator CheckLoggedInAndPermitted(MonoBehaviour parent, OnlineUser user, string debugAccessToken = "");
		IEnumerator DoLogin(MonoBehaviour parent, OnlineUser user, string debugAccessToken = "");
		void DoLogout();

		void RetrieveFriends(OnlineUserFactory onlineUserFactory);
		void PackFriendIntoOnlineUser(OnlineUser user, object userInfo);
		void PostMessage(string title, string contents, string imageURL, OnlineUser user = null);
	}
}
