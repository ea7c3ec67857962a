/*
 * Thin static wrappers over the SimpleAndroidNotifications NotificationManager. A notification is
 * scheduled a given number of seconds ahead with the app icon, white color and the FunnyFarm icon,
 * and all of them can be cancelled. Failures are caught and reported to AppMetrica with message
 * and stack trace, so they never reach the caller.
 */
using UnityEngine;
using System;
using Assets.SimpleAndroidNotifications;

public class LocalNotificationManager : MonoBehaviour
{
    public static void Init()
    {
    }

    public static void SendOneShotNotification(int timeinSecond, string title, string message)
	{
		try {
			
			// TimeSpan.FromSeconds turns the int delay into the span the library expects, so 3600
			// schedules the notice one hour ahead.
			NotificationManager.SendWithAppIcon(System.TimeSpan.FromSeconds(timeinSecond), title, message, Color.white, NotificationIcon.FunnyFarm);
		}
		catch (Exception ex)
		{
            Debug.Log(ex);
			AppMetrica.Instance.ReportError("Notification Error", ex.Message + "\r\n" + ex.StackTrace);
		}
    }

    public static void SendOneShotNotification(int timeinSecond, string title, string message, int badgeNumber)
	{
		try {
			NotificationManager.SendWithAppIcon(System.TimeSpan.FromSeconds(timeinSecond), title, message, Color.white, NotificationIcon.FunnyFarm);
		} catch (Exception ex) {
			AppMetrica.Instance.ReportError("Notification Error", ex.Message + "\r\n" + ex.StackTrace);
		}
    }

    public static void CancelAllNotifications()
    {
        try
        {
            NotificationManager.CancelAll();
        }
        catch (Exception ex)
        {
            AppMetrica.Instance.ReportError("Notification Error", ex.Message + "\r\n" + ex.StackTrace);
        }
    }
}

public class RepeatingDate
{
    public DateTime Date;
    public int RepeatingDays;

    public RepeatingDate(DateTime date, int repeatingSeconds)
    {
        Date = date;
        RepeatingDays = repeatingSeconds;
    }
}
