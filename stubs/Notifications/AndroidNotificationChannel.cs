// Stand-in for Unity.Notifications.Android.AndroidNotificationChannel (Unity Mobile Notifications, Android): a channel notifications are sent on.
namespace Unity.Notifications.Android
{
	public class AndroidNotificationChannel
	{
		public string Id;
		public string Name;
		public string Description;
	}
}
