// Stand-in for Prime31 Etcetera (Android): local notifications are recorded and logged, not shown.
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	public class Notification
	{
		public int id;
		public int secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public string extraData;
	}

	// Notifications scheduled and not cancelled.
	public static List<Notification> scheduled = new List<Notification>();
	private static int s_lastId;

	public static int scheduleNotification(int secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		Notification n = new Notification();
		n.id = ++s_lastId;
		n.secondsFromNow = secondsFromNow;
		n.title = title;
		n.subtitle = subtitle;
		n.tickerText = tickerText;
		n.extraData = extraData;
		scheduled.Add(n);
		Debug.Log("Notification " + n.id + " scheduled in " + secondsFromNow + " s: " + title + " / " + subtitle);
		return n.id;
	}

	public static void cancelNotification(int notificationId)
	{
		Debug.Log("Notification " + notificationId + " cancelled");
		scheduled.RemoveAll(delegate(Notification n) { return n.id == notificationId; });
	}
}
