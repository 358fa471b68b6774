/*
 * Shows the screen for a newly obtained skin. Init fills the localized name and rarity labels,
 * adjusts shared menu widgets (timer, special button, shading, title timer), plays a sound and
 * picks the play-button group by whether the first level is done. It then tracks rewarded-video
 * availability so the ad or no-ad play button matches ad state, and schedules deferred game setup
 * a quarter second later. The buttons hand off to the controller's play, collection and gacha
 * flows, and the gacha path hides the timer until its popup closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization.Editor;

public class UINewSkin : MonoBehaviour
{
	public Text lbl_skinname;
	public Text lbl_rarity;
	public UIPopupSkipSkin popup_skinSkip;

	public AudioClip sfx_newskin;
	public GameObject btns_play_group;
	public GameObject btns_play_group_first;
    public Transform play_ads;
    public Transform play_noads;

	public void Init(Player skin)
	{
		lbl_skinname.text = skin.Label;
		lbl_skinname.GetComponent<LocalizedText>().ChangeKey("lbl_skin_" + skin.name);

		lbl_rarity.GetComponent<LocalizedText>().ChangeKey("lbl_rating_" + skin.Rating.ToString().ToLower());
		UIController.Instance.uiMenu.uiTimer.gameObject.SetActive(true);
		UIController.Instance.uiMenu.uiTimer.Init();
		UIController.Instance.uiMenu.uiTimer.HideTime();
		UIController.Instance.uiMenu.uiTimer.SetTimerY(-74f);
		UIController.Instance.uiMenu.btn_show_special.gameObject.SetActive(false);
		UIController.Instance.uiMenu.img_shading.gameObject.SetActive(true);
		UIController.Instance.lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);

		SfxController.PlaySound(sfx_newskin);

		if (GameSession.Instance.PlayerCompletedFirstLevel)
		{
			btns_play_group.gameObject.SetActive(true);
			btns_play_group_first.gameObject.SetActive(false);
		}
		else
		{
			btns_play_group.gameObject.SetActive(false);
			btns_play_group_first.gameObject.SetActive(true);
		}

        // Removing before adding keeps repeated Init calls from stacking duplicate handlers on the
        // availability event.
        AdsController.Instance.OnVideoRewardAvailabilityChanged -= OnVideoRewardAvailability;
        AdsController.Instance.OnVideoRewardAvailabilityChanged += OnVideoRewardAvailability;

        // Applies the current availability right away instead of waiting for the next event.
        OnVideoRewardAvailability(AdsController.Instance.IsRewardedVideoAviable());

        UIController.Instance.StartCoroutine(Timer.Start(0.25f, false, GameController.Instance.InitNotSoImportantStuff));
    }

    void OnVideoRewardAvailability(bool isAviable)
    {
        // The ad variant is also shown when offline, so the no-ad button appears only when a
        // connection exists but no video is ready.
        if (isAviable || !AdsController.HasInternetConnection)
        {
            play_ads.gameObject.SetActive(true);
            play_noads.gameObject.SetActive(false);
        } else
        {
            play_ads.gameObject.SetActive(false);
            play_noads.gameObject.SetActive(true);
            
        }
    }

	public void OnPlayClick()
	{
		UIController.Instance.OnNewSkinPlayClick();
	}

	void OnSkipSkinPopupClosed()
	{
		UIController.Instance.uiMenu.uiTimer.gameObject.SetActive(true);
	}

	public void OnGachaClick()
	{
		string event_id = "Btn gacha";
		var event_params = new Dictionary<string, string>();
		event_params.Add(AnalyticsParams.SCREEN, "NEW_SKIN");
		AnalyticsController.LogEvent(event_id, event_params);

		UIController.Instance.uiMenu.uiTimer.gameObject.SetActive(false);
		// More than one locked skin opens the skip-skin popup; with one or none, the coming-soon
		// popup opens instead. Either way the timer reappears when it closes.
		if (GameController.Instance.skinsController.LockedSkinsCount > 1)
		{
			popup_skinSkip.Show(OnSkipSkinPopupClosed);
		}
		else
		{
			event_id = AnalyticsEvents.POPUP_COMING_SOON;
			event_params = new Dictionary<string, string>();
			event_params.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
			AnalyticsController.LogEvent(event_id, event_params);

			UIController.Instance.popup_comingsoon.Show(OnSkipSkinPopupClosed);
		}
	}

	public void OnBackClick()
	{
		gameObject.SetActive(false);
		UIController.Instance.OnCollectionClick();
	}
}
