// Stand-in for the ad network SDK: it logs each ad it is asked to show. A rewarded video counts as
// watched unless a test sets skipVideo.
using System;
using UnityEngine;

public enum ADType
{
    inGame,
    BANNER,
    REWARDED,
    SIDEBAR,
    INTERSTITIAL,
    RECTANGLE_BIG
}

public class SDK
{
    /// <summary>Set only by a test: the viewer skips the next rewarded videos.</summary>
    public static bool skipVideo;

    static readonly SDK instance = new SDK();
    public static SDK GetInstence() => instance;

    public static void ShowAD(ADType _type)
    {
        Debug.Log("[ad] " + _type);
    }

    public void ShowADVideo(Action _onWatched, Action _onFailed)
    {
        Debug.Log("[ad] rewarded video" + (skipVideo ? " skipped" : " watched"));
        if (skipVideo)
        {
            _onFailed?.Invoke();
        }
        else
        {
            _onWatched?.Invoke();
        }
    }
}
