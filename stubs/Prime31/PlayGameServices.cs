// Stand-in for Prime31 Play Game Services: nobody is signed in, authenticate fails; a test may raise authenticationSucceeded.
using System;
using System.Collections.Generic;
using Prime31;

public class GPGPlayerInfo
{
	public string playerId = "";
	public string name = "";
	public string avatarUrl = "";
}

public class GPGAchievementMetadata
{
	public string achievementId;
	public int numberOfSteps;
	public int completedSteps;
}

public static class PlayGameServices
{
	public static bool isSignedIn()
	{
		return false;
	}

	/// <summary>
	/// This stub fails inside the call, where the real plugin reports later. Failure handlers must
	/// be hooked beforehand.
	/// </summary>
	public static void authenticate()
	{
		GPGManager.authenticationFailed("stand-in: no Play Game Services");
	}

	public static void signOut()
	{
	}

	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return new GPGPlayerInfo();
	}

	public static List<GPGAchievementMetadata> getAllAchievementMetadata()
	{
		return new List<GPGAchievementMetadata>();
	}

	public static void incrementAchievement(string achievementId, int numSteps)
	{
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
	}

	public static void showAchievements()
	{
	}

	public static void showLeaderboards()
	{
	}
}

public class GPGManager : AbstractManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action userSignedOutEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;
	public static event Action<string, bool> incrementAchievementSucceededEvent;
	public static event Action<string, string> incrementAchievementFailedEvent;

	public static void authenticationSucceeded(string playerId) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(playerId); }
	public static void authenticationFailed(string error) { if (authenticationFailedEvent != null) authenticationFailedEvent(error); }
}
