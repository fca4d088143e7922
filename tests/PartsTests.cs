/*
 * Runs single game components through the engine's frame loop and checks what they visibly do: a
 * bullet's motion, button animations and their gating by the daily panel, frame pacing, a pooled
 * flying reward, the ads singleton and a camera shake trigger. The bullet, limiter and shake tests
 * build bare objects with AddComponent. The others call Boot first so that GameManager,
 * DailyMissionManager and AdsController instances exist. Engine.Run and Engine.Step advance frames
 * between the calls and the asserts.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Parts that other objects use, run through the engine's frame loop.
/// </summary>
public class PartsTests : GameTest
{
    /// <summary>
    /// A yaw of 90 degrees turns forward to +x, so speed 2 for one second ends near x = 2 and z =
    /// 0, to two decimal places.
    /// </summary>
    [Fact]
    public void BulletMovesAlongItsForwardBySpeedPerSecond()
    {
        GameObject go = new GameObject("bullet");
        BumperCatBullet bullet = go.AddComponent<BumperCatBullet>();
        bullet.speed = 2f;
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);

        Engine.Run(1f);

        Assert.Equal(2f, go.transform.position.x, 2);
        Assert.Equal(0f, go.transform.position.z, 2);
    }

    /// <summary>
    /// Reads only animator layer 0 and matches the current state by name, so a transition still in
    /// progress counts as the state it is leaving.
    /// </summary>
    static bool Plays(ButtonPopper _popper, string _state) => _popper.animator.GetCurrentAnimatorStateInfo(0).IsName(_state);

    /// <summary>
    /// The order matters. A press plays the press state, a release returns to the default state,
    /// and a click pops. A second press while the pop plays must leave the pop state running.
    /// </summary>
    [Fact]
    public void StartButtonPressesRestsAndPopsButDoesNotPressWhilePopping()
    {
        Boot();
        ButtonPopper popper = GameManager.instance.startButton.GetComponent<ButtonPopper>();

        popper.OnPointerDown(null);
        Assert.True(Plays(popper, popper.pressAnimName));
        popper.OnPointerUp(null);
        Assert.True(Plays(popper, popper.defaultAnimName));
        popper.OnPointerClick(null);
        Assert.True(Plays(popper, popper.popAnimName));
        popper.OnPointerDown(null);
        Assert.True(Plays(popper, popper.popAnimName));
    }

    [Fact]
    public void CoinButtonAnimatesOnlyWhileTheCoinButtonMay()
    {
        Boot();
        ButtonPopper popper = GameManager.instance.getCoinButton.GetComponent<ButtonPopper>();

        // The daily panel stops the coin button's animation until it closes.
        DailyMissionManager.instance.OpenDailyMissionUI();
        popper.OnPointerDown(null);
        popper.OnPointerClick(null);
        // Both checks must fail, so neither the press nor the click may start an animation while
        // the panel is open.
        Assert.False(Plays(popper, popper.pressAnimName) || Plays(popper, popper.popAnimName));

        // The same press and click inputs now animate, which shows the earlier silence came from
        // the open panel.
        DailyMissionManager.instance.CloseDailyMissionUI();
        popper.OnPointerDown(null);
        Assert.True(Plays(popper, popper.pressAnimName));
        popper.OnPointerClick(null);
        Assert.True(Plays(popper, popper.popAnimName));
    }

    /// <summary>
    /// MaxFrames 30 paces the run by wall-clock time. MaxFrames 60 adds no sleep, and a value below
    /// the floor is raised to 4.
    /// </summary>
    [Fact]
    public void FrameRateLimiterBelowSixtySleepsEachFrameAndKeepsAFloorOfFour()
    {
        FrameRateLimiter limiter = new GameObject("limiter").AddComponent<FrameRateLimiter>();
        limiter.MaxFrames = 30;
        Stopwatch watch = Stopwatch.StartNew();
        // 30 frames at 30 a second take a second, the frames' own work included.
        Engine.Run(0.5f);
        Assert.InRange(watch.ElapsedMilliseconds, 900L, 5000L);

        limiter.MaxFrames = 60;
        watch.Restart();
        Engine.Run(0.5f);
        // At 60 the limiter does not sleep, so half a second of frames must finish within 300 ms
        // of real time.
        Assert.InRange(watch.ElapsedMilliseconds, 0L, 300L);

        limiter.MaxFrames = 1;
        watch.Restart();
        // One frame at the floor of 4 frames a second sleeps about 1000 / 4 = 250 ms, which is
        // checked against a lower bound of 220 ms.
        Engine.Step();
        Assert.Equal(4f, limiter.MaxFrames);
        Assert.InRange(watch.ElapsedMilliseconds, 220L, 5000L);
    }

    [Fact]
    public void FlyingRewardStartsAtItsSpawnPointInAnOffsetCanvasAndCallsBackOnce()
    {
        Boot();
        // A screen-space canvas stands at the middle of the screen, so anchored and world points differ.
        GameManager.instance.flyingRewardPocket.position = new Vector3(540f, 960f, 0f);
        FlyingRewards reward = GameManager.instance.GetPooledFlyingReward().GetComponent<FlyingRewards>();
        RectTransform rect = (RectTransform)reward.transform;
        int calls = 0;

        // The call takes the target (0, 800), the start (1, 1), 0.75 and a callback that counts
        // its calls. The asserts show that the start becomes the anchored position at once.
        reward.Initialize(new Vector2(0f, 800f), new Vector2(1f, 1f), 0.75f, null, () => calls++);
        Assert.Equal(new Vector2(1f, 1f), rect.anchoredPosition);
        Engine.Run(1f);

        // After one second the callback has fired once and the object is inactive. Its anchored
        // position lies within 40 units of the target.
        Assert.Equal(1, calls);
        Assert.False(reward.gameObject.activeSelf);
        Assert.InRange((rect.anchoredPosition - new Vector2(0f, 800f)).magnitude, 0f, 40f);
    }

    [Fact]
    public void AdsControllerKeepsOneInstanceAndShowAdsEnablesTheBlocker()
    {
        Boot();
        AdsController ads = AdsController.instance;
        GraphicRaycaster raycaster = Get<GraphicRaycaster>(ads, "raycaster");
        GameObject second = new GameObject("ads copy");
        // Adding a second controller after boot, then stepping one frame, tests that the existing
        // instance keeps its place.
        second.AddComponent<AdsController>();
        Engine.Step();

        Assert.Same(ads, AdsController.instance);
        // Unity's overloaded equality reports a destroyed object as null, so this passes only if
        // the copy was destroyed.
        Assert.True(second == null);
        Assert.False(raycaster.enabled);
        // The raycaster stays off until ShowAds returns true, and that call turns it on.
        Assert.True(ads.ShowAds("video", null));
        Assert.True(raycaster.enabled);
    }

    [Fact]
    public void CameraShakeProjectileSetsItsAnimatorTrigger()
    {
        // Needs no Boot, because only the component and an animator added by hand take part.
        CameraShakeProjectile shake = new GameObject("camera").AddComponent<CameraShakeProjectile>();
        shake.CamerShakeAnimator = shake.gameObject.AddComponent<Animator>();

        shake.ShakeCamera();

        // The animator's list of recorded triggers must hold exactly this one name, set once.
        Assert.Equal(new[] { "CameraShakeTrigger" }, shake.CamerShakeAnimator.triggers);
    }
}
