// Stand-in for Prime31 Etcetera (Android): local notifications are recorded, not shown.
using System.Collections.Generic;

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
		return n.id;
	}

	public static void cancelNotification(int notificationId)
	{
		scheduled.RemoveAll(delegate(Notification n) { return n.id == notificationId; });
	}
}
