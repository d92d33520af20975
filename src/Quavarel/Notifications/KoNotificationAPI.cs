using System;
using Unity.Notifications.Android;

namespace Quavarel.Notifications
{
    /// <summary>
    /// The framework's local notifications, sent through the device's notification center on the
    /// game's channel (registered on first use).
    /// </summary>
    public static class KoNotificationAPI
    {
        public const string CHANNEL_ID = "game_default";

        private static bool sIsReady;

        public static bool AreNotificationsSupported
        {
            get { return true; }
        }

        /// <summary>True once the notification center is up and the game's channel registered.</summary>
        public static bool IsReadyForNotifications
        {
            get
            {
                if (!sIsReady && AndroidNotificationCenter.Initialize())
                {
                    AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel
                    {
                        Id = CHANNEL_ID,
                        Name = "Game",
                        Description = "Reminders from the game"
                    });
                    sIsReady = true;
                }
                return sIsReady;
            }
        }

        public static void ClearLocalNotifications()
        {
            AndroidNotificationCenter.CancelAllScheduledNotifications();
        }

        public static void ScheduleLocalNotification(string message, TimeSpan delay)
        {
            AndroidNotificationCenter.SendNotification(new AndroidNotification
            {
                Text = message,
                FireTime = DateTime.Now + delay
            }, CHANNEL_ID);
        }
    }
}
