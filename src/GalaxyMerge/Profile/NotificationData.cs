/*
 * Persisted list of scheduled notifications, each an id with its type.
 */
using GalaxyMerge.Controllers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalaxyMerge.Profile
{
    public class NotificationData : ProfileNode<NotificationData.NotificationDataContainer, NotificationData>
	{
		[Serializable]
		public class NotificationDataContainer
		{
			public List<SetNotification> Notifications;
		}

        [Serializable]
        public class SetNotification
        {
            /// <summary>
            /// Starts as an empty list so callers can add entries without a null check.
            /// </summary>
            public int notificationId;
            public NotificationType notificationType;
        }

        public override NotificationDataContainer GetDefaultData()
		{
			return new NotificationDataContainer()
			{
                Notifications = new List<SetNotification>()
            };
		}
	}
}
