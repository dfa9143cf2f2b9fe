// Stand-in for Prime31 Facebook (Android): nobody is signed in; login requests go nowhere; a test may raise sessionOpened.
using System;
using Prime31;

public static class FacebookAndroid
{
	public static void init(bool printDeviceHashKey)
	{
	}

	public static bool isSessionValid()
	{
		return false;
	}

	public static string getAccessToken()
	{
		return "";
	}

	public static void loginWithReadPermissions(string[] permissions)
	{
	}

	public static void reauthorizeWithReadPermissions(string[] permissions)
	{
	}

	public static void logout()
	{
	}
}

public class FacebookManager : AbstractManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<P31Error> loginFailedEvent;

	public static void sessionOpened() { if (sessionOpenedEvent != null) sessionOpenedEvent(); }
	public static void loginFailed(P31Error error) { if (loginFailedEvent != null) loginFailedEvent(error); }
}
