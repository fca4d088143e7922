/*
 * Runs the game on top of Unity: it loads and saves the player profile, keeps the menu's rank, exp
 * and coin display, builds and runs an arena match between the player's cat and enemy cats, offers
 * an ad-based second chance, shows results and pays rewards back on the menu. One persistent
 * instance is reached through the static instance property, and CatManager, ShopManager,
 * DailyMissionManager and AudioManager are initialised from it only after the save has been read.
 * A match flows SetupMatch, then MatchInProgressCountdown and EndMatch, then
 * AttemptToSaveCatWithAds or ShowResultUI, then CleanUpMatch and GiveOutReward. inMatchBumperCat
 * is the shared roster that targeting, scoring and ranking all read. The profile is one
 * '|'-separated PlayerPrefs string whose field order SaveData and LoadData must keep in step, and
 * the pools for cats, reward icons, splashes and notifications grow when no free object is left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UTNotifications;
using UTNotifications.Bindings;
using System;

public class GameManager : MonoBehaviour
{
    #region Variables
    public int buildNumber;
    public float androidFOV = 60f;
    public float iOSFOV = 75f;

    [Header("Camera Variables")]
    public Camera dressingRoomCam;
    public Camera mainCharacterCam;
    public Camera particleCam;
    public CameraFollow camFollowScriptRef;
    public Vector3 mainCharacterCamDefaultPos;
    public Transform mainCharacterSpawnPoint;
    public RawImage[] rawImages;
    public CanvasScaler[] canvases;
    public Camera[] cameras;
    /// <summary>
    /// One RenderTexture per entry of cameras, built in AspectRatioHandling; index i pairs
    /// cameras[i] with rawImages[i].
    /// </summary>
    RenderTexture[] rTs;

    [Header("Generic UI")]
    public Canvas genericCanvas;
    public RectTransform coinDestination;
    public RectTransform coinBGRT;
    
    public Transform notificationPocket;
    public GameObject transitionPanel;
    public GameObject countdownPanel;
    public GameObject rateUsPanel;
    public GameObject tutorialPanel;
    public GameObject newbiePanel;
    public GameObject whiteFlashPanel;
    public GameObject noAdsWarningPanel;
    public GameObject genericBlockerPanel;
    public GameObject loadingPanel;
    public GameObject notificationPrefab;
    public Animator transitionAnim;
    public Animator tutorialAnim;
    public Animator newbieAnim;
    public Animator rateAnim;
    public Animator quitAnim;
    public UnityEngine.Video.VideoPlayer videoPlayer;

    public const string androidRateUrl = "";
    public string[] transitionAnimName;
    public string[] tutorialAnimName;
    public string[] newbieAnimName;
    public string[] rateAnimName;
    public string[] quitAnimName;

    [Header("Main Menu UI")]
    public Canvas mainMenuCanvas;
    public Sprite coinButtonSprite;
    public RectTransform expDestination;
    public RectTransform expBGRT;
    public InputField nameInputField;
    public Text mainMenuName;

    public Image nameInputFieldEmptyIcon;
    public Image mainMenuRankIcon;
    public Image mainMenuExpBar;
    public Image getCoinButtonImage;

    public Button mainMenuNoAdsIAPButton;
    public Button startButton;
    public Button getCoinButton;
    public Button adGrowthButton;
    public Text coinAmountText;
    public Text expAmountText;
    public Text rankNameText;
    public GameObject flyingRewardPrefab;
    public Transform flyingRewardPocket;

    public GameObject levelUpSequenceUIPanel;
    public Image levelUpSequenceCurrentLevelImage;
    public Text levelUpSequenceCurrentLevelName;

    [Header("Dressing Room")]
    public SpriteRenderer skyRenderer;
    public SpriteRenderer bgRenderer;
    public MeshRenderer cloudMR;
    public MeshRenderer waveMR;

    [Header("Match UI")]
    public Canvas matchCanvas;
    public GameObject killCountObj;
    public Text killCountText;
    public Text killFeedText;
    public GameObject saveCatWatchAdPanel;
    public Animator saveCatWatchAdPanelAnim;
    public Image saveCatTimerProgressBar;
    public string[] saveCatAnimName;

    public GameObject resultPanel;
    public GameObject resultPanelBlackBG;
    public GameObject victoryBG;
    public GameObject victoryFX;
    public GameObject winHeader;
    public Text loseHeader;
    public GameObject rankingBG;
    public Image rankingImage;
    public Text rankingText;
    public GameObject totalKilledBG;
    public Text totalKillText;
    public GameObject expGetBG;
    public Text expGetText;
    public Animator expGetTextAnim;
    public GameObject coinGetBG;
    public Text coinGetText;
    public Animator coinGetTextAnim;
    public GameObject doubleRewardContainer;
    public GameObject resultEndContainer;

    public Button doubleRewardButton;
    public Button resultNoAdsIAPButton;
    public Button quitMatchButton;
    public string[] expAndCoinTextAnimName;
    public AnimationClip[] expAndCoinAnimClip;

    public int intAdStartAfterMatch;
    public GameObject interstitialAdPanel;
    #endregion

    [Header("Match Variables")]
    public int maxEnemyCount;
    public bool coinButtonAnimState = true;
    [SerializeField]List<MapObject> mapsAvailable = new List<MapObject>();
    [SerializeField]List<string> enemyNames = new List<string>();
    [SerializeField]List<Color> catColor = new List<Color>();
    [SerializeField]List<Sprite> enemyFlag = new List<Sprite>();

    /// <summary>
    /// Set by the first Awake and kept for the life of the app; other code reaches this manager
    /// through it.
    /// </summary>
    public static GameManager instance {get;private set;}
    /// <summary>
    /// Default display name used until a save or a rename replaces it; UpdateNameUI compares
    /// against this same literal to pick the name colour.
    /// </summary>
    string currentName = "玩家1";
    bool expandPool = true;//dunno what it is but a pool generator wtih infinite pool size
    [SerializeField] float adGrowthSize;
    /// <summary>
    /// True until the first CleanUpMatch since launch, which skips its short wait once and then
    /// clears this.
    /// </summary>
    bool firstGameSinceLaunched = true;

    [SerializeField] NavMeshSurface matchSurface;
    [SerializeField] MovementAnalog controlRef;
    [SerializeField] Transform particlePocket;
    [SerializeField] Transform mapMidPoint;
    [SerializeField] int americaCount;

    List<FlyingRewards> flyingRewardPool = new List<FlyingRewards>();

    List<GameObject> splashGOPool = new List<GameObject>();//a pool specific for playing map's collision particular, 1 particle GO can't do in 2 location at once hence pooling is required
    BumperCat mainCharacterBumperCatRef;

    #region ShufflePoints Variables
    /// <summary>
    /// Spawn points of the current map in shuffled order; the player takes the first one and
    /// enemies draw from the rest, so a map needs at least maxEnemyCount + 1 points.
    /// </summary>
    List<Transform> inMatchSpawnPoint = new List<Transform>();
    List<string> inMatchName = new List<string>();
    List<Color> inMatchColor = new List<Color>();
    List<Sprite> inMatchFlagSprite = new List<Sprite>();
    /// <summary>
    /// Roster for the running match: the player cat first with player number 0, then enemies
    /// numbered 1 to maxEnemyCount.
    /// </summary>
    List<BumperCat> inMatchBumperCat = new List<BumperCat>();
    List<BumperCat> arrangedResultBumperCat = new List<BumperCat>();
    #endregion

    /// <summary>
    /// Profile values; all but nextLevel and playTime are written by SaveData, nextLevel being
    /// derived in CheckCurrentLevel and playTime parsed from playTimeString.
    /// </summary>
    int coin;
    int currentLevel;
    int nextLevel;
    float exp;
    int totalGamesWon;
    int totalElimCount;
    int totalDaysPlayed;
    int allAccess;
    int noIntAds;
    string playTimeString;
    DateTime playTime;
    int matchPlayed;
    int rated;
    int mapProgress;
    int grandPrixCompletedCount;

    /// <summary>
    /// Held in memory only and set only when the first-match guide closes; SetupMatch waits on it.
    /// </summary>
    bool newbieKnows;
    bool matchStarted;
    bool matchEnded;
    bool growthAdWatched;
    bool rematchAdWatched;
    bool doubleRewardAdWatched;
    /// <summary>
    /// Shared by ManageSaveCatCountdown, AttemptToSaveCatWithAds and the confirm and reject
    /// buttons; clearing it ends the second-chance wait.
    /// </summary>
    bool onCountdown;
    float maxSaveCatCountdown = 3f;
    bool resultShown;
    bool lastGameWon;
    bool grandPrixCompleted;
    /// <summary>
    /// Zero-based place of the player after EndMatchArrangeScoreboard; indexes matchRewardRank and
    /// resultRankingSprite.
    /// </summary>
    int resultRank;
    float saveCatCountdown;
    int finalCoinReward;
    float finalEXPReward;
    [SerializeField]int grandPrixReward;
    int chosenMapIndex;
    /// <summary>
    /// Map indices into mapsAvailable in play order; mapProgress indexes this array, not
    /// mapsAvailable.
    /// </summary>
    [SerializeField]int[] mapSequence;
    [SerializeField]MatchReward[] matchRewardRank;//uses array index = result rank
    [SerializeField]Transform bulletPocket;
    GameObject splashPrefab;
    /// <summary>
    /// Ranks in ascending expReq order, which the upward scan in CheckCurrentLevel depends on.
    /// </summary>
    [SerializeField]PlayerRank[] rankDb;
    [SerializeField]Color playerNameColorDefault;
    [SerializeField]Color playerNameColorChanged;
    [SerializeField]Sprite[] resultRankingSprite;
    [SerializeField]string[] resultRankingNameString;
    [SerializeField]Sprite[] rewardTypeSprite;
    /// <summary>
    /// Match counts at which the rating prompt appears; reaching the last one also ends the
    /// prompts, see CanShowRateApp.
    /// </summary>
    [SerializeField] int[] matchPlayedToShowRateApp;

    List<NotificationObject> notificationObjPool = new List<NotificationObject>();
    /// <summary>
    /// Notifications filled in but kept hidden until the result screen runs
    /// ShowStandbyNotification.
    /// </summary>
    List<NotificationObject> standByNotification = new List<NotificationObject>();

    bool gameLoaded;
    bool appPaused;
    /// <summary>
    /// Screen name set through SetCurrentScene; ToggleQuitGameUI uses it to choose which panel the
    /// back action closes.
    /// </summary>
    string currentScene;

    /// <summary>
    /// Shared separator arrays for string.Split; the stroke one splits the saved profile in
    /// LoadData.
    /// </summary>
    public static readonly char[] spliter_colon = new char[] {':'};
    public static readonly char[] spliter_coma = new char[] {','};
    public static readonly char[] spliter_dot = new char[] {'.'};
    public static readonly char[] spliter_stroke = new char[] {'|'};
    public static readonly char[] splitter_percent = new char[] {'%'};
    public static readonly char[] splitter_slash = new char[]{'/'};
    public static readonly char[] splitter_double = new char[]{'E'};
    public static readonly char[] splitter_under = new char[]{'_'};
    /// <summary>
    /// Shared generator for match picks; SetupMatch replaces it with a new one before enemies are
    /// spawned.
    /// </summary>
    static System.Random rnd;  

    DateTime lastAppFocusTime = new System.DateTime();
    DateTime lastAppQuitTime= new System.DateTime();
    TimeSpan timePassedWhenNotFocused = new System.TimeSpan();
    /// <summary>
    /// Only its length is used: the 14 profile fields LoadData pads or trims the split data to.
    /// </summary>
    string[] saveDataModel;
    /// <summary>
    /// Width over height of mainCharacterCam at startup; stays 0 when that camera is unassigned,
    /// which leaves the canvases unchanged.
    /// </summary>
    float currentAspectRatio;

    #region Core Functions
    /// <summary>
    /// Keeps the first instance across scene loads; any later copy destroys its own GameObject and
    /// returns before touching instance.
    /// </summary>
    void Awake()
    {
        if(instance!=null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    /// <summary>
    /// Caps the frame rate, then loads as a coroutine so the loading panel can draw between steps.
    /// </summary>
    void Start()
    {
        Application.targetFrameRate = 60;
        StartCoroutine(LoadGameDataSequence());
        
    }
    void Update()
    {
        // Unity reports the Android back key as Escape; here it only requests a banner ad.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            SDK.ShowAD(ADType.BANNER);
        }

        // Ticks the second-chance timer every frame.
        ManageSaveCatCountdown();
    }
    /// <summary>
    /// Called with true when the app goes to the background and false on return. Until loading ends
    /// nothing is refreshed; afterwards a resume refreshes the daily-mission menu UI and repeats
    /// the Manager.Instance calls made at start-up.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        appPaused = pause;
        if(gameLoaded)
        {
            if(!appPaused)
            {
                Debug.Log("UNPAUSED");
                DailyMissionManager.instance.UpdateMainMenuDailyUI();
                Manager.Instance.Initialize(true, 0, false);
                Manager.Instance.SetBadge(0);
                Manager.Instance.HideAllNotifications();
            }
        }
        lastAppFocusTime = System.DateTime.UtcNow;
    }
    /// <summary>
    /// Order matters: render textures and canvas scaling first, then the save is read before rank,
    /// day count and the other managers are initialised, and only then is the menu filled from the
    /// loaded values. gameLoaded is set last, so pause handling and the rating prompt stay off
    /// until everything exists.
    /// </summary>
    IEnumerator LoadGameDataSequence()
    {
        SetCurrentAspectRatio();
        AspectRatioHandling();

        loadingPanel.SetActive(true);
        PoolFlyingReward();
        Manager.Instance.Initialize(true, 0, false);

        yield return new WaitForSeconds(0.1f);
        LoadData();
        // Runs with gameLoaded still false, so no rating panel can open from this call.
        CheckCurrentLevel();
        CheckForDaysPlayed();
        CatManager.instance.Initialize();
        ShopManager.instance.Initialize();
        DailyMissionManager.instance.Initialize();
        AudioManager.instance.Initialize();
        PushNotificationManager.instance.Initialize();

        yield return new WaitForSeconds(0.1f);
        UpdateMainMenuBG();
        RefreshUI();
        UpdateNameUI();

        yield return new WaitForSeconds(0.5f);
        loadingPanel.SetActive(false);

        gameLoaded = true;
        SetCurrentScene("MAINMENU");
        // The video clip is loaded ahead of time only for a profile with no matches played.
        if(matchPlayed <= 0)
        {
            videoPlayer.Prepare();
        }
    }
    #endregion

    #region Save&Load
    /// <summary>
    /// Reads the single string written by SaveData and fills fields by position. A missing key
    /// yields an empty string, so every field keeps its initial value, the default name included.
    /// The split is resized to 14: the trailing separator SaveData writes makes a 15th empty piece
    /// that is dropped, and a shorter string is padded with nulls, which TryParse turns into 0.
    /// </summary>
    public void LoadData()
    {
        saveDataModel = new string[14];
        string loadString = string.Empty;
        loadString = PlayerPrefs.GetString("player");
        if(loadString == string.Empty)
        {
            Debug.Log("PlayerPrefs for [player] not found.");
            return;
        }
        string[] data = loadString.Split(spliter_stroke);
        Array.Resize(ref data,saveDataModel.Length);

        for(int i=0; i<data.Length; i++)
        {
            switch(i)
            {
                // Case order must match the concatenation order in SaveData; a swapped pair would
                // load one value into the other's field.
                case 0:
                    currentName = data[i];
                break;
                case 1:
                    // A piece that fails to parse sets the field to 0 rather than keeping its
                    // previous value.
                    int.TryParse(data[i], out coin);
                break;
                case 2:
                    int.TryParse(data[i],out currentLevel);
                break;
                case 3:
                    float.TryParse(data[i],out exp);
                break;
                case 4:
                    int.TryParse(data[i],out totalGamesWon);
                break;
                case 5:
                    int.TryParse(data[i],out totalElimCount);
                break;
                case 6:
                    int.TryParse(data[i],out totalDaysPlayed);
                break;
                case 7:
                    playTimeString = data[i];
                break;
                case 8:
                    int.TryParse(data[i],out allAccess);
                break;
                case 9:
                    int.TryParse(data[i],out noIntAds);
                break;
                case 10:
                    int.TryParse(data[i],out matchPlayed);
                break;
                case 11:
                    int.TryParse(data[i],out rated);
                break;
                case 12:
                    int.TryParse(data[i],out mapProgress);
                break;
                case 13:
                    int.TryParse(data[i],out grandPrixCompletedCount);
                break;
            }
        }
        Manager.Instance.HideAllNotifications();
        Manager.Instance.SetBadge(0);
    }
    /// <summary>
    /// Writes the whole profile as one string in the order LoadData reads it, with a trailing
    /// separator; a name, 120 coins and level 2 begin as name|120|2|. SetName and
    /// OnConfirmNameChange strip '|' from the name so it cannot shift later fields. Numbers use the
    /// current culture, the same as the parse in LoadData.
    /// </summary>
    public void SaveData()
    {
        string saveString = string.Empty;
        saveString = 
        currentName+"|"+
        coin.ToString()+"|"+
        currentLevel.ToString()+"|"+
        exp.ToString()+"|"+
        totalGamesWon.ToString()+"|"+
        totalElimCount.ToString()+"|"+
        totalDaysPlayed.ToString()+"|"+
        playTimeString+"|"+//datetime is string btw
        allAccess.ToString()+"|"+
        noIntAds.ToString()+"|"+
        matchPlayed.ToString()+"|"+
        rated.ToString()+"|"+
        mapProgress.ToString()+"|"+
        grandPrixCompletedCount.ToString()+"|"
        ;

        PlayerPrefs.SetString("player",saveString);
    }
    void iOSClearNotification()
    {
    }
    #endregion

    #region SaveLoadGetterSetter
    public int GetIntAds()
    {
        return noIntAds;
    }
    /// <summary>
    /// Saved at once; CleanUpMatch reads it through GetIntAds.
    /// </summary>
    public void SetIntAds(int _index)
    {
        noIntAds = _index;
        SaveData();
    }

    public string GetName()
    {
        return currentName;
    }
    /// <summary>
    /// An empty field blanks the name and its label but skips SaveData, so the stored name stays
    /// until a later save writes the blank.
    /// </summary>
    public void SetName()
    {
        if(nameInputField.text == string.Empty)
        {
            currentName = string.Empty;
            UpdateNameUI();
            return;
        }
        // The save's field separator is left out, so the fields after the name keep their places.
        currentName = nameInputField.text.Replace("|", string.Empty);
        UpdateNameUI();
        SaveData();
    }
    public int GetCurrentLevel()
    {
        return currentLevel;
    }
    public int GetTotalGamesWon()
    {
        return totalGamesWon;
    }
    /// <summary>
    /// This and IncreaseMatchPlayed do not save; a later SaveData, such as the one in GiveOutReward
    /// after the match, writes them.
    /// </summary>
    public void IncreaseTotalGamesWon()
    {
        totalGamesWon += 1;
    }
    public int GetMatchPlayed()
    {
        return matchPlayed;
    }
    public void IncreaseMatchPlayed()
    {
        matchPlayed += 1;
    }
    public int GetTotalElimCount()
    {
        return totalElimCount;
    }
    /// <summary>
    /// Saved at once, once per elimination made by the player.
    /// </summary>
    public void IncreaseElimCount()
    {
        totalElimCount += 1;
        SaveData();
    }

    public int GetDaysPlayed()
    {
        return totalDaysPlayed;
    }
    /// <summary>
    /// playTime marks when the next day counts. A profile without it counts its first day and sets
    /// the mark a day ahead. After that, reaching the mark adds one day and moves the mark to a day
    /// from now, so a week away still adds 1. Runs at load and after each match through
    /// GiveOutReward.
    /// </summary>
    public void CheckForDaysPlayed()
    {
        if(!string.IsNullOrEmpty(playTimeString))
        {
            playTime = System.Convert.ToDateTime(playTimeString);
        }
        else
        {
            totalDaysPlayed += 1;
            playTimeString = System.DateTime.UtcNow.AddDays(1).ToString();
            playTime = System.Convert.ToDateTime(playTimeString);
        }

        if(System.DateTime.UtcNow >= playTime)
        {
            totalDaysPlayed += 1;
            playTimeString = System.DateTime.UtcNow.AddDays(1).ToString();
            playTime = System.Convert.ToDateTime(playTimeString);
        }    

        SaveData();
    }
    /// <summary>
    /// Seconds until playTime, truncated toward zero by the cast; negative once the mark has passed
    /// and CheckForDaysPlayed has not run since.
    /// </summary>
    public int GetNextPlayTime()
    {
        int timeLeft = 0;
        timeLeft = (int)(playTime - System.DateTime.UtcNow).TotalSeconds;
        Debug.Log("Seconds Left: "+timeLeft);
        return timeLeft;
    }
    public void SetAllAccess(int _index)
    {
        allAccess = _index;
        SaveData();
    }
    public int GetAllAccess()
    {
        return allAccess;
    }

    public int[] GetMapSequence()
    {
        return mapSequence;
    }
    /// <summary>
    /// Advances along mapSequence; stepping past the last entry wraps to 0, marks a grand prix
    /// completed and counts it. With 5 entries and progress 4 the step gives 5, which wraps to 0.
    /// The unlock notice shows only before any grand prix has been completed and not on the
    /// wrapping step.
    /// </summary>
    public void IncreaseMapProgress()
    {
        mapProgress += 1;
        if(mapProgress < 0)
        {
            mapProgress = 0;
        }
        if(mapProgress > mapSequence.Length-1)
        {
            mapProgress = 0;
            grandPrixCompleted = true;
            IncreaseGrandPrixCompletedCount();
        }
        if(!grandPrixCompleted && grandPrixCompletedCount <= 0)
        {
            AddNotification(true,"新地图解锁!",mapsAvailable[mapSequence[mapProgress]].name,mapsAvailable[mapSequence[mapProgress]].notiSprite);
        }
        
    }
    public int GetMapProgress()
    {
        return mapProgress;
    }
    public void IncreaseGrandPrixCompletedCount()
    {
        grandPrixCompletedCount += 1;
    }
    public int GetGrandPrixCompletedCount()
    {
        return grandPrixCompletedCount;
    }
    #endregion

    #region GeneralUI
    /// <summary>
    /// Shows progress inside the current rank rather than total exp. With expReq 0, 100, 250 and
    /// exp 130 at level 1 the text reads 30/150 and the bar fills 0.2.
    /// </summary>
    public void RefreshUI()
    {
        coinAmountText.text = coin.ToString(); 

        float currentEXPShow = exp - GetRankExpReq(currentLevel);
        float expToNextLevel = GetRankExpReq(nextLevel) - GetRankExpReq(currentLevel);
        
        expAmountText.text = string.Format("{0}/{1}",currentEXPShow,expToNextLevel);
        // On the last rank nextLevel is clamped to it, so the divisor is 0 and the bar shows full.
        mainMenuExpBar.fillAmount = expToNextLevel > 0 ? currentEXPShow/expToNextLevel : 1f;

        //max exp check
        if(nextLevel >= rankDb.Length-1 && exp >= GetRankExpReq(nextLevel)) //last rank and exp that suppose to be max exp size
        {
            expAmountText.text = string.Format("{0}","MAX");
        }

        rankNameText.text = GetRankName(currentLevel);
    }
    /// <summary>
    /// The label shows when there is a name and the empty icon when there is not; the branch below
    /// overrides the first pair of SetActive calls.
    /// </summary>
    public void UpdateNameUI()
    {
        mainMenuName.text = currentName;
        mainMenuName.gameObject.SetActive(true);
        nameInputFieldEmptyIcon.gameObject.SetActive(false);
        if(mainMenuName.text != string.Empty)
        {
            mainMenuName.gameObject.SetActive(true);
            nameInputFieldEmptyIcon.gameObject.SetActive(false);
        }
        else
        {
            mainMenuName.gameObject.SetActive(false);
            nameInputFieldEmptyIcon.gameObject.SetActive(true);
        }

        // Exact, case-sensitive match with the default set in the field initializer; any other
        // name gets the changed colour.
        if(string.Compare(currentName,"玩家1") == 0)
        {
            mainMenuName.color = playerNameColorDefault;
        }
        else
        {
            mainMenuName.color = playerNameColorChanged;
        }
    }
    #endregion

    #region Coin&EXP
    /// <summary>
    /// The first delegate passed to ShowADVideo grants 500 coins; the second does nothing.
    /// </summary>
    public void VideoCoin()
    {
        SDK.GetInstence().ShowADVideo(
            delegate {
                EarnCoin(500);
                return;
                },
            delegate{
                    return;
                    }
        );
    }
    public void EarnCoin(int _amount)
    {
        StartCoroutine(EarnCoinCorou(_amount));
    }
    /// <summary>
    /// Counts the label up from the current balance, then adds the real amount, refreshes and
    /// saves. The step is fixed from the first frame's deltaTime: at 60 fps 500 coins step by about
    /// 41.7, taking roughly 12 frames. A zero or negative amount skips the count-up, and the loop
    /// stops before the step that would overshoot, so RefreshUI writes the exact figure.
    /// </summary>
    IEnumerator EarnCoinCorou(int _amount)
    {
        AudioManager.instance.PlayCoinEndSFX();
        float toAddCoin = _amount;
        float currentNumberToShow = coin;
        
        //where to stop
        float toAddCoinPerFrame = toAddCoin * Time.deltaTime * 5f;
        if(toAddCoin > 0)
        {
            while(toAddCoin > 0)
            {
                toAddCoin -= toAddCoinPerFrame;
                currentNumberToShow += toAddCoinPerFrame;
                if(toAddCoin < 0)
                {
                    break;
                }
                coinAmountText.text = ((int)currentNumberToShow).ToString(); 
                yield return null;
            }
        }

        coin += _amount;
        RefreshUI();
        SaveData();
    }
    /// <summary>
    /// Deducts, refreshes the label and saves in one step, without the count-up.
    /// </summary>
    public void UseCoin(int _amount)
    {
        coin -= _amount;
        RefreshUI();
        SaveData();
    }
    public int GetCurrentCoin()
    {
        return coin;
    }
    #endregion

    #region EnumerableEXP
    /// <summary>
    /// The amount is cast to int before counting, so 12.7 adds 12.
    /// </summary>
    public void EarnExp(float _amount)
    {
        StartCoroutine(EarnEXPCorou((int)_amount));
    }
    /// <summary>
    /// Same scheme as EarnCoinCorou within the current rank's span; the shown denominator stays
    /// fixed even if the amount crosses into the next rank. CheckCurrentLevel then settles the rank
    /// and either starts the level-up sequence or lifts the input blocker.
    /// </summary>
    IEnumerator EarnEXPCorou(int _amount)
    {
        float toAddExp = _amount;
        float currentNumberToShow = exp - GetRankExpReq(currentLevel);
        float nextExpToShow = GetRankExpReq(nextLevel) - GetRankExpReq(currentLevel);
        //where to stop
        float toAddExpPerFrame = toAddExp * Time.deltaTime * 5f;
        if(toAddExp > 0)
        {
            while(toAddExp > 0)
            {
                toAddExp -= toAddExpPerFrame;
                currentNumberToShow += toAddExpPerFrame;

                if(toAddExp < 0)
                {
                    break;
                }
                expAmountText.text = string.Format("{0:F0}/{1}",currentNumberToShow,nextExpToShow);  

                yield return null;
            }
        }


        exp += _amount;
        CheckCurrentLevel();
        RefreshUI();
        SaveData();
    }
    public float GetCurrentExp()
    {
        return exp;
    }
    /// <summary>
    /// Linear search by index; a level outside rankDb gives 0 rather than an exception.
    /// </summary>
    public float GetRankExpReq(int _level)
    {
        float reqEXP = 0;
        for(int i=0; i<rankDb.Length; i++)
        {
            if(_level == i)
            {
                reqEXP = rankDb[i].expReq;
                break;
            }
        }
        return reqEXP;
    }
    /// <summary>
    /// Same search for the name; a level outside rankDb gives an empty string.
    /// </summary>
    public string GetRankName(int _level)
    {
        string rankNameString = string.Empty;
        for(int i=0; i<rankDb.Length; i++)
        {
            if(_level == i)
            {
                rankNameString = rankDb[i].name;
                break;
            }
        }
        return rankNameString;
    }
    #endregion

    #region Ad Growth
    /// <summary>
    /// The first delegate hides the button and grows the menu cat; the flag set in ProcessAdGrowth
    /// makes SetupMatch reapply the larger stats at match start.
    /// </summary>
    public void OnAdGrowthButton()
    {
        SDK.GetInstence().ShowADVideo(
            delegate {
                adGrowthButton.gameObject.SetActive(false);
                StartCoroutine(ProcessAdGrowth());
                return;
                },
            delegate{
                    return;
                    }
        );
    }
    /// <summary>
    /// Sets growthAdWatched, which SetupMatch checks and CleanUpMatch clears, then resizes the menu
    /// cat and lifts the input blocker.
    /// </summary>
    IEnumerator ProcessAdGrowth()
    {
        mainCharacterBumperCatRef = CatManager.instance.GetMainMenuCat();
        AnalyticsManager.instance.AdWatchedFor(3);
        yield return new WaitForSeconds(0.5f);
        growthAdWatched = true;
        AudioManager.instance.PlayGrowSFX();
        mainCharacterBumperCatRef.UpdateBumperCatSize();
        ToggleGenericBlocker(false);
    }
    public void ToggleGenericBlocker(bool _state)
    {
        genericBlockerPanel.SetActive(_state);
    }
    public bool GetGrowthAdWatched()
    {
        return growthAdWatched;
    }
    public float GetAdGrowthSize()
    {
        return adGrowthSize;
    }
    #endregion

    #region Match Logic
    /// <summary>
    /// Requests a rewarded ad and starts match setup at once; setup does not wait on the ad.
    /// </summary>
    public void OnStartButton()
    {
        SDK.ShowAD(ADType.REWARDED);
        StartCoroutine(SetupMatch());
    }
    /// <summary>
    /// Disabled so a second tap cannot start another CleanUpMatch; ShowResultUI enables it again.
    /// </summary>
    public void OnQuitMatchButton()
    {
        quitMatchButton.interactable = false;
        StartCoroutine(CleanUpMatch());
    }
    public bool GetIsMatchStarted()
    {
        return matchStarted;
    }
    public bool GetIsMatchEnded()
    {
        return matchEnded;
    }
    /// <summary>
    /// Picks any pooled cat at random. An inactive one is handed out as is; an active one is copied
    /// into the cat pocket, left inactive with its agent off and added to the pool, which grows by
    /// one. SpawnEnemyOnPoint activates each pick before the next, so drawing the same entry twice
    /// yields a new copy.
    /// </summary>
    public BumperCat GetRandomPooledBumperCat()
    {
        // The static rnd is created in SetupMatch, or by the target pickers if missing; it must
        // exist before the first call.
        int rndIndex = rnd.Next(CatManager.instance.GetPoolOfBumperCat().Count);
        BumperCat bumperCat = CatManager.instance.GetPoolOfBumperCat()[rndIndex];

        // Finds the drawn entry again by reference and checks whether it is free.
        for(int i=0; i<CatManager.instance.GetPoolOfBumperCat().Count; i++)
        {
            if(bumperCat == CatManager.instance.GetPoolOfBumperCat()[i])
            {
                if(CatManager.instance.GetPoolOfBumperCat()[i].gameObject.activeInHierarchy == false)
                {
                    return CatManager.instance.GetPoolOfBumperCat()[i];
                }
            }
        }

        //return new produced one if the cat is still active/being used
        BumperCat newBumperCat = Instantiate(bumperCat,CatManager.instance.GetBumperCatPocket());        
        newBumperCat.gameObject.SetActive(false);
        newBumperCat.agent.enabled = false;
        CatManager.instance.GetPoolOfBumperCat().Add(newBumperCat);
        return newBumperCat;
    }
    /// <summary>
    /// Same scheme limited to cats of the given rarity; the pool must hold at least one such cat,
    /// as the random index is taken over the filtered list. A copy keeps its rarity and joins later
    /// draws.
    /// </summary>
    public BumperCat GetRandomPooledBumperCatByRarity(int _rarity)//0 is common,1 is special
    {
        List<BumperCat> filteredBumperCat = new List<BumperCat>();

        for(int j=0; j<CatManager.instance.GetPoolOfBumperCat().Count; j++)
        {
            if(CatManager.instance.GetPoolOfBumperCat()[j].rarity == _rarity)
            {
                filteredBumperCat.Add(CatManager.instance.GetPoolOfBumperCat()[j]);
            }
        }

        int rndIndex = rnd.Next(filteredBumperCat.Count);
        BumperCat bumperCat = filteredBumperCat[rndIndex];

        if(bumperCat.gameObject.activeInHierarchy == false)
        {
            return bumperCat;
        }
        else
        {
            //return new produced one if the cat is still active/being used
            BumperCat newBumperCat = Instantiate(bumperCat,CatManager.instance.GetBumperCatPocket());        
            newBumperCat.gameObject.SetActive(false);
            newBumperCat.agent.enabled = false;
            CatManager.instance.GetPoolOfBumperCat().Add(newBumperCat);
            return newBumperCat;
        }
    }
    public Transform GetBulletPocket()
    {
        return bulletPocket;
    }
    /// <summary>
    /// Counts roster members not eliminated, the player included; the end-of-match checks treat 1
    /// or less as a lone survivor.
    /// </summary>
    public int GetRemainingInMatchBumperCatCount()
    {
        int remainingBumperCatCount = 0;
        for(int i=0; i<inMatchBumperCat.Count; i++)
        {
            if(inMatchBumperCat[i].isEliminated == false)
            {
                remainingBumperCatCount += 1;
            }
        }
        return remainingBumperCatCount;
    }
    /// <summary>
    /// Candidates are the player while not eliminated and every other enemy that is neither
    /// eliminated nor marked as landing failed; the caller is excluded by player number. One is
    /// drawn at random, and with no candidates the result is null, which callers store as the
    /// enemy's target.
    /// </summary>
    public BumperCat GetTargetForEnemyBumperCat(BumperCat _currentBumperCat)
    {
        BumperCat returnBumperCat = null;
        List<BumperCat> filteredTargetBumperCat = new List<BumperCat>();
        for(int i=0; i<inMatchBumperCat.Count; i++)
        {
            if(inMatchBumperCat[i].isMainCharacter)
            {
                if(!inMatchBumperCat[i].isEliminated)
                {
                    filteredTargetBumperCat.Add(inMatchBumperCat[i]);
                }
            }
            else if(inMatchBumperCat[i].isEnemy && inMatchBumperCat[i].playerNumber != _currentBumperCat.playerNumber && !inMatchBumperCat[i].GetHasLandingFailed() && !inMatchBumperCat[i].isEliminated)
            {
                if(_currentBumperCat.playerNumber == inMatchBumperCat[i].playerNumber)
                {
                    Debug.LogError(_currentBumperCat.playerNumber);
                }
                filteredTargetBumperCat.Add(inMatchBumperCat[i]);
            }
        }

        if(filteredTargetBumperCat.Count > 0)
        {
            // The generator seeded in SetupMatch is kept, so calls in one frame draw apart.
            rnd = rnd ?? new System.Random();
            int rndIndex = rnd.Next(filteredTargetBumperCat.Count);
            returnBumperCat = filteredTargetBumperCat[rndIndex];
            if(string.Compare(returnBumperCat.playerName,_currentBumperCat.playerName) == 0)
            {
                Debug.LogError(returnBumperCat.playerNumber);
            }
        }
        return returnBumperCat;
    }
    /// <summary>
    /// Credits the first roster member with this number with points and a kill, then recomputes its
    /// size, collision power, mass and speed. Unknown numbers are ignored. Number 0 is the player,
    /// which also updates the kill label, the saved elimination count, cat unlock progress and a
    /// matching daily mission.
    /// </summary>
    public void GivePointToBumperCatWithNumber(int _number, int _point)
    {
        int bumperCatIndex = -1;
        for(int i=0; i<inMatchBumperCat.Count; i++)
        {
            if(_number == inMatchBumperCat[i].playerNumber)
            {
                bumperCatIndex = i;
                break;
            }
        }
        if(bumperCatIndex < 0)
        {
            return;
        }

        inMatchBumperCat[bumperCatIndex].point += _point;
        inMatchBumperCat[bumperCatIndex].kill += 1;

        inMatchBumperCat[bumperCatIndex].UpdateBumperCatSize();
        inMatchBumperCat[bumperCatIndex].UpdateBumperCatCollisionPower();
        inMatchBumperCat[bumperCatIndex].UpdateBumperCatMass();
        inMatchBumperCat[bumperCatIndex].UpdateBumperCatSpeed();

        if(_number == 0)
        {
            killCountText.text = string.Format("{0}",inMatchBumperCat[bumperCatIndex].kill);
            
            IncreaseElimCount();
            CatManager.instance.UpdateDummyCatProgress(BumperCat.UNLOCKTYPE.ELIM);
            if(DailyMissionManager.instance.CheckTodayMissionType(DailyMissionManager.MISSIONTYPE.KILLCOUNT))
            {
                DailyMissionManager.instance.UpdateTodayMission(1);
            }
            AudioManager.instance.PlayGrowSFX();
        }
    }
    /// <summary>
    /// Returns the last roster member with the number, or null; ShowResultUI uses it to name who
    /// knocked the player out.
    /// </summary>
    public BumperCat FindLastHitPlayerWithNumber(int _number)
    {
        BumperCat bumperCat = null;
        for(int i=0; i<inMatchBumperCat.Count; i++)
        {
            if(_number == inMatchBumperCat[i].playerNumber)
            {
                bumperCat = inMatchBumperCat[i];
            }
        }
        return bumperCat;
    }
    /// <summary>
    /// Switching the text off and on makes it pass through disable and enable even when already
    /// shown, so anything that reacts to being enabled runs again for each new line.
    /// </summary>
    public void UpdateKillFeed(string _data)
    {
        killFeedText.gameObject.SetActive(false);
        killFeedText.text = _data;
        killFeedText.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Gives every active enemy a fresh random target. While only the player and one enemy remain
    /// with equal points, each call adds 1 to the player's collision power, so three calls in that
    /// state add 3.
    /// </summary>
    public void RefreshAllActiveInMatchEnemyTarget()
    {
        for(int i=0; i<inMatchBumperCat.Count; i++)
        {
            if(inMatchBumperCat[i].isEnemy)
            {
                if(!inMatchBumperCat[i].isEliminated && inMatchBumperCat[i].agent.enabled == true)
                {
                    inMatchBumperCat[i].target = GetTargetForEnemyBumperCat(inMatchBumperCat[i]);
                }
            }
            else if(inMatchBumperCat[i].isMainCharacter)
            {
                if(!inMatchBumperCat[i].isEliminated && GetRemainingInMatchBumperCatCount() == 2)//1 for main char, 1 for enemy
                {
                    for(int j=0; j<inMatchBumperCat.Count; j++)
                    {
                        if(inMatchBumperCat[j].isEnemy && !inMatchBumperCat[j].isEliminated && inMatchBumperCat[j].agent.enabled == true)
                        {
                            if(inMatchBumperCat[j].point == inMatchBumperCat[i].point)
                            {
                                inMatchBumperCat[i].collisionPower += 1;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// The player's point was removed from this list during setup, so it is not among the idle
    /// targets.
    /// </summary>
    public void GetRandomIdleTargetForEnemyBumperCat(BumperCat _currentBumperCat)
    {
        rnd = rnd ?? new System.Random();
        int rndIndex = rnd.Next(inMatchSpawnPoint.Count);
        Transform rndTarget = inMatchSpawnPoint[rndIndex];
        _currentBumperCat.SetIdleTarget(rndTarget);
    }
    #endregion

    #region Pooling System
    /// <summary>
    /// Prebuilds maxEnemyCount inactive reward icons; the false argument keeps their local layout
    /// under the pocket instead of their world position.
    /// </summary>
    void PoolFlyingReward()
    {
        flyingRewardPool = new List<FlyingRewards>();
        for(int i=0; i<maxEnemyCount; i++)
        {
            GameObject splash = Instantiate(flyingRewardPrefab,flyingRewardPocket,false);    
            splash.SetActive(false);
            flyingRewardPool.Add(splash.GetComponent<FlyingRewards>()); 
        }
    }
    /// <summary>
    /// Returns the first inactive icon; expandPool starts true and nothing in this class changes
    /// it, so a busy pool grows rather than returning null.
    /// </summary>
    public GameObject GetPooledFlyingReward()
    {
        for(int i=0; i<flyingRewardPool.Count; i++)
        {
            if(flyingRewardPool[i].gameObject.activeInHierarchy == false)
            {
                return flyingRewardPool[i].gameObject;
            }
        }
        if(expandPool == true)
        {
            GameObject splash = Instantiate(flyingRewardPrefab,flyingRewardPocket);    
            splash.SetActive(false);
            flyingRewardPool.Add(splash.GetComponent<FlyingRewards>()); 
            return splash;
        }
        return null;
    }
    /// <summary>
    /// Rebuilds the splash pool for the chosen map. Old particles under the pocket are destroyed,
    /// which Unity carries out at the end of the frame, and maxEnemyCount new ones are made from
    /// the map's death particle. A map without one leaves the pool empty and GetPooledSplash
    /// returns null.
    /// </summary>
    void SetAndPoolMapParticle()
    {
        splashGOPool.Clear();
        splashGOPool = new List<GameObject>();

        foreach (Transform child in particlePocket) 
        {
            GameObject.Destroy(child.gameObject);
        }

        splashPrefab = mapsAvailable[chosenMapIndex].deathParticle;
        if(splashPrefab == null){return;}

        for(int i=0; i<maxEnemyCount; i++)
        {
            GameObject splash = Instantiate(splashPrefab,particlePocket);    
            splash.SetActive(false);
            splashGOPool.Add(splash); 
        }
    }
    public GameObject GetPooledSplash()
    {
        if(splashPrefab == null){return null;}

        for(int i=0; i<splashGOPool.Count; i++)
        {
            if(splashGOPool[i].activeInHierarchy == false)
            {
                return splashGOPool[i];
            }
        }
        if(expandPool == true)
        {
            GameObject splash = Instantiate(splashPrefab,particlePocket);    
            splash.SetActive(false);
            splashGOPool.Add(splash); 
            return splash;
        }
        return null;
    }
    /// <summary>
    /// Reuses or creates a splash and turns it on at the position; does nothing when the map has no
    /// death particle.
    /// </summary>
    public void SpawnSplashAtPos(Vector3 _pos)
    {
        GameObject splash = GetPooledSplash();
        if(splash == null){return;}
        splash.transform.position = _pos;
        splash.SetActive(true);
    }
    #endregion

    #region Saving Cat
    /// <summary>
    /// Counts down only while onCountdown is set and clears the flag at zero, which ends the wait
    /// loop in AttemptToSaveCatWithAds.
    /// </summary>
    void ManageSaveCatCountdown()
    {
        if(onCountdown)
        {
            saveCatCountdown -= Time.deltaTime;
            if(saveCatCountdown <= 0)
            {
                onCountdown = false;
            }
        }
    }
    /// <summary>
    /// Takes effect once per match: matchEnded blocks repeat calls until SetupMatch or ResetupMatch
    /// clears it. A win goes straight to results; a loss first offers the save unless it was
    /// already used this match.
    /// </summary>
    public void EndMatch(bool _win)
    {
        if(!matchEnded)
        {
            matchEnded = true;
            if(_win)
            {
                StartCoroutine(ShowResultUI(true));
            }
            else if(rematchAdWatched)
            {
                // The offer to save the cat comes once a match; a second fall loses at once.
                StartCoroutine(ShowResultUI(false));
            }
            else
            {
                StartCoroutine(AttemptToSaveCatWithAds());
            }
        }
    }
    /// <summary>
    /// After a 1 second pause the save panel opens with a full bar, and half a second later the 3
    /// second countdown starts. The bar shows time left over the maximum, 0.5 at 1.5 seconds left.
    /// The wait ends on timeout, on either button, or once at most one cat stands.
    /// </summary>
    IEnumerator AttemptToSaveCatWithAds()
    {
        yield return new WaitForSeconds(1f);
        saveCatCountdown = maxSaveCatCountdown;
        saveCatTimerProgressBar.fillAmount = 1f;
        saveCatWatchAdPanel.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        onCountdown = true;
        while(onCountdown)
        {
            //refresh UI
            saveCatTimerProgressBar.fillAmount = saveCatCountdown/maxSaveCatCountdown;

            if(GetRemainingInMatchBumperCatCount() <= 1)
            {
                onCountdown = false;
                break;
            }
            yield return null;
        }        
        
        // A confirmed save has already set rematchAdWatched, so only timeout, rejection or a lone
        // survivor reach the loss screen here.
        if(!rematchAdWatched && !resultShown)
        {
            StartCoroutine(CloseSaveCatWatchAdPanelCorou());
            StartCoroutine(ShowResultUI(false));
        }
    }        
    /// <summary>
    /// The flag is set before the countdown ends, so the waiting coroutine sees it and skips the
    /// results; the match is then rebuilt with the player back in.
    /// </summary>
    public void ConfirmToSaveCatWithAds()
    {
        rematchAdWatched = true;
        onCountdown = false;
        saveCatCountdown = 0;
        AnalyticsManager.instance.AdWatchedFor(1);

        StartCoroutine(CloseSaveCatWatchAdPanelCorou());
        StartCoroutine( ResetupMatch());
    }
    /// <summary>
    /// Ending the countdown lets AttemptToSaveCatWithAds go on next frame and show the loss.
    /// </summary>
    public void RejectToSaveCatWithAds()
    {
        onCountdown = false;
        saveCatCountdown = 0;
        StartCoroutine(CloseSaveCatWatchAdPanelCorou());
    }
    IEnumerator CloseSaveCatWatchAdPanelCorou()
    {
        saveCatWatchAdPanelAnim.Play(saveCatAnimName[1]);
        yield return new WaitForSeconds(0.5f);

        saveCatWatchAdPanel.SetActive(false);
    }
    /// <summary>
    /// Puts the player back for the second chance. Every roster cat is hidden, the spawn list is
    /// reshuffled, and the player is placed on the first point facing the map middle; enemies still
    /// in play then fill the next points in roster order. The map needs a point for the player and
    /// each surviving enemy.
    /// </summary>
    IEnumerator ResetupMatch()//when adsave cat
    {
        matchEnded = false;
        ToggleAllInMatchBumperCat(false);

        inMatchSpawnPoint.Clear();
        inMatchSpawnPoint = mapsAvailable[chosenMapIndex].availableSpawnPos.ToList();
        inMatchSpawnPoint = ShuffleList(inMatchSpawnPoint);

        mainCharacterBumperCatRef.SetBumpersState(true);
        mainCharacterBumperCatRef.rigidbodyRef.velocity = Vector3.zero;
        mainCharacterBumperCatRef.rigidbodyRef.angularVelocity = Vector3.zero;
        
        yield return new WaitForSeconds(0.5f);

        // The camera is off while the cat is moved and following restarts, then on again 0.1
        // seconds later.
        mainCharacterCam.gameObject.SetActive(false);
        mainCharacterBumperCatRef.gameObject.transform.position = inMatchSpawnPoint[0].position;
        mainCharacterBumperCatRef.gameObject.transform.LookAt(mapMidPoint);
        mainCharacterBumperCatRef.SetEulerAngleY(mainCharacterBumperCatRef.gameObject.transform.localEulerAngles.y);
        mainCharacterBumperCatRef.isEliminated = false;
        mainCharacterBumperCatRef.SetLandingFailed(false);
        mainCharacterBumperCatRef.rigidbodyRef.useGravity = true;
        mainCharacterBumperCatRef.ToggleConstraints(true);
        mainCharacterBumperCatRef.gameObject.SetActive(true);
        inMatchSpawnPoint.RemoveAt(0);

        camFollowScriptRef.enabled = true;
        yield return new WaitForSeconds(0.1f);

        mainCharacterCam.gameObject.SetActive(true);


        int inMatchSpawnPointCounter = 0;
        for(int i=0; i<inMatchBumperCat.Count; i++)
        {
            // Eliminated enemies are skipped and stay hidden.
            if(inMatchBumperCat[i].isEnemy && !inMatchBumperCat[i].isEliminated)
            {
                inMatchBumperCat[i].agent.enabled = true;
                inMatchBumperCat[i].SetLandingFailed(false);
                inMatchBumperCat[i].rigidbodyRef.velocity = Vector3.zero;
                inMatchBumperCat[i].rigidbodyRef.angularVelocity = Vector3.zero;
                inMatchBumperCat[i].rigidbodyRef.useGravity = true;
                inMatchBumperCat[i].gameObject.SetActive(true);
                inMatchBumperCat[i].gameObject.transform.position = inMatchSpawnPoint[inMatchSpawnPointCounter].position;
                
                inMatchBumperCat[i].bumperCatAnim.Play(inMatchBumperCat[i].bumperCatAnimName[1]);
                inMatchBumperCat[i].target = GetTargetForEnemyBumperCat(inMatchBumperCat[i]);
                inMatchSpawnPointCounter +=1;
            }
        }
    }
    #endregion

    #region MatchSetup&Reset
    /// <summary>
    /// Ranks the roster, then reads the reward, sprite and label for that place; resultRank 2 shows
    /// third place. Only a first place on a win advances map progress and redraws the menu
    /// background.
    /// </summary>
    IEnumerator ShowResultUI(bool _win)
    {
        SetLastGameWon(_win);
        particleCam.gameObject.SetActive(true);
        EndMatchArrangeScoreboard();
        resultShown = true;
        // matchRewardRank and resultRankingSprite need one entry per place, maxEnemyCount + 1 in
        // all.
        finalEXPReward = matchRewardRank[resultRank].expAmount;
        finalCoinReward = matchRewardRank[resultRank].coinAmount;


        rankingImage.sprite = resultRankingSprite[resultRank];
        rankingText.text = string.Format("第{0}名",resultRank+1);
        totalKillText.text = mainCharacterBumperCatRef.kill.ToString();
        expGetText.text = string.Format("+{0}",finalEXPReward);
        coinGetText.text = string.Format("+{0}",finalCoinReward);

        winHeader.SetActive(false);
        victoryBG.SetActive(false);
        victoryFX.SetActive(false);
        loseHeader.gameObject.SetActive(false);
        resultPanel.SetActive(true);
        if(_win)
        {
            SDK.ShowAD(ADType.SIDEBAR);
            winHeader.SetActive(true);
            victoryBG.SetActive(true);
            victoryFX.SetActive(true);
            AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.noBGM,1f);
            AudioManager.instance.PlayWinStinger();
            IncreaseTotalGamesWon();
            if(resultRank == 0)
            {
                yield return new WaitForSeconds(1f);
                IncreaseMapProgress();
                UpdateMainMenuBG();
            }
            CatManager.instance.UpdateDummyCatProgress(BumperCat.UNLOCKTYPE.WIN);
            if(DailyMissionManager.instance.CheckTodayMissionType(DailyMissionManager.MISSIONTYPE.MATCHWIN))
            {
                DailyMissionManager.instance.UpdateTodayMission(1);
            }
            else if(DailyMissionManager.instance.CheckTodayMissionType(DailyMissionManager.MISSIONTYPE.WINROW))
            {
                DailyMissionManager.instance.UpdateTodayMission(1);
            }

            yield return new WaitForSeconds(2f);
        }
        else
        {
            // The loss header is set only when killCountObj is assigned; it names the cat the
            // player last recorded being hit by, or shows a plain defeat line.
            SDK.ShowAD(ADType.INTERSTITIAL);
            BumperCat lastHitBy = FindLastHitPlayerWithNumber(mainCharacterBumperCatRef.GetLastHitByPlayerId());
            if(killCountObj != null)
            {
                if(lastHitBy != null)
                {
                    loseHeader.text = "<color=red>你被</color>\n<color=blue>" + lastHitBy.playerName +"</color>击败了";
                }
                else
                {
                    loseHeader.text = "<color=red>失败</color>";
                }

                AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.noBGM,1f);
                yield return new WaitForSeconds(1f);
                loseHeader.gameObject.SetActive(true);
                AudioManager.instance.PlayLoseStinger();
            }
            // A loss resets an unfinished win-streak mission.
            if(DailyMissionManager.instance.CheckTodayMissionType(DailyMissionManager.MISSIONTYPE.WINROW))
            {
                if(!DailyMissionManager.instance.GetIsTodayMissionCompleted())
                {
                    DailyMissionManager.instance.ResetTodayMissionProgress();
                }
            }
        }


        // Counters changed here are written by a later SaveData, such as the one in GiveOutReward.
        IncreaseMatchPlayed();
        CatManager.instance.UpdateDummyCatProgress(BumperCat.UNLOCKTYPE.PLAY);
        // Kills-per-match progress rises toward this match's kills, capped at the mission maximum:
        // at 2 of 5, 4 kills add 2 and 6 kills add 3.
        if(DailyMissionManager.instance.CheckTodayMissionType(DailyMissionManager.MISSIONTYPE.KILLPERMATCH))
        {
            if(!DailyMissionManager.instance.GetIsTodayMissionCompleted())
            {
                int currentProgress = DailyMissionManager.instance.GetTodayMission().currentProgress;
                int maxProgress = DailyMissionManager.instance.GetTodayMission().maxProgress;

                if(mainCharacterBumperCatRef.kill >= maxProgress)
                {
                    DailyMissionManager.instance.UpdateTodayMission(maxProgress - currentProgress);
                }
                else if(mainCharacterBumperCatRef.kill > currentProgress)
                {
                    DailyMissionManager.instance.UpdateTodayMission(mainCharacterBumperCatRef.kill-currentProgress);
                    if((mainCharacterBumperCatRef.kill-currentProgress) >= maxProgress)
                    {
                        DailyMissionManager.instance.UpdateTodayMission(-currentProgress);
                        DailyMissionManager.instance.UpdateTodayMission(maxProgress);
                    }
                }
            }
        }
        else if(DailyMissionManager.instance.CheckTodayMissionType(DailyMissionManager.MISSIONTYPE.CATUSED))
        {
            // UpdateCatUsed's result decides whether this cat counts toward the mission.
            if(DailyMissionManager.instance.UpdateCatUsed(mainCharacterBumperCatRef.id))
            {
                DailyMissionManager.instance.UpdateTodayMission(1);
            }
        }
        resultPanelBlackBG.SetActive(true);
        yield return new WaitForSeconds(0.25f);
        // Queued notifications start alongside the panel reveal rather than before it.
        StartCoroutine(ShowStandbyNotification());



        // Rows appear 0.25 seconds apart; the pop sound plays on a win only.
        rankingBG.SetActive(true);
        if(_win)
        {
            AudioManager.instance.PlayUIPopSFX();
        }
        yield return new WaitForSeconds(0.25f);

        totalKilledBG.SetActive(true);
        if(_win)
        {
            AudioManager.instance.PlayUIPopSFX();
        }
        yield return new WaitForSeconds(0.25f);

        expGetBG.gameObject.SetActive(true);
        coinGetBG.SetActive(true);
        if(_win)
        {
            AudioManager.instance.PlayUIPopSFX();
        }
        
        // The double-reward offer stays hidden once used this match.
        if(doubleRewardAdWatched)
        {
            doubleRewardContainer.SetActive(false);
        }
        else
        {
            doubleRewardContainer.SetActive(true);
            if(_win)
            {
                AudioManager.instance.PlayUIPopSFX();
            }
        }

        // Quitting is enabled only after the rewards are on screen.
        quitMatchButton.interactable = true;
        quitMatchButton.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.25f);

        resultEndContainer.SetActive(true);
        if(_win)
        {
            AudioManager.instance.PlayUIPopSFX();
        }

        if(DailyMissionManager.instance.CheckTodayMissionType(DailyMissionManager.MISSIONTYPE.MATCHCOUNT))
        {
            DailyMissionManager.instance.UpdateTodayMission(1);
        }
    }
    /// <summary>
    /// Shows only the chosen map model and refills the spawn list with a shuffled copy of its
    /// points; the copy keeps ShuffleList from emptying the map's own list.
    /// </summary>
    void ActiveChosenMap(int _index)
    {
        for(int i=0; i<mapsAvailable.Count; i++)
        {
            if(i == _index)
            {
                mapsAvailable[i].mapModel.SetActive(true);
                inMatchSpawnPoint.Clear();
                inMatchSpawnPoint = mapsAvailable[i].availableSpawnPos.ToList();
                inMatchSpawnPoint = ShuffleList(inMatchSpawnPoint);   
            }
            else
            {
                mapsAvailable[i].mapModel.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Fills the roster with maxEnemyCount enemies numbered from 1. The rank's specialAmount sets
    /// rarity: with 2 and 7 enemies, two picks are rarity 1 and five rarity 0; with 0, rarity is
    /// ignored. Each enemy takes a random unused point, faces the map middle and uses that point as
    /// its idle target.
    /// </summary>
    void SpawnEnemyOnPoint()
    {
        inMatchName.Clear();
        inMatchName = enemyNames.ToList();
        inMatchName = ShuffleList(inMatchName);

        // A copy, so drawing points here does not shrink inMatchSpawnPoint, which later supplies
        // idle targets.
        List<Transform> shuffledSpawnPoints = inMatchSpawnPoint.ToList();
        int playerCount = 0;

        int eliteAmount = rankDb[currentLevel].specialAmount;
        bool elitesInMatch = false;
        if(eliteAmount > 0)
        {
            elitesInMatch = true;
        }

        for(int i=0; i<maxEnemyCount; i++)
        {
            BumperCat catSelected;
            if(elitesInMatch)
            {
                if(eliteAmount > 0)
                {
                    catSelected = GetRandomPooledBumperCatByRarity(1);
                    eliteAmount -= 1;
                }
                else
                {
                    catSelected = GetRandomPooledBumperCatByRarity(0);
                }
            }
            else
            {
                catSelected = GetRandomPooledBumperCat();
            }
            
            int rndValue = rnd.Next(shuffledSpawnPoints.Count);
            Transform spawnPosition = shuffledSpawnPoints[rndValue]; 
            shuffledSpawnPoints.RemoveAt(rndValue);

            catSelected.transform.position = spawnPosition.position;
            catSelected.gameObject.transform.LookAt(mapMidPoint);
            catSelected.SetIdleTarget(spawnPosition);

            catSelected.isMainCharacter = false;
            catSelected.isEnemy = true;
            catSelected.FactoryReset();

            playerCount += 1;
            // Names, colours and flags are indexed by player number, so each list needs
            // maxEnemyCount + 1 entries; colour 0 goes to the player.
            catSelected.playerNumber = playerCount;
            catSelected.floatingImage.sprite = inMatchFlagSprite[catSelected.playerNumber];
            catSelected.playerName = inMatchName[catSelected.playerNumber];

            catSelected.currentColor = inMatchColor[catSelected.playerNumber];
            catSelected.floatingText.text = catSelected.playerName;
            catSelected.floatingText.color = catSelected.currentColor;
            catSelected.floatingUI.SetActive(true);
            catSelected.SetBumpersState(true);
            catSelected.gameObject.SetActive(true);
            catSelected.SetLandingFailed(false);
            
            catSelected.UpdateLayoutGroup();
            inMatchBumperCat.Add(catSelected);
        }
    }
    /// <summary>
    /// Hides or shows every roster cat, the player included. Off turns agents and gravity off and
    /// marks landing failed; on reverses that, gives each enemy a target and plays each cat's
    /// second animation state.
    /// </summary>
    void ToggleAllInMatchBumperCat(bool _state)
    {
        for(int i=0; i<inMatchBumperCat.Count; i++)
        {
            if(inMatchBumperCat[i].isEnemy)
            {
                inMatchBumperCat[i].agent.enabled = _state;
            }
            inMatchBumperCat[i].SetLandingFailed(!_state);
            inMatchBumperCat[i].rigidbodyRef.useGravity = _state;
            inMatchBumperCat[i].gameObject.SetActive(_state);

            if(_state == true)
            {
                if(inMatchBumperCat[i].isEnemy)
                {
                    inMatchBumperCat[i].target = GetTargetForEnemyBumperCat(inMatchBumperCat[i]);
                }

                inMatchBumperCat[i].bumperCatAnim.Play(inMatchBumperCat[i].bumperCatAnimName[1]);
            }
        }
    }
    /// <summary>
    /// Runs until CleanUpMatch clears matchStarted.
    /// </summary>
    IEnumerator MatchInProgressCountdown()
    {
        while(matchStarted)
        {
            // Checked once a second, so the win can show up to a second after the last enemy
            // falls; EndMatch ignores repeat calls. A fallen player, though saved and not yet
            // back, has not won.
            if(GetRemainingInMatchBumperCatCount() <= 1 && !mainCharacterBumperCatRef.isEliminated)
            {
                EndMatch(true);
            }
            yield return new WaitForSeconds(1f);
        }
    }
    /// <summary>
    /// Survivors get the largest death order, maxEnemyCount, so they sort first.
    /// </summary>
    void AssignDeathNumberToAliveCat()
    {
        for(int i=0;i<inMatchBumperCat.Count; i++)
        {
            if(!inMatchBumperCat[i].isEliminated)
            {
                inMatchBumperCat[i].deathOrder = maxEnemyCount;
            }
        }
    }
    /// <summary>
    /// Sorts by death order, highest first; OrderByDescending keeps ties in roster order, so with
    /// the player at index 0 a surviving player ranks first even beside surviving enemies.
    /// resultRank is the player's index in the sorted list.
    /// </summary>
    void EndMatchArrangeScoreboard()
    {
        AssignDeathNumberToAliveCat();
        arrangedResultBumperCat.Clear();
        arrangedResultBumperCat = inMatchBumperCat.OrderByDescending(bumperCat => bumperCat.deathOrder).ToList();

        for(int i=0;i<arrangedResultBumperCat.Count; i++)
        {
            if(arrangedResultBumperCat[i] == mainCharacterBumperCatRef)
            {
                if(arrangedResultBumperCat[i].isMainCharacter)
                {
                    resultRank = i;
                }
            }
        }
    }
    
    /// <summary>
    /// Launches _amount icons from the reward's background toward its display, type 0 coins and 1
    /// exp, each in a random direction within the unit square with a 0.75 second flight;
    /// _ReachedTarget goes to every icon. _AllReachedTarget runs on its own 0.75 second timer
    /// rather than waiting for the icons.
    /// </summary>
    public void SpawnRewardUi(int _rewardType, int _amount, System.Action _ReachedTarget, System.Action _AllReachedTarget = null)
    {
        if(_rewardType == 0)
        {
            AudioManager.instance.PlayCoinSpawnSFX();
        }

        for(int i=0; i<_amount; i++)
        {
            FlyingRewards UI = GetPooledFlyingReward().GetComponent<FlyingRewards>();
            float randomX = UnityEngine.Random.Range(-1f,1f);
            float randomY = UnityEngine.Random.Range(-1f,1f);
            Vector2 initPos = new Vector2();

            switch(_rewardType)
            {
                case 0://coin
                    initPos = SwitchToRectTransform(coinBGRT,coinDestination);
                    UI.Initialize(initPos,new Vector2(randomX,randomY), 0.75f, rewardTypeSprite[0], _ReachedTarget, 0);
                break;
                case 1://exp
                    initPos = SwitchToRectTransform(expBGRT,expDestination);
                    UI.Initialize(initPos,new Vector2(randomX,randomY), 0.75f, rewardTypeSprite[1], _ReachedTarget, 1);
                break;
            }
        }
        if(_AllReachedTarget != null)
        {
            StartCoroutine(DelayedAction(0.75f,_AllReachedTarget));
        }
    }
    IEnumerator DelayedAction(float _delay, System.Action _Action)
    {
        yield return new WaitForSeconds(_delay);
        _Action();
    }
    /// <summary>
    /// Maps a point of one RectTransform into the anchored space of another by way of screen
    /// coordinates, then corrects for the target's anchored position and pivot. Null cameras treat
    /// both as screen-space overlay.
    /// </summary>
    public Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
    {
        Vector2 localPoint = from.rect.size * from.pivot + from.rect.min;
        Vector2 worldPoint = RectTransformUtility.WorldToScreenPoint(null, from.position) + localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(to, worldPoint, null, out localPoint);
        Vector2 toPivotCompensation = to.rect.size * to.pivot + to.rect.min;
        return to.anchoredPosition + localPoint - toPivotCompensation;
    }
    /// <summary>
    /// The count-ups receive the amounts as arguments, so zeroing the match rewards right after
    /// does not change them. The SaveData here runs before they add anything; each saves again when
    /// it finishes.
    /// </summary>
    void GiveOutReward()
    {
        EarnCoin(finalCoinReward);
        EarnExp(finalEXPReward);

        finalEXPReward = 0f;
        finalCoinReward = 0;

        CheckForDaysPlayed();
        RefreshUI();
        SaveData();
    }
    /// <summary>
    /// Finds the highest rank whose expReq the exp reaches, stopping at the first it fails: with 0,
    /// 100, 250, 500 and exp 260 the result is 2, and exp above every requirement gives the last
    /// rank. A rise starts the level-up screen; otherwise the blocker is lifted and, once loaded,
    /// the rating prompt may show. nextLevel is currentLevel + 1 capped at the last index.
    /// </summary>
    void CheckCurrentLevel()
    {
        int lastCurrentLevel = currentLevel;

        for(int i=0; i<rankDb.Length; i++)
        {
            if(exp >= rankDb[i].expReq)
            {
                currentLevel = i;
            }
            else
            {
                
                if(i==0)//last level req, currentLevel=1stLevel
                {
                    currentLevel = i;
                    break;
                }
                currentLevel = i-1;
                break;
            }
        }

        if(currentLevel > lastCurrentLevel)
        {
            StartCoroutine(LevelUpSequence());
        }
        else
        {
            ToggleGenericBlocker(false);
            if(gameLoaded && CanShowRateApp(false))
            {
                ToggleRateUsUi(true);
            }
        }

        mainMenuRankIcon.sprite = rankDb[currentLevel].rankSprite;
        nextLevel = currentLevel + 1;
        if(nextLevel >= rankDb.Length-1)
        {   
            nextLevel = rankDb.Length-1;
        }
    }
    /// <summary>
    /// Fills in the new rank and after half a second lifts the blocker and opens the panel; on a
    /// rank-up this releases the blocker set in CleanUpMatch.
    /// </summary>
    IEnumerator LevelUpSequence()
    {
        levelUpSequenceCurrentLevelImage.sprite = rankDb[currentLevel].rankSprite;
        levelUpSequenceCurrentLevelName.text = rankDb[currentLevel].name;
        yield return new WaitForSeconds(0.5f);

        ToggleGenericBlocker(false);
        ShowLevelUpSequenceUI();
        
    }
    /// <summary>
    /// Marks the screen as LEVEL so the back action in ToggleQuitGameUI closes it.
    /// </summary>
    public void ShowLevelUpSequenceUI()
    {
        AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.noBGM,1f);
        AudioManager.instance.PlayRankUpSFX();
        levelUpSequenceUIPanel.SetActive(true);
        SetCurrentScene("LEVEL");
        CatManager.instance.UpdateDummyCatProgress(BumperCat.UNLOCKTYPE.RANK);
    }
    /// <summary>
    /// Restores the menu music and screen, then offers the rating prompt if this match count is a
    /// prompt point and the player has not rated.
    /// </summary>
    public void CloseLevelUpSequenceUI()
    {
        AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.gameBGM,0.5f);
        levelUpSequenceUIPanel.SetActive(false);
        SetCurrentScene("MAINMENU");
        if(rated == 0)
        {
            ToggleRateUsUi(CanShowRateApp(false));
        }
    }
    #endregion

    #region NotificationUI
    /// <summary>
    /// Fills a free notification with the header and the info in green rich text, then shows it now
    /// with a sound or queues it for the result screen. A null sprite keeps the image the pooled
    /// object last had. The profile is saved either way.
    /// </summary>
    public void AddNotification(bool _showInstantly, string _header, string _info, Sprite _sprite = null)
    {
        GameObject newNoti = GetPooledNotificationObject();
        if(newNoti != null)
        {
            NotificationObject notiScript = newNoti.GetComponent<NotificationObject>();
            notiScript.notiText.text = _header +"\n<color=green>" + _info + "</color>";
            if(_sprite != null)
            {
                notiScript.notiImage.sprite = _sprite;
            }
            if(_showInstantly)
            {
                newNoti.SetActive(true);
                AudioManager.instance.PlayNotiSFX();
            }
            else
            {   
                standByNotification.Add(notiScript);
            }
        }
        SaveData();
    }
    
    void NotificationObjectPooling()//all notification push will have same prefab, generating script resusage
    {
        notificationObjPool = new List<NotificationObject>();
        for(int i=0; i<1; i++)
        {
            GameObject notiGO = Instantiate(notificationPrefab,notificationPocket);    
            notiGO.SetActive(false);
            notificationObjPool.Add(notiGO.GetComponent<NotificationObject>()); 
        }
    }
    GameObject GetPooledNotificationObject()
    {
        for(int i=0; i<notificationObjPool.Count; i++)
        {
            // A notice queued for after the result is inactive too, but not free.
            if(notificationObjPool[i].gameObject.activeInHierarchy == false && !standByNotification.Contains(notificationObjPool[i]))
            {
                return notificationObjPool[i].gameObject;
            }
        }
        // With no free object the pool grows by one inactive notification.
        if(expandPool == true)
        {
            GameObject notiGO = Instantiate(notificationPrefab,notificationPocket);    
            notiGO.SetActive(false);
            notificationObjPool.Add(notiGO.GetComponent<NotificationObject>()); 
            return notiGO;
        }
        return null;
    }
    /// <summary>
    /// Shows queued notifications 2.5 seconds apart; removing index 0 and stepping i back keeps
    /// reading the head, so entries queued meanwhile are shown too.
    /// </summary>
    public IEnumerator ShowStandbyNotification()
    {
        for(int i=0; i<standByNotification.Count; i++)
        {
            standByNotification[i].gameObject.SetActive(true);
            AudioManager.instance.PlayNotiSFX();
            yield return new WaitForSeconds(2.5f);
            standByNotification.RemoveAt(i);
            i--;
        }

    }
    #endregion

    #region About The Rate
    /// <summary>
    /// Opening sets the RATE screen for the back action; closing plays the second animation, hides
    /// the panel after 0.25 seconds and returns to MAINMENU.
    /// </summary>
    public void ToggleRateUsUi(bool _state)
    {
        if(_state == true)
        {
            rateUsPanel.SetActive(true);
            rateAnim.Play(rateAnimName[0]);
            SetCurrentScene("RATE");
            return;
        }
        StartCoroutine(CloseRateUsCorou());
    }
    IEnumerator CloseRateUsCorou()
    {
        rateAnim.Play(rateAnimName[1]);
        yield return new WaitForSeconds(0.25f);
        rateUsPanel.SetActive(false);
        SetCurrentScene("MAINMENU");
    }
    /// <summary>
    /// Marks the player as rated and saves, which stops every later prompt through CanShowRateApp,
    /// then closes the panel.
    /// </summary>
    public void ConfirmRate()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.bumpercats");
        rated = 1;
        SaveData();
        ToggleRateUsUi(false);
    }
    /// <summary>
    /// False once rated and true when forced. Otherwise true only when the match count equals a
    /// listed value. Reaching the last listed count also sets rated in memory, so with 3, 8, 15 the
    /// prompt can show at 15 but not after; a later SaveData keeps that.
    /// </summary>
    public bool CanShowRateApp(bool _override = false)
    {
        bool showRate = false;
        if(rated > 0)
        {
            return false;
        }
        if(_override == true)
        {
            return _override;
        }

        //for safety in this exact match played where it's > then last element in match played to show rate app
        if(GetMatchPlayed() >= matchPlayedToShowRateApp[matchPlayedToShowRateApp.Length-1])
        {
            rated = 1;
        }
        for(int i=0; i<matchPlayedToShowRateApp.Length; i++)
        {
            if(GetMatchPlayed() == matchPlayedToShowRateApp[i])
            {
                showRate = true;
                break;
            }
        }
        return showRate;
    }
    #endregion

    #region Newbie
    /// <summary>
    /// Closing plays the exit animation and then sets newbieKnows, which lets SetupMatch continue
    /// past the first-match guide.
    /// </summary>
    public void ToggleNewbiePanel(bool _state)
    {
        if(_state == true)
        {
            newbiePanel.SetActive(true);
            return;
        }
        StartCoroutine(CloseNewbiePanelCorou());
    }
    IEnumerator CloseNewbiePanelCorou()
    {
        newbieAnim.Play(newbieAnimName[1]);
        yield return new WaitForSeconds(0.5f);
        newbieKnows = true;
        newbiePanel.SetActive(false);
    }
    #endregion

    #region Quit Game
    public void ToggleNoAdsWarning(bool _state)
    {
        noAdsWarningPanel.SetActive(_state);
    }
    public void SetCurrentScene(string _sceneName)//utilize quit button behaviour
    {
        currentScene = _sceneName;
    }
    /// <summary>
    /// With true, the back action closes the panel the current screen names, while MAINMENU, DAILY
    /// and MATCH do nothing; with false it only starts a short wait.
    /// </summary>
    public void ToggleQuitGameUI(bool _state)
    {
        if(_state == false)
        {
            StartCoroutine(CloseQuitGameUICorou());
            return;
        }
        switch(currentScene)
        {
            case "MAINMENU":
            break;
            case "DAILY":
            break;
            case "SETTINGS":
                AudioManager.instance.ToggleAudioUI(false);
            break;
            case "MATCH":
            break;
            case "SKINSHOP":
                ShopManager.instance.OnCloseShopMenuButton();
            break;
            case "COINSHOP":
                ShopManager.instance.CloseSelectedShopMenu(1);
            break;
            case "RATE":
                ToggleRateUsUi(false);
            break;
            case "LEVEL":
                CloseLevelUpSequenceUI();
            break;
        }
    }
    public void ConfirmQuitGame()
    {
        Manager.Instance.Initialize(true, 0, false);
        Manager.Instance.SetBadge(0);
        Manager.Instance.HideAllNotifications();
        ToggleQuitGameUI(false);

    }
    IEnumerator CloseQuitGameUICorou()
    {
        yield return new WaitForSeconds(0.5f);
    }
    #endregion
    
    #region GrandPrix Reward
    public void SetLastGameWon(bool _state)
    {
        lastGameWon = _state;
    }
    public bool GetLastGameWon()
    {
        return lastGameWon;
    }
    /// <summary>
    /// Clears the completion flag, flies three coin icons and adds grandPrixReward coins after 0.75
    /// seconds.
    /// </summary>
    public void GiveOutGrandPrixReward()
    {
        grandPrixCompleted = false;
    
        SpawnRewardUi(0,3,
            delegate{return;},
            delegate{EarnCoin(grandPrixReward);} 
        );
    }
    #endregion

    #region Main Menu and Match Background
    /// <summary>
    /// Turns on only the platform of the map at the current progress and copies its sky,
    /// background, cloud and wave looks onto the menu scene.
    /// </summary>
    public void UpdateMainMenuBG()//maps in dressing room is the storing unit / maps sequence tho
    {
        for(int i=0; i<mapsAvailable.Count; i++)
        {
            mapsAvailable[i].platform.SetActive(false);
        }
        MapObject mapSelected = mapsAvailable[mapSequence[mapProgress]];
        mapSelected.platform.SetActive(true);
        skyRenderer.sprite = mapSelected.skySprite;
        bgRenderer.sprite = mapSelected.bgSprite;
        cloudMR.material = mapSelected.cloudMat;
        waveMR.material = mapSelected.waveMat;
    }
    #endregion

    #region Shuffle
    /// <summary>
    /// Moves items at random from the input into a new list until the input is empty, so the
    /// argument ends up empty; callers shuffle a fresh ToList copy.
    /// </summary>
    List<E> ShuffleList<E>(List<E> inputList)
    {
        List<E> randomList = new List<E>();

        System.Random r = new System.Random();
        int randomIndex = 0;
        while (inputList.Count > 0)
        {
            randomIndex = r.Next(0, inputList.Count); //Choose a random object in the list
            randomList.Add(inputList[randomIndex]); //add it to the new, random list
            inputList.RemoveAt(randomIndex); //remove to avoid duplicates
        }
        return randomList; //return the new random list
    }
    #endregion

    private void SetCurrentAspectRatio()
    {
        if(mainCharacterCam != null)
        {
            currentAspectRatio = mainCharacterCam.aspect;
        }
    }
    private float GetCurrentAspectRatio()
    {
        return currentAspectRatio;
    }
    /// <summary>
    /// Gives every camera a new screen-sized RenderTexture with a 24-bit depth buffer, shown
    /// through the matching RawImage, releasing any texture it had; rawImages must be at least as
    /// long as cameras. At a ratio of 0.625 or more, such as 0.75 for 3:4, canvases scale by
    /// height, while a 9:16 portrait screen at 0.5625 keeps its setting.
    /// </summary>
    void AspectRatioHandling()
    {
        Array.Resize(ref rTs,cameras.Length);
        for(int i=0; i<cameras.Length; i++)
        {
            if(cameras[i].targetTexture != null)
            {
                cameras[i].targetTexture.Release();
            }

            rTs[i] = new RenderTexture(Screen.width,Screen.height,24);
            rawImages[i].texture = rTs[i];
            cameras[i].targetTexture = rTs[i];
        }

        if(currentAspectRatio >= 0.625f)
        {
            //zoom out the canvas scaler some
            for(int i=0; i<canvases.Length; i++)
            {
                canvases[i].matchWidthOrHeight = 1f;
            }
        }
    }

    public Camera GetGameCamera() => mainCharacterCam;

    public int GetAvailableMapCount()
    {
        return mapsAvailable.Count;
    }

    /// <summary>
    /// While typing, the shown name is hidden and the empty icon follows whether the field is
    /// empty; UpdateNameUI restores the label.
    /// </summary>
    public void OnNameInputFieldChange()
    {
        mainMenuName.gameObject.SetActive(false);
        if(nameInputField.text == string.Empty)
        {
            nameInputFieldEmptyIcon.gameObject.SetActive(true);
        }
        else
        {
            nameInputFieldEmptyIcon.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Strips the separator like SetName and saves, but leaves the menu label as it is.
    /// </summary>
    public void OnConfirmNameChange(string _name)
    {
        currentName = _name.Replace("|", string.Empty);
        SaveData();
    }
    /// <summary>
    /// Null, the default, restores coinButtonSprite.
    /// </summary>
    public void ChangeCoinButtonSprite(Sprite _sprite = null)
    {
        getCoinButtonImage.sprite = _sprite;
        if(_sprite == null)
        {
            getCoinButtonImage.sprite = coinButtonSprite;
        }
    }
    public void ToggleCoinButtonAnim(bool _state)
    {
        coinButtonAnimState = _state;
    }
    #region Match Status
    /// <summary>
    /// Builds a match behind the transition panel: resets flags and result UI, chooses and
    /// activates the map, pools its particles, rebuilds the NavMesh, shuffles colours, builds
    /// flags, places the player on the first shuffled point and spawns enemies. Cats stay frozen
    /// until ToggleAllInMatchBumperCat(true), after the intro, the tutorial and, on the first
    /// match, the guide.
    /// </summary>
    IEnumerator SetupMatch()
    {
        AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.noBGM,1f);
        SetCurrentScene("MATCH");
        matchStarted = false;
        matchEnded = false;
        rematchAdWatched = false;
        resultShown = false;
        doubleRewardAdWatched = false;
        getCoinButton.gameObject.SetActive(false);

        transitionPanel.SetActive(true);
        mainCharacterCam.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        mainMenuCanvas.enabled = false;
        matchCanvas.enabled = true;

        //reset all panel to deactivate
        onCountdown = false;
        saveCatCountdown = 0;
        saveCatWatchAdPanel.SetActive(false);
        resultPanel.SetActive(false);
        resultPanelBlackBG.SetActive(false);
        rankingBG.SetActive(false);
        totalKilledBG.SetActive(false);
        expGetBG.gameObject.SetActive(false);
        coinGetBG.SetActive(false);
        doubleRewardContainer.SetActive(false);
        resultEndContainer.SetActive(false);
        resultNoAdsIAPButton.gameObject.SetActive(false);
        quitMatchButton.gameObject.SetActive(false);

        killCountText.text = "0";
        killCountObj.SetActive(true);
        killFeedText.gameObject.SetActive(false);

        //From CheatScr to ForceToDevelopedMap
        if(Cheat.instance != null && Cheat.instance.GetMapIndex() >= 0)
        {
            // A map index from Cheat picks the map directly and leaves mapProgress alone; a
            // progress value below instead rewrites mapProgress and is reset so it applies once.
            chosenMapIndex = Cheat.instance.GetMapIndex();
        }
        else if(Cheat.instance != null && Cheat.instance.GetMapProgress() > 0)
        {
            mapProgress = Cheat.instance.GetMapProgress();
            chosenMapIndex = mapSequence[mapProgress];
            Cheat.instance.ResetMapProgress();
        }
        else
        {
            chosenMapIndex = mapSequence[mapProgress];
        }

        SetAndPoolMapParticle();
        ActiveChosenMap(chosenMapIndex);

        yield return new WaitForSeconds(0.25f);    
        // Baked after the map is active and a short wait, so the NavMesh covers the chosen map.
        matchSurface.BuildNavMesh();

        inMatchColor.Clear();
        inMatchColor = catColor.ToList();
        inMatchColor = ShuffleList(inMatchColor);
        
        inMatchFlagSprite.Clear();
        inMatchFlagSprite = new List<Sprite>();
        americaCount = 0;
        // One flag per player number, maxEnemyCount + 1 in all: the first four are enemyFlag[0],
        // the rest random. With 7 enemies, numbers 0 to 3 get flag 0 and 4 to 7 random ones.
        for(int i=0; i<maxEnemyCount+1; i++)
        {
            if(americaCount < 4)
            {
                inMatchFlagSprite.Add(enemyFlag[0]);
                americaCount+=1;
                
            }
            else
            {
                inMatchFlagSprite.Add(enemyFlag[UnityEngine.Random.Range(0,enemyFlag.Count)]);
            }
        }

        yield return new WaitForSeconds(0.5f);
        CatManager.instance.ResetAllPooledEnemyStats();
        mainCharacterBumperCatRef = CatManager.instance.GetMainMenuCat();

        camFollowScriptRef.SetTarget(mainCharacterBumperCatRef);
        camFollowScriptRef.LerpMainCatCameraPos();
        controlRef.SetBumperCat(mainCharacterBumperCatRef);
        controlRef.gameObject.SetActive(true);

        // The reset clears growth, and growth from the ad is reapplied just below.
        mainCharacterBumperCatRef.FactoryReset();
        if(growthAdWatched)
        {
            mainCharacterBumperCatRef.UpdateBumperCatSize();
            mainCharacterBumperCatRef.UpdateBumperCatCollisionPower();
            mainCharacterBumperCatRef.UpdateBumperCatMass();
            mainCharacterBumperCatRef.UpdateBumperCatSpeed();
        }
        // Number 0 marks the player for scoring and the kill label in
        // GivePointToBumperCatWithNumber.
        mainCharacterBumperCatRef.playerNumber = 0;
        
        mainCharacterBumperCatRef.currentColor = mainCharacterBumperCatRef.mainCharacterRing.color = mainCharacterBumperCatRef.floatingText.color = inMatchColor[0];
        mainCharacterBumperCatRef.mainCharacterRing.gameObject.SetActive(true);

        mainCharacterBumperCatRef.gameObject.transform.position = inMatchSpawnPoint[0].position;
        mainCharacterBumperCatRef.gameObject.transform.LookAt(mapMidPoint);
        mainCharacterBumperCatRef.SetEulerAngleY(mainCharacterBumperCatRef.gameObject.transform.localEulerAngles.y);
        mainCharacterBumperCatRef.SetBumpersState(true);
        mainCharacterBumperCatRef.gameObject.SetActive(true);
        inMatchSpawnPoint.RemoveAt(0);

        camFollowScriptRef.enabled = true;

        // A new generator before enemies are picked; GetRandomPooledBumperCat uses it without a
        // null check.
        rnd = new System.Random();
        inMatchBumperCat.Clear();
        inMatchBumperCat.Add(mainCharacterBumperCatRef);
        CatManager.instance.TogglePooledBumperCat(false);
        SpawnEnemyOnPoint();

        yield return new WaitForSeconds(0.75f);
        camFollowScriptRef.IntroLerpStandby();
        transitionAnim.Play(transitionAnimName[1]);//both game and match anim shares the same order
        yield return new WaitForSeconds(0.25f);

        //Newbie Panel
        if(matchPlayed == 0)
        {
            ToggleNewbiePanel(true);
            // On the first match only, setup waits here until the guide closes.
            while(newbieKnows == false)
            {
                yield return null;
            }
        }

        camFollowScriptRef.IntroLerp();
        AudioManager.instance.PlayCamIntroStinger();
    
        countdownPanel.SetActive(true);

        //Tutorial Panel
        tutorialPanel.SetActive(true);
        tutorialAnim.Play(tutorialAnimName[0]);
        yield return new WaitForSeconds(3f);//dont touch

        AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.mapBGM[chosenMapIndex],0.75f);
        
        yield return new WaitForSeconds(0.8f);
        transitionPanel.SetActive(false);
        tutorialAnim.Play(tutorialAnimName[1]);

        // Play begins: flags set, cats released and the win check starts polling.
        matchStarted = true;
        ToggleAllInMatchBumperCat(true);
        StartCoroutine(MatchInProgressCountdown());

        yield return new WaitForSeconds(0.35f);
        countdownPanel.SetActive(false);
        tutorialPanel.SetActive(false);
    }
    /// <summary>
    /// Returns from results to the menu. A 0.5 second wait is added only on even match counts past
    /// intAdStartAfterMatch while GetIntAds is 0 or less and the double reward was not watched, and
    /// never on the first match since launch. Flags, cats and cameras are reset, the player cat
    /// returns to the menu spot without growth, and input is blocked until the rewards settle.
    /// </summary>
    IEnumerator CleanUpMatch()
    {
        if(!firstGameSinceLaunched)
        {
            if(GetIntAds() <= 0 && GetMatchPlayed() > intAdStartAfterMatch)
            {
                if(!doubleRewardAdWatched)
                {
                    if(GetMatchPlayed()%2 == 0)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }
                }
            }
        }
        else
        {
            firstGameSinceLaunched = false;
        }

        AudioManager.instance.ChangeBgmWithFade(AudioManager.instance.gameBGM,1f);
        particleCam.gameObject.SetActive(false);
        victoryBG.SetActive(false);
        victoryFX.SetActive(false);
        interstitialAdPanel.SetActive(false);
        matchStarted = false;
        matchEnded = true;
        rematchAdWatched = false;
        doubleRewardAdWatched = false;
        growthAdWatched = false;

        ToggleAllInMatchBumperCat(false);
        mainCharacterCam.gameObject.SetActive(false);

        if(GetMatchPlayed() > 0)
        {
            adGrowthButton.gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(0.1f);

        matchCanvas.enabled = false;
        mainMenuCanvas.enabled = true;
        getCoinButton.gameObject.SetActive(true);
        getCoinButton.interactable = true;
        ChangeCoinButtonSprite();
        camFollowScriptRef.enabled = false;

        controlRef.gameObject.SetActive(false);

        mainCharacterBumperCatRef.SetEulerAngleY(mainCharacterSpawnPoint.localEulerAngles.y);
        mainCharacterCam.transform.position = mainCharacterCamDefaultPos;
        mainCharacterBumperCatRef.gameObject.transform.position = mainCharacterSpawnPoint.position;
        mainCharacterBumperCatRef.gameObject.transform.rotation = mainCharacterSpawnPoint.rotation;
        mainCharacterBumperCatRef.FactoryReset();

        yield return new WaitForSeconds(0.1f);
        mainCharacterBumperCatRef.gameObject.SetActive(true);

        ToggleGenericBlocker(true);
        yield return new WaitForSeconds(0.4f);

        // Coin icons are for show; the exp batch's final callback runs GiveOutReward, which adds
        // both rewards. The blocker set above is lifted by CheckCurrentLevel after the exp
        // count-up, or by the level-up sequence.
        SpawnRewardUi(0,3,
            delegate{return;},
            delegate{return;}
        );
        SpawnRewardUi(1,3,
            delegate{return;}, 
            delegate{GiveOutReward();}
        );

        // The grand prix bonus flagged by IncreaseMapProgress is paid here on top of the match
        // reward.
        if(grandPrixCompleted)
        {
            GiveOutGrandPrixReward();
        }

        SetCurrentScene("MAINMENU");
    }
    #endregion

    #region Watch Ad To Double Reward
    /// <summary>
    /// The first delegate runs the double-reward sequence.
    /// </summary>
    public void WatchAdDoubleReward()
    {
        SDK.GetInstence().ShowADVideo(
            delegate {
                StartCoroutine(DoubleRewardCorou());
                return;
                },
            delegate{
                    return;
                    }
        );
    }
    #endregion

    public Sprite GetRankSprite(int _level)
    {
        return rankDb[_level].rankSprite;
    }

    /// <summary>
    /// Hides the offer and doubles both rewards halfway through the text clip, so 40 coins become
    /// 80 while it plays. It has to finish before quitting, as GiveOutReward reads these values.
    /// </summary>
    IEnumerator DoubleRewardCorou()
    {
        doubleRewardContainer.SetActive(false);
        doubleRewardAdWatched = true;
        yield return new WaitForSeconds(0.5f);
        AudioManager.instance.PlayDoubleRewardSFX();
        expGetTextAnim.Play(expAndCoinTextAnimName[1]);
        coinGetTextAnim.Play(expAndCoinTextAnimName[1]);
        yield return new WaitForSeconds(expAndCoinAnimClip[1].length*0.5f);
        finalEXPReward += finalEXPReward;
        finalCoinReward += finalCoinReward;
        expGetText.text = string.Format("+{0}",finalEXPReward);
        coinGetText.text = string.Format("+{0}",finalCoinReward);
    }
}
