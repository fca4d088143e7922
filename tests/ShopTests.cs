/*
 * Tests the skin shop and the coin shop through their public calls and simulated touches, reading
 * private UI fields by name through Get. Swipe and Spotlight move the line-up one cat per swipe.
 * SeedPlayer writes a save string before Boot, so progress tests start from chosen stats.
 * NoticesShown and Headers turn notices into sorted title lists that can be compared. Restart then
 * checks what PlayerPrefs keeps across a relaunch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Skin shop, coin shop, purchases, restore and unlocks by progress.
/// Line-up order as Bootstrap builds it: CAT_0 (owned), CAT_1 COIN 300, CAT_2 ELIM 3, CAT_3 WIN 1,
/// CAT_4 DAY 2, CAT_5 RANK 1, CAT_6 PLAY 3, CAT_7 IAP crowncat, BAL_0 IAP starpack.
/// </summary>
public class ShopTests : GameTest
{
    /// <summary>
    /// ButtonShown joins the names in this order, so a result holding two names separated by a
    /// comma shows that the state allowed more than one button.
    /// </summary>
    static readonly string[] unlockButtons = { "lockedButton", "unlockWithCoinButton", "equipThisButton", "unlockWithIAPButton", "unlockWithPackButton" };

    static ShopManager Shop => ShopManager.instance;
    static BumperCat SpotlightCat => Get<BumperCat>(Shop, "spotlightCat");

    static T Ui<T>(string _field)
    {
        return Get<T>(Shop, _field);
    }

    static bool Shown(string _field)
    {
        // The field may hold a GameObject or a Component, and both resolve to a GameObject. A null
        // field throws at the cast to Component.
        object ui = Get<object>(Shop, _field);
        // activeInHierarchy counts a button under a hidden parent as hidden, unlike activeSelf.
        return (ui as GameObject ?? ((Component)ui).gameObject).activeInHierarchy;
    }

    /// <summary>The unlock buttons on show, joined: the state allows exactly one.</summary>
    static string ButtonShown()
    {
        // An empty string means that no unlock button is on show.
        return string.Join(",", unlockButtons.Where(Shown));
    }

    static BumperCat Dummy(string _id)
    {
        return CatManager.instance.GetBumperCatWithId(_id);
    }

    static void Swipe(float _fromX, float _toX)
    {
        // Touch, move and release each get their own frame, so the shop sees a drag across two
        // frames. Moving from x 800 to 300 goes one cat forward, and the opposite direction goes
        // back.
        Engine.Touch(_fromX, 900f);
        Engine.Step();
        Engine.Touch(_toX, 900f);
        Engine.Step();
        Engine.Release();
        Engine.Step();
        // The extra second lets the line-up settle before the test reads the spotlight cat.
        Engine.Run(1f);
    }

    /// <summary>Swipes the line-up, one cat a swipe, until cat _index stands in the spotlight.</summary>
    static void Spotlight(int _index)
    {
        Shop.SetCanSwipe(true);
        // The counter starts from the shop's current index and then assumes every swipe moves
        // exactly one cat. For example, going from 0 to 2 takes two forward swipes. A swipe that
        // does not move the line-up would still end the loop, with the wrong cat in the spotlight.
        for (int at = Get<int>(Shop, "currentCatIndex"); at != _index; at += at < _index ? 1 : -1)
        {
            if (at < _index)
            {
                Swipe(800f, 300f);
            }
            else
            {
                Swipe(300f, 800f);
            }
        }
    }

    static void EarnCoins(int _amount)
    {
        GameManager.instance.EarnCoin(_amount);
        // The two seconds pass before any coin count is read.
        Engine.Run(2f);
    }

    /// <summary>Save string "player": name|coin|level|exp|won|elim|days|playTime|allAccess|noAds|played|rated|map|gp|.</summary>
    static void SeedPlayer(int _won, int _elim, int _level, float _exp, int _days, DateTime _playTime, int _allAccess, int _played)
    {
        // Coin, noAds, rated, map and gp are always written as 0, and the string ends with a
        // trailing bar. playTime goes through DateTime.ToString() in the current culture. For
        // example, SeedPlayer(0, 1, …) gives an elim count of 1, so CAT_2 shows 1 of 3.
        PlayerPrefs.SetString("player", string.Join("|", "玩家1", 0, _level, _exp, _won, _elim, _days, _playTime.ToString(), _allAccess, 0, _played, 0, 0, 0) + "|");
    }

    /// <summary>Cat names on the notices shown now, in ordinal order.</summary>
    static string[] NoticesShown()
    {
        // Only active notices under the pocket count. Queued or hidden notices are left out.
        return Headers(GameManager.instance.notificationPocket.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<NotificationObject>()));
    }

    static string[] Headers(IEnumerable<NotificationObject> _notices)
    {
        // The title is the first line of the notice text. An ordinal sort lets the result be
        // compared with Sorted(...) whatever order the notices were shown in.
        return _notices.Select(n => n.notiText.text.Split('\n')[0]).OrderBy(s => s, StringComparer.Ordinal).ToArray();
    }

    static string[] Sorted(params string[] _names)
    {
        return _names.OrderBy(s => s, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void SkinShopShowsSpotlightCatSwipesBothWaysAndCloses()
    {
        Boot();
        Shop.OpenShopMenu(0);
        Engine.Run(1f);
        Assert.True(Ui<Canvas>("shopCanvas").enabled);
        Assert.False(GameManager.instance.mainMenuCanvas.enabled);
        Assert.Equal("小白", Ui<Text>("bumperCatNameText").text);
        // CAT_0 is owned from the start, so only the equip button may show.
        Assert.Equal("equipThisButton", ButtonShown());

        Shop.SetCanSwipe(true);
        // One forward swipe reaches CAT_1, a COIN cat costing 300, so the coin button and its
        // price show.
        Swipe(800f, 300f);
        Assert.Equal("小橘", Ui<Text>("bumperCatNameText").text);
        Assert.Equal("用金币解锁", Ui<Text>("unlockDescription").text);
        Assert.Equal("unlockWithCoinButton", ButtonShown());
        Assert.Equal("300", Ui<Text>("unlockWithCoinCostText").text);

        // Swiping back returns to CAT_0.
        Swipe(300f, 800f);
        Assert.Equal("CAT_0", SpotlightCat.id);

        Shop.OnCloseShopMenuButton();
        Engine.Run(1f);
        // Closing the shop must disable the canvas and hide the skin page, then restore the main
        // menu and the MAINMENU scene.
        Assert.False(Ui<Canvas>("shopCanvas").enabled);
        Assert.False(Shown("skinPageUI"));
        Assert.True(GameManager.instance.mainMenuCanvas.enabled);
        Assert.Equal("MAINMENU", Get<string>(GameManager.instance, "currentScene"));
    }

    // The button and progress each cat state allows; the drag stops at both ends of the line-up.
    [Fact]
    public void SpotlightShowsProgressAndTheButtonItsStateAllows()
    {
        // Only the elim count is 1. Every other stat is zero, and playTime lies a day ahead.
        SeedPlayer(0, 1, 0, 0f, 0, DateTime.UtcNow.AddDays(1), 0, 0);
        Boot();
        // Progress is updated before the shop opens, so the spotlight can show it.
        CatManager.instance.UpdateDummyCatProgress();
        Shop.OpenShopMenu(0);
        Shop.SetCanSwipe(true);
        // A backward swipe while already at index 0 must leave CAT_0 in place.
        Swipe(300f, 800f);
        Assert.Equal("CAT_0", SpotlightCat.id);

        Spotlight(2); // ELIM 1 of 3
        Assert.True(Shown("progressBarGO"));
        Assert.Equal("1 / 3", Ui<Text>("unlockProgressText").text);
        // One elimination out of three gives a fill of about 0.333.
        Assert.Equal(1f / 3f, Ui<Image>("unlockProgressBar").fillAmount, 3);
        Assert.Equal("lockedButton", ButtonShown());

        Spotlight(8); // IAP: the pack button with its price, no progress
        Assert.False(Shown("progressBarGO"));
        Assert.Equal("unlockWithPackButton", ButtonShown());
        Assert.Equal("¥18", Ui<Text>("unlockWithPackCostText").text);

        // From the last cat, a backward then a forward swipe must come back to BAL_0.
        Swipe(300f, 800f);
        Swipe(800f, 300f);
        Assert.Equal("BAL_0", SpotlightCat.id);
    }

    // A flagged cat shows the badge; the flag goes once it was seen and the shop closed.
    [Fact]
    public void NewBadgeShowsUntilSeenAndTheShopCloses()
    {
        Boot();
        CatManager.instance.AddCatToAlert("CAT_1");
        Shop.OpenShopMenu(0);
        // CAT_0 is in the spotlight, so CAT_1's badge stays hidden.
        Assert.False(Shown("newSkinGO"));
        // Closing before CAT_1 was seen must keep its flag and the shop alert.
        Shop.CloseSelectedShopMenu(0);
        Assert.True(CatManager.instance.CheckForCatIdInAlert("CAT_1"));
        Assert.True(Get<GameObject>(CatManager.instance, "alertGO").activeSelf);

        Shop.OpenShopMenu(0);
        Spotlight(1);
        Assert.True(Shown("newSkinGO"));
        Spotlight(0);
        Assert.False(Shown("newSkinGO"));
        // This close follows a view of CAT_1, so the flag is cleared. The saved "alert" string
        // ends up empty.
        Shop.OnCloseShopMenuButton();
        Engine.Run(1f);
        Assert.False(CatManager.instance.CheckForCatIdInAlert("CAT_1"));
        Assert.False(Get<GameObject>(CatManager.instance, "alertGO").activeSelf);
        Assert.Equal("", PlayerPrefs.GetString("alert"));
    }

    [Fact]
    public void CoinUnlockPaysOwnsLerpsAndIsKeptOverRestart()
    {
        Boot();
        EarnCoins(500);
        Shop.OpenShopMenu(0);
        Spotlight(1);

        // 500 − 300 leaves 200. The spotlight cat starts its material lerp, and the lerp is off
        // again after a second.
        Shop.UnlockThisCatWithCoin();
        Assert.Equal(200, GameManager.instance.GetCurrentCoin());
        Assert.Equal(1, Dummy("CAT_1").owned);
        Assert.True(SpotlightCat.modelMaterialLerpRef[0].enabled);
        Assert.Equal("equipThisButton", ButtonShown());
        Engine.Run(1f);
        Assert.False(SpotlightCat.modelMaterialLerpRef[0].enabled);

        // Both the ownership and the lower coin count must survive a restart.
        Restart();
        Assert.Equal(1, Dummy("CAT_1").owned);
        Assert.Equal(200, GameManager.instance.GetCurrentCoin());
    }

    // Short of coins: no unlock, the video coins are offered; the coin shop's ad pays only when watched.
    [Fact]
    public void RewardedCoinsArePaidOnlyForAWatchedVideo()
    {
        Boot();
        EarnCoins(100);
        Shop.OpenShopMenu(0);
        Spotlight(1);
        // 100 coins cannot pay 300. Instead a rewarded video plays, and the log line and the rise
        // to 600 show that 500 coins were paid for it. The cat stays locked.
        Shop.UnlockThisCatWithCoin();
        Engine.Run(2f);
        Assert.Contains("[ad] rewarded video watched", log.ToString());
        Assert.Equal(600, GameManager.instance.GetCurrentCoin());
        Assert.Equal(0, Dummy("CAT_1").owned);
        Assert.Equal("unlockWithCoinButton", ButtonShown());

        // With the video skipped, the coin shop's ad must pay nothing, so the count stays at 600.
        SDK.skipVideo = true;
        Shop.OnWatchAdToEarnCoin();
        Engine.Run(3f);
        Assert.Equal(600, GameManager.instance.GetCurrentCoin());
    }

    [Fact]
    public void EquipMakesSpotlightCatTheMenuCatKeptOverRestart()
    {
        Boot();
        // The pack is bought first, so BAL_0 is owned and can be equipped.
        Shop.BuyIAP("com.lifebelt.starpack");
        Shop.OpenShopMenu(0);
        Spotlight(8);

        Shop.UseThisCat();
        Engine.Run(1f);
        Assert.Equal("BAL_0", CatManager.instance.GetMainMenuCat().id);
        // Equipping closes the skin page.
        Assert.False(Shown("skinPageUI"));

        Restart();
        Assert.Equal("BAL_0", CatManager.instance.GetMainMenuCat().id);
        Transform spot = Get<Transform>(CatManager.instance, "mainMenuCatPos");
        // After a restart the menu spot must hold exactly one cat model.
        Assert.Equal(1, spot.childCount);
    }

    // Bought from its skin-page button, the pack owns its cats at once without a "new" flag.
    [Fact]
    public void PackAndSingleCatBoughtFromTheSkinPageAreOwned()
    {
        Boot();
        Shop.OpenShopMenu(0);
        Spotlight(8);
        // Buying the pack from the skin page owns BAL_0 at once, and GetIntAds becomes 1 as well.
        // No alert flag is raised.
        Shop.UnlockThisCatWithPack();
        Assert.Equal(1, Dummy("BAL_0").owned);
        Assert.Equal(1, SpotlightCat.owned);
        Assert.True(SpotlightCat.modelMaterialLerpRef[0].enabled);
        Assert.Equal("equipThisButton", ButtonShown());
        Assert.Equal(1, GameManager.instance.GetIntAds());
        Assert.False(CatManager.instance.CheckForCatIdInAlert("BAL_0"));

        Spotlight(7);
        // CAT_7 is bought on its own through its IAP button and is still owned after the restart.
        Shop.UnlockThisCatWithIAP();
        Assert.Equal(1, Dummy("CAT_7").owned);
        Assert.Equal("equipThisButton", ButtonShown());
        Restart();
        Assert.Equal(1, Dummy("CAT_7").owned);
    }

    // Each item type from the menu: no ads, pack (flagged new), coin pack, all access; unknown ids grant nothing.
    [Fact]
    public void BuyIAPAppliesEachItemTypeAndHidesItsOffers()
    {
        Boot();
        // An id the shop does not know grants nothing, and GetIntAds stays 0.
        Shop.BuyIAP("com.lifebelt.unknown");
        Assert.Equal(0, GameManager.instance.GetIntAds());

        Shop.BuyIAP("com.lifebelt.noads");
        Assert.Equal(1, GameManager.instance.GetIntAds());
        // Buying no ads hides only the main-menu no-ads button, so the star pack offer stays.
        Assert.False(GameManager.instance.mainMenuNoAdsIAPButton.gameObject.activeSelf);
        Assert.True(Ui<Button>("starPackButton").gameObject.activeSelf);

        Shop.BuyIAP("com.lifebelt.starpack");
        Assert.Equal(1, Dummy("BAL_0").owned);
        // Bought from the menu, the pack does flag BAL_0 as new, and its button is hidden.
        Assert.True(CatManager.instance.CheckForCatIdInAlert("BAL_0"));
        Assert.False(Ui<Button>("starPackButton").gameObject.activeSelf);

        Shop.BuyIAP("com.lifebelt.coinst1");
        // The coin pack pays 1000 coins once three seconds have passed.
        Engine.Run(3f);
        Assert.Equal(1000, GameManager.instance.GetCurrentCoin());

        Shop.BuyIAP("com.lifebelt.allaccess");
        Assert.All(CatManager.instance.GetAllBumperCats(), c => Assert.Equal(1, c.owned));
        Assert.Equal(1, GameManager.instance.GetAllAccess());
        Assert.False(Ui<Button>("allAccessPackButton").gameObject.activeSelf);
        // The saved inventory lists the no-ads, star pack and all-access ids in purchase order.
        // Neither the coin pack nor the unknown id appears.
        Assert.Equal("com.lifebelt.noads|com.lifebelt.starpack|com.lifebelt.allaccess|", PlayerPrefs.GetString("iapinventory"));
    }

    [Fact]
    public void CoinShopShowsPricesPaysTheWatchedAdAndCloses()
    {
        Boot();
        Shop.OpenShopMenu(1);
        Engine.Run(1f);
        Assert.Equal("¥6", Ui<Text>("watchAdEarnCoinText").text);
        Assert.Equal("¥18", Ui<Text>("starPackPriceText").text);
        Assert.Equal("¥68", Ui<Text>("allAccessPriceText").text);
        Assert.True(Shown("starPackContainer") && Shown("allAccessContainer") && Shown("watchAdEarnCoinContainer"));
        // The get-coin button is not interactable while the coin shop is open, and closing the
        // shop makes it interactable again.
        Assert.False(GameManager.instance.getCoinButton.interactable);

        Shop.OnWatchAdToEarnCoin();
        Engine.Run(2f);
        // A watched ad in the coin shop pays 300 coins.
        Assert.Equal(300, GameManager.instance.GetCurrentCoin());

        Shop.CloseSelectedShopMenu(1);
        Assert.False(Shown("coinPageUI"));
        Assert.True(GameManager.instance.getCoinButton.interactable);
        Assert.Equal("MAINMENU", Get<string>(GameManager.instance, "currentScene"));
    }

    // The store inventory outlives lost progress; restore re-applies it after a restart and saves it.
    [Fact]
    public void RestoreReappliesSavedPurchasesAfterRestart()
    {
        Boot();
        Shop.BuyIAP("com.lifebelt.allaccess");
        // Only the cat and player saves are wiped. The "iapinventory" string survives, so after
        // the restart nothing is owned, but the record of purchases remains.
        PlayerPrefs.SetString("cats", "");
        PlayerPrefs.SetString("player", "");
        Restart();
        Assert.Equal(0, Dummy("BAL_0").owned);
        Assert.Equal(0, GameManager.instance.GetAllAccess());

        // The restore re-applies no ads and all access from the saved inventory, and the
        // all-access offer is hidden.
        Shop.RestoreIAPLocally();
        Assert.Equal(1, GameManager.instance.GetIntAds());
        Assert.Equal(1, GameManager.instance.GetAllAccess());
        Shop.OpenShopMenu(1);
        Engine.Run(1f);
        Assert.False(Shown("allAccessContainer"));

        // A second restart must still find every cat owned, so the restore saved what it applied.
        Restart();
        Assert.All(CatManager.instance.GetAllBumperCats(), c => Assert.Equal(1, c.owned));
        Assert.Equal(1, GameManager.instance.GetAllAccess());
    }

    // The second day played unlocks the DAY cat at start, with its notice and the shop alert.
    [Fact]
    public void SecondDayPlayedUnlocksTheDayCatAtStart()
    {
        // The save holds one day played and a playTime a minute in the past. Booting must count
        // this as the second day and unlock CAT_4, a DAY cat that needs 2 days.
        SeedPlayer(0, 0, 0, 0f, 1, DateTime.UtcNow.AddMinutes(-1), 0, 0);
        Boot();
        Assert.Equal(1, Dummy("CAT_4").owned);
        Assert.Equal(new[] { "雪球" }, NoticesShown());
        Assert.True(Get<GameObject>(CatManager.instance, "alertGO").activeSelf);
        Assert.Equal("CAT_4|", PlayerPrefs.GetString("alert"));
        // The cats save must hold the entry "CAT_4,2,1|".
        Assert.Contains("CAT_4,2,1|", PlayerPrefs.GetString("cats"));
    }

    // Every type at its maxProgress is owned with its own notice (WIN and PLAY queued for the result);
    // below it only progress moves; a second check announces nothing.
    [Fact]
    public void ProgressUnlocksEachTypeOnceAtMaxProgress()
    {
        // The save holds won 1, elim 3, level 1, exp 100, days 1, all access 1 and played 3, with
        // playTime a day ahead, so no new day is counted.
        SeedPlayer(1, 3, 1, 100f, 1, DateTime.UtcNow.AddDays(1), 1, 3);
        Boot();
        CatManager.instance.UpdateDummyCatProgress();

        // CAT_4 shows a day progress of 1 of 2 and stays locked.
        Assert.Equal(1, Dummy("CAT_4").currentProgress);
        Assert.Equal(0, Dummy("CAT_4").owned);
        string[] unlocked = { "CAT_2", "CAT_3", "CAT_5", "CAT_6", "CAT_7", "BAL_0" };
        Assert.All(unlocked, id => Assert.Equal(1, Dummy(id).owned));
        // Six cats were unlocked, so six alerts are set. Four of their notices show now, and two
        // more are queued in standByNotification.
        Assert.Equal(6, CatManager.instance.GetCatAlertCount());
        Assert.Equal(Sorted("阿花", "大黄", "皇冠猫", "气球猫"), NoticesShown());
        List<NotificationObject> queued = Get<List<NotificationObject>>(GameManager.instance, "standByNotification");
        Assert.Equal(Sorted("煤球", "花卷"), Headers(queued));

        Engine.Run(3f);
        // A second check after three seconds must announce nothing new, leaving the queue at two
        // and the alert count at six.
        CatManager.instance.UpdateDummyCatProgress();
        Assert.Empty(NoticesShown());
        Assert.Equal(2, queued.Count);
        Assert.Equal(6, CatManager.instance.GetCatAlertCount());
    }
}
