// Stand-in for Unity Mobile Notifications (Unity.Notifications.Android): keeps the registered
// channels and the scheduled notifications in memory, gives increasing ids, cancels by id, logs each.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Unity.Notifications.Android
{
	public enum Importance { Default = 3 }

	public struct AndroidNotificationChannel
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public Importance Importance { get; set; }
	}

	public struct AndroidNotification
	{
		public string Title { get; set; }
		public string Text { get; set; }
		public DateTime FireTime { get; set; }
	}

	public static class AndroidNotificationCenter
	{
		private static readonly Dictionary<string, AndroidNotificationChannel> _channels = new Dictionary<string, AndroidNotificationChannel>();
		private static readonly Dictionary<int, AndroidNotification> _scheduled = new Dictionary<int, AndroidNotification>();
		private static int _lastId;

		/// <summary>Registered channels by id (read access for tests).</summary>
		public static IReadOnlyDictionary<string, AndroidNotificationChannel> Channels { get; } = new ReadOnlyDictionary<string, AndroidNotificationChannel>(_channels);

		/// <summary>Scheduled notifications by id (read access for tests).</summary>
		public static IReadOnlyDictionary<int, AndroidNotification> Scheduled { get; } = new ReadOnlyDictionary<int, AndroidNotification>(_scheduled);

		public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
		{
			_channels[channel.Id] = channel;
			UnityEngine.Debug.Log($"[Notifications] channel {channel.Id} registered");
		}

		public static int SendNotification(AndroidNotification notification, string channelId)
		{
			if (!_channels.ContainsKey(channelId))
				UnityEngine.Debug.LogError($"[Notifications] channel {channelId} is not registered");
			var id = ++_lastId;
			_scheduled[id] = notification;
			UnityEngine.Debug.Log($"[Notifications] #{id} '{notification.Title}' scheduled at {notification.FireTime:yyyy-MM-dd HH:mm} on {channelId}");
			return id;
		}

		public static void CancelNotification(int id)
		{
			if (_scheduled.Remove(id))
				UnityEngine.Debug.Log($"[Notifications] #{id} cancelled");
			else
				UnityEngine.Debug.Log($"[Notifications] #{id} was not scheduled");
		}
	}
}
