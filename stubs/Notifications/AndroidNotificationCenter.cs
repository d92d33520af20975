// Stand-in for Unity.Notifications.Android.AndroidNotificationCenter (Unity Mobile Notifications,
// Android): the phone's notification center. Scheduled notifications are kept, with their channel
// and fire time, in persistentDataPath/services/notifications.json; nothing is shown.
using System.Collections.Generic;
using HeadlessServices;

namespace Unity.Notifications.Android
{
	public static class AndroidNotificationCenter
	{
		public const string FILE_NAME = "notifications";

		public class Scheduled
		{
			public int Id;
			public string ChannelId;
			public AndroidNotification Notification;
		}

		private static readonly Dictionary<string, AndroidNotificationChannel> sChannels = new Dictionary<string, AndroidNotificationChannel>();

		public static bool Initialize()
		{
			return true;
		}

		public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
		{
			sChannels[channel.Id] = channel;
		}

		/// <summary>Schedules the notification; -1 when the channel is not registered.</summary>
		public static int SendNotification(AndroidNotification notification, string channelId)
		{
			if (!sChannels.ContainsKey(channelId))
			{
				UnityEngine.Debug.LogError("[AndroidNotificationCenter] No channel " + channelId);
				return -1;
			}
			List<Scheduled> scheduled = GetScheduled();
			int id = scheduled.Count == 0 ? 1 : scheduled[scheduled.Count - 1].Id + 1;
			scheduled.Add(new Scheduled { Id = id, ChannelId = channelId, Notification = notification });
			ServiceFiles.Save(FILE_NAME, scheduled);
			return id;
		}

		public static void CancelAllScheduledNotifications()
		{
			ServiceFiles.Save(FILE_NAME, new List<Scheduled>());
		}

		private static List<Scheduled> GetScheduled()
		{
			return ServiceFiles.Load<List<Scheduled>>(FILE_NAME);
		}
	}
}
