using UnityEngine;
using System;
using System.Collections.Generic;
using UTNotifications;

public class PushNotificationManager : MonoBehaviour
{
	public enum NOTIFICATIONTYPE
	{
		NONE,
		NEW,
		SCHEDULE,
		MISSION
	}

	private NotificationStrings[] notificationStrings = new NotificationStrings[]
	{
		new NotificationStrings(NOTIFICATIONTYPE.NEW, "", "Play now to get a new cat!"),
		new NotificationStrings(NOTIFICATIONTYPE.SCHEDULE, "Meow..", "Let's Play!"),
		new NotificationStrings(NOTIFICATIONTYPE.MISSION, "New event is on.", "Beat it for a prize!"),
	};

    public class NotificationStrings
    {
        public NOTIFICATIONTYPE notiType;
        public string title;
        public string message;
		public NotificationStrings(NOTIFICATIONTYPE _t, string _title, string _msg)
		{
			notiType = _t;
			title = _title;
			message = _msg;
		}
    }

    Dictionary<int, float> notificationTimes = new Dictionary<int, float>();

    // contains id of notifications that are singular and only active up to once per gameplay
    private Dictionary<NOTIFICATIONTYPE, int> singleNotifications = new Dictionary<NOTIFICATIONTYPE, int>();

    private float nextNotificationCheckTimer = 0;
    private int timeToNextCheckStart = 0;

    private float notificationMinimumDelay = 10f; //알림: 10초 이내 단기 알림은 못씀. 바로 알림 기능은 안씀. 

    private System.Action updateAction;

    // Counter ids start past the fixed ones: 1 (CatManager), 2 to 4 (Initialize), 5 (the daily mission).
    private int notificationsCount = 6;//알림 수(몇번 일어나는지)
    private bool notificationsEnabled = true;//알림 가능(할지 말지)

    public static PushNotificationManager instance;
	
	public string pushProviderName { get; private set; }
	public string pushRegistrationId { get; private set; }

	/// <summary>
	/// Only the first instance survives scene loads. Any later copy destroys itself.
	/// </summary>
	void Awake()
	{
        if (instance == null)
        {
            instance = this;
			pushProviderName = string.Empty;
			pushRegistrationId = string.Empty;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

	void Start()
	{
        // The registration id handler is attached before Initialize is called.
        UTNotifications.Manager.Instance.OnSendRegistrationId += CBSendRegistrationId;
        UTNotifications.Manager.Instance.Initialize(false);

        LoadData();
    }

	void Update()
	{
		if (updateAction != null)
		{
			updateAction();
		}
	}

    //여기서는 푸시:알림등록 
    public void Initialize()
	{
        // The fixed ids 2, 3 and 4 lie below the counter ids handed out by
        // AddScheduledNotification. The three times come from the public fields and are not
        // checked against the minimum delay.
        UTNotifications.Manager.Instance.ScheduleNotification(firstNotiTime, "Meow..", "Let's Play!", (int)NOTIFICATIONTYPE.SCHEDULE, null, null, 1);
        UTNotifications.Manager.Instance.ScheduleNotification(secondNotiTime, "The Cats want to play!", string.Empty, 3, null, null, 1);
        UTNotifications.Manager.Instance.ScheduleNotification(thirdNotiTime, "Meow..", "Let's Play!", 4, null, null, 1);
    }

	/// <summary>
	/// This switches both local and push notifications together.
	/// </summary>
	public void SetNotificationsEnabled(bool _val)
	{
		notificationsEnabled = _val;
		UTNotifications.Manager.Instance.SetNotificationsEnabled(_val);
		UTNotifications.Manager.Instance.SetPushNotificationsEnabled(_val);
    }


    //알림 다시 설정(호출)
    public int AddScheduledNotification(NOTIFICATIONTYPE _notiType, int _delaySeconds, bool _checkMinimumTime = false, int _repeatInterval = 0)
	{
        // Returns -1 when the check is asked for and the delay is under 10 s. Nothing is scheduled
        // then.
        if (_checkMinimumTime && _delaySeconds < notificationMinimumDelay)
        {
            return -1;
        }

        NotificationStrings noti = null;
        foreach (NotificationStrings n in notificationStrings)
        {
            if (n.notiType == _notiType)
            {
                noti = n;
                break;
            }
        }
        if (noti == null)
        {
            Debug.LogError("Notification string id " + _notiType.ToString() + " not found");
            // If a type has no stock text, the enum name is used as the message with an empty
            // title.
            return AddScheduledNotification(_notiType, string.Empty, _notiType.ToString(), _delaySeconds, false, _repeatInterval);//repeat interval - 반복 간격
        }
        else
            return AddScheduledNotification(_notiType, noti.title, noti.message, _delaySeconds, false, _repeatInterval);//repeat interval - 반복 간격
    }
	public int AddScheduledNotification(NOTIFICATIONTYPE _notiType, string _title, string _message, int _delaySeconds, bool _checkMinimumTime = false, int _repeatInterval = 0)
	{
        if (_checkMinimumTime && _delaySeconds < notificationMinimumDelay)
        {
            return -1;
        }

        // Ids come from a counter that starts past the fixed ids on each run. That keeps them unique
        // among the entries in notificationTimes, where Add would throw on a duplicate.
        int id = notificationsCount++;

        // A zero or negative interval schedules a single reminder. A positive one repeats every
        // interval after the first delay.
        if (_repeatInterval <= 0)
        {
            UTNotifications.Manager.Instance.ScheduleNotification(_delaySeconds, _title, _message, id, null, "default", -1);
        }
        else
            UTNotifications.Manager.Instance.ScheduleNotificationRepeating(_delaySeconds, _repeatInterval, _title, _message, id, null, "default", -1);

        // A NONE reminder is still timed and cancelled during play, but it is never tracked as the
        // single reminder of a type.
        if (_notiType != NOTIFICATIONTYPE.NONE)
            CheckProcessIsSingleNotification(_notiType, id);

        // Times are stored relative to the last check, so the time already elapsed since then is
        // added. For example, with 5.7 s elapsed and a 30 s delay, the stored value is 35.
        int notificationWorldTime = _delaySeconds + (int)nextNotificationCheckTimer;
        notificationTimes.Add(id, notificationWorldTime);

        // The check starts the minimum delay before the earliest due time. For example, a reminder
        // due at 35 sets the start to 25, unless polling already waits for an earlier start.
        if (updateAction == null || notificationWorldTime - notificationMinimumDelay < timeToNextCheckStart)
            timeToNextCheckStart = notificationWorldTime - (int)notificationMinimumDelay;

        updateAction = UpdateCheckRemoveNotifications;

        return id;
    }

	public void RemoveScheduledNotification(int _notiId)
	{
		UTNotifications.Manager.Instance.CancelNotification(_notiId);
	}

    //알림:삭제
    public void RemoveScheduledNotification(NOTIFICATIONTYPE _notiType)
	{
        if (_notiType != NOTIFICATIONTYPE.NONE)
        {
            if (singleNotifications.ContainsKey(_notiType))
            {
                int notificationId = singleNotifications[_notiType];
                UTNotifications.Manager.Instance.CancelNotification(singleNotifications[_notiType]);
                notificationTimes.Remove(notificationId);
            }
            // Removing the type is harmless when it was never present.
            singleNotifications.Remove(_notiType);
        }
    }

	public void CancelAllNotifications()
	{
        UTNotifications.Manager.Instance.CancelAllNotifications();
        notificationTimes.Clear();
    }

    public int firstNotiTime;
    public int secondNotiTime;
    public int thirdNotiTime;

    private int iosNotification;

	public void SetIOSNotification(int _value)
	{
		iosNotification = _value;
		SaveData();
	}

	public void ScheduleNotificationForiOS(DateTime _fireDate, string _header, string _text)
	{
	}

	#region Save & Load
	private void LoadData()
	{
        string _str = string.Empty;

        _str = PlayerPrefs.GetString("notification");

		if (_str == string.Empty)
		{
			return;
		}

		string[] _stringGroup = _str.Split(GameManager.spliter_stroke, StringSplitOptions.RemoveEmptyEntries);

		for (int i = 0; i < _stringGroup.Length; i++)
		{
            int.TryParse(_stringGroup[0], out iosNotification);
        }
	}

	private void SaveData()
	{
        string _str = string.Empty;

        // The value is saved with a trailing "|". LoadData reads back only the first entry.
        _str = iosNotification.ToString() + "|";

        PlayerPrefs.SetString("notification", _str);
	}
	#endregion

	#region Etc Functions
	void CheckProcessIsSingleNotification(NOTIFICATIONTYPE _notiType, int _notiId)
	{
        // Only one reminder per type stays active. The earlier one is cancelled and dropped from
        // the check list before the new id takes its place.
        if (singleNotifications.ContainsKey(_notiType))
        {
            notificationTimes.Remove(singleNotifications[_notiType]);
            UTNotifications.Manager.Instance.CancelNotification(singleNotifications[_notiType]);
        }
        if (_notiType != NOTIFICATIONTYPE.NONE)
            singleNotifications[_notiType] = _notiId;
    }

    void UpdateCheckRemoveNotifications()
    {
        nextNotificationCheckTimer += Time.deltaTime;
        if (nextNotificationCheckTimer < timeToNextCheckStart)
            return;
        // Polling stops here and starts again below for the earliest reminder left, if any. A start
        // of 0 is a real one: a reminder left with just over the minimum delay is checked each frame.
        updateAction = null;

        float timeToAdd = nextNotificationCheckTimer;
        nextNotificationCheckTimer = 0;
        // Any reminder due within the minimum delay after now is cancelled, so none fires during
        // play. The others are shifted back by the elapsed time, so they stay relative to the
        // timer, which restarts at 0.
        int notificationCheckTime = (int)(timeToAdd + notificationMinimumDelay);
        List<int> idsToRemove = new List<int>();
        // The keys are copied first, because the loop below changes the dictionary's values.
        int[] keys = new int[notificationTimes.Count];
        notificationTimes.Keys.CopyTo(keys, 0);
        foreach (int key in keys)
        {
            if (notificationTimes[key] <= notificationCheckTime)
            {
                idsToRemove.Add(key);
            }
            else
            {
                notificationTimes[key] = notificationTimes[key] - timeToAdd;
            }
        }
        foreach (int key in idsToRemove)
        {
            UTNotifications.Manager.Instance.CancelNotification(key);
            notificationTimes.Remove(key);
        }
        timeToNextCheckStart = 0;
        foreach (float time in notificationTimes.Values)
        {
            if (updateAction == null || time - notificationMinimumDelay < timeToNextCheckStart)
                timeToNextCheckStart = (int)(time - notificationMinimumDelay);
            updateAction = UpdateCheckRemoveNotifications;
        }
    }
    #endregion


    public void RegisterPushNotifications()
    {
    }

    void CBSendRegistrationId(string providerName, string registrationId)
    {
        pushProviderName = providerName;
        pushRegistrationId = registrationId;
    }
}
