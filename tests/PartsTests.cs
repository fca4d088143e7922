using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Parts that other objects use, run through the engine's frame loop.
/// </summary>
public class PartsTests : GameTest
{
    [Fact]
    public void FlyingRewardFliesToItsTargetCallsBackOnceAndHides()
    {
        GameObject go = new GameObject("reward", typeof(RectTransform));
        FlyingRewards reward = go.AddComponent<FlyingRewards>();
        reward.thisRewardImage = go.AddComponent<Image>();
        RectTransform rect = (RectTransform)go.transform;
        int calls = 0;

        reward.Initialize(new Vector2(300f, 400f), Vector2.zero, 0.75f, null, () => calls++, 0);
        Engine.Run(0.5f);
        Assert.True(go.activeSelf);
        Assert.Equal(0, calls);
        Assert.InRange(rect.anchoredPosition.y, -500f, 399f);

        Engine.Run(1f);
        Assert.False(go.activeSelf);
        Assert.Equal(1, calls);
        Assert.InRange((rect.anchoredPosition - new Vector2(300f, 400f)).magnitude, 0f, 40f);
    }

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
}
