using UnityEngine;

namespace TalviNia
{
    /// <summary>
    /// One notification's settings. NotificationManager passes only secondsFromNow, title,
    /// subtitle, tickerText and extraData to scheduleNotification.
    /// </summary>
    public class LocalNotificationData
    {
        // this is the number of seconds from now that the notification will be presented
        public int secondsFromNow;
        // this is the numbers that badge to draw over the app's icon when the notification triggers
        public int badgeCount;
        // the message of the notification
        public string text = string.Empty;
        // this is the button label that will appear on an alert or slider
        public string action = string.Empty;
        // the sound file to played when the notification is presented
        public string sound = string.Empty;
        // the image to use when launching the app from the notification. stored in your Assets folder (don't forget the extension)
        public string launchImage = string.Empty;
        /// <summary>
        /// Defaults to empty strings, so these are non-null unless set to null.
        /// </summary>
        public string title = string.Empty;
        public string subtitle = string.Empty;
        public string tickerText = string.Empty;
        public string extraData = string.Empty;
    }
}
