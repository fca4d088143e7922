/*
 * Drives the menu-side managers through their singleton instances: daily missions, audio settings,
 * in-game notices, device reminders on the notification Manager, the back key, the rate prompt and
 * the cheat panel. Tests seed the "player" or "dailymission" save strings where a starting state
 * matters, boot, then call the public methods the buttons call and step the engine. PlayMatch
 * plays a whole match by moving cats into the wall and waiting for the result, so mission, notice
 * and rate checks run on a real match end. Restart shows that a state survives in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UTNotifications;
using Xunit;

/// <summary>
/// The menu panels (daily mission, audio, notices, reminders, back key, rate prompt, debug).
/// </summary>
public class PanelTests : GameTest
{
    #region Helpers
    /// <summary>
    /// A private string; these tests expect values such as MAINMENU, DAILY, SETTINGS and RATE.
    /// </summary>
    static string Scene() => Get<string>(GameManager.instance, "currentScene");

    /// <summary>
    /// Up to 3600 steps, a minute at 1/60 s per step, after which the test fails as timed out.
    /// </summary>
    static void StepUntil(Func<bool> _done)
    {
        for (int i = 0; i < 3600 && !_done(); i++)
        {
            Engine.Step();
        }
        Assert.True(_done(), "timed out");
    }

    /// <summary>
    /// Plays a match from the menu until its result shows: the player's cat is put in an "Eliminate"
    /// wall, or every enemy is when _win; a lost match lets the save offer run out.
    /// </summary>
    static void PlayMatch(bool _win, Action _atStart = null)
    {
        GameManager gm = GameManager.instance;
        gm.OnStartButton();
        // Waits for either state, since the newbie panel holds the match only on a fresh save.
        StepUntil(() => gm.GetIsMatchStarted() || gm.newbiePanel.activeSelf);
        if (gm.newbiePanel.activeSelf)
        {
            gm.ToggleNewbiePanel(false);
            StepUntil(() => gm.GetIsMatchStarted());
        }
        // Runs once the match has started and before any cat is moved.
        _atStart?.Invoke();
        // x is raised by 3 before each use, so moved cats land at x = -3, 0, 3, 6, 9 on z = 9.5. A
        // loss moves only the main character; a win moves every other cat.
        float x = -6f;
        foreach (BumperCat cat in Get<List<BumperCat>>(gm, "inMatchBumperCat"))
        {
            if (cat.isMainCharacter != _win)
            {
                cat.transform.position = new Vector3(x += 3f, 0f, 9.5f);
            }
        }
        // For a loss this wait includes the save offer running out, as the player is never saved.
        StepUntil(() => gm.resultPanel.activeSelf);
    }

    static void BackToMenu()
    {
        GameManager.instance.OnQuitMatchButton();
        // 3 s lets the reward icons land and the menu return before the caller checks menu state.
        Engine.Run(3f);
    }

    /// <summary>The max slot is not read back, so it is left 0.</summary>
    static void SeedMission(string _id, int _progress, DateTime _expiry)
    {
        // The expiry is written with DateTime's default ToString; the leading field is 0 here and
        // becomes 1 once the reward is paid.
        PlayerPrefs.SetString("dailymission", "0|" + _expiry + "|" + _id + "|" + _progress + "|0|");
    }

    static void SeedPlayer(int _matchPlayed, int _rated)
    {
        // Index 10 takes _matchPlayed and 11 _rated; the rest is fixed.
        PlayerPrefs.SetString("player", "玩家1|0|0|0|0|0|1||0|0|" + _matchPlayed + "|" + _rated + "|0|0|");
    }
    #endregion

    #region Daily mission
    [Fact]
    public void DailyMissionShowsAdvancesPaysOnceAndRefreshes()
    {
        Boot();
        GameManager gm = GameManager.instance;
        DailyMissionManager daily = DailyMissionManager.instance;
        daily.OpenDailyMissionUI();
        Engine.Step();
        Assert.Equal("完成1场比赛", Find<Text>("dailyMissionDescriptionText").text);
        Assert.Equal("0/1", Find<Text>("dailyMissionProgressText").text);
        // The timer shows whole hours and minutes.
        Assert.Matches(@"^\d+h : \d+m$", Find<Text>("dailyMissionTimerText").text);
        Assert.Equal("DAILY", Scene());
        daily.CloseDailyMissionUI();
        Assert.False(Get<GameObject>(daily, "dailyMissionUI").activeSelf);
        Assert.Equal("MAINMENU", Scene());

        // The first mission counts matches.
        PlayMatch(false);
        // 3 s after the result lets the mission count the match.
        Engine.Run(3f);
        BackToMenu();
        Assert.True(Get<GameObject>(daily, "alertGO").activeSelf);
        int coins = gm.GetCurrentCoin();
        daily.OpenDailyMissionUI();
        Assert.Equal("1/1", Find<Text>("dailyMissionProgressText").text);
        // A second tap while the box opens pays nothing more.
        daily.OnOpenRewardButton();
        daily.OnOpenRewardButton();
        Engine.Run(3f);
        // The first mission pays 200 coins, once, and the menu counter shows it.
        Assert.Equal(coins + 200, gm.GetCurrentCoin());
        Assert.Equal((coins + 200).ToString(), gm.coinAmountText.text);

        // After a restart the save starts with 1, so the paid mission stays closed: no alert, the
        // inactive overlay on and no open button.
        Restart();
        daily = DailyMissionManager.instance;
        Assert.StartsWith("1|", PlayerPrefs.GetString("dailymission"));
        Assert.False(Get<GameObject>(daily, "alertGO").activeSelf);
        Assert.True(Get<GameObject>(daily, "inactiveButtonOverlay").activeSelf);

        daily.OpenDailyMissionUI();
        Assert.False(Get<Button>(daily, "openRewardButton").gameObject.activeInHierarchy);
        // Refreshing brings a new mission at 0 progress, sets the leading field back to 0 and
        // schedules reminder id 5.
        daily.OnRefreshMissionButton();
        Engine.Run(1f);
        Assert.True(Get<GameObject>(daily, "dailyMissionIncompleteObj").activeInHierarchy);
        Assert.StartsWith("0|", PlayerPrefs.GetString("dailymission"));
        Assert.Equal("0/" + daily.GetTodayMission().maxProgress, Find<Text>("dailyMissionProgressText").text);
        Assert.Contains(Manager.Instance.scheduled, n => n.id == 5);
    }

    [Theory]
    [InlineData("KILL_3", 0, "", 2, false, 2)]         // one per player knock-out
    [InlineData("BEST_2", 1, "", 4, false, 2)]         // the best match, at most the target
    [InlineData("ROW_2", 1, "", 0, false, 0)]          // a loss resets the streak
    [InlineData("ROW_2", 1, "", 0, true, 2)]
    [InlineData("WIN_1", 0, "", 0, true, 1)]
    [InlineData("CATS_2", 0, "", 0, false, 1)]
    [InlineData("CATS_2", 1, "CAT_0|", 0, false, 1)]   // a cat already used does not count again
    public void MatchesAdvanceTheMissionByItsType(string _id, int _saved, string _catUsed, int _kills, bool _win, int _expected)
    {
        // Seeds the mission with a saved progress, an hour from expiry, and the "catused" list,
        // then plays one match that _win decides.
        SeedMission(_id, _saved, DateTime.Now.AddHours(1));
        PlayerPrefs.SetString("catused", _catUsed);
        Boot();

        PlayMatch(_win, () =>
        {
            for (int i = 0; i < _kills; i++)
            {
                // Each call gives player number 0 one point as a knock-out would; the KILL and
                // BEST rows count these.
                GameManager.instance.GivePointToBumperCatWithNumber(0, 1);
            }
        });
        Engine.Run(4f);

        Assert.Equal(_id, DailyMissionManager.instance.GetTodayMission().missionId);
        Assert.Equal(_expected, DailyMissionManager.instance.GetTodayMission().currentProgress);
    }

    [Fact]
    public void ExpiredOrRemovedMissionIsReplacedWithItsReminderAtLoadAndDuringPlay()
    {
        // A mission that expired a day ago is replaced at boot by PLAY_1 at 0, and reminder id 5
        // is rescheduled into the future.
        SeedMission("KILL_3", 2, DateTime.Now.AddDays(-1));
        Boot();
        Assert.Equal("PLAY_1", DailyMissionManager.instance.GetTodayMission().missionId);
        Assert.Equal(0, DailyMissionManager.instance.GetTodayMission().currentProgress);
        Assert.True(Manager.Instance.scheduled.Single(n => n.id == 5).date > DateTime.Now);

        // An id the game does not know is replaced the same way.
        SeedMission("GONE_1", 1, DateTime.Now.AddHours(1));
        Restart();
        Assert.Equal("PLAY_1", DailyMissionManager.instance.GetTodayMission().missionId);

        // Three seconds ahead is still valid at boot; the wait is a real Thread.Sleep because the
        // expiry is wall-clock time, and the next step notices it.
        SeedMission("KILL_3", 2, DateTime.Now.AddSeconds(3));
        Restart();
        Assert.Equal("KILL_3", DailyMissionManager.instance.GetTodayMission().missionId);
        Thread.Sleep(3100);
        Engine.Step();
        Assert.Equal("PLAY_1", DailyMissionManager.instance.GetTodayMission().missionId);
        Assert.True(Manager.Instance.scheduled.Single(n => n.id == 5).date > DateTime.Now);
    }

    [Fact]
    public void SkippedRefreshAdKeepsTheMission()
    {
        SeedMission("KILL_3", 2, DateTime.Now.AddHours(1));
        Boot();
        DailyMissionManager.instance.OpenDailyMissionUI();
        // With the refresh ad skipped, the mission and its save stay at 2 of 3.
        SDK.skipVideo = true;

        DailyMissionManager.instance.OnRefreshMissionButton();
        Engine.Run(1f);

        Assert.Equal("2/3", Find<Text>("dailyMissionProgressText").text);
        Assert.Contains("|KILL_3|2|", PlayerPrefs.GetString("dailymission"));
    }
    #endregion

    #region Audio settings
    [Fact]
    public void AudioSettingsMuteMusicSaveOnCloseAndRestoreOnTheNextStart()
    {
        Boot();
        AudioManager audio = AudioManager.instance;
        // Opening settings asks for an ad, which shows up in the console output the test captures.
        audio.ToggleAudioUI(true);
        Assert.Contains("[ad] inGame", log.ToString());
        Assert.Equal("SETTINGS", Scene());
        Assert.True(Get<GameObject>(audio, "audioSettingsUI").activeSelf);

        // isOn is set before ToggleMusic, which reads it; music off silences both the BGM and the
        // stinger player.
        Find<Toggle>("musicToggle").isOn = false;
        audio.ToggleMusic();
        Assert.Equal(0f, Get<AudioSource>(audio, "bgmPlayer").volume);
        Assert.Equal(0f, Get<AudioSource>(audio, "stingerPlayer").volume);
        audio.ToggleAudioUI(false);
        Engine.Run(0.6f);
        // After the 0.6 s close, the save holds sound then music as 1 and 0.
        Assert.Equal("1,0", PlayerPrefs.GetString("audio"));
        Assert.False(Get<GameObject>(audio, "audioSettingsUI").activeSelf);
        Assert.Equal("MAINMENU", Scene());

        // After a restart both toggles and the BGM volume come back from that save.
        Restart();
        Assert.False(Get<Toggle>(AudioManager.instance, "musicToggle").isOn);
        Assert.True(Get<Toggle>(AudioManager.instance, "soundToggle").isOn);
        Assert.Equal(0f, Get<AudioSource>(AudioManager.instance, "bgmPlayer").volume);
    }

    [Fact]
    public void SoundToggleMutesBothSfxPlayersAndAMutedMusicStaysSilentThroughAFade()
    {
        Boot();
        AudioManager audio = AudioManager.instance;
        AudioSource bgm = Get<AudioSource>(audio, "bgmPlayer");

        // With music on, a fade switches the clip and comes back to full volume.
        audio.ChangeBgmWithFade(audio.mapBGM[1], 0.5f);
        Engine.Run(1.5f);
        Assert.Same(audio.mapBGM[1], bgm.clip);
        Assert.Equal(1f, bgm.volume);

        Get<Toggle>(audio, "soundToggle").isOn = false;
        audio.ToggleSound();
        Get<Toggle>(audio, "musicToggle").isOn = false;
        audio.ToggleMusic();
        // Sound off silences both the one-shot and the looping SFX players.
        Assert.Equal(0f, Get<AudioSource>(audio, "sfxPlayer").volume);
        Assert.Equal(0f, Get<AudioSource>(audio, "loopSFXPlayer").volume);

        // With music muted a fade keeps the volume at 0, and the clip is not switched either.
        audio.ChangeBgmWithFade(audio.gameBGM, 0.5f);
        Engine.Run(1.5f);
        Assert.Equal(0f, bgm.volume);
        Assert.Same(audio.mapBGM[1], bgm.clip);
    }
    #endregion

    #region Notices
    [Fact]
    public void NoticesShowAtOnceOrAfterTheNextResultAndAreReused()
    {
        Boot();
        GameManager gm = GameManager.instance;
        List<NotificationObject> pool = Get<List<NotificationObject>>(gm, "notificationObjPool");
        Func<string[]> shown = () => pool.Where(n => n.gameObject.activeInHierarchy).Select(n => n.notiText.text).ToArray();

        // true shows it at once with the notice sound; the second part goes on a new line in
        // green.
        gm.AddNotification(true, "新地图解锁!", "冰雪岛");
        Assert.Equal(new[] { "新地图解锁!\n<color=green>冰雪岛</color>" }, shown());
        Assert.Same(Get<AudioClip>(AudioManager.instance, "notiSFX"), Get<AudioSource>(AudioManager.instance, "sfxPlayer").lastOneShot);
        Engine.Run(2.1f);
        Assert.Empty(shown());
        gm.AddNotification(true, "小橘", "解锁");
        // The second notice reuses the one pooled object rather than adding another.
        Assert.Single(pool);
        Assert.Equal(new[] { "小橘\n<color=green>解锁</color>" }, shown());
        Engine.Run(2.1f);

        // Queued notices wait for the result, then come one by one.
        gm.AddNotification(false, "煤球", "解锁");
        gm.AddNotification(false, "花卷", "解锁");
        Assert.Empty(shown());
        PlayMatch(false);
        // The first queued notice shows within 1.5 s of the result, and the second replaces it 2.5
        // s later.
        Engine.Run(1.5f);
        Assert.Equal(new[] { "煤球\n<color=green>解锁</color>" }, shown());
        Engine.Run(2.5f);
        Assert.Equal(new[] { "花卷\n<color=green>解锁</color>" }, shown());
    }
    #endregion

    #region Reminders
    [Fact]
    public void RemindersAreScheduledAtStartChangedOnRequestAndClearedOnResume()
    {
        Boot();
        PushNotificationManager push = PushNotificationManager.instance;
        Manager device = Manager.Instance;
        // Boot schedules fixed reminders 2, 3 and 4 at 86400, 259200 and 604800 seconds: one,
        // three and seven days.
        Assert.Contains(device.scheduled, n => n.id == 2 && n.seconds == 86400);
        Assert.Contains(device.scheduled, n => n.id == 3 && n.seconds == 259200);
        Assert.Contains(device.scheduled, n => n.id == 4 && n.seconds == 604800);

        // Returns the id it scheduled; removal here is by type.
        int id = push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.NEW, 60);
        Manager.ScheduledNotification reminder = device.scheduled.Single(n => n.id == id);
        Assert.Equal("Play now to get a new cat!", reminder.text);
        Assert.Equal(60, reminder.seconds);
        push.RemoveScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.NEW);
        Assert.DoesNotContain(device.scheduled, n => n.id == id);

        // Disabling turns off both local and push notifications; cancelling then empties the
        // schedule, fixed reminders included.
        push.SetNotificationsEnabled(false);
        Assert.False(device.notificationsEnabled);
        Assert.False(device.pushNotificationsEnabled);
        push.CancelAllNotifications();
        Assert.Empty(device.scheduled);

        Assert.False(string.IsNullOrEmpty(push.pushRegistrationId));
        device.badge = 3;
        int hidden = device.hideAllCount;
        // A pause and resume clears the badge and hides shown notifications.
        Engine.Pause(true);
        Engine.Pause(false);
        Assert.Equal(0, device.badge);
        Assert.True(device.hideAllCount > hidden);
    }

    [Fact]
    public void AddScheduledNotificationRefusesShortDelaysRepeatsAndKeepsOnePerType()
    {
        Boot();
        PushNotificationManager push = PushNotificationManager.instance;
        List<Manager.ScheduledNotification> scheduled = Manager.Instance.scheduled;
        int count = scheduled.Count;
        List<Manager.ScheduledNotification> fixedOnes = scheduled.ToList();

        // 9 s is under the 10 s minimum, so it returns -1 and schedules nothing.
        Assert.Equal(-1, push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.NEW, 9, true));
        Assert.Equal(count, scheduled.Count);

        int repeating = push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.SCHEDULE, 3600, true, 86400);
        Manager.ScheduledNotification reminder = scheduled.Single(n => n.id == repeating);
        Assert.Equal(("Meow..", "Let's Play!", 3600, 86400), (reminder.title, reminder.text, reminder.seconds, reminder.repeatSeconds));

        // A second MISSION reminder replaces the first, so each type keeps at most one.
        int first = push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.MISSION, 600);
        int second = push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.MISSION, 900);
        Assert.DoesNotContain(scheduled, n => n.id == first);
        Assert.Contains(scheduled, n => n.id == second && n.title == "New event is on.");

        // Removal by id works as well as by type.
        push.RemoveScheduledNotification(repeating);
        Assert.DoesNotContain(scheduled, n => n.id == repeating);
        // The counter's ids leave the fixed reminders as they were.
        Assert.All(fixedOnes, n => Assert.Contains(n, scheduled));
    }

    [Fact]
    public void DuringPlayAReminderAboutToFireIsCancelled()
    {
        Boot();
        PushNotificationManager push = PushNotificationManager.instance;
        int soon = push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.NEW, 15);
        int next = push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.SCHEDULE, 60);
        int later = push.AddScheduledNotification(PushNotificationManager.NOTIFICATIONTYPE.MISSION, 120);

        // The check starts the minimum delay (10 s) before the first one is due.
        Engine.Run(4f);
        // Due at 15 s, so its check starts at 5 s: still there at 4 s, cancelled by 6 s.
        Assert.Contains(Manager.Instance.scheduled, n => n.id == soon);
        Engine.Run(2f);
        Assert.DoesNotContain(Manager.Instance.scheduled, n => n.id == soon);
        Assert.Contains(Manager.Instance.scheduled, n => n.id == next);
        // Each later reminder is checked in turn.
        Engine.Run(50f);
        // By 56 s the 60 s reminder, checked from 50 s, is cancelled; the 120 s one is not checked
        // until 110 s.
        Assert.DoesNotContain(Manager.Instance.scheduled, n => n.id == next);
        Assert.Contains(Manager.Instance.scheduled, n => n.id == later);
    }
    #endregion

    #region Back key
    [Fact]
    public void BackKeyShowsTheBannerClosesSettingsAndQuitClearsTheBadge()
    {
        Boot();
        GameManager gm = GameManager.instance;
        // Escape on the menu asks for a banner ad, which is logged.
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Contains("[ad] BANNER", log.ToString());

        // With settings open, the quit UI call closes them instead and the scene returns to
        // MAINMENU.
        AudioManager.instance.ToggleAudioUI(true);
        gm.ToggleQuitGameUI(true);
        Engine.Run(0.6f);
        Assert.False(Get<GameObject>(AudioManager.instance, "audioSettingsUI").activeSelf);
        Assert.Equal("MAINMENU", Scene());

        Manager.Instance.badge = 2;
        gm.ConfirmQuitGame();
        Engine.Run(0.6f);
        Assert.Equal(0, Manager.Instance.badge);
    }

    [Fact]
    public void BackKeyClosesTheOpenPanelOfEachScene()
    {
        Boot();
        GameManager gm = GameManager.instance;
        ShopManager shop = ShopManager.instance;
        // Each pair opens a panel and returns it; the quit UI call must close it and return the
        // scene to MAINMENU.
        var cases = new (Action open, Func<GameObject> panel)[]
        {
            (() => shop.OpenShopMenu(0), () => Get<GameObject>(shop, "skinPageUI")),
            (() => shop.OpenShopMenu(1), () => Get<GameObject>(shop, "coinPageUI")),
            (() => gm.ToggleRateUsUi(true), () => gm.rateUsPanel),
            (() => gm.ShowLevelUpSequenceUI(), () => gm.levelUpSequenceUIPanel),
        };
        foreach (var c in cases)
        {
            c.open();
            Engine.Run(0.6f);
            Assert.True(c.panel().activeSelf);
            gm.ToggleQuitGameUI(true);
            Engine.Run(1f);
            Assert.False(c.panel().activeSelf);
            Assert.Equal("MAINMENU", Scene());
        }
    }
    #endregion

    #region Rate prompt
    [Fact]
    public void RatePromptShowsAtTheListedMatchCountAndConfirmOpensTheStore()
    {
        // One match played and not rated, so the match played here is the second, which is in the
        // list.
        SeedPlayer(1, 0);
        Boot();
        GameManager gm = GameManager.instance;
        PlayMatch(false);
        Engine.Run(3f);
        BackToMenu();
        Assert.True(gm.rateUsPanel.activeSelf);
        Assert.True(gm.rateAnim.GetCurrentAnimatorStateInfo(0).IsName(gm.rateAnimName[0]));
        Assert.Equal("RATE", Scene());

        gm.ConfirmRate();
        Engine.Run(0.5f);
        // The store link is written to the log rather than opened.
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.bumpercats", log.ToString());
        Assert.False(gm.rateUsPanel.activeSelf);
        // Index 11 of the player save, the rated flag, becomes 1, which keeps the prompt closed
        // afterwards.
        Assert.Equal("1", PlayerPrefs.GetString("player").Split('|')[11]);
    }

    [Theory]
    [InlineData(2, 0)]   // the third match is not in the list
    [InlineData(3, 1)]   // the fourth is, but the player has rated
    public void RatePromptStaysClosedOffTheListAndAfterRating(int _matchPlayed, int _rated)
    {
        SeedPlayer(_matchPlayed, _rated);
        Boot();
        PlayMatch(false);
        Engine.Run(3f);
        BackToMenu();

        Assert.False(GameManager.instance.rateUsPanel.activeSelf);
        Assert.Equal("MAINMENU", Scene());
    }
    #endregion

    #region Debug panel
    [Fact]
    public void DebugPanelSetsTheMapAddsCoinsUnlocksCatsAndClearsTheSave()
    {
        // Cats unlocked here stay owned after a restart.
        Boot();
        // Unlocks every cat, then restarts to show ownership was saved.
        Cheat.instance.OnUnlockAllCats();
        Restart();
        Assert.All(CatManager.instance.GetAllBumperCats(), c => Assert.True(c.owned > 0, c.id + " not owned"));

        GameManager gm = GameManager.instance;
        Cheat cheat = Cheat.instance;
        cheat.ToggleCheatInterface(true);
        Engine.Step();
        // Truncated: a 1/60 s frame gives 59.99...
        Assert.Matches(@"^FPS: (59|60)$", Find<Text>("fpsText").text);
        // Map override 1 and 50 coins, entered through the input fields and applied on close.
        Find<InputField>("mapModifierInput").text = "1";
        cheat.OnInputMapId();
        Find<InputField>("coinModifierInput").text = "50";
        cheat.OnInputCoinAmount();
        cheat.ToggleCheatInterface(false);
        Engine.Run(1f);
        Assert.False(cheat.cheatInterface.activeSelf);
        Assert.Equal("50", gm.coinAmountText.text);

        // Clearing empties the player and cats saves, but the map override set above still picks
        // the second map at the next start.
        cheat.OnClearPlayerData();
        Assert.Equal("", PlayerPrefs.GetString("player"));
        Assert.Equal("", PlayerPrefs.GetString("cats"));

        gm.OnStartButton();
        Engine.Run(1.5f);
        List<MapObject> maps = Get<List<MapObject>>(gm, "mapsAvailable");
        Assert.True(maps[1].mapModel.activeSelf);
        Assert.False(maps[0].mapModel.activeSelf);
    }

    [Fact]
    public void MapOverridesClearOnOpenAndTheProgressOverrideMovesTheSequence()
    {
        Boot();
        GameManager gm = GameManager.instance;
        Cheat cheat = Cheat.instance;
        cheat.ToggleCheatInterface(true);
        cheat.mapModifierInput.text = "7";
        cheat.OnInputMapId();
        // 7 is not a map index, so the override stays -1.
        Assert.Equal(-1, cheat.GetMapIndex());

        cheat.mapModifierInput.text = "0";
        cheat.OnInputMapId();
        // Reopening the panel clears the map override of 0 just set, so the map comes from the
        // progress override of 1.
        cheat.ToggleCheatInterface(true);
        cheat.mapProgressInput.text = "1";
        cheat.OnInputMapProgress();
        cheat.ToggleCheatInterface(false);
        gm.OnStartButton();
        Engine.Run(1.5f);

        Assert.True(Get<List<MapObject>>(gm, "mapsAvailable")[1].mapModel.activeSelf);
        Assert.Equal(1, gm.GetMapProgress());
        // The game's map progress is 1 after the start, while the cheat's own progress override
        // reads 0.
        Assert.Equal(0, cheat.GetMapProgress());
    }
    #endregion
}
