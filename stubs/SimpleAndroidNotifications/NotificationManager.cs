// Stand-in for Simple Android Notifications: records and logs each scheduled notification.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Bell
    }

    public static class NotificationManager
    {
        /// <summary>Every notification scheduled so far, as its log line.</summary>
        public static List<string> Scheduled = new List<string>();

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color32 smallIconColor,
            NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            // Whole seconds keep the line short and stable.
            TimeSpan delayRounded = TimeSpan.FromSeconds(Math.Round(delay.TotalSeconds));
            string strLine = "NOTIFICATION in " + delayRounded + ": " + title + " - " + message;
            Scheduled.Add(strLine);
            Debug.Log(strLine);
            return Scheduled.Count;
        }
    }
}
