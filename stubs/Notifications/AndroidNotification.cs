// Stand-in for Unity.Notifications.Android.AndroidNotification (Unity Mobile Notifications, Android): a notification to show at a time.
using System;

namespace Unity.Notifications.Android
{
	public class AndroidNotification
	{
		public string Text;
		public DateTime FireTime;
	}
}
