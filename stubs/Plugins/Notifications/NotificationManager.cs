// Stands in for the Simple Android Notifications plugin (Assets.SimpleAndroidNotifications): nothing reaches a device; scheduled notifications are recorded and logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon { Bell }

	public class ScheduledNotification
	{
		public int id;
		public TimeSpan delay;
		public string title, message;
	}

	public static class NotificationManager
	{
		/// <summary>Notifications scheduled and not yet cancelled, in scheduling order; a new one with a used id replaces the old.</summary>
		public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

		public static void SendWithAppIcon(TimeSpan delay, string title, string message, Color color, int id, NotificationIcon icon, bool silent)
		{
			Scheduled.RemoveAll(n => n.id == id);
			Scheduled.Add(new ScheduledNotification { id = id, delay = delay, title = title, message = message });
			Debug.Log("Notification " + id + " scheduled in " + delay + ": " + title + ": " + message);
		}

		public static void Cancel(int id)
		{
			Scheduled.RemoveAll(n => n.id == id);
			Debug.Log("Notification " + id + " cancelled");
		}

		public static void CancelAll()
		{
			Scheduled.Clear();
			Debug.Log("All notifications cancelled");
		}
	}
}
