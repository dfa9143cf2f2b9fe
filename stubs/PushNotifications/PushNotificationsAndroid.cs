// Stand-in for the Android push notifications plug-in: never registered, so there is no push token.
using UnityEngine;

public class PushNotificationsAndroid : MonoBehaviour
{
	public string getPushToken()
	{
		return null;
	}
}
