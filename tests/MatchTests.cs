/*
 * Plays whole matches through GameManager.instance, moving the engine on with Engine.Step and
 * Engine.Run and checking UI text, save strings and cat fields. StartMatch boots, presses start,
 * dismisses the newbie panel if it shows and waits for the match to start. Hold then zeroes enemy
 * agent speeds so that only the test moves cats. KnockOut, WinAll and LoseAndReject end a cat or a
 * match by teleporting cats onto a wall point rather than through physics. Private fields are read
 * by reflection through Get, and Enemies and Maps re-read them on each access, so a list a test
 * keeps is a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A match from the start button to the menu. Cats are placed by hand where an outcome
/// must not depend on the shuffled spawn points.
/// </summary>
public class MatchTests : GameTest
{
    /// <summary>
    /// KnockOut drops a cat here, and the fall is expected to register within 0.05 s.
    /// </summary>
    static readonly Vector3 wall = new Vector3(8.3f, 0f, 0f);

    static GameManager Gm => GameManager.instance;
    static BumperCat Player => CatManager.instance.GetMainMenuCat();
    /// <summary>
    /// Filters isEnemy out of the private in-match list in its current order, so the player's cat
    /// is never included.
    /// </summary>
    static List<BumperCat> Enemies => Get<List<BumperCat>>(Gm, "inMatchBumperCat").Where(c => c.isEnemy).ToList();
    static List<MapObject> Maps => Get<List<MapObject>>(Gm, "mapsAvailable");
    /// <summary>
    /// Yields every child's NotificationObject, active or not, so callers check activeSelf
    /// themselves.
    /// </summary>
    static IEnumerable<NotificationObject> Notices => Gm.notificationPocket.Cast<Transform>().Select(t => t.GetComponent<NotificationObject>());

    /// <summary>
    /// Checks _done before each step and stops early, so a condition that already holds costs no
    /// frame. Otherwise it steps up to _maxSeconds * 60 frames (600 for the default 10 s), then
    /// asserts, so a timeout fails the test instead of returning quietly.
    /// </summary>
    static void Until(Func<bool> _done, float _maxSeconds = 10f)
    {
        for (int i = 0; i < _maxSeconds * 60 && !_done(); i++)
        {
            Engine.Step();
        }
        Assert.True(_done());
    }

    /// <summary>
    /// Boot has already run 1 s; the 2.5 s after the start button lets setup finish before the
    /// newbie panel check, and only a fresh save's first match shows that panel. Passing false
    /// leaves enemies chasing, which the targeting and elite tests need.
    /// </summary>
    static void StartMatch(bool _hold = true)
    {
        Boot();
        Gm.OnStartButton();
        Engine.Run(2.5f);
        if (Gm.newbiePanel.activeSelf)
        {
            Gm.ToggleNewbiePanel(false);
        }
        Until(Gm.GetIsMatchStarted);
        if (_hold)
        {
            Hold();
        }
    }

    /// <summary>Enemies stand still, so only the test's own moves decide the outcome.</summary>
    static void Hold() => Enemies.ForEach(c => c.agent.speed = 0f);

    /// <summary>
    /// The player falls with no hitter; 1.1 s is the wait these tests use before the save-cat offer
    /// is up, and rejecting it goes to the loss result.
    /// </summary>
    static void LoseAndReject()
    {
        KnockOut(Player, -1);
        Engine.Run(1.1f);
        Gm.RejectToSaveCatWithAds();
    }

    /// <summary>
    /// Each enemy is credited to player number 0, the player's cat, so the player collects all five
    /// kills.
    /// </summary>
    static void WinAll() => Enemies.ForEach(c => KnockOut(c, 0));

    /// <summary>Puts the cat into the "Eliminate" wall at x = 9, after a hit by _hitter (-1: none).</summary>
    static void KnockOut(BumperCat _cat, int _hitter)
    {
        if (_hitter >= 0)
        {
            _cat.RegisterHitByPlayer(_hitter);
        }
        // Teleporting skips movement entirely; 0.05 s is enough for the fall to register, which
        // the assert checks at once.
        _cat.transform.position = wall;
        Engine.Run(0.05f);
        Assert.True(_cat.isEliminated);
    }

    static void AssertOnSpawnPoint(Vector3 _position)
    {
        // Always checks the first map's spawn points, so callers must be playing map 0, as a fresh
        // save does; a point within 0.01 units counts.
        Assert.Contains(Maps[0].availableSpawnPos, p => Vector3.Distance(p.position, _position) < 0.01f);
    }

    static void AssertHeading(float _degrees)
    {
        // Wraps the difference into [-180, 180) before the 0.5 degree check, so headings 360 apart
        // match: a yaw of 270 against -90 gives (360 % 360 + 540) % 360 - 180 = 0. The + 540 keeps
        // the left side positive, since C#'s % keeps the dividend's sign.
        Assert.InRange(((Player.transform.eulerAngles.y - _degrees) % 360f + 540f) % 360f - 180f, -0.5f, 0.5f);
    }

    static void SaveOf(string _exp, string _matchPlayed, string _rated, string _mapProgress)
    {
        // Fills the pipe-separated "player" save with fixed fields except index 3 (_exp), 10
        // (_matchPlayed), 11 (_rated) and 12 (_mapProgress); SaveOf("300", "1", "1", "1") gives
        // "玩家1|0|0|300|0|0|0||0|0|1|1|1|0|".
        PlayerPrefs.SetString("player", "玩家1|0|0|" + _exp + "|0|0|0||0|0|" + _matchPlayed + "|" + _rated + "|" + _mapProgress + "|0|");
    }

    [Fact]
    public void PlayPlacesNamedEnemiesOnSpawnPointsAndStartsAfterTheNewbiePanel()
    {
        Boot();
        Gm.OnStartButton();
        // Five seconds is well past StartMatch's 2.5 s, so the match is being held by the panel,
        // not still loading.
        Engine.Run(5f);
        // The very first match waits for the newbie panel.
        Assert.True(Gm.newbiePanel.activeSelf);
        Assert.False(Gm.GetIsMatchStarted());
        Assert.True(Maps[0].mapModel.activeSelf);
        Assert.False(Maps[1].mapModel.activeSelf);
        List<BumperCat> enemies = Enemies;
        // Enemies are numbered 1 to 5 in list order, leaving number 0 to the player.
        Assert.Equal(Gm.maxEnemyCount, enemies.Count);
        Assert.Equal(Enumerable.Range(1, 5), enemies.Select(e => e.playerNumber));
        // Six distinct positions and colours over five enemies and the player mean no two cats
        // share a spawn point or a colour.
        Assert.Equal(6, enemies.Append(Player).Select(c => c.transform.position).Distinct().Count());
        Assert.Equal(6, enemies.Append(Player).Select(c => c.currentColor).Distinct().Count());
        foreach (BumperCat cat in enemies.Append(Player))
        {
            AssertOnSpawnPoint(cat.transform.position);
        }
        Assert.Equal(5, enemies.Select(e => e.playerName).Distinct().Count());
        foreach (BumperCat enemy in enemies)
        {
            // Each enemy's name, label text and colour, and flag sprite are drawn from the
            // GameManager's private pools.
            Assert.Contains(enemy.playerName, Get<List<string>>(Gm, "enemyNames"));
            Assert.Equal(enemy.playerName, enemy.floatingText.text);
            Assert.Equal(enemy.currentColor, enemy.floatingText.color);
            Assert.Contains(enemy.floatingImage.sprite, Get<List<Sprite>>(Gm, "enemyFlag"));
        }

        // After the panel closes a countdown runs; the match must start within 3.5 s with every
        // enemy agent on, and the countdown panel is gone 0.4 s later.
        Gm.ToggleNewbiePanel(false);
        Engine.Run(1f);
        Assert.False(Gm.newbiePanel.activeSelf);
        Assert.True(Gm.countdownPanel.activeSelf);
        Until(Gm.GetIsMatchStarted, 3.5f);
        Assert.All(enemies, e => Assert.True(e.agent.enabled));
        Engine.Run(0.4f);
        Assert.False(Gm.countdownPanel.activeSelf);
    }

    [Fact]
    public void LaterMatchSkipsTheNewbiePanelAndTakesMapAndElitesFromTheSave()
    {
        // Rank 黄金 (exp 300) brings two rarity-1 enemies; map progress 1 picks the second map.
        SaveOf("300", "1", "1", "1");
        StartMatch(false);
        Assert.False(Gm.newbiePanel.activeSelf);
        // Map progress 1 shows the second map's model and hides the first.
        Assert.True(Maps[1].mapModel.activeSelf);
        Assert.False(Maps[0].mapModel.activeSelf);
        // Elites lead the enemy list: two of rarity 1, then three of rarity 0.
        Assert.Equal(new[] { 1, 1, 0, 0, 0 }, Enemies.Select(e => e.rarity));
    }

    [Fact]
    public void SteeringTurnsTheCatToScreenRightAndItRunsOnIntoTheEdge()
    {
        StartMatch();
        // A known start point for the straight run to the right.
        Player.transform.position = new Vector3(0f, 0f, -2f);
        // A touch, then one step later a point 200 pixels to the right, is a rightward drag, which
        // sets heading 90.
        Engine.Touch(540f, 1500f);
        Engine.Step();
        Engine.Touch(740f, 1500f);
        Engine.Run(0.05f);
        AssertHeading(90f);
        Vector3 turned = Player.transform.position;
        // After release the heading holds and the cat runs on: 1.4 units along +x in 0.5 s is 2.8
        // units/s, with z unchanged.
        Engine.Release();
        Engine.Run(0.5f);
        AssertHeading(90f);
        Assert.True((new Vector3(turned.x + 1.4f, 0f, turned.z) - Player.transform.position).magnitude < 0.01f);

        // Left running, the cat reaches the edge within 4 s, and 1.1 s after the fall the offer
        // panel is up.
        Until(() => Player.isEliminated, 4f);
        Engine.Run(1.1f);
        Assert.True(Gm.saveCatWatchAdPanel.activeSelf);
    }

    [Fact]
    public void StickHeadingIsTheDragAngleFromTheCameraYaw()
    {
        StartMatch();
        Gm.mainCharacterCam.transform.rotation = Quaternion.Euler(45f, 30f, 0f);
        (float x, float y, float heading)[] drags = { (340f, 1500f, -60f), (540f, 1500f, -60f) };
        foreach ((float x, float y, float heading) in drags)
        {
            Engine.Touch(540f, 1500f);
            Engine.Step();
            Engine.Touch(x, y);
            Engine.Run(0.05f);
            Assert.True(Player.GetIsDraggingBud());
            // A tap without a drag keeps the last heading.
            AssertHeading(heading);
            Engine.Release();
            Engine.Run(0.05f);
            Assert.False(Player.GetIsDraggingBud());
        }
    }

    [Fact]
    public void KnockOutByThePlayerCreditsKillFeedElimProgressAndMission()
    {
        // Seeds a KILL_3 mission at 0 of 3 that expires two hours from now, so it stays current
        // through the match.
        PlayerPrefs.SetString("dailymission", "0|" + DateTime.Now.AddHours(2) + "|KILL_3|0|3|");
        StartMatch();
        BumperCat victim = Enemies[0];
        KnockOut(victim, 0);
        Engine.Run(0.4f);

        // One point grows the player. Against the base values these tests show elsewhere (mass 1,
        // power 500, speed 2.8), each point adds 0.2 mass, 50 power and 0.2 speed.
        Assert.Equal(1, Player.point);
        Assert.Equal(1, Player.kill);
        Assert.Equal(1.2f, Player.transform.localScale.x, 3);
        Assert.Equal(550f, Player.collisionPower, 3);
        Assert.Equal(1.2f, Player.rigidbodyRef.mass, 3);
        Assert.Equal(3f, Player.agent.speed, 3);
        Assert.Equal("1", Gm.killCountText.text);
        Assert.True(Gm.killFeedText.gameObject.activeSelf);
        // The kill feed colours the victim's name with its currentColor as an RGB hex code.
        string hex = ColorUtility.ToHtmlStringRGB(victim.currentColor);
        Assert.Equal("你 击败了 <color=#" + hex + ">" + victim.playerName + "</color> \n <color=orange>+1</color>", Gm.killFeedText.text);
        // The same kill advances the elimination total, the progress of the cat with id CAT_2 and
        // the saved mission, now 1 of 3.
        Assert.Equal(1, Gm.GetTotalElimCount());
        Assert.Equal(1, CatManager.instance.GetBumperCatWithId("CAT_2").currentProgress);
        Assert.Contains("|KILL_3|1|3|", PlayerPrefs.GetString("dailymission"));
    }

    [Fact]
    public void KnockOutCreditGoesToAnEnemyHitterWithinThreeSecondsOnly()
    {
        StartMatch();
        // Hold only affects enemies, so the player is stopped by hand.
        Player.agent.speed = 0f;
        List<BumperCat> e = Enemies;

        // A hit older than 3 s credits nobody.
        e[0].RegisterHitByPlayer(0);
        // 3.1 s puts the hit just past the 3 s window.
        Engine.Run(3.1f);
        KnockOut(e[0], -1);
        Assert.Equal(0, Player.kill);
        Assert.Equal(0, e[0].deathOrder);

        // An enemy gets the victim's points + 1 and grows; the player's feed and count stay.
        e[2].point = 2;
        KnockOut(e[2], e[1].playerNumber);
        // e[1] had 0 points, so the victim's 2 plus 1 gives 3; at 50 power and 0.2 mass per point
        // that is 500 + 150 = 650 and 1 + 0.6 = 1.6.
        Assert.Equal(3, e[1].point);
        Assert.Equal(1, e[1].kill);
        Assert.Equal(650f, e[1].collisionPower, 3);
        Assert.Equal(1.6f, e[1].rigidbodyRef.mass, 3);
        // The uncredited fall above kept deathOrder 0; this one records 1.
        Assert.Equal(1, e[2].deathOrder);
        Assert.Equal("0", Gm.killCountText.text);
        Assert.False(Gm.killFeedText.gameObject.activeSelf);
        Assert.Equal(0, Gm.GetTotalElimCount());
    }

    [Fact]
    public void CatsThatMeetPushEachOtherApartWithTheirOwnPower()
    {
        StartMatch();
        Player.agent.speed = 0f;
        BumperCat a = Enemies[0], b = Enemies[1];
        // a pushes with 700 and b with the default 500, while b is twice as heavy.
        a.collisionPower = 700f;
        b.rigidbodyRef.mass = 2f;
        // 0.9 units apart is close enough to touch on the next physics step.
        a.transform.position = new Vector3(0f, 0f, -2f);
        b.transform.position = new Vector3(0.9f, 0f, -2f);
        Until(() => a.rigidbodyRef.velocity.x < 0f, 0.1f);

        // Force / mass * 0.02 s: 500 on a (mass 1), 700 on b (mass 2).
        Assert.Equal(-10f, a.rigidbodyRef.velocity.x, 2);
        Assert.Equal(7f, b.rigidbodyRef.velocity.x, 2);
        // Each records the other as last hitter, which a fall soon after would credit.
        Assert.Equal(b.playerNumber, a.GetLastHitByPlayerId());
        Assert.Equal(a.playerNumber, b.GetLastHitByPlayerId());
        Assert.False(a.agent.enabled);
        // The push lasts forceDuration (0.25 s): 12 or 13 physics steps at 17 units/s apart.
        Until(() => a.agent.enabled, 0.3f);
        // From a gap of 0.9, 12 steps of 0.02 s at 17 units/s add 4.08 (gap 4.98) and 13 add 4.42
        // (gap 5.32), hence 4.9 to 5.4.
        Assert.InRange(b.transform.position.x - a.transform.position.x, 4.9f, 5.4f);
        Assert.Equal(0f, b.rigidbodyRef.velocity.x);
    }

    [Fact]
    public void EnemiesChaseTheirTargetsAndPickAgainWhenATargetFalls()
    {
        // Not held here, so enemies move on their own.
        StartMatch(false);
        List<BumperCat> e = Enemies;
        Assert.All(e, c => Assert.True(c.target != null && c.target != c));
        Vector3 start = e[0].transform.position;
        Engine.Run(0.2f);
        // Heads for where its target is now, at its speed.
        Assert.True(Vector3.Distance(e[0].agent.steeringTarget, e[0].target.transform.position) < 0.1f);
        // 0.2 s at 2.8 units/s is the 0.56 units checked.
        Assert.Equal(0.56f, Vector3.Distance(start, e[0].transform.position), 1);

        // Pointing every other enemy at e[0] makes its fall force all of them to retarget.
        foreach (BumperCat chaser in e.Skip(1))
        {
            chaser.target = e[0];
        }
        KnockOut(e[0], -1);
        Assert.All(e.Skip(1), c => Assert.True(c.target != null && c.target != e[0] && c.target != c));

        // The refresh that a knock-out calls hands each standing enemy a target.
        e[1].target = null;
        Gm.RefreshAllActiveInMatchEnemyTarget();
        Assert.True(e[1].target != null && e[1].target != e[1]);
    }

    [Fact]
    public void EnemyRestsOnItsSpawnPointsAfterItsBumpLimitThenChasesAgain()
    {
        StartMatch();
        Player.agent.speed = 0f;
        BumperCat a = Enemies[0], b = Enemies[1];
        // Bumped together again and again; the limit is at most 5 bumps.
        BumperCat rested = null;
        // Six rounds cover a limit of up to five bumps; the loop ends at the first round in which
        // either cat is idle.
        for (int i = 0; i < 6 && rested == null; i++)
        {
            a.transform.position = new Vector3(0f, 0f, -2f);
            b.transform.position = new Vector3(0.9f, 0f, -2f);
            Engine.Run(0.05f);
            rested = new[] { a, b }.FirstOrDefault(c => Get<bool>(c, "isIdle"));
            // Each push ends after forceDuration; then both stand still again.
            Engine.Run(a.forceDuration);
            Hold();
        }
        Assert.NotNull(rested);
        // While resting the cat steers to a spawn point; it leaves idle within 2 s and its bump
        // count starts over at 0.
        Engine.Run(0.3f);
        AssertOnSpawnPoint(rested.agent.steeringTarget);
        Until(() => !Get<bool>(rested, "isIdle"), 2f);
        Assert.Equal(0, Get<int>(rested, "bumpedTime"));
    }

    [Fact]
    public void LastCatStandingWinsRankOneAndMovesTheMapOn()
    {
        StartMatch();
        WinAll();
        Until(() => Gm.resultPanel.activeSelf, 1.5f);
        // First place with five kills pays 120 exp and 100 coins.
        Assert.Equal("第1名", Gm.rankingText.text);
        Assert.Equal("5", Gm.totalKillText.text);
        Assert.Equal("+120", Gm.expGetText.text);
        Assert.Equal("+100", Gm.coinGetText.text);
        Assert.True(Gm.winHeader.activeSelf);
        // 1.1 s after the result the map progress is 1, the second map's platform shows and a
        // notice names it.
        Engine.Run(1.1f);
        Assert.Equal(1, Gm.GetMapProgress());
        Assert.True(Maps[1].platform.activeSelf);
        Assert.Contains(Notices, n => n.gameObject.activeSelf && n.notiText.text == "新地图解锁!\n<color=green>冰雪岛</color>");
    }

    [Fact]
    public void RejectedOfferLosesOnceRankedByEliminationOrderNamingTheHitter()
    {
        StartMatch();
        List<BumperCat> e = Enemies;
        KnockOut(e[0], -1);
        KnockOut(e[1], -1);
        // Two enemies fall before the player, so with six cats the player places 6 - 2 = 4th,
        // which pays 40 exp and 30 coins.
        KnockOut(Player, e[2].playerNumber);
        Engine.Run(1.1f);
        Gm.RejectToSaveCatWithAds();
        Engine.Run(3f);
        Assert.False(Gm.saveCatWatchAdPanel.activeSelf);
        Assert.Equal("第4名", Gm.rankingText.text);
        Assert.Equal("+40", Gm.expGetText.text);
        Assert.Equal("+30", Gm.coinGetText.text);
        Assert.Equal("<color=red>你被</color>\n<color=blue>" + e[2].playerName + "</color>击败了", Gm.loseHeader.text);
        Assert.True(Gm.loseHeader.gameObject.activeSelf);
        Assert.Equal(1, Gm.GetMatchPlayed());
    }

    [Fact]
    public void OfferRunningOutLosesOnceWithoutAHitter()
    {
        StartMatch();
        KnockOut(Player, -1);
        Engine.Run(1.1f);
        // The bar is full when the offer opens and about half empty 2 s later, so 4 more seconds
        // passes its end.
        Assert.Equal(1f, Gm.saveCatTimerProgressBar.fillAmount);
        Engine.Run(2f);
        Assert.InRange(Gm.saveCatTimerProgressBar.fillAmount, 0.4f, 0.6f);
        Assert.False(Gm.resultPanel.activeSelf);
        Engine.Run(4f);
        Assert.True(Gm.resultPanel.activeSelf);
        Assert.False(Gm.saveCatWatchAdPanel.activeSelf);
        // First out of six places 6th, and with no hitter the header names nobody.
        Assert.Equal("第6名", Gm.rankingText.text);
        Assert.Equal("<color=red>失败</color>", Gm.loseHeader.text);
        Assert.Equal(1, Gm.GetMatchPlayed());
    }

    [Fact]
    public void SavedCatGoesBackWithStandingEnemiesAndASecondFallLosesAtOnce()
    {
        StartMatch();
        BumperCat fallen = Enemies[0];
        // One enemy is gone before the save, so four enemies come back with the player.
        KnockOut(fallen, -1);
        KnockOut(Player, -1);
        Engine.Run(1.1f);
        Assert.True(Gm.saveCatWatchAdPanel.activeSelf);
        Gm.ConfirmToSaveCatWithAds();
        Until(() => Player.gameObject.activeSelf);
        Vector3 playerSpot = Player.transform.position;
        AssertOnSpawnPoint(playerSpot);
        Assert.False(Player.isEliminated);
        Until(() => Enemies[1].gameObject.activeSelf);
        List<Vector3> spots = Enemies.Skip(1).Select(c => c.transform.position).Append(playerSpot).ToList();
        spots.ForEach(AssertOnSpawnPoint);
        // The four standing enemies and the player land on five distinct spawn points.
        Assert.Equal(5, spots.Distinct().Count());
        Assert.False(fallen.gameObject.activeSelf);
        Engine.Run(0.5f);
        Assert.False(Gm.saveCatWatchAdPanel.activeSelf);
        Assert.True(Gm.GetIsMatchStarted());
        Assert.False(Gm.GetIsMatchEnded());

        // A second fall in the same match shows the result at once, with no offer.
        KnockOut(Player, -1);
        Assert.True(Gm.resultPanel.activeSelf);
        Engine.Run(1.5f);
        Assert.False(Gm.saveCatWatchAdPanel.activeSelf);
        Assert.True(Gm.loseHeader.gameObject.activeSelf);
    }

    [Fact]
    public void SavedCatFacingTheLastStandingEnemyHasNotWon()
    {
        StartMatch();
        // Every enemy but the first falls, so after the save the player faces one.
        Enemies.Skip(1).ToList().ForEach(c => KnockOut(c, -1));
        Engine.Run(0.45f);
        KnockOut(Player, -1);
        Engine.Run(1.1f);
        // The match's check each second (at 2 s) falls in the half second before the cat stands again.
        Gm.ConfirmToSaveCatWithAds();
        Engine.Run(2f);

        Assert.False(Gm.resultPanel.activeSelf);
        Assert.Equal(0, Gm.GetTotalGamesWon());
        Assert.False(Player.isEliminated);
        Assert.True(Gm.GetIsMatchStarted());
    }

    [Fact]
    public void DoubleRewardDoublesExpAndCoinsOnlyAfterTheVideo()
    {
        StartMatch();
        // Losing first out pays +20 exp and +10 coins, the base the doubling is checked against.
        LoseAndReject();
        Until(() => Gm.doubleRewardContainer.activeSelf, 3f);
        // With the video skipped the reward stays and the offer stays open for another try.
        SDK.skipVideo = true;
        Gm.WatchAdDoubleReward();
        Engine.Run(1f);
        Assert.Equal("+20", Gm.expGetText.text);
        Assert.True(Gm.doubleRewardContainer.activeSelf);

        // A watched video doubles both, closes the offer and stores 20 as the final coin reward.
        SDK.skipVideo = false;
        Gm.WatchAdDoubleReward();
        Engine.Run(1f);
        Assert.False(Gm.doubleRewardContainer.activeSelf);
        Assert.Equal("+40", Gm.expGetText.text);
        Assert.Equal("+20", Gm.coinGetText.text);
        Assert.Equal(20, Get<int>(Gm, "finalCoinReward"));
    }

    [Fact]
    public void QuitMatchFliesTheRewardsHomeAndAddsThem()
    {
        StartMatch();
        LoseAndReject();
        Until(() => Gm.quitMatchButton.gameObject.activeSelf, 3f);
        Gm.OnQuitMatchButton();
        List<FlyingRewards> rewards = Get<List<FlyingRewards>>(Gm, "flyingRewardPool");
        // The first pooled icon is a coin: it leaves the middle and lands on the coin counter; the
        // last callback adds the coins once.
        RectTransform coin = (RectTransform)rewards[0].transform;
        Until(() => coin.gameObject.activeSelf, 1f);
        Assert.InRange(coin.anchoredPosition.magnitude, 0f, 1.5f);
        // Six icons are in flight at once.
        Assert.Equal(6, rewards.Count(r => r.gameObject.activeSelf));
        Vector2 last = coin.anchoredPosition;
        // Keeps the coin's position from the last frame it was still active, so the landing point
        // is measured before the icon is hidden.
        Until(() =>
        {
            bool landed = !coin.gameObject.activeSelf;
            last = landed ? last : coin.anchoredPosition;
            return landed;
        }, 1f);
        Assert.InRange((last - (Vector2)Gm.coinBGRT.position).magnitude, 0f, 40f);
        Engine.Run(2f);

        Assert.DoesNotContain(rewards, r => r.gameObject.activeSelf);
        Assert.True(Gm.mainMenuCanvas.enabled);
        Assert.False(Gm.matchCanvas.enabled);
        // Sixth place's 10 coins and 20 exp are added and saved in fields 1 and 3 of the player
        // save.
        Assert.Equal("10", Gm.coinAmountText.text);
        Assert.Equal("20/100", Gm.expAmountText.text);
        Assert.StartsWith("玩家1|10|0|20|", PlayerPrefs.GetString("player"));
        // The player's cat returns to the menu spawn point and every enemy is hidden.
        Assert.Equal(Gm.mainCharacterSpawnPoint.position, Player.transform.position);
        Assert.All(Enemies, c => Assert.False(c.gameObject.activeSelf));
    }

    [Fact]
    public void WinOnTheLastMapPaysTheGrandPrixAndARankRiseOpensLevelUp()
    {
        // Map progress 1 is the last map here, so a win completes the sequence.
        SaveOf("90", "1", "1", "1");
        StartMatch();
        WinAll();
        Until(() => Gm.quitMatchButton.gameObject.activeSelf, 6f);
        Assert.Equal(0, Gm.GetMapProgress());
        Assert.Equal(1, Gm.GetGrandPrixCompletedCount());
        // After the last map the sequence starts again without a "new map" notice.
        Assert.DoesNotContain(Notices, n => n.notiText.text.StartsWith("新地图"));

        Gm.OnQuitMatchButton();
        Engine.Run(3f);
        // The save starts at 0 coins, so 600 is the 100 for first place plus the grand prix pay.
        Assert.Equal(600, Gm.GetCurrentCoin());
        // 90 + 120 exp raises the rank; the level-up panel opens after the return to the menu, and
        // closing it leaves the new rank name shown.
        Assert.True(Gm.levelUpSequenceUIPanel.activeSelf);
        Assert.Equal("白银", Gm.levelUpSequenceCurrentLevelName.text);
        Gm.CloseLevelUpSequenceUI();
        Assert.False(Gm.levelUpSequenceUIPanel.activeSelf);
        Assert.Equal("白银", Gm.rankNameText.text);
    }

    [Fact]
    public void CameraApproachesThenFollowsWithAnOffsetThatGrowsAndShakesOnASplash()
    {
        Boot();
        Gm.OnStartButton();
        Engine.Run(2.5f);
        Transform cam = Gm.mainCharacterCam.transform;
        // Before the match the camera sits exactly (0, 20, -20) from the player, then moves in
        // during the countdown.
        Assert.Equal(Player.transform.position + new Vector3(0f, 20f, -20f), cam.position);
        Gm.ToggleNewbiePanel(false);
        Engine.Run(1.5f);
        Assert.InRange(cam.position.y, 9f, 19f);
        Until(Gm.GetIsMatchStarted);
        Hold();
        Engine.Run(0.5f);
        // Once the match runs it follows at (0, 8.5, -8.5).
        Assert.True((cam.position - Player.transform.position - new Vector3(0f, 8.5f, -8.5f)).magnitude < 0.1f);

        BumperCat victim = Enemies[0];
        // The hit is registered a frame before the fall, so the player is credited and gains a
        // point.
        victim.RegisterHitByPlayer(0);
        Engine.Step();
        victim.transform.position = wall;
        Transform shake = cam.GetComponentInChildren<CameraShake>().transform;
        float moved = 0f;
        for (int i = 0; i < 6; i++)
        {
            Engine.Step();
            moved = Math.Max(moved, shake.localPosition.magnitude);
        }
        // The shake child moves by more than 0 but less than 0.1 units, and is back at zero 0.3 s
        // later.
        Assert.InRange(moved, 0.001f, 0.1f);
        Engine.Run(0.3f);
        Assert.Equal(Vector3.zero, shake.localPosition);
        // With the point gained, the follow offset has grown from 8.5 to 9 on y and z.
        Assert.True((cam.position - Player.transform.position - new Vector3(0f, 9f, -9f)).magnitude < 0.1f);
    }

    [Fact]
    public void PadPushesTheCatAwayAndAKnockedOutCatSplashesWithItsSound()
    {
        StartMatch();
        InteractableBump pad = GameObject.Find("mushroom").GetComponent<InteractableBump>();
        // Placed 0.9 units on -z of the pad and facing +z, so the cat runs into it.
        Player.transform.position = pad.transform.position + new Vector3(0f, 0f, -0.9f);
        Player.SetEulerAngleY(0f);
        Until(() => Player.rigidbodyRef.velocity.z < 0f, 0.1f);
        // One 0.02 s physics step of bumpPower on a mass-1 cat gives -bumpPower * 0.02 on z, and
        // the pad's sound plays as a one-shot.
        Assert.Equal(-pad.bumpPower * 0.02f, Player.rigidbodyRef.velocity.z, 2);
        Assert.Equal(AudioManager.instance.mushroomBumpSFX, Get<AudioSource>(AudioManager.instance, "sfxPlayer").lastOneShot);
        Engine.Run(0.3f);
        Assert.True(pad.transform.position.z - Player.transform.position.z > 3f);

        BumperCat victim = Enemies[0];
        KnockOut(victim, -1);
        // Exactly one pooled splash is active, within 0.2 units of the fallen cat, playing the
        // splash sound at the SFX maximum volume.
        GameObject splash = Get<List<GameObject>>(Gm, "splashGOPool").Single(s => s.activeSelf);
        Assert.True(Vector3.Distance(victim.transform.position, splash.transform.position) < 0.2f);
        AudioSource source = splash.GetComponent<AudioSource>();
        Assert.Equal(AudioManager.instance.splashSFX, source.lastOneShot);
        Assert.Equal(AudioManager.instance.GetSFXMaxVol(), source.volume);
    }
}
