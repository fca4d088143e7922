/*
 * A debug panel that shows FPS and stores a map index, map progress and coin amount typed into
 * input fields. Coins are granted when the panel closes, and other code reads the map values
 * through getters that reset out-of-range values. It can also wipe PlayerPrefs and mark every cat
 * owned.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cheat : MonoBehaviour
{
    public static Cheat instance { get; private set; }

    public GameObject cheatInterface;
    public InputField mapModifierInput;
    public InputField mapProgressInput;
    public InputField coinModifierInput;
    public Text fpsText;

    private int mapIndex = -1;
    private int mapProgress = 0;
    private int coinCheat;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private void Update()
    {
        if (fpsText != null)
        {
            // Truncated to a whole number: an unscaled delta of 0.016 s gives 62.5, shown as 62.
            // The unscaled delta keeps the reading working while timeScale is 0.
            float fps = (int)(1f / Time.unscaledDeltaTime);
            fpsText.text = "FPS: " + fps;
        }
    }

    public void ToggleCheatInterface(bool _state)
    {
        cheatInterface.SetActive(_state);
        if (_state)
        {
            mapIndex = -1;
            mapProgress = 0;
        }
        else
        {
            // coinCheat is not reset, so every close grants the same amount again.
            GameManager.instance.EarnCoin(coinCheat);
        }
    }

    public void OnClearPlayerData()
    {
        // CatManager's in-memory data is untouched and is written back at its next SaveData.
        PlayerPrefs.DeleteAll();
    }

    public void OnInputMapId()
    {
        // Text that fails to parse sets 0, which selects map 0, not -1.
        int.TryParse(mapModifierInput.text, out mapIndex);
    }

    public void OnInputMapProgress()
    {
        int.TryParse(mapProgressInput.text, out mapProgress);
    }

    public void OnInputCoinAmount()
    {
        int.TryParse(coinModifierInput.text, out coinCheat);
    }

    public void OnUnlockAllCats()
    {
        // Builds the same record format as CatManager.SaveData but does not write "lastcat". Each
        // AddCatToAlert call also saves the alert list.
        string _saver = string.Empty;
        BumperCat[] bumperCats = CatManager.instance.GetAllBumperCats();
        for (int i = 0; i < bumperCats.Length; i++)
        {
            bumperCats[i].owned = 1;
            _saver += bumperCats[i].id + ",";
            _saver += bumperCats[i].currentProgress + ",";
            _saver += bumperCats[i].owned + "|";
            CatManager.instance.AddCatToAlert(bumperCats[i].id);
        }

        PlayerPrefs.SetString("cats", _saver);
    }

    public int GetMapIndex()
    {
        // Values above the last map index fall back to -1; negative values pass through unchanged.
        if (mapIndex > GameManager.instance.GetAvailableMapCount() - 1)
        {
            mapIndex = -1;
        }

        return mapIndex;
    }

    public int GetMapProgress()
    {
        // Progress past the end of the map sequence falls back to 0.
        if (mapProgress > GameManager.instance.GetMapSequence().Length - 1)
        {
            mapProgress = 0;
        }
        return mapProgress;
    }

    public void ResetMapProgress()
    {
        mapProgress = 0;
    }
}
