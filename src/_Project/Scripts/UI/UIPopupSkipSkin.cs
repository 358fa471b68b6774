/*
 * Popup that lets the player skip the skin wait by watching a rewarded video, or roll directly
 * while the special offer is on. While enabled, it listens for video rewards and for skin-timer
 * ticks that update the countdown label. Show chooses between the roll and ad layouts and
 * subscribes to ad availability, which OnClose removes. A successful Skip reward closes the popup
 * and opens the skins machine.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UIPopupSkipSkin : UIPopup
{
	public Text lbl_time;
    public Text lbl_timeleft;
    public Text lbl_ready;
    
	public GameObject adsOn;
	public GameObject adsOff;

    public Button btn_ads;
    public Button btn_roll;


    protected override void OnEnable()
	{
		base.OnEnable();

        // These subscriptions pair with the removals in OnDisable, so rewards and timer ticks
        // reach this popup only while it is active.
        AdsController.Instance.OnVideoRewardSuccess += RewardedVideoSuccess;
		GameSession.Instance.OnSkinTimeLeftChanged += OnSkinTimeChanged;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

        AdsController.Instance.OnVideoRewardSuccess -= RewardedVideoSuccess;
		GameSession.Instance.OnSkinTimeLeftChanged -= OnSkinTimeChanged;
	}

	public void OnSkipSkinClick()
	{
		string event_id = "Btn ads new pick";
		var event_params = new Dictionary<string, string>();
		event_params.Add(AnalyticsParams.SCREEN, "POPUP_SKIP_SKIN");
        // If MainSkinPrefab is unset, the skin name is logged as an empty string.
        event_params.Add(AnalyticsParams.SKIN_NAME, GameSession.Instance.MainSkinPrefab ? GameSession.Instance.MainSkinPrefab.name : string.Empty);

        AnalyticsController.LogEvent(event_id, event_params);

		// With the special offer on, the reward path runs at once without any video.
		if (GameSession.Instance.SpecialOfferEnabled)
		{
			RewardedVideoSuccess(AdsController.RewardedVideoAction.Skip);
			return;
		}
			
		var ados_showed = AdsController.Instance.IsRewardedVideoAviable();
		// When no video is ready, the click does nothing.
		if (!ados_showed)
		{
			return;
		}
		else
            AdsController.Instance.ShowRewardedVideo(AdsController.RewardedVideoAction.Skip);
	}

	void RewardedVideoSuccess(AdsController.RewardedVideoAction videoAction)
	{
		// Rewards for any other action are ignored here.
		if (videoAction == AdsController.RewardedVideoAction.Skip)
		{
			OnClose();
			UIController.Instance.OnSkinsMachineClick();
		}
	}

	public override void OnClose()
	{
		base.OnClose();
		AdsController.Instance.OnVideoRewardAvailabilityChanged -= initAdsAvailability;
        AdsController.Instance.UnPauseStuff();
	}

	void OnSkinTimeChanged()
	{
		lbl_time.text = GameSession.TimeLeftString;
	}

	public override void Show(System.Action onClose = null)
	{
		base.Show(onClose);
		if (GameSession.Instance.SpecialOfferEnabled)
		{
            btn_roll.gameObject.SetActive(true);
            btn_ads.gameObject.SetActive(false);
            lbl_timeleft.gameObject.SetActive(false);
            lbl_ready.gameObject.SetActive(true);
            lbl_time.text = string.Empty;
        } else
        {
            btn_roll.gameObject.SetActive(false);
            btn_ads.gameObject.SetActive(true);
            lbl_timeleft.gameObject.SetActive(true);
            lbl_ready.gameObject.SetActive(false);
		}

		// Removed again in OnClose.
		AdsController.Instance.OnVideoRewardAvailabilityChanged += initAdsAvailability;
		initAdsAvailability(AdsController.Instance.IsRewardedVideoAviable());
	}

	public void ShowNoWIFI()
	{
        if (!GameSession.Instance.SpecialOfferEnabled)
        {
            // Calls the base Show directly, which skips the layout choice and availability
            // subscription and forces the ads-off state. Does nothing while the special offer is
            // on.
            base.Show(null);
            initAdsAvailability(false);
        }
	}

	void initAdsAvailability(bool available)
	{
		// During the special offer, the ad button stays hidden whatever the availability, because
		// the roll button takes its place.
		if (GameSession.Instance.SpecialOfferEnabled)
		{
			adsOn.gameObject.SetActive(true);
            adsOff.gameObject.SetActive(false);
            btn_ads.gameObject.SetActive(false);
        }
		else if(available)
		{
			adsOn.gameObject.SetActive(true);
			adsOff.gameObject.SetActive(false);
			btn_ads.gameObject.SetActive(true);
        }
        else
		{
			btn_ads.gameObject.SetActive(false);
			adsOn.gameObject.SetActive(false);
			adsOff.gameObject.SetActive(true);
		}
	}
}
