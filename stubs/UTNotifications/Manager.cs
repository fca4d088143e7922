// Stand-in for the UTNotifications plug-in: the device's notification service. It keeps the
// scheduled notifications in a list that the host reads instead of posting them to a device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager
    {
        public class ScheduledNotification
        {
            public int id;
            public string title;
            public string text;
            public int seconds;
            public DateTime? date;
            public int repeatSeconds;
        }

        static Manager instance;
        public static Manager Instance => instance ?? (instance = new Manager());

        public readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        public bool notificationsEnabled = true;
        public bool pushNotificationsEnabled = true;
        public int badge;
        public int hideAllCount;
        public string registrationId { get; private set; }

        public event Action<string, string> OnSendRegistrationId;

        internal static void Clear() { instance = null; }

        public bool Initialize(bool _willHandleReceivedNotifications, int _startId = 0, bool _incrementalId = false)
        {
            // The device hands out one registration id and gives the same one on later calls.
            if (registrationId == null)
            {
                registrationId = Guid.NewGuid().ToString("N");
            }
            OnSendRegistrationId?.Invoke("stub", registrationId);
            return true;
        }

        public void ScheduleNotification(int _triggerInSeconds, string _title, string _text, int _id, IDictionary<string, string> _userData = null, string _notificationProfile = null, int _badgeNumber = -1)
        {
            Add(new ScheduledNotification { id = _id, title = _title, text = _text, seconds = _triggerInSeconds });
        }

        public void ScheduleNotification(DateTime _triggerDateTime, string _title, string _text, int _id, IDictionary<string, string> _userData = null, string _notificationProfile = null, int _badgeNumber = -1)
        {
            Add(new ScheduledNotification { id = _id, title = _title, text = _text, date = _triggerDateTime });
        }

        public void ScheduleNotificationRepeating(int _firstTriggerInSeconds, int _intervalSeconds, string _title, string _text, int _id, IDictionary<string, string> _userData = null, string _notificationProfile = null, int _badgeNumber = -1)
        {
            Add(new ScheduledNotification { id = _id, title = _title, text = _text, seconds = _firstTriggerInSeconds, repeatSeconds = _intervalSeconds });
        }

        /// <summary>
        /// Scheduling an id again replaces it.
        /// </summary>
        void Add(ScheduledNotification _notification)
        {
            CancelNotification(_notification.id);
            scheduled.Add(_notification);
            string when = _notification.date.HasValue ? _notification.date.Value.ToString() : "in " + _notification.seconds + " s";
            string repeat = _notification.repeatSeconds > 0 ? ", every " + _notification.repeatSeconds + " s" : "";
            Debug.Log(string.Format("[notification #{0}] {1}{2}: {3} {4}", _notification.id, when, repeat, _notification.title, _notification.text));
        }

        public void CancelNotification(int _id) { scheduled.RemoveAll(n => n.id == _id); }
        public void CancelAllNotifications() { scheduled.Clear(); }
        public void SetNotificationsEnabled(bool _enabled) { notificationsEnabled = _enabled; }
        public void SetPushNotificationsEnabled(bool _enabled) { pushNotificationsEnabled = _enabled; }
        public void SetBadge(int _badgeNumber) { badge = _badgeNumber; }
        public void HideAllNotifications() { hideAllCount++; }
    }
}

// Named only in `using` by the game's files.
namespace UTNotifications.Bindings { public static class Binding { } }
