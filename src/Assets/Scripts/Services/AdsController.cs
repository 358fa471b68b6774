using System;
using UnityEngine;

// the game's ads over the ad network: rewarded videos (add time, skip a skin) and interstitials
public class AdsController : MonoBehaviour
{
    static AdsController _instance;

    public enum RewardedVideoAction
    {
        AddTime,
        Skip
    }

    const string PREFS_DISABLE_INTERSTITIALS = "DisableInterstitials";

    // the network names no reward amount: the game's own GameSession.AdsAddTimeAmountSeconds is given
    const int NoRewardAmount = -1;

    // seconds of real time between two interstitials (and from the start / a new skin to the first one)
    public float IntersticialDelay = 60f;

    public event Action<bool> OnVideoRewardAvailabilityChanged;
    public event Action<RewardedVideoAction> OnVideoRewardSuccess;
    public event Action<bool> OnInterstitialAdsDisabledChanged;

    bool isInited;
    bool isStuffPaused;
    float lastInterstitialTime;

    public static AdsController Instance
    {
        get { return _instance; }
    }

    public AdsController()
    {
        _instance = this;
    }

    public static bool HasInternetConnection
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    // set by any purchase (no-ads, special offer, a skin) and kept over restarts
    public bool DisableInterstitials
    {
        get { return PlayerPrefsX.GetBool(PREFS_DISABLE_INTERSTITIALS, false); }
        set
        {
            PlayerPrefsX.SetBool(PREFS_DISABLE_INTERSTITIALS, value);
            PlayerPrefs.Save();
            if (OnInterstitialAdsDisabledChanged != null)
            {
                OnInterstitialAdsDisabledChanged(value);
            }
        }
    }

    public void Init()
    {
        if (isInited)
        {
            return;
        }
        isInited = true;
        lastInterstitialTime = Time.realtimeSinceStartup;
        AdNetwork.RewardedVideoAvailabilityChanged += OnNetworkVideoAvailabilityChanged;
        AdNetwork.Init();
    }

    void OnDestroy()
    {
        AdNetwork.RewardedVideoAvailabilityChanged -= OnNetworkVideoAvailabilityChanged;
    }

    void OnNetworkVideoAvailabilityChanged(bool available)
    {
        if (OnVideoRewardAvailabilityChanged != null)
        {
            OnVideoRewardAvailabilityChanged(available);
        }
    }

    public bool IsRewardedVideoAviable()
    {
        return isInited && AdNetwork.IsRewardedVideoReady();
    }

    // minutes of skin time a video gives; negative: GameSession.AdsAddTimeAmountSeconds
    public int GetRewardAmount()
    {
        return NoRewardAmount;
    }

    public void ShowRewardedVideo(RewardedVideoAction action)
    {
        if (!IsRewardedVideoAviable())
        {
            Debug.Log("Ads: no rewarded video for " + action);
            return;
        }

        PauseStuff();
        AdNetwork.ShowRewardedVideo(delegate(bool completed)
        {
            UnPauseStuff();
            if (completed && OnVideoRewardSuccess != null)
            {
                OnVideoRewardSuccess(action);
            }
        });
    }

    public void ShowInterstitial()
    {
        if (!isInited || DisableInterstitials)
        {
            return;
        }
        if (Time.realtimeSinceStartup - lastInterstitialTime < IntersticialDelay)
        {
            return;
        }
        if (!AdNetwork.IsInterstitialReady())
        {
            return;
        }

        // the network returns when the ad is closed
        PauseStuff();
        bool shown = AdNetwork.ShowInterstitial();
        UnPauseStuff();
        if (shown)
        {
            lastInterstitialTime = Time.realtimeSinceStartup;
        }
    }

    // a new main skin starts a new interstitial delay
    public void OnNewSkinPicked()
    {
        lastInterstitialTime = Time.realtimeSinceStartup;
    }

    // while an ad covers the game its sound is paused and the skin time stands still;
    // the game also calls UnPauseStuff on its next steps in case an ad's end was never told
    void PauseStuff()
    {
        if (isStuffPaused)
        {
            return;
        }
        isStuffPaused = true;
        if (SfxController.Instance)
        {
            SfxController.Instance.Pause();
        }
        if (GameSession.Instance)
        {
            GameSession.Instance.PauseTimer();
        }
    }

    public void UnPauseStuff()
    {
        if (!isStuffPaused)
        {
            return;
        }
        isStuffPaused = false;
        if (SfxController.Instance)
        {
            SfxController.Instance.Unpause();
        }
        if (GameSession.Instance)
        {
            GameSession.Instance.UnpauseTimer();
        }
    }
}
