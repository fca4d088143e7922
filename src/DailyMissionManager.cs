/*
 * Runs one daily mission at a time: it picks a mission from an inspector list, tracks its
 * progress, counts down to a fixed time of day and grants a coin reward once the mission is
 * complete. Its state is todayMission, rewardCollected and expireTime, saved together as one
 * delimited PlayerPrefs string, plus a separate saved list of distinct cat ids. Initialize loads
 * or creates the mission, and Update then drives the countdown and rolls over to a new mission
 * when the expiry passes. Gameplay reports progress through UpdateTodayMission and UpdateCatUsed.
 * The UI methods switch the panel and the main-menu button among the incomplete, ready-to-open and
 * collected states.
 */
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class DailyMissionManager : MonoBehaviour
{
    public static DailyMissionManager instance { get; private set; }

    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys any later copy, so instance
    /// always points at the surviving one.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public enum MISSIONTYPE
    {
        NONE,
        KILLCOUNT,
        MATCHCOUNT,
        MATCHWIN,
        WINROW,
        KILLPERMATCH,
        CATUSED
    }

    [Serializable]
    public class DailyMission
    {
        public string missionId;
        public string missionDescription;
        public MISSIONTYPE missionType;
        public int currentProgress;
        public int maxProgress;
        public int rewardType;
        public int rewardAmount;
    }

    [Header("Main Menu UI")]
    [SerializeField] private int coinRewardAmount;
    [SerializeField] private GameObject alertGO;
    [SerializeField] private GameObject inactiveButtonOverlay;
    [SerializeField] private Button openDailyUIButton;
    [SerializeField] private Text mainMenuTimerText;
    [SerializeField] private Animator openDailyUIButtonAnim;
    /// <summary>
    /// Index 0 is played while the reward is still claimable or the mission is incomplete, and
    /// index 1 once the reward is collected.
    /// </summary>
    [SerializeField] private string[] openDailyUIAnimName;

    [Header("Daily Mission UI")]
    [SerializeField] private Canvas dailyMissionCanvas;
    [SerializeField] private Sprite coinButtonSprite;
    [SerializeField] private GameObject dailyMissionUI;
    [SerializeField] private GameObject dailyMissionRewardUI;
    [SerializeField] private GameObject dailyMissionDescriptionObj;
    [SerializeField] private GameObject dailyMissionPrizeObj;
    [SerializeField] private GameObject glowObj;
    [SerializeField] private GameObject dailyMissionTimerObj;
    [SerializeField] private GameObject dailyMissionCompletedObj;
    [SerializeField] private GameObject dailyMissionIncompleteObj;
    [SerializeField] private GameObject closeDailyButtonContainer;
    [SerializeField] private Text dailyMissionDescriptionText;
    [SerializeField] private Text dailyMissionProgressText;
    [SerializeField] private Text dailyMissionTimerText;
    [SerializeField] private Text dailyMissionRewardAmountText;
    [SerializeField] private Image dailyMissionProgressbar;
    [SerializeField] private Button closeDailyMissionUIButton;
    [SerializeField] private Button openRewardButton;
    [SerializeField] private Button refreshMissionCompleteButton;
    [SerializeField] private Button closeRewardButton;
    [SerializeField] private Animator prizeBoxAnim;
    [SerializeField] private AnimationClip[] prizeBoxAnimClip;
    /// <summary>
    /// Index 0 is played while the mission is incomplete, 1 during the opening sequence, 2 when the
    /// mission is complete but unopened, and 3 after collection.
    /// </summary>
    [SerializeField] private string[] prizeBoxAnimName;

    /// <summary>
    /// Mission pool. todayMission refers to one of these entries, so progress is written into the
    /// list entry itself. SetTodayMission reads index 4 directly, so the list needs at least five
    /// entries.
    /// </summary>
    [SerializeField] private List<DailyMission> allDailyMission = new List<DailyMission>();

    /// <summary>
    /// Appended to a short date string and parsed as a date-time, so it must form a parseable time
    /// of day in the current culture.
    /// </summary>
    [SerializeField] private string timeCheckerString;

    private static System.Random rnd;
    /// <summary>
    /// 0 while the reward is unclaimed and 1 after OpenPrizeCorou finishes.
    /// </summary>
    private int rewardCollected = 0;
    private DailyMission todayMission;
    /// <summary>
    /// Empty means no countdown is running. Update returns early until LoadData or SetTodayMission
    /// fills it.
    /// </summary>
    private String expireTimeString;
    private DateTime expireTime;

    private List<string> catUsedId = new List<string>();

    void Update()
    {
        if (string.IsNullOrEmpty(expireTimeString))
            return;

        DateTime nowTime = DateTime.Now;
        // TimeSpan.Hours is only the hours component, so whole days are dropped from the text. For
        // example, 5 h 3 min 20 s left shows as "5h : 3m".
        TimeSpan timeDifference = expireTime - nowTime;

        if (timeDifference.TotalSeconds > 0)
        {
            var timeText = string.Format("{0:D1}h : {1:D1}m", timeDifference.Hours, timeDifference.Minutes);
            mainMenuTimerText.text = timeText;
            dailyMissionTimerText.text = timeText;

            if (GetIsTodayMissionCompleted() == true)
            {
                if (rewardCollected == 0)
                {
                    if (alertGO.activeInHierarchy == false)
                        alertGO.SetActive(true);
                }
            }
        }

        // Once the expiry has passed, clearing the string stops the countdown. SetTodayMission
        // then sets a new expiry, so the rollover runs once per expiry.
        if (timeDifference.CompareTo(TimeSpan.Zero) <= 0)
        {
            expireTimeString = string.Empty;
            SetTodayMission();
        }
    }

    /// <summary>
    /// LoadData may call SetTodayMission, which clears and saves the cat list. LoadCatUsed then
    /// reloads that list from PlayerPrefs.
    /// </summary>
    public void Initialize()
    {
        LoadData();
        LoadCatUsed();
    }

    #region PlayerPrefsSave

    public void LoadData()
    {
        string loadString = string.Empty;
        loadString = PlayerPrefs.GetString("dailymission");
        if (loadString == string.Empty)
        {
            Debug.Log("PlayerPrefs for [dailymission] not found");
            SetTodayMission();
            return;
        }

        // Fields are rewardCollected, expireTime, missionId, currentProgress and maxProgress, in
        // the order SaveData writes them. maxProgress is not read back, because the list entry
        // supplies it. RemoveEmptyEntries drops the empty entry left by the trailing separator.
        string[] idArr = loadString.Split(GameManager.spliter_stroke,
            StringSplitOptions.RemoveEmptyEntries);

        // A failed parse leaves 0, which counts as an unclaimed reward.
        int.TryParse(idArr[0], out this.rewardCollected);
        // Both this parse and the ToString in SaveData use the current culture's date format.
        this.expireTime = DateTime.Parse(idArr[1]);

        if (DateTime.Now > expireTime)
        {
            SetTodayMission();
            return;
        }

        todayMission = GetDailyMissionWithId(idArr[2]);
        // A saved mission that the list no longer holds is replaced, as an expired one is.
        if (todayMission == null)
        {
            SetTodayMission();
            return;
        }
        // Progress is restored onto the shared list entry found by id.
        int.TryParse(idArr[3], out todayMission.currentProgress);

        expireTimeString = expireTime.ToString();

        if (rewardCollected == 0)
        {
            openDailyUIButtonAnim.Play(openDailyUIAnimName[0]);
            inactiveButtonOverlay.SetActive(false);
        }
        else
        {
            openDailyUIButtonAnim.Play(openDailyUIAnimName[1]);
            inactiveButtonOverlay.SetActive(true);
        }
    }

    public void SaveData()
    {
        string saveString = string.Empty;
        // Each field is followed by "|", including the last one.
        saveString = rewardCollected.ToString() + "|" + expireTime.ToString() + "|"
            + todayMission.missionId + "|" + todayMission.currentProgress.ToString() + "|"
            + todayMission.maxProgress.ToString() + "|";
        PlayerPrefs.SetString("dailymission", saveString);
    }

    public void LoadCatUsed()
    {
        string loadString = string.Empty;
        catUsedId = new List<string>();
        loadString = PlayerPrefs.GetString("catused");
        if (loadString == string.Empty)
        {
            return;
        }

        // Each saved cat id becomes one list entry, and empty entries are skipped.
        string[] idArr = loadString.Split(GameManager.spliter_stroke,
            StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < idArr.Length; i++)
        {
            catUsedId.Add(idArr[i]);
        }
    }

    public void SaveCatUsed()
    {
        string saveString = string.Empty;
        for (int i = 0; i < catUsedId.Count; i++)
        {
            saveString += catUsedId[i] + "|";
        }
        PlayerPrefs.SetString("catused", saveString);
    }

    #endregion

    #region DailyMission

    /// <summary>
    /// Ordinal comparison by id that returns the first match, or null when no entry matches.
    /// </summary>
    public DailyMission GetDailyMissionWithId(string _missionId)
    {
        DailyMission mission = null;

        for (int i = 0; i < allDailyMission.Count; i++)
        {
            if (string.Compare(_missionId, allDailyMission[i].missionId) == 0)
            {
                mission = allDailyMission[i];
                break;
            }
        }

        return mission;
    }

    public void SetTodayMission()
    {
        rewardCollected = 0;
        // Clears the cats for the new mission, saved at once so a restart does not bring back
        // the old ones.
        catUsedId = new List<string>();
        SaveCatUsed();

        // Players with no matches played always get entry 4. Everyone else gets a random entry,
        // which can be the same mission as before.
        DailyMission mission = allDailyMission[4];
        if (GameManager.instance.GetMatchPlayed() > 0)
        {
            mission = GetRandomDailyMission();
        }
        
        todayMission = mission;
        // The entry is shared, so this also resets any progress left on it from an earlier day.
        todayMission.currentProgress = 0;

        DateTime midnightTime;
        // The expiry is today's date joined with timeCheckerString. If that moment is still ahead,
        // the mission expires then. Otherwise it expires at the same time tomorrow.
        midnightTime = DateTime.Parse(DateTime.Now.ToShortDateString() + timeCheckerString);

        if (DateTime.Now < midnightTime)
        {
            expireTimeString = midnightTime.ToString();
        }
        else
        {
            expireTimeString = DateTime.Now.AddDays(1).ToShortDateString()
                + timeCheckerString;
        }

        expireTime = DateTime.Parse(expireTimeString);

        // When the panel is already open (as in OpenDailyMissionUI or the ad refresh), it is
        // redrawn in place. Otherwise the main-menu button state is refreshed.
        if (dailyMissionUI.activeInHierarchy)
        {
            UpdateDailyMissionUI();
        }
        else
        {
            UpdateMainMenuDailyUI();
        }

        // A local notification is scheduled for the new expiry moment.
        UTNotifications.Manager.Instance.ScheduleNotification(expireTime,
                  "New event is on.",
                  "Beat it for a prize!",
                  5);
        SaveData();
    }

    public DailyMission GetTodayMission()
    {
        return todayMission;
    }

    /// <summary>
    /// Progress is added only while the mission is incomplete, so the last step can overshoot. For
    /// example, with a maximum of 10, progress 8 plus 5 gives 13, and the panel shows "13/10".
    /// </summary>
    public void UpdateTodayMission(int _value)
    {
        if (!GetIsTodayMissionCompleted())
        {
            todayMission.currentProgress = todayMission.currentProgress + _value;
            SaveData();
        }
        else
        {
            return;
        }
    }

    public void ResetTodayMissionProgress()
    {
        if (todayMission != null)
            todayMission.currentProgress = 0;
        SaveData();
    }

    /// <summary>
    /// A null mission counts as incomplete. A maxProgress of 0 counts as complete at once.
    /// </summary>
    public bool GetIsTodayMissionCompleted()
    {
        if (todayMission != null && todayMission.currentProgress >= todayMission.maxProgress)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool CheckTodayMissionType(MISSIONTYPE _missionType)
    {
        if (todayMission.missionType == _missionType)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private DailyMission GetRandomDailyMission()
    {
        // The int overload of Random.Range excludes its maximum, so any index from 0 to Count-1
        // can be picked.
        int rand = UnityEngine.Random.Range(0, allDailyMission.Count);
        return allDailyMission[rand];
    }

    /// <summary>
    /// Returns true only the first time an id is seen since the last SetTodayMission. The list is
    /// saved on every call, even for a repeat.
    /// </summary>
    public bool UpdateCatUsed(string _catId)
    {
        bool isNewCat = true;
        for (int i = 0; i < catUsedId.Count; i++)
        {
            if (string.Compare(_catId, catUsedId[i]) == 0)
            {
                isNewCat = false;
                break;
            }
        }
        if (isNewCat == true)
        {
            catUsedId.Add(_catId);
        }

        SaveCatUsed();
        return isNewCat;
    }

    /// <summary>
    /// Number of distinct cat ids recorded for the current mission.
    /// </summary>
    public int GetCatUsed()
    {
        return catUsedId.Count;
    }
    #endregion

    #region DailyMissionUI	
    public void OpenDailyMissionUI()
    {
        // The coin button is disabled and reskinned while the panel is open. CloseDailyMissionUI
        // restores it.
        GameManager.instance.getCoinButton.interactable = false;
        GameManager.instance.ToggleCoinButtonAnim(false);
        GameManager.instance.ChangeCoinButtonSprite(coinButtonSprite);
        GameManager.instance.SetCurrentScene("DAILY");
        dailyMissionCanvas.enabled = true;
        dailyMissionUI.SetActive(true);
        dailyMissionRewardUI.SetActive(false);
        UpdateDailyMissionUI();
    }

    private void UpdateDailyMissionUI()
    {
        closeDailyMissionUIButton.gameObject.SetActive(true);
        dailyMissionDescriptionObj.SetActive(true);

        // SetTodayMission sees the panel active and calls back into this method once. By then
        // todayMission is set, so the inner call does not recurse further and this call continues
        // with the new mission.
        if (todayMission == null)
        {
            SetTodayMission();
        }

        dailyMissionDescriptionText.text = todayMission.missionDescription;
        dailyMissionProgressbar.fillAmount = ((float)todayMission.currentProgress / (float)todayMission.maxProgress);
        dailyMissionProgressText.text = string.Format("{0}/{1}", todayMission.currentProgress, todayMission.maxProgress);
        dailyMissionTimerObj.SetActive(true);

        dailyMissionPrizeObj.SetActive(true);
        dailyMissionRewardAmountText.text = coinRewardAmount.ToString();
        prizeBoxAnim.Play(prizeBoxAnimName[0]);

        // Three states are drawn: complete and unclaimed shows the open button and glow, complete
        // and claimed shows the refresh button, and incomplete hides the open button.
        if (GetIsTodayMissionCompleted() == true)
        {
            dailyMissionIncompleteObj.SetActive(false);
            dailyMissionCompletedObj.SetActive(true);
            if (rewardCollected == 0)
            {
                prizeBoxAnim.Play(prizeBoxAnimName[2]);
                openDailyUIButtonAnim.Play(openDailyUIAnimName[0]);
                inactiveButtonOverlay.SetActive(false);
                openRewardButton.gameObject.SetActive(true);
                glowObj.SetActive(true);
                refreshMissionCompleteButton.gameObject.SetActive(false);
            }
            else
            {
                prizeBoxAnim.Play(prizeBoxAnimName[3]);
                openDailyUIButtonAnim.Play(openDailyUIAnimName[1]);
                inactiveButtonOverlay.SetActive(true);
                openRewardButton.gameObject.SetActive(false);
                glowObj.SetActive(false);
                refreshMissionCompleteButton.gameObject.SetActive(true);
            }
        }
        else
        {
            prizeBoxAnim.Play(prizeBoxAnimName[0]);
            openDailyUIButtonAnim.Play(openDailyUIAnimName[0]);
            inactiveButtonOverlay.SetActive(false);
            glowObj.SetActive(true);
            dailyMissionCompletedObj.SetActive(false);
            dailyMissionIncompleteObj.SetActive(true);
            openRewardButton.gameObject.SetActive(false);
        }
    }

    public void UpdateMainMenuDailyUI()
    {

        // The alert is shown only when the mission is complete and its reward is unclaimed.
        if (GetIsTodayMissionCompleted() == true)
        {
            if (rewardCollected == 0)
            {
                alertGO.SetActive(true);
                openDailyUIButtonAnim.Play(openDailyUIAnimName[0]);
                inactiveButtonOverlay.SetActive(false);
            }
            else
            {
                alertGO.SetActive(false);
                openDailyUIButtonAnim.Play(openDailyUIAnimName[1]);
                inactiveButtonOverlay.SetActive(true);
            }
        }
        else
        {
            alertGO.SetActive(false);
            openDailyUIButtonAnim.Play(openDailyUIAnimName[0]);
            inactiveButtonOverlay.SetActive(false);
        }
    }

    public void CloseDailyMissionUI()
    {
        GameManager.instance.getCoinButton.interactable = true;
        GameManager.instance.ToggleCoinButtonAnim(true);
        GameManager.instance.ChangeCoinButtonSprite(null);
        GameManager.instance.SetCurrentScene("MAINMENU");

        dailyMissionCanvas.enabled = false;
        dailyMissionUI.SetActive(false);

        UpdateMainMenuDailyUI();
    }

    public void OnRefreshMissionButton()
    {
        // The first callback records the ad and starts the refresh. The second callback does
        // nothing.
        SDK.GetInstence().ShowADVideo(() =>
        {
            AnalyticsManager.instance.AdWatchedFor(5);
            StartCoroutine(WatchAdRefreshMissionCorou());
        }, () =>
        {
          return;
        });
    }

    private IEnumerator WatchAdRefreshMissionCorou()
    {
        yield return new WaitForSeconds(0.5f);

        // Rolls to a new mission with rewardCollected back at 0. The expiry is recomputed to the
        // same time of day, so the refresh gives another mission within the same period.
        SetTodayMission();
        // This redraws again after SetTodayMission, which has already redrawn the open panel.
        UpdateDailyMissionUI();
    }

    public void OnOpenRewardButton()
    {
        // A hidden button takes no tap, so the prize opens once until the panel shows it again.
        if (!openRewardButton.gameObject.activeInHierarchy)
            return;
        openRewardButton.gameObject.SetActive(false);
        StartCoroutine(OpenPrizeCorou());
    }

    /// <summary>
    /// The sequence runs about 2.5 s: a 0.7 s pause, the opening animation, two 0.25 s steps before
    /// the reward view, then 1 s before the close button returns. rewardCollected is set and saved
    /// only after that last wait.
    /// </summary>
    IEnumerator OpenPrizeCorou()
    {
        AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.noBGM, 1);
        closeDailyMissionUIButton.gameObject.SetActive(false);
        dailyMissionDescriptionObj.SetActive(false);
        dailyMissionTimerObj.SetActive(false);
        dailyMissionCompletedObj.SetActive(false);
        dailyMissionIncompleteObj.SetActive(false);
        closeDailyButtonContainer.SetActive(false);

        yield return new WaitForSeconds(0.7f);
        prizeBoxAnim.Play(prizeBoxAnimName[1]);
        yield return new WaitForSeconds(0.30f);

        yield return new WaitForSeconds(0.25f);
        dailyMissionPrizeObj.SetActive(false);
        yield return new WaitForSeconds(0.25f);

        dailyMissionRewardUI.SetActive(true);
        AudioManager.instance.PlayDailyCollectSFX();
        // The second callback pays coinRewardAmount. The first does nothing.
        GameManager.instance.SpawnRewardUi(0, 10, () =>
        {
            return;
        }, () =>
        {
            GameManager.instance.EarnCoin(coinRewardAmount);
        });
        yield return new WaitForSeconds(1);
        closeDailyButtonContainer.SetActive(true);
        rewardCollected = 1;
        SaveData();
    }

    /// <summary>
    /// Returns to the panel, which now draws the collected state with the refresh button, and
    /// brings the game music back.
    /// </summary>
    public void OnCloseRewardUi()
    {
        dailyMissionUI.SetActive(true);
        dailyMissionRewardUI.SetActive(false);
        GameManager.instance.SetCurrentScene("DAILY");
        UpdateDailyMissionUI();
        AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.gameBGM, 1);
    }
    #endregion


}
