/*
 * Schedules Android local notifications when the app pauses or quits and cancels them on resume,
 * while the notification content and ID storage come from subscribers. Three delegate chains let
 * other code append notification data, append previously scheduled IDs, and persist newly
 * scheduled IDs. The pause handler saves player data first, then either schedules a batch and
 * hands its returned IDs to the save chain, or cancels the stored IDs and saves an empty list.
 * Quit saves, cancels the pending batch, then schedules a fresh one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalviNia
{
    public class NotificationManager : Singleton<NotificationManager>
    {
        /// <summary>
        /// Subscribers get the list by ref and append to it, so several subscribers build one
        /// shared list.
        /// </summary>
        public delegate void AddNotifications(ref List<LocalNotificationData> NotificationList);
        public delegate void AddNotificationIDs(ref List<int> NotificationIDList);
        public delegate void SaveNotificationIDs(List<int> NotificationIDList);
        AddNotifications onAddNotifications;
        AddNotificationIDs onAddNotificationIDs;
        SaveNotificationIDs onSaveNotificationIDs;

        public NotificationManager()
        {
            // Each chain starts with an empty method, so invoking it without subscribers is
            // harmless; registered handlers run after it.
            onAddNotifications = delegate(ref List<LocalNotificationData> a)
                {

                    return;
                };
            onAddNotificationIDs = delegate(ref List<int> a)
                {

                    return;
                };
            onSaveNotificationIDs = delegate(List<int> a)
                {

                    return;
                };
        }
        public void RegisterAddNotificationsDelegate(AddNotifications updateDelegate)
        {
            onAddNotifications += updateDelegate;
        }
        public void DeregisterAddNotificationsDelegate(AddNotifications updateDelegate)
        {
            onAddNotifications -= updateDelegate;
        }
        public void RegisterAddNotificationIDsDelegate(AddNotificationIDs updateDelegate)
        {
            onAddNotificationIDs += updateDelegate;
        }
        public void DeregisterAddNotificationIDsDelegate(AddNotificationIDs updateDelegate)
        {
            onAddNotificationIDs -= updateDelegate;
        }
        public void RegisterSaveNotificationIDsDelegate(SaveNotificationIDs updateDelegate)
        {
            onSaveNotificationIDs += updateDelegate;
        }
        public void DeregisterSaveNotificationIDsDelegate(SaveNotificationIDs updateDelegate)
        {
            onSaveNotificationIDs -= updateDelegate;
        }

        public void Initialize()
        {

        }
        //클리어 단순화.
        public void CancellAllNotifications()
        {
            List<int> notification_IDs = new List<int>();
            // If no subscriber supplies IDs, the list stays empty and nothing is cancelled.
            onAddNotificationIDs(ref notification_IDs);
            foreach (int item in notification_IDs)
            {
                EtceteraAndroid.cancelNotification(item);
            }
            // An empty list is saved so the cancelled IDs are not cancelled again later.
            onSaveNotificationIDs(new List<int>());
        }
        void RegisterLocalNotificationsOnExistOrSuspend()
        {
            List<int> notification_IDs = new List<int>();
            List<LocalNotificationData> notifications = new List<LocalNotificationData>();
            onAddNotifications(ref notifications);
            foreach (LocalNotificationData item in notifications)
            {
                // Only the delay, title, subtitle, ticker text and extra data are passed; the
                // returned ID allows later cancellation.
                int id = EtceteraAndroid.scheduleNotification(item.secondsFromNow, item.title, item.subtitle, item.tickerText, item.extraData);
                notification_IDs.Add(id);
            }
            onSaveNotificationIDs(notification_IDs);
        }
        void OnApplicationPause(bool pauseStatus)
        {
            GameManager GameInst = GameManager.Instance;
            // Player data is saved on both pause and resume.
            GameInst.SavedData.SavePlayerData(false);

            if (pauseStatus)
            {
                //Notifications
                RegisterLocalNotificationsOnExistOrSuspend();
            }
            else
            {
                CancellAllNotifications();
            }
        }
        void OnApplicationQuit()
        {
            GameManager GameInst = GameManager.Instance;
            GameInst.SavedData.SavePlayerData(false);
            // A batch scheduled on pause is still pending; it is cancelled before the new one
            // replaces its stored IDs.
            CancellAllNotifications();
            RegisterLocalNotificationsOnExistOrSuspend();
        }
    }

}
