/*
 * Keeps a single, scene-persistent registry of cat prefabs in three forms. Each prefab has one
 * hidden "dummy" copy that holds unlock progress and ownership, and one inactive pooled copy used
 * for spawning during play; there is also a single display copy under the main-menu anchor.
 * Initialize must run after Awake. It builds the dummies first, because LoadData and
 * SetMainMenuCat look cats up in that array, then loads alert ids, fills the pool and re-checks
 * day-based unlocks. Progress is stored in PlayerPrefs as "id,progress,owned|" records, and unlock
 * alerts as a separate id list that drives the alert object.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies destroy themselves.
    /// </summary>
    public static CatManager instance { get; private set; }

    public Color activeCatMatColor;
    public Color disableCatMatColor;

    [SerializeField] private GameObject alertGO;
    [SerializeField] private Transform mainMenuCatPos;
    /// <summary>
    /// Prefab order sets the index of each dummy and pooled copy, and index 0 is the fallback cat
    /// for unknown ids.
    /// </summary>
    [SerializeField] private BumperCat[] allBumperCats;
    [SerializeField] private Transform bumperCatsPocket;
    [SerializeField] private Transform bumperCatsDummyGraveyard;

    /// <summary>
    /// An inactive entry counts as free for GetPooledBumperCat.
    /// </summary>
    private List<BumperCat> bumperCatPool = new List<BumperCat>();
    private BumperCat mainMenuCat;
    /// <summary>
    /// Can hold the same id more than once, because AddCatToAlert does not check for duplicates.
    /// </summary>
    private List<string> alertCatId = new List<string>();
    /// <summary>
    /// Ids queued by StandbyToRemoveCatAlert until RemoveStandbyCatAlert runs.
    /// </summary>
    private List<string> standbyCatId = new List<string>();

    /// <summary>
    /// Same length and order as allBumperCats. These copies are the records that LoadData fills and
    /// SaveData writes.
    /// </summary>
    private BumperCat[] allBumperCatsDummy;

    /// <summary>
    /// Only its length (three fields: id, progress, owned) is used, to pad parsed records.
    /// </summary>
    private string[] saveDataModel;

    private void Awake()
    {
        // A second copy, for example from reloading the scene that holds this object, is destroyed
        // so the first one keeps its loaded state.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Initialize()
    {
        //Normal data loading
        allBumperCatsDummy = new BumperCat[allBumperCats.Length];
        for (int i = 0; i < allBumperCats.Length; i++)
        {
            // Dummies sit under the graveyard transform with their agent turned off.
            BumperCat newDummyBumperCat = Instantiate(allBumperCats[i], bumperCatsDummyGraveyard);
            newDummyBumperCat.agent.enabled = false;
            allBumperCatsDummy[i] = newDummyBumperCat;
        }
        // LoadData needs allBumperCatsDummy filled and sets mainMenuCat, which SaveData reads
        // later.
        LoadData();
        LoadAlertData();

        // Load cat
        bumperCatPool = new List<BumperCat>();
        for (int i = 0; i < allBumperCats.Length; i++)
        {
            // Pooled copies start inactive with their agent off; TogglePooledBumperCat switches
            // both together.
            BumperCat newBumperCat = Instantiate(allBumperCats[i], bumperCatsPocket);
            newBumperCat.gameObject.SetActive(false);
            newBumperCat.agent.enabled = false;
            bumperCatPool.Add(newBumperCat);
        }

        // Only DAY-type cats are re-checked at startup, and this call also saves.
        UpdateDummyCatProgress(BumperCat.UNLOCKTYPE.DAY);
    }

    public void LoadData()
    {
        saveDataModel = new string[3];
        string _loader = string.Empty;
        _loader = PlayerPrefs.GetString("lastcat");
        // With no saved last cat, the first dummy becomes the menu cat.
        if (string.IsNullOrEmpty(_loader))
        {
            SetMainMenuCat(allBumperCatsDummy[0].id);
        }
        else
        {
            SetMainMenuCat(_loader);
        }

        string _loadFile = string.Empty;
        _loadFile = PlayerPrefs.GetString("cats");

        // On a first run nothing is parsed, so the dummies keep their prefab values and a new-cat
        // notification is scheduled instead.
        if (_loadFile == string.Empty)
        {
            Debug.Log("PlayerPrefs for [cats] not found");
            int timeToWait = GameManager.instance.GetNextPlayTime();
            UTNotifications.Manager.Instance.ScheduleNotification(timeToWait, "Play now to get a new cat!", "", (int)PushNotificationManager.NOTIFICATIONTYPE.NEW);
            return;
        }

        // Empty entries are dropped, so the trailing separator that SaveData writes does not
        // produce a blank record.
        string[] rawData = _loadFile.Split(GameManager.spliter_stroke, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < rawData.Length; i++)
        {
            string[] individualData = rawData[i].Split(GameManager.spliter_coma, System.StringSplitOptions.RemoveEmptyEntries);
            // Pads short records with nulls and cuts longer ones to three fields. A record
            // "cat1,5" gives progress 5, and owned becomes 0 because TryParse on null fails and
            // writes 0.
            System.Array.Resize(ref individualData, saveDataModel.Length);

            // Records whose id matches no dummy are ignored.
            for (int j = 0; j < allBumperCatsDummy.Length; j++)
            {
                if (string.Equals(individualData[0], allBumperCatsDummy[j].id))
                {
                    int.TryParse(individualData[1], out allBumperCatsDummy[j].currentProgress);
                    int.TryParse(individualData[2], out allBumperCatsDummy[j].owned);
                    break;
                }
            }
        }
    }

    public void SaveData()
    {
        string _saver = string.Empty;

        // A dummy with id "a", progress 3 and owned 1 adds "a,3,1|".
        for (int i = 0; i < allBumperCatsDummy.Length; i++)
        {
            BumperCat _bumperCat = allBumperCatsDummy[i];
            _saver += _bumperCat.id + ",";
            _saver += _bumperCat.currentProgress + ",";
            _saver += _bumperCat.owned + "|";
        }

        PlayerPrefs.SetString("cats", _saver);
        // Needs mainMenuCat to be set already, which LoadData does during Initialize.
        PlayerPrefs.SetString("lastcat", mainMenuCat.id);
    }

    #region MainMenu Cat
    public BumperCat GetMainMenuCat()
    {
        return mainMenuCat;
    }

    public void SetMainMenuCat(string _id)
    {
        // Unity's Destroy takes effect at the end of the frame, so the old child still exists
        // alongside the new one for the rest of this frame.
        foreach (Transform _child in mainMenuCatPos)
            Destroy(_child.gameObject);

        // Clones the dummy rather than the prefab; an unknown id falls back to dummy 0.
        GameObject newCat = Instantiate(GetBumperCatWithId(_id).gameObject, mainMenuCatPos);
        mainMenuCat = newCat.GetComponent<BumperCat>();
        mainMenuCat.isEnemy = false;
        mainMenuCat.isMainCharacter = true;

        // The size update is applied only after the growth ad has been watched.
        if (GameManager.instance.GetGrowthAdWatched())
            mainMenuCat.UpdateBumperCatSize();
    }
    #endregion

    #region Getter
    /// <summary>
    /// A linear search that returns dummy 0 instead of null when nothing matches, so callers always
    /// get a cat while the array is non-empty.
    /// </summary>
    public BumperCat GetBumperCatWithId(string _id)
    {
        BumperCat _bumperCat = allBumperCatsDummy[0];
        for (int i = 0; i < allBumperCatsDummy.Length; i++)
        {
            if (string.Compare(_id, allBumperCatsDummy[i].id) == 0)
            {
                _bumperCat = allBumperCatsDummy[i];
                break;
            }
        }
        return _bumperCat;
    }

    /// <summary>
    /// Matches the iapID on the prefab at the same index but returns the dummy, which relies on the
    /// two arrays staying aligned. Returns an empty array when nothing matches.
    /// </summary>
    public BumperCat[] GetBumperCatsWithIAP(IAPItem _iap)
    {
        List<BumperCat> _bumperCats = new List<BumperCat>();
        for (int i = 0; i < allBumperCatsDummy.Length; i++)
        {
            if (string.Compare(_iap.id, allBumperCats[i].iapID) == 0)
            {
                _bumperCats.Add(allBumperCatsDummy[i]);
            }
        }
        return _bumperCats.ToArray();
    }

    /// <summary>
    /// Returns the live array, so callers that edit it change what the next SaveData writes.
    /// </summary>
    public BumperCat[] GetAllBumperCats()
    {
        return allBumperCatsDummy;
    }

    public List<BumperCat> GetPoolOfBumperCat()
    {
        return bumperCatPool;
    }

    /// <summary>
    /// Returns the first inactive entry, or null when all are in use. There is one entry per
    /// prefab, so at most allBumperCats.Length cats can be out at once.
    /// </summary>
    public BumperCat GetPooledBumperCat()
    {
        for (int i = 0; i < bumperCatPool.Count; i++)
        {
            if (!bumperCatPool[i].gameObject.activeInHierarchy)
            {
                return bumperCatPool[i];
            }
        }
        return null;
    }

    public Transform GetBumperCatPocket()
    {
        return bumperCatsPocket;
    }
    #endregion

    #region Pooler
    public void TogglePooledBumperCat(bool _state)
    {
        for (int i = 0; i < bumperCatPool.Count; i++)
        {
            bumperCatPool[i].gameObject.SetActive(_state);
            bumperCatPool[i].agent.enabled = _state;
        }
    }

    public void ResetAllPooledEnemyStats()
    {
        for (int i = 0; i < bumperCatPool.Count; i++)
        {
            bumperCatPool[i].FactoryReset();
        }
    }
    #endregion

    #region Check Cat Progress
    /// <summary>
    /// NONE checks every dummy, while any other value checks only cats of that unlock type. Both
    /// paths save afterwards.
    /// </summary>
    public void UpdateDummyCatProgress(BumperCat.UNLOCKTYPE _specific = BumperCat.UNLOCKTYPE.NONE)
    {
        for (int i = 0; i < allBumperCatsDummy.Length; i++)
        {
            if (_specific == BumperCat.UNLOCKTYPE.NONE)
            {
                ProgressCheckForBumperCat(allBumperCatsDummy[i]);
            }
            else
            {
                if (allBumperCatsDummy[i].unlockType == _specific)
                {
                    ProgressCheckForBumperCat(allBumperCatsDummy[i]);
                }
            }
        }
        SaveData();
    }

    /// <summary>
    /// Each case copies a GameManager counter into currentProgress and grants ownership once it
    /// reaches maxProgress. The notification and alert fire only on the change from owned 0. With
    /// maxProgress 10, a counter of 10 unlocks the cat and adds an alert, and a later check at 11
    /// adds nothing. Unlisted types are left unchanged.
    /// </summary>
    private void ProgressCheckForBumperCat(BumperCat _bumperCat)
    {
        switch (_bumperCat.unlockType)
        {
            case BumperCat.UNLOCKTYPE.WIN:
                _bumperCat.currentProgress = GameManager.instance.GetTotalGamesWon();
                if (_bumperCat.currentProgress >= _bumperCat.maxProgress)
                {
                    if (_bumperCat.owned == 0)
                    {
                        GameManager.instance.AddNotification(false, _bumperCat.catName, "解锁", _bumperCat.catSprite);
                        AddCatToAlert(_bumperCat.id);
                    }
                    _bumperCat.owned = 1;
                }
                break;
            case BumperCat.UNLOCKTYPE.ELIM:
                _bumperCat.currentProgress = GameManager.instance.GetTotalElimCount();
                if (_bumperCat.currentProgress >= _bumperCat.maxProgress)
                {
                    if (_bumperCat.owned == 0)
                    {
                        GameManager.instance.AddNotification(true, _bumperCat.catName, "解锁", _bumperCat.catSprite);
                        AddCatToAlert(_bumperCat.id);
                    }
                    _bumperCat.owned = 1;
                }
                break;
            case BumperCat.UNLOCKTYPE.RANK:
                _bumperCat.currentProgress = GameManager.instance.GetCurrentLevel();
                if (_bumperCat.currentProgress >= _bumperCat.maxProgress)
                {
                    if (_bumperCat.owned == 0)
                    {
                        GameManager.instance.AddNotification(true, _bumperCat.catName, "解锁", _bumperCat.catSprite);
                        AddCatToAlert(_bumperCat.id);
                    }
                    _bumperCat.owned = 1;
                }
                break;
            case BumperCat.UNLOCKTYPE.DAY:
                _bumperCat.currentProgress = GameManager.instance.GetDaysPlayed();
                if (_bumperCat.currentProgress >= _bumperCat.maxProgress)
                {
                    if (_bumperCat.owned == 0)
                    {
                        GameManager.instance.AddNotification(true, _bumperCat.catName, "解锁", _bumperCat.catSprite);
                        AddCatToAlert(_bumperCat.id);
                    }
                    _bumperCat.owned = 1;
                }
                break;
            case BumperCat.UNLOCKTYPE.IAP:
                // For IAP cats, the value from GetAllAccess stands in as progress.
                _bumperCat.currentProgress = GameManager.instance.GetAllAccess();
                if (_bumperCat.currentProgress >= _bumperCat.maxProgress)
                {
                    if (_bumperCat.owned == 0)
                    {
                        GameManager.instance.AddNotification(true, _bumperCat.catName, "解锁", _bumperCat.catSprite);
                        AddCatToAlert(_bumperCat.id);
                    }
                    _bumperCat.owned = 1;
                }
                break;
            case BumperCat.UNLOCKTYPE.PLAY:
                _bumperCat.currentProgress = GameManager.instance.GetMatchPlayed();
                if (_bumperCat.currentProgress >= _bumperCat.maxProgress)
                {
                    if (_bumperCat.owned == 0)
                    {
                        GameManager.instance.AddNotification(false, _bumperCat.catName, "解锁", _bumperCat.catSprite);
                        AddCatToAlert(_bumperCat.id);
                    }
                    _bumperCat.owned = 1;
                }
                break;
            default:
                break;
        }
    }
    #endregion

    #region Cat Alert
    /// <summary>
    /// Appends to alertCatId without clearing it, so it is meant to run once per session from
    /// Initialize.
    /// </summary>
    private void LoadAlertData()
    {
        string loader = string.Empty;
        loader = PlayerPrefs.GetString("alert");
        if (loader == string.Empty)
        {
            return;
        }

        string[] tempLoader = loader.Split(GameManager.spliter_stroke, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < tempLoader.Length; i++)
        {
            alertCatId.Add(tempLoader[i]);
        }

        // Shows the alert object when ids were loaded; it is not hidden here otherwise.
        if (alertCatId.Count > 0)
            ToggleAlertGO(true);
    }

    private void SaveAlertData()
    {
        string saver = string.Empty;

        for (int i = 0; i < alertCatId.Count; i++)
        {
            // Writes '|' after each id, so a list of "a" and "b" is saved as "a|b|".
            saver += alertCatId[i] + '|';
        }

        PlayerPrefs.SetString("alert", saver);
    }

    public void ToggleAlertGO(bool _state)
    {
        alertGO.SetActive(_state);
    }

    public int GetCatAlertCount()
    {
        return alertCatId.Count;
    }

    public bool CheckForCatIdInAlert(string _catId)
    {
        bool _found = false;
        for (int i = 0; i < alertCatId.Count; i++)
        {
            if (string.Compare(_catId, alertCatId[i]) == 0)
            {
                _found = true;
                break;
            }
        }

        return _found;
    }

    /// <summary>
    /// Shows the alert object and saves immediately on every call.
    /// </summary>
    public void AddCatToAlert(string _catId)
    {
        alertCatId.Add(_catId);
        ToggleAlertGO(true);
        SaveAlertData();
    }

    public void StandbyToRemoveCatAlert(string _catId)
    {
        standbyCatId.Add(_catId);
    }

    public void RemoveStandbyCatAlert()
    {
        for (int i = 0; i < standbyCatId.Count; i++)
        {
            RemoveCatAlert(standbyCatId[i]);
        }
    }

    public void RemoveCatAlert(string _id)
    {
        // Backwards, so a copy shifted into a removed slot is still checked.
        for (int i = alertCatId.Count - 1; i >= 0; i--)
        {
            if (string.Compare(_id, alertCatId[i]) == 0)
            {
                alertCatId.RemoveAt(i);
            }
        }

        // Saves even when no id matched, and leaves the alert object as it is even when the list
        // becomes empty.
        SaveAlertData();
    }
    #endregion
}
