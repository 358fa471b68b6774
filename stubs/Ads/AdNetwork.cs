// Stand-in for the ad network SDK behind AdsController (rewarded videos and interstitials): there is no ad
// server here, so no ad is ever loaded or ready. Only a test's own call (TestLoadRewardedVideo) makes one
// rewarded video ready and decides whether it is watched to the end.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AdNetwork
{
    // raised with true when a rewarded video becomes ready, false when it is no longer ready
    public static event Action<bool> RewardedVideoAvailabilityChanged;

    static bool initialized;
    static bool testVideoLoaded;
    static bool testVideoCompletes;
    static List<string> shown = new List<string>();

    public static void Init()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;
        Debug.Log("Ads: initialized");
        if (IsRewardedVideoReady())
        {
            RaiseAvailability(true);
        }
    }

    public static bool IsRewardedVideoReady()
    {
        return initialized && testVideoLoaded;
    }

    // onFinished(true) when the video was watched to the end (the reward is earned), false otherwise;
    // answered before this call returns
    public static void ShowRewardedVideo(Action<bool> onFinished)
    {
        bool completed = false;
        if (IsRewardedVideoReady())
        {
            testVideoLoaded = false;
            completed = testVideoCompletes;
            shown.Add("rewarded");
            Debug.Log("Ads: rewarded video shown, " + (completed ? "completed" : "closed early"));
            RaiseAvailability(false);
        }
        else
        {
            Debug.Log("Ads: no rewarded video ready");
        }
        if (onFinished != null)
        {
            onFinished(completed);
        }
    }

    public static bool IsInterstitialReady()
    {
        return false;
    }

    // true when an interstitial was shown
    public static bool ShowInterstitial()
    {
        Debug.Log("Ads: no interstitial ready");
        return false;
    }

    // tests: the ads shown, oldest first ("rewarded")
    public static IList<string> Shown
    {
        get { return shown; }
    }

    // TESTS ONLY: one rewarded video is loaded; when shown it is watched to the end if completes is true.
    // Nothing in the game or the example calls this.
    public static void TestLoadRewardedVideo(bool completes)
    {
        bool wasReady = IsRewardedVideoReady();
        testVideoLoaded = true;
        testVideoCompletes = completes;
        if (!wasReady && IsRewardedVideoReady())
        {
            RaiseAvailability(true);
        }
    }

    static void RaiseAvailability(bool available)
    {
        if (RewardedVideoAvailabilityChanged != null)
        {
            RewardedVideoAvailabilityChanged(available);
        }
    }
}
