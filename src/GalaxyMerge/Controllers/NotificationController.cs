/*
 * Schedules and cancels local Android notifications of three types through one channel that is
 * registered in Start. The id and type of each scheduled notification are stored in persisted
 * NotificationData so it can be cancelled later. SetPushNotification first cancels and removes the
 * stored entries of that type, then sends a new notification whose title, text and fire time
 * depend on the type, and saves the data. The set-all and delete-all helpers apply this to each of
 * the three types in turn.
 */
using System;
using UnityEngine;
using Unity.Notifications.Android;
using GalaxyMerge.Utils;
using GalaxyMerge.Profile;
using SwiftGoogleSheetParser;
using System.Numerics;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;

namespace GalaxyMerge.Controllers
{
    public class NotificationController : SingletonBehaviour<NotificationController>
    {
        /// <summary>
        /// This channel's id is passed to SendNotification, so the channel has to be registered in
        /// Start before anything is sent.
        /// </summary>
        AndroidNotificationChannel ch = new AndroidNotificationChannel()
        {
            Id = "ComeBack",
            Name = "Default channel",
            Description = "This channel is used by default",
            Importance = Importance.Default
        };

        public void Start()
        {
            // Native android notification channel
            AndroidNotificationCenter.RegisterNotificationChannel(ch);
        }

        public void SetAllNotifications()
        {
            SetPushNotification(NotificationType.ComeBack);
            SetPushNotification(NotificationType.GatheredGold);
            SetPushNotification(NotificationType.ProtectTheGalaxy);
        }

        public void DeleteAllNotifications()
        {
            DeleteNotification(NotificationType.ComeBack);
            DeleteNotification(NotificationType.GatheredGold);
            DeleteNotification(NotificationType.ProtectTheGalaxy);
        }

        public void SetPushNotification(NotificationType type)
        {
            // Delete previous notifications of the same type to refresh data
            DeleteNotification(type);
            SetPushAndroid(type);
        }

        private void SetPushAndroid(NotificationType type)
        {
            AndroidNotification androidNotification = new AndroidNotification();
            switch (type)
            {
                case NotificationType.ComeBack:
                    androidNotification.Title = "Come back!";
                    androidNotification.Text = "The galaxy is in danger!";
                    // ComeBack fires five minutes after it is set.
                    androidNotification.FireTime = System.DateTime.Now.AddMinutes(5);
                    break;
                case NotificationType.ProtectTheGalaxy:
                    androidNotification.Title = "Back in line, soldier!";
                    androidNotification.Text = "Protect the galaxy!";
                    // Fires at 16:00 local time today, or tomorrow if it is already 16:00 or
                    // later; set at 15:59 it fires the same day, set at 16:30 it fires the next
                    // day.
                    var dayReference = DateTime.Today;
                    if (DateTime.Now.Hour >= 16)
                    {
                        dayReference = dayReference.AddDays(1);
                    }
                    var fireTime = new DateTime(dayReference.Year, dayReference.Month, dayReference.Day, 16, 0, 0);
                    androidNotification.FireTime = fireTime;
                    break;
                case NotificationType.GatheredGold:
                    // The title is fixed when the notification is scheduled, using earnings
                    // predicted for the fire time four hours ahead. It changes only if the
                    // notification is scheduled again.
                    BigInteger earnings = GlobalController.Instance.CalculateEarnings(DateTime.Now.AddHours(4));
                    androidNotification.Title = $"You've earned {earnings.ToPrettyString(false)} gold!";
                    androidNotification.Text = "Come back and claim your reward!";
                    androidNotification.FireTime = System.DateTime.Now.AddHours(4);
                    break;
            }
            var setNotification = new NotificationData.SetNotification();

            // The id returned by SendNotification is stored so DeleteNotification can cancel this
            // specific notification later.
            setNotification.notificationId = AndroidNotificationCenter.SendNotification(androidNotification, ch.Id);
            setNotification.notificationType = type;

            NotificationData.Data.Notifications.Add(setNotification);
            Debug.Log("Notification of type " + type + " is set.");
            // DeleteNotification does not save, so its removals reach storage through a later save
            // such as this one.
            NotificationData.Save();
        }

        public void DeleteNotification(NotificationType type)
        {
            // Every stored entry of the type is cancelled first and then removed in one RemoveAll
            // after the loop, since changing the list inside the foreach would throw.
            foreach (var notification in NotificationData.Data.Notifications)
            {
                if (notification.notificationType == type)
                {
                    AndroidNotificationCenter.CancelNotification(notification.notificationId);
                    Debug.Log("Canceled notification of type " + type);
                }
            }
            NotificationData.Data.Notifications.RemoveAll(notification => notification.notificationType == type);
        }
    }
}
