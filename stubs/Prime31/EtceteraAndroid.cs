// Stand-in for Prime31's Etcetera plug-in for Android (Prime31.EtceteraAndroid): permissions, immersive mode and local notifications.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string smallIcon;
		public string largeIcon;
		public int requestCode = -1;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
		}
	}

	public class EtceteraAndroid
	{
		public static readonly List<AndroidNotificationConfiguration> ScheduledNotifications = new List<AndroidNotificationConfiguration>();
		private static int lastNotificationId;

		// Granted unless KENO_DENY_PERMISSION (comma list, full or short names) names it.
		public static bool checkSelfPermission(string permission)
		{
			string denied = Environment.GetEnvironmentVariable("KENO_DENY_PERMISSION") ?? string.Empty;
			return !denied.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0)
				.Any(p => p == permission || (permission != null && permission.EndsWith("." + p)));
		}

		public static void enableImmersiveMode(bool shouldEnable)
		{
			// A console has no system bars to hide.
		}

		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			config.requestCode = ++lastNotificationId;
			ScheduledNotifications.Add(config);
			return config.requestCode;
		}

		public static void cancelNotification(int notificationId)
		{
			ScheduledNotifications.RemoveAll(n => n.requestCode == notificationId);
		}

		public static void cancelAllNotifications()
		{
			ScheduledNotifications.Clear();
		}
	}
}
