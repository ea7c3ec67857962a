// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications):
// NotificationManager and NotificationIcon. There is no system tray here: scheduled notifications
// are kept in a list (Scheduled) and logged; CancelAll empties it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
		FunnyFarm,
	}

	public class ScheduledNotification
	{
		public int Id;
		public TimeSpan Delay;
		public string Title;
		public string Message;
		public Color SmallIconColor;
		public NotificationIcon SmallIcon;
	}

	public static class NotificationManager
	{
		private static readonly List<ScheduledNotification> _scheduled = new List<ScheduledNotification>();
		private static int _lastId;

		public static IReadOnlyList<ScheduledNotification> Scheduled
		{
			get { return _scheduled; }
		}

		/// <summary>Schedules a notification with the app icon; returns its id.</summary>
		public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
		{
			var notification = new ScheduledNotification
			{
				Id = ++_lastId,
				Delay = delay,
				Title = title,
				Message = message,
				SmallIconColor = smallIconColor,
				SmallIcon = smallIcon
			};
			_scheduled.Add(notification);
			Debug.Log("[Notifications] in " + delay + ": " + title + " / " + message);
			return notification.Id;
		}

		public static void CancelAll()
		{
			_scheduled.Clear();
			Debug.Log("[Notifications] all cancelled");
		}
	}
}
