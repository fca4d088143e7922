/*
 * Plays the game's music, stingers and sound effects through four AudioSources, and runs the
 * settings panel that turns sound and music on or off. One instance survives scene loads and is
 * reached through the static instance. Initialize restores saved volumes from PlayerPrefs, starts
 * the game music and shows the version. Toggle changes take effect at once but are written back
 * only when the panel closes. The sound toggle drives the one-shot and looping effect players. The
 * music toggle drives the background music and the stingers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour
{
    public AudioListener audioListener;

    [SerializeField] AudioSource bgmPlayer, stingerPlayer, sfxPlayer, loopSFXPlayer;
    public float bgmMaxVol = 1f, sfxMaxVol = 1f;

    [Header("Audio Settings UI"), SerializeField] GameObject audioSettingsUI;
    [SerializeField] Animator audioSettingAnim; [SerializeField] string[] audioSettingsAnimName;
    [SerializeField] Toggle soundToggle, musicToggle; [SerializeField] Text versionText;

    [Header("BGMs")]
    public AudioClip noBGM;
    public AudioClip gameBGM;
    public AudioClip[] mapBGM;

    [Header("Stingers")]
    public AudioClip camIntroStinger;
    public AudioClip loseStinger, winStinger;

    [Header("Outsource SFXs")]
    public AudioClip botBumpSFX;
    public AudioClip botCritSFX, splashSFX, explodeSFX, mushroomBumpSFX;

    [Header("In House SFXs")]
    [SerializeField] AudioClip[] buttonSFX;
    [SerializeField] AudioClip[] bumpSFX;
    [SerializeField] AudioClip buttonCloseSFX, playButtonSFX, countdownSFX, goSFX, critSFX, growSFX, dieSFX, coinSpawnSFX, coinEndSFX, notiSFX, dailyCollectSFX, dailyShakeSFX, dailyTopOpenSFX, rankUpSFX, rateSFX, skinScrollSFX, doubleRewardSFX, buyCatSFX, uiPopSFX;

    public static AudioManager instance { get; private set; }
    /// <summary>
    /// Keeps the first instance. A duplicate returns early, so it never overwrites the static
    /// reference.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Loading runs first so the music starts at the restored volume. The version text needs
    /// GameManager.instance to exist already.
    /// </summary>
    public void Initialize()
    {
        LoadData();
        PlayGameBGM();
        versionText.text = string.Format("v{0} ({1})", Application.version, GameManager.instance.buildNumber);
    }

    /// <summary>
    /// Stored as "sfxVolume,bgmVolume", e.g. "1,0" means sound on and music off. Volumes are
    /// written with a point in every locale, so the comma stays the only separator.
    /// </summary>
    void SaveData()
    {
        var _audioInfo = string.Empty;
        _audioInfo += sfxPlayer.volume.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + bgmPlayer.volume.ToString(System.Globalization.CultureInfo.InvariantCulture);
        PlayerPrefs.SetString("audio", _audioInfo);
    }
    void LoadData()
    {
        var _audioInfo = string.Empty;
        _audioInfo = PlayerPrefs.GetString("audio");
        // An empty string means nothing was saved yet. Sound and music are set to full and stored
        // at once, and the toggles are left as they are.
        if (_audioInfo == string.Empty)
        {
            Debug.Log("PlayerPrefs for [audio] not found");
            loopSFXPlayer.volume = sfxPlayer.volume = sfxMaxVol;
            bgmPlayer.volume = bgmMaxVol; SaveData(); return;
        }

        // Entry 0 is the effect volume and entry 1 the music volume. For "1,0" both effect players
        // get 1 and music gets 0. Parsing uses the invariant culture, as SaveData does. With fewer
        // than two entries, reading entry 1 throws.
        var _audioDatas = _audioInfo.Split(GameManager.spliter_coma, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < _audioDatas.Length; i++)
        {
            loopSFXPlayer.volume = sfxPlayer.volume = float.Parse(_audioDatas[0], System.Globalization.CultureInfo.InvariantCulture);
            bgmPlayer.volume = float.Parse(_audioDatas[1], System.Globalization.CultureInfo.InvariantCulture);
        }
        // Syncs the toggles to the loaded volumes, so any volume above zero shows as on.
        UpdateToggleUI();
    }

    #region General Audio Functions
    /// <summary>
    /// Opening shows an in-game ad, marks the scene as SETTINGS and plays animation name 0. Closing
    /// saves the volumes first, then plays animation name 1. The array needs at least two entries.
    /// </summary>
    public void ToggleAudioUI(bool _state)
    {
        if (_state)
        {
            SDK.ShowAD(ADType.inGame);
            GameManager.instance.SetCurrentScene("SETTINGS");
            audioSettingsUI.SetActive(_state);
            audioSettingAnim.Play(audioSettingsAnimName[0]);
        }
        else
        {
            SaveData(); StartCoroutine(CloseSettingUICorou());
        }
    }

    /// <summary>
    /// The scene is marked MAINMENU at once. The half-second wait lets the closing animation play
    /// before the panel is hidden.
    /// </summary>
    IEnumerator CloseSettingUICorou()
    {
        GameManager.instance.SetCurrentScene("MAINMENU");
        audioSettingAnim.Play(audioSettingsAnimName[1]);
        yield return new WaitForSeconds(0.5f);
        audioSettingsUI.SetActive(false);
    }

    public void ToggleSound()
    {
        // Switches between the maximum and silence rather than setting a level. The looping player
        // follows the effect player.
        loopSFXPlayer.volume = sfxPlayer.volume = soundToggle.isOn ? sfxMaxVol : 0f;
    }

    public void ToggleMusic()
    {
        // Stingers are muted together with the music, not with the sound effects.
        bgmPlayer.volume = stingerPlayer.volume = musicToggle.isOn ? bgmMaxVol : 0f;
    }

    /// <summary>
    /// Reports the toggle state, not a volume. AudioManagerChild combines it with GetSFXMaxVol.
    /// </summary>
    public bool GetSoundToggle() { return soundToggle.isOn; }
    public float GetMusicMaxVol() { return bgmMaxVol; }
    public float GetSFXMaxVol() { return sfxMaxVol; }

    void UpdateToggleUI()
    {
        if (sfxPlayer.volume > 0f) soundToggle.isOn = true;
        else soundToggle.isOn = false;

        if (bgmPlayer.volume > 0f) musicToggle.isOn = true;
        else musicToggle.isOn = false;
    }
    #endregion

    #region BGM
    /// <summary>
    /// Swaps in the noBGM clip and stops playback.
    /// </summary>
    public void NoBGM()
    {
        bgmPlayer.clip = noBGM;
        bgmPlayer.Stop();
    }
    public void PlayGameBGM()
    {
        bgmPlayer.clip = gameBGM;
        bgmPlayer.Play();
    }

    public void PlayMapBGM(int _mapIndex)
    {
        // _mapIndex must be a valid index into mapBGM.
        bgmPlayer.clip = mapBGM[_mapIndex];
        bgmPlayer.Play();
    }
    #endregion

    #region Stinger
    public void PlayCamIntroStinger()
    {
        // PlayOneShot layers a stinger over whatever stingerPlayer is already playing instead of
        // replacing it.
        stingerPlayer.PlayOneShot(camIntroStinger);
    }
    public void PlayLoseStinger()
    {
        stingerPlayer.PlayOneShot(loseStinger);
    }
    public void PlayWinStinger()
    {
        stingerPlayer.PlayOneShot(winStinger);
    }
    #endregion

    #region In House SFXs
    #region Buttons
    public void PlayButtonSFX()
    {
        // Random.Range on integers excludes the upper bound, so any clip can be picked. A length
        // of 3 gives 0, 1 or 2. An empty array fails.
        var _buttonIndex = Random.Range(0, buttonSFX.Length);
        sfxPlayer.PlayOneShot(buttonSFX[_buttonIndex]);
    }
    public void PlayPlayButtonSFX()
    {
        sfxPlayer.PlayOneShot(playButtonSFX);
    }
    public void PlayCountdownSFX()
    {
        sfxPlayer.PlayOneShot(countdownSFX);
    }
    public void PlayGoSFX()
    {
        sfxPlayer.PlayOneShot(goSFX);
    }
    #endregion
    public void PlayBumpSFX()
    {
        // Picks from bumpSFX the same way PlayButtonSFX picks from buttonSFX.
        var _bumpIndex = Random.Range(0, bumpSFX.Length);
        sfxPlayer.PlayOneShot(bumpSFX[_bumpIndex]);
    }

    /// <summary>
    /// Plays a chosen button clip rather than a random one. The default is the first clip.
    /// </summary>
    public void PlaySelectedButtonSFX(int _index = 0)
    {
        sfxPlayer.PlayOneShot(buttonSFX[_index]);
    }

    public void PlayButtonCloseSFX()
    {
        sfxPlayer.PlayOneShot(buttonCloseSFX);
    }
    #endregion

    #region Outsource SFXs
    public void PlayCritSFX()
    {
        // Every effect here goes through sfxPlayer, so all of them follow the sound toggle's
        // volume.
        sfxPlayer.PlayOneShot(critSFX);
    }
    public void PlayGrowSFX()
    {
        sfxPlayer.PlayOneShot(growSFX);
    }
    public void PlayDieSFX()
    {
        sfxPlayer.PlayOneShot(dieSFX);
    }
    public void PlayCoinSpawnSFX()
    {
        sfxPlayer.PlayOneShot(coinSpawnSFX);
    }
    public void PlayCoinEndSFX()
    {
        sfxPlayer.PlayOneShot(coinEndSFX);
    }
    public void PlayNotiSFX()
    {
        sfxPlayer.PlayOneShot(notiSFX);
    }
    public void PlayDailyCollectSFX()
    {
        sfxPlayer.PlayOneShot(dailyCollectSFX);
    }
    public void PlayDailyShakeSFX()
    {
        sfxPlayer.PlayOneShot(dailyShakeSFX);
    }
    public void PlayDailyTopOpenSFX()
    {
        sfxPlayer.PlayOneShot(dailyTopOpenSFX);
    }
    public void PlayRankUpSFX()
    {
        sfxPlayer.PlayOneShot(rankUpSFX);
    }
    public void PlayRateSFX()
    {
        sfxPlayer.PlayOneShot(rateSFX);
    }
    public void PlaySkinScrollSFX()
    {
        sfxPlayer.PlayOneShot(skinScrollSFX);
    }
    public void PlayDoubleRewardSFX()
    {
        sfxPlayer.PlayOneShot(doubleRewardSFX);
    }
    public void PlayBuyCatSFX()
    {
        sfxPlayer.PlayOneShot(buyCatSFX);
    }
    public void PlayBotBumpSFX()
    {
        sfxPlayer.PlayOneShot(botBumpSFX);
    }
    public void PlayBotCritSFX()
    {
        sfxPlayer.PlayOneShot(botCritSFX);
    }
    public void PlaySplashSFX()
    {
        sfxPlayer.PlayOneShot(splashSFX);
    }
    public void PlayExplodeSFX()
    {
        sfxPlayer.PlayOneShot(explodeSFX);
    }
    public void PlayUIPopSFX()
    {
        sfxPlayer.PlayOneShot(uiPopSFX);
    }
    #endregion

    #region FX SFX
    public void PlayMushroomBumpSFX()
    {
        sfxPlayer.PlayOneShot(mushroomBumpSFX);
    }
    #endregion

    /// <summary>
    /// Clearing the clip as well as stopping keeps a later Play on this source from restarting the
    /// old loop.
    /// </summary>
    public void StopLoopSFXPlayer()
    {
        loopSFXPlayer.clip = null;
        loopSFXPlayer.Stop();
    }

    /// <summary>
    /// Fades out over _time seconds, swaps the clip, then fades back in. The clip changes only
    /// after the fade-out ends.
    /// </summary>
    public void ChangeBgmWithFade(AudioClip _newBGM, float _time)
    {
        StartCoroutine(ChangeBgmWithFadeCorou(_newBGM, _time));
    }
    IEnumerator ChangeBgmWithFadeCorou(AudioClip _newBGM, float _time)
    {
        // With music muted the coroutine exits at once, so the clip is not replaced.
        if (bgmPlayer.volume == 0f) yield break;
        while (bgmPlayer.volume > 0f)
        {
            // Each frame subtracts deltaTime/_time, so fading from 1 to 0 takes _time seconds.
            // With _time 2 and volume 0.5, it takes about one second.
            bgmPlayer.volume -= Time.deltaTime / _time;
            yield return null;
        }
        // The last step can go below zero, so volume is set to exactly 0 before stopping.
        bgmPlayer.volume = 0f;
        bgmPlayer.Stop();
        bgmPlayer.clip = _newBGM;
        // A null clip means silence. The volume goes back to bgmMaxVol so a later clip can be
        // heard, but nothing plays.
        if (_newBGM == null)
        {
            bgmPlayer.volume = bgmMaxVol;
            yield break;
        }
        bgmPlayer.Play();
        // The fade-in always aims at bgmMaxVol, not at the volume from before the fade.
        while (bgmPlayer.volume < bgmMaxVol)
        {
            bgmPlayer.volume += Time.deltaTime / _time; yield return null;
        }
        bgmPlayer.volume = bgmMaxVol;
    }
}
