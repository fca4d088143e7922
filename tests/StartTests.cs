/*
 * Drives the main menu through its public calls and checks what a player sees: the first start's
 * defaults and scheduled reminders, how the player save string in PlayerPrefs loads, name entry,
 * the menu cat's ad-paid growth and the video coin reward. Each test calls Boot, and most call
 * Restart to check what comes back from the saved string. The ad rewards are checked both when the
 * video finishes and when it is skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start, the name, the ad growth and the video coins, as the menu's buttons call them.
/// </summary>
public class StartTests : GameTest
{
    [Fact]
    public void StartShowsTheMenuSchedulesRemindersAndTheNextStartLoadsTheSave()
    {
        Boot();
        GameManager gm = GameManager.instance;

        // With no save, the loading panel is hidden and coins, exp, rank and name show their
        // defaults, and level 0 needs 100 exp.
        Assert.False(gm.loadingPanel.activeSelf);
        Assert.Equal("0", gm.coinAmountText.text);
        Assert.Equal("0/100", gm.expAmountText.text);
        Assert.Equal("青铜", gm.rankNameText.text);
        Assert.Equal("青铜", gm.mainMenuRankIcon.sprite.name);
        Assert.Equal("玩家1", gm.mainMenuName.text);
        Assert.Equal("v1.0.0 (1)", Find<Text>("versionText").text);
        // With no map progress, the first map's platform is the one shown.
        Assert.True(Get<List<MapObject>>(gm, "mapsAvailable")[0].platform.activeSelf);
        // The first cat stands in the menu, and the game music plays.
        Assert.Equal("CAT_0", CatManager.instance.GetMainMenuCat().id);
        AudioSource bgm = Get<AudioSource>(AudioManager.instance, "bgmPlayer");
        Assert.True(bgm.isPlaying);
        Assert.Same(AudioManager.instance.gameBGM, bgm.clip);
        // The reminders are numbered 2 to 4, with delays of one, three and seven days given in
        // seconds.
        Assert.Contains("[notification #2] in 86400 s: Meow.. Let's Play!", log.ToString());
        Assert.Contains("[notification #3] in 259200 s: The Cats want to play!", log.ToString());
        Assert.Contains("[notification #4] in 604800 s: Meow.. Let's Play!", log.ToString());
        // With no match played the first mission is the fifth of the list, with its reminder.
        Assert.Equal("PLAY_1", DailyMissionManager.instance.GetTodayMission().missionId);
        Assert.Contains(UTNotifications.Manager.Instance.scheduled, n => n.id == 5 && n.date.HasValue);

        // Coins and mission progress (as a match result adds it) made before quitting.
        gm.EarnCoin(120);
        DailyMissionManager.instance.UpdateTodayMission(1);
        Engine.Run(2f);
        Restart();

        // Both the coins and the mission progress come back from the save after the restart.
        Assert.Equal("120", GameManager.instance.coinAmountText.text);
        Assert.Equal(1, DailyMissionManager.instance.GetTodayMission().currentProgress);
        // The completed mission's alert comes back with it.
        Assert.True(Get<GameObject>(DailyMissionManager.instance, "alertGO").activeSelf);
    }

    [Fact]
    public void SavedProgressShowsExpWithinTheRankAndAShortSaveLoadsItsMissingSlotsAsZero()
    {
        // Level 1 with 150 exp, a day that has passed, map progress 1.
        PlayerPrefs.SetString("player", "Bob|75|1|150|0|0|1|" + DateTime.UtcNow.AddHours(-1) + "|0|0|1|0|1|0|");
        // The save is read as '|'-separated fields in this order: name, coins, level, exp and then
        // the rest.
        Boot();
        GameManager gm = GameManager.instance;

        Assert.Equal("Bob", gm.mainMenuName.text);
        Assert.Equal("75", gm.coinAmountText.text);
        Assert.Equal("白银", gm.rankNameText.text);
        // Exp shows within the rank: level 0 spans 100, so 150 in total leaves 50 of level 1's
        // 200, and the bar fills 50/200 = 0.25.
        Assert.Equal("50/200", gm.expAmountText.text);
        Assert.Equal(0.25f, gm.mainMenuExpBar.fillAmount, 3);
        // A map progress of 1 makes the second map's platform the active one.
        Assert.True(Get<List<MapObject>>(gm, "mapsAvailable")[1].platform.activeSelf);
        Assert.Equal(2, gm.GetDaysPlayed());
        Assert.False(gm.levelUpSequenceUIPanel.activeSelf);

        // An older, shorter save: the last rank shows MAX and the rest loads as 0.
        PlayerPrefs.SetString("player", "Amy|30|3|700");
        Restart();
        gm = GameManager.instance;
        Assert.Equal("钻石", gm.rankNameText.text);
        Assert.Equal("MAX", gm.expAmountText.text);
        Assert.Equal(0, gm.GetMatchPlayed());
        // A map progress of 0 puts the first map's platform back in place.
        Assert.True(Get<List<MapObject>>(gm, "mapsAvailable")[0].platform.activeSelf);
    }

    [Fact]
    public void NameShowsWhenSetIsKeptOverARestartAndAnEmptyNameIsNotSaved()
    {
        Boot();
        GameManager gm = GameManager.instance;
        Find<InputField>("nameInputField").text = "Mia";
        gm.OnNameInputFieldChange();
        // While a non-empty name is being typed, the menu name is hidden and the empty-name icon
        // stays off until SetName commits the name.
        Assert.False(gm.mainMenuName.gameObject.activeSelf);
        Assert.False(gm.nameInputFieldEmptyIcon.gameObject.activeSelf);
        gm.SetName();
        Assert.Equal("Mia", gm.mainMenuName.text);
        Assert.True(gm.mainMenuName.gameObject.activeSelf);

        Restart();
        gm = GameManager.instance;
        Assert.Equal("Mia", gm.mainMenuName.text);

        // An empty name shows the icon, and SetName with it leaves the menu name hidden and the
        // saved name as it was.
        gm.nameInputField.text = "";
        gm.OnNameInputFieldChange();
        Assert.True(gm.nameInputFieldEmptyIcon.gameObject.activeSelf);
        gm.SetName();
        Assert.True(gm.nameInputFieldEmptyIcon.gameObject.activeSelf);
        Assert.False(gm.mainMenuName.gameObject.activeSelf);
        Assert.StartsWith("Mia|", PlayerPrefs.GetString("player"));

        Restart();
        Assert.Equal("Mia", GameManager.instance.mainMenuName.text);

        // The save's separator is left out of a name, so the fields after it keep their places.
        GameManager.instance.nameInputField.text = "Mi|a";
        GameManager.instance.SetName();
        Restart();
        Assert.Equal("Mia", GameManager.instance.mainMenuName.text);
    }

    [Fact]
    public void AdGrowthGrowsTheMenuCatAndTheNextMatchStartsItStronger()
    {
        Boot();
        GameManager gm = GameManager.instance;
        BumperCat cat = CatManager.instance.GetMainMenuCat();

        gm.OnAdGrowthButton();
        Engine.Run(1f);
        // adGrowthSize 3 steps of 0.2 each.
        Assert.Equal(1.6f, cat.transform.localScale.x, 3);
        // Once the growth has been used, its button hides.
        Assert.False(gm.adGrowthButton.gameObject.activeSelf);

        // SetupMatch resets the cat, then grows it again by the same steps.
        gm.OnStartButton();
        Engine.Run(2f);
        Assert.Equal(1.6f, cat.transform.localScale.x, 3);
        // Each of the three steps adds 50 collision power, 0.2 mass and 0.2 agent speed to the
        // base of 500, 1 and 2.8, giving 650, 1.6 and 3.4.
        Assert.Equal(500f + 3 * 50f, cat.collisionPower, 3);
        Assert.Equal(1f + 3 * 0.2f, cat.rigidbodyRef.mass, 3);
        Assert.Equal(2.8f + 3 * 0.2f, cat.agent.speed, 3);
    }

    [Fact]
    public void VideoCoinAddsFiveHundredAfterTheAd()
    {
        Boot();
        GameManager.instance.VideoCoin();
        Engine.Run(2f);

        // The reward is saved without a restart, and the save's second field, the coin count,
        // reads 500.
        Assert.Equal("500", GameManager.instance.coinAmountText.text);
        Assert.StartsWith("玩家1|500|", PlayerPrefs.GetString("player"));
    }

    [Fact]
    public void SkippedVideoGivesNeitherCoinsNorGrowth()
    {
        Boot();
        GameManager gm = GameManager.instance;
        // With the video marked as skipped, both calls below must leave the coins at 0, the cat at
        // its base scale of 1 and the growth button shown.
        SDK.skipVideo = true;

        gm.VideoCoin();
        gm.OnAdGrowthButton();
        Engine.Run(2f);

        Assert.Equal(0, gm.GetCurrentCoin());
        Assert.Equal("0", gm.coinAmountText.text);
        Assert.Equal(1f, CatManager.instance.GetMainMenuCat().transform.localScale.x, 3);
        Assert.True(gm.adGrowthButton.gameObject.activeSelf);
    }
}
