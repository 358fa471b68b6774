using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;

public class UIMenuController : MonoBehaviour
{
	public float RateButtonShowDelay = 240f;
    public UISkinTimer uiTimer;
	public GameObject ui_gameover;
	public GameObject ui_main;
	public Button btn_skinRoll;
	public Button btn_rate;
	public Button btn_addTime_main;
	public Button btn_buySkin_main;
	public Transform btns_play_group;
	public Transform btns_play_group_freemode;
	public Button btn_addTime_gameover;
	public Button btn_buySkin;
	public Button btn_skinRoll_gameover;
	public Button btn_backToCollection;
	public Button btn_settings;
	public Button btn_show_special;
	public Text lbl_gameover_hint;
	public Text lbl_timesup;
	public Transform btns_replay_group;
	public Transform btns_replay_group_freemode;
	public Transform main_btns_top;
	public Transform main_btns_mid;
	public Transform main_btns_bot;
	public Transform go_btns_top;
	public Transform go_btns_mid;
	public Transform go_btns_bot;
	public Transform btns_top_left;
	public Transform btns_top_right;
	public UIPopupSkipSkin popup_skinSkip;
    public UIPopupSpecialOffer popup_specialOffer;
	public Image img_shading;
	// everyplay
	public ToggleButton btn_everyplay_recording;
	public Button btn_everyplay_share;
	public Image img_everyplay_thumb;
	private Texture2D everyplay_thumb_txd = null;
	// dev panel
	public Button dev_btnwin;
	public Color buttonAddTimeGreyColor = new Color(0.4f, 0.4f, 0.4f, 1f);
	public Color buttonAddTimeOriginalColor;

	private bool isEveryplayButtonsInitialized;
	private bool _isEveryPlayRecordingEnabled = false;

    private bool isPermited = false;
     
	// state of ui
    private bool isMainInited;
	private bool isGameoverInited;
	private bool ShowAdsButton;
	private bool wasFreeSkinContainerEnabled = false;
	// dev panel objects
	public GameObject dev_panel;
	private bool wasTimerActive = false;
	private Player freemodeSkin;
	public Transform freeModeSkinContainer;
	// skin timeand hp bar
	public UIPanelCrystals uiCryFreemode;

	private void Awake()
	{
		btns_top_left.gameObject.SetActive(true);
		btns_top_right.gameObject.SetActive(true);

		buttonAddTimeOriginalColor = btn_addTime_main.image.color;
		btn_addTime_main.image.color = buttonAddTimeGreyColor;
	}

	public void initEveryplayButtons()
	{
		if (isEveryplayButtonsInitialized)
			return;

		isEveryplayButtonsInitialized = true;

		btn_everyplay_recording.gameObject.SetActive(false);
		btn_everyplay_share.gameObject.SetActive(false);
		img_everyplay_thumb.enabled = false;
		btn_everyplay_recording.IsON = false;

		Everyplay.ReadyForRecording += OnReadyForRecording;

		if (Everyplay.IsSupported())
		{
			_isEveryPlayRecordingEnabled = PlayerPrefsX.GetBool("IsEveryPlayRecordingEnabled", false);
			btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;
			everyplay_thumb_txd = new Texture2D( 256, 256 * Screen.height / Screen.width, TextureFormat.RGB24, false );
			Everyplay.SetThumbnailTargetTexture(everyplay_thumb_txd);
			OnReadyForRecording( Everyplay.IsReadyForRecording() );
		}
	}

	void OnReadyForRecording(bool enabled)
	{
		initEveryplayButtons();
		btn_everyplay_recording.gameObject.SetActive(enabled);
		btn_everyplay_recording.IsON = enabled && _isEveryPlayRecordingEnabled;
		GameController.Instance.IsEveryPlayRecordingEnabled = enabled && _isEveryPlayRecordingEnabled;
	}

    void RequestPermission ()
    {
        if (isPermited) {
            return;
        }

        if (UniAndroidPermission.IsPermitted (AndroidPermission.WRITE_EXTERNAL_STORAGE)) {
            isPermited = true;
            return;
        }

        if (UniAndroidPermission.ShouldShowExplanation (AndroidPermission.WRITE_EXTERNAL_STORAGE)) {
            Debug.Log ("Explanation");
        }

        UniAndroidPermission.RequestPremission (AndroidPermission.WRITE_EXTERNAL_STORAGE,
            () => {
                Debug.Log ("WRITE_EXTERNAL_STORAGE is permitted NOW!!");
                isPermited = true;
            },
            () => {
                Debug.Log ("WRITE_EXTERNAL_STORAGE id NOT permitted...");
            	isPermited = true;
            }
        );
    }

	void ShowEveryplayDescription()
	{
		if ( PlayerPrefs.HasKey("IsEveryPlayRecordingEnabled") )
		{
			return;
		}

		LanguageManager lm = LanguageManager.Instance;
		string title = lm.GetTextValue("msgbox_everyplay_title");
		string msg = lm.GetTextValue("msgbox_everyplay_content");
		string ok = lm.GetTextValue("msgbox_btn_ok");
#if !UNITY_WEBGL
		AndroidMessage.Create(title, msg, ok);
#endif
	}

	public void OnEveryplayToggle()
	{
		_isEveryPlayRecordingEnabled = !_isEveryPlayRecordingEnabled;

		// analytics
		string key = "Btn everyplay";
		Dictionary<string,string> param = new Dictionary<string, string>();
		param.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
		param.Add(AnalyticsParams.TOGGLE_ENABLED, _isEveryPlayRecordingEnabled.ToString());
		AnalyticsController.LogEvent( key, param, false );

		if (_isEveryPlayRecordingEnabled && !Everyplay.IsReadyForRecording())
		{
			_isEveryPlayRecordingEnabled = false;
		}

		if (_isEveryPlayRecordingEnabled)
		{
			ShowEveryplayDescription();
		}

		GameController.Instance.IsEveryPlayRecordingEnabled = _isEveryPlayRecordingEnabled;
		PlayerPrefsX.SetBool("IsEveryPlayRecordingEnabled", _isEveryPlayRecordingEnabled);
		PlayerPrefs.Save();
		btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;
	}

	public void OnEveryplayShare()
	{
		Everyplay.ShowSharingModal();
		// analytics
		string key = "Btn everyplay share";
		Dictionary<string,string> param = new Dictionary<string, string>();
		param.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
		AnalyticsController.LogEvent( key, param, false );
	}
	//----------------------------

	public bool IsMainInited
	{
		get {return isMainInited; }
	}

	void EventsSubscribeMain()
	{
        if (isMainInited)
        {
            return;
        }
        GameSession.Instance.OnSkinExpired += this.InitMain;
        GameSession.Instance.OnMainSkinChanged += this.InitMain;
        GameSession.Instance.OnSkinExpired -= this.InitGameOver;
        GameSession.Instance.OnMainSkinChanged -= this.InitGameOver;
        AdsController.Instance.OnVideoRewardAvailabilityChanged -= this.OnVideoRewardAvailability;
        AdsController.Instance.OnVideoRewardAvailabilityChanged += this.OnVideoRewardAvailability;
    }

	void EventsSubscribeGameover()
	{
        if (isGameoverInited)
        {
            return;
        }
        GameSession.Instance.OnSkinExpired -= this.InitMain;
        GameSession.Instance.OnMainSkinChanged -= this.InitMain;
        GameSession.Instance.OnSkinExpired += this.InitGameOver;
        GameSession.Instance.OnMainSkinChanged += this.InitGameOver;
        AdsController.Instance.OnVideoRewardAvailabilityChanged -= this.OnVideoRewardAvailability;
        AdsController.Instance.OnVideoRewardAvailabilityChanged += this.OnVideoRewardAvailability;
    }

	public void UnsubscribeEvents()
	{
		GameSession.Instance.OnSkinExpired -= this.InitMain;
		GameSession.Instance.OnMainSkinChanged -= this.InitMain;
		GameSession.Instance.OnSkinExpired -= this.InitGameOver;
		GameSession.Instance.OnMainSkinChanged -= this.InitGameOver;
		AdsController.Instance.OnVideoRewardAvailabilityChanged -= this.OnVideoRewardAvailability;
	}

	public void HideBoth()
	{
		isMainInited = false;
		isGameoverInited = false;
		UnsubscribeEvents();
		ui_gameover.gameObject.SetActive(false);
		ui_main.gameObject.SetActive(false);
		lbl_timesup.gameObject.SetActive(false);
		uiCryFreemode.gameObject.SetActive(false);
		freeModeSkinContainer.gameObject.SetActive(false);
	}

    public void InitMain()
    {
        EventsSubscribeMain();
		btns_top_left.gameObject.SetActive(true);
		btns_top_right.gameObject.SetActive(true);
		btn_show_special.gameObject.SetActive(false);
        ui_gameover.gameObject.SetActive(false);
        ui_main.gameObject.SetActive(true);
        UIController.Instance.uiNewSkin.gameObject.SetActive(false);
        isMainInited = true;
		isGameoverInited = false;
		popup_skinSkip.gameObject.SetActive(false);
        popup_specialOffer.gameObject.SetActive(false);
		btn_buySkin.gameObject.SetActive(false);
		btn_buySkin_main.gameObject.SetActive(false);
        ShowAdsButton = false;
		lbl_timesup.gameObject.SetActive(false);
		btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;
		btn_settings.gameObject.SetActive(true);
	    btns_replay_group_freemode.gameObject.SetActive(false);

        if (GameSession.IsPlayingMainSkinLoop)
        {
			RemoveFreemodeSkin();
			uiCryFreemode.gameObject.SetActive(false);
			btns_play_group_freemode.gameObject.SetActive(false);
            // playable skin
            UIController.Instance.lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);
            uiTimer.transform.localScale = Vector3.one;
            if (gameObject.activeInHierarchy)
            {
                uiTimer.Init();
                uiTimer.gameObject.SetActive(true);
            }
			btns_play_group.gameObject.SetActive(!GameSession.IsTimeLeft);
            btn_skinRoll.gameObject.SetActive(GameSession.IsTimeLeft);
            btn_skinRoll.transform.SetParent(main_btns_mid, false);
            if (GameSession.IsTimeLeft)
            {
				uiTimer.HideTime();
                uiTimer.SetTimerY(-85);
                lbl_timesup.gameObject.SetActive(true);
                GameSession.Instance.IncrementSkipExpireCounter();
                ShowAdsButton = true;
            }
            else
            {
                uiTimer.gameObject.SetActive(false);
                lbl_timesup.gameObject.SetActive(false);
                Debug.Log("2 NOTT SHOWING ADS BUTTON HERE");
            }
        }
        else
        {
            // freemode
			EnableFreeSkinContainer(2.4f);
			if ( GameSession.Instance.SpecialOfferEnabled )
			{
				RemoveFreemodeSkin();
			}
			else
			{
				SpawnFreemodeSkin();
			}
			uiCryFreemode.gameObject.SetActive(true);
			uiCryFreemode.Init(GameSession.Instance.CurrentSkinPrefab, true);
            UIController.Instance.lbl_TitleTimer.gameObject.SetActive(false);
            if (!GameSession.IsPlayingMainSkin)
            {
				btns_play_group.gameObject.SetActive(true);
				btns_play_group_freemode.gameObject.SetActive(false);
            }
            else
            {
				btns_play_group_freemode.gameObject.SetActive(true);
	            btns_play_group.gameObject.SetActive(false);
            }
			RectTransform cryRec = uiCryFreemode.transform.GetChild(0).GetComponent<RectTransform>();
			Vector2 p = cryRec.anchoredPosition;
			p.y = 0;
			cryRec.anchoredPosition = p;
            if ( GameSession.Instance.NeedsPickUpNewMainSkin && GameController.Instance.skinsController.LockedSkinsCount > 0)
            {
                btn_skinRoll.gameObject.SetActive(true);
                btn_skinRoll.transform.SetParent(main_btns_mid, false);
            }
            else
            {
                btn_skinRoll.gameObject.SetActive(false);
			}
            btn_buySkin_main.gameObject.SetActive(false);
            uiTimer.gameObject.SetActive(false);
			btn_rate.gameObject.SetActive(false);
		}

		btn_skinRoll.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		OnVideoRewardAvailability( AdsController.Instance.IsRewardedVideoAviable() );
    }

	string GetAddTimeStr()
	{
		int addTimeSeconds = AdsController.Instance.GetRewardAmount() * 60;

		if (addTimeSeconds < 0)
		{
			addTimeSeconds = GameSession.Instance.AdsAddTimeAmountSeconds;
		}

		return string.Format("{0:D1}:{1:D2}", addTimeSeconds / 60, addTimeSeconds % 60);
	}

	public void CreateEveryplayPreview(Image img_thumb)
	{
		if (everyplay_thumb_txd != null )
		{
			img_thumb.enabled = true;
			if (!img_thumb.sprite || (img_thumb.sprite.texture != everyplay_thumb_txd))
			{
				img_thumb.sprite = Sprite.Create(everyplay_thumb_txd, new Rect((everyplay_thumb_txd.width-114)/2, 0, 114, everyplay_thumb_txd.height), Vector2.zero);
			}
		}
		else
		{
			Debug.Log("everyplay: no txd for thumb");
			img_thumb.enabled = false;
		}
	}

	public void InitGameOver()
	{
		EventsSubscribeGameover();
		popup_skinSkip.gameObject.SetActive(false);
        popup_specialOffer.gameObject.SetActive(false);
		btns_top_left.gameObject.SetActive(true);
		btns_top_right.gameObject.SetActive(true);
		btn_show_special.gameObject.SetActive(false);
		UIController.Instance.uiNewSkin.gameObject.SetActive(false);
		ui_gameover.gameObject.SetActive(true);
		ui_main.gameObject.SetActive(false);
		btn_everyplay_recording.IsON = _isEveryPlayRecordingEnabled;
		btn_rate.gameObject.SetActive(false);
        btns_play_group_freemode.gameObject.SetActive(false);

        if (_isEveryPlayRecordingEnabled && GameController.Instance.EveryPlayRecordedVideo)
		{
			btn_everyplay_share.gameObject.SetActive(true);
			CreateEveryplayPreview(img_everyplay_thumb);
		}
		else
		{
			btn_everyplay_share.gameObject.SetActive(false);
			img_everyplay_thumb.enabled = false;
		}

		ShowAdsButton = false;
		isGameoverInited = true;
		isMainInited = false;
		lbl_timesup.gameObject.SetActive(false);
		btn_buySkin.gameObject.SetActive(false);
		btn_buySkin_main.gameObject.SetActive(false);
		btn_settings.gameObject.SetActive(true);
		if (GameSession.IsPlayingMainSkinLoop )
		{
			RemoveFreemodeSkin();
			uiCryFreemode.gameObject.SetActive(false);
			UIController.Instance.lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);
            btns_replay_group.gameObject.SetActive(!GameSession.IsTimeLeft);
			btns_replay_group_freemode.gameObject.SetActive(false);
			btn_skinRoll_gameover.gameObject.SetActive(GameSession.IsTimeLeft);
			btn_skinRoll_gameover.transform.SetParent(go_btns_mid, false);
            if (gameObject.activeInHierarchy)
            {
                uiTimer.gameObject.SetActive(true);
                uiTimer.Init();
            }
            lbl_gameover_hint.gameObject.SetActive(!GameSession.IsTimeLeft);
            lbl_gameover_hint.text = string.Format(LanguageManager.Instance.GetTextValue("lbl_gameover_hint"), GameSession.Instance.MainSkinPrefab.Label);
            lbl_gameover_hint.font = FontsLocalization.GetFont();
            if (GameSession.IsTimeLeft)
            {
                lbl_timesup.gameObject.SetActive(true);
                uiTimer.SetTimerY(-85);
                uiTimer.HideTime();
                ShowAdsButton = true;
                Debug.Log("**** INCREMENT SKIP COUNTER 1");
                GameSession.Instance.IncrementSkipExpireCounter();
            }
            else
            {
                uiTimer.SetTimerY(-75);
                uiTimer.ShowTime();
                Debug.Log("1 NOTTTT SHOWING ADS BUTTON HERE");
                lbl_timesup.gameObject.SetActive(false);
            }
		}
		else
		{
			// FREEMODE
			if ( GameSession.Instance.SpecialOfferEnabled )
			{
				RemoveFreemodeSkin();
			}
			else
			{
				SpawnFreemodeSkin();
			}

			uiCryFreemode.gameObject.SetActive(true);
			uiCryFreemode.Init(GameSession.Instance.CurrentSkinPrefab, true);
			UIController.Instance.lbl_TitleTimer.gameObject.SetActive(false);
			lbl_gameover_hint.gameObject.SetActive(false);

			if (GameSession.Instance.NeedsPickUpNewMainSkin && GameController.Instance.skinsController.LockedSkinsCount > 0)
			{
				btn_skinRoll_gameover.gameObject.SetActive(true);
				btn_skinRoll_gameover.transform.SetParent(go_btns_top, false);

				EnableFreeSkinContainer(3.05f);

				RectTransform cryRec = uiCryFreemode.transform.GetChild(0).GetComponent<RectTransform>();
				Vector2 p = cryRec.anchoredPosition;
				p.y = 120;
				cryRec.anchoredPosition = p;
			}
			else
			{
				btn_skinRoll_gameover.gameObject.SetActive(false);

				EnableFreeSkinContainer(2.4f);
				
				RectTransform cryRec = uiCryFreemode.transform.GetChild(0).GetComponent<RectTransform>();
				Vector2 p = cryRec.anchoredPosition;
				p.y = 0;
				cryRec.anchoredPosition = p;
			}

			uiTimer.gameObject.SetActive(false);

			if ( !GameSession.IsPlayingMainSkin || GameSession.Instance.SpecialOfferEnabled )
			{
				btns_replay_group_freemode.gameObject.SetActive(false);
				btns_replay_group.gameObject.SetActive(true);
			}
			else
			{
				btns_replay_group_freemode.gameObject.SetActive(true);
				btns_replay_group.gameObject.SetActive(false);
			}
		}

		btn_skinRoll_gameover.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		OnVideoRewardAvailability( AdsController.Instance.IsRewardedVideoAviable() );
	}

	void OnDisable()
	{
		AdsController.Instance.OnVideoRewardSuccess -= this.RewardedVideoSuccess;

		if(img_shading)
		{
			img_shading.gameObject.SetActive(false);
		}

		if(uiTimer)
		{
			wasTimerActive = uiTimer.gameObject.activeInHierarchy;
			uiTimer.gameObject.SetActive(false);
		}

		if (freeModeSkinContainer)
		{
			wasFreeSkinContainerEnabled = freeModeSkinContainer.gameObject.activeInHierarchy;
			freeModeSkinContainer.gameObject.SetActive(false);
		}

		if (uiCryFreemode)
		{
			uiCryFreemode.gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		AdsController.Instance.OnVideoRewardSuccess += this.RewardedVideoSuccess;

		if(img_shading)
		{
			img_shading.gameObject.SetActive(true);
		}

		if(uiTimer)
		{
			uiTimer.gameObject.SetActive(wasTimerActive);
		}

		if (freeModeSkinContainer)
		{
			freeModeSkinContainer.gameObject.SetActive(wasFreeSkinContainerEnabled);
		}
	}

	public void OnRateClick()
	{
		// analytics
		string key = "Btn rate";
		Dictionary<string,string> param = new Dictionary<string, string>();
		param.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
		AnalyticsController.LogEvent( key, param, false );

		RateTool.RateAppDirect();
		btn_rate.gameObject.SetActive(false);
	}

	public void OnAddTimeClick()
	{
		if(!AdsController.Instance.IsRewardedVideoAviable())
		{
            if (!AdsController.HasInternetConnection)
            {
                popup_skinSkip.ShowNoWIFI();
            }
            else
            {
                Debug.LogWarning("No ads but WIFI on");
                LanguageManager lm = LanguageManager.Instance;
                string loadTitle = lm.GetTextValue("lbl_videoloading_title" );
                string loadMsg = lm.GetTextValue("lbl_videoloading_text");
                string ok = lm.GetTextValue("msgbox_btn_ok");
#if !UNITY_WEBGL
                AndroidMessage.Create(loadTitle, loadMsg, ok);
#endif
            }
		}
		else
		{
			SfxController.Instance.MuteMusic();
			AdsController.Instance.ShowRewardedVideo(AdsController.RewardedVideoAction.AddTime);
		}
	}

	void RewardedVideoSuccess (AdsController.RewardedVideoAction videoAction)
	{
		if (videoAction == AdsController.RewardedVideoAction.AddTime)
		{
			GameSession.Instance.AddVideoTime();
			if (isMainInited)
				InitMain();
			else
				InitGameOver();
		}
	}

	public void OnBuySkinClick()
	{
		if(GameSession.IsPlayingMainSkinLoop && GameSession.Instance.MainSkinPrefab  && !GameSession.Instance.MainSkinPrefab.IsUnlocked)
		{
			PurchaseController.Instance.BuyItem(GameSession.Instance.MainSkinPrefab.PurchaseIds, GameSession.Instance.MainSkinPrefab.name);
		}
		else
		{
			Debug.LogError("Trying to buy wrong skin");
		}
	}

	//Dev
	public void ShowDevPanel()
	{
        dev_panel.SetActive(true);
        dev_panel.transform.Find("ed_timeleft").GetComponent<UnityEngine.UI.InputField>().text = string.Empty;
        dev_panel.transform.Find("ed_maxtime").GetComponent<UnityEngine.UI.InputField>().text = GameSession.Instance.SkinAviableSeconds.ToString();
        dev_panel.transform.Find("ed_swipelen").GetComponent<UnityEngine.UI.InputField>().text = GameController.Instance.skinsController.SwipeLength.ToString();
        dev_panel.transform.Find("ed_notification_delay").GetComponent<UnityEngine.UI.InputField>().text = GameSession.Instance.LocalNotificationDelay.ToString();
        dev_panel.transform.Find("ed_ads_delay").GetComponent<UnityEngine.UI.InputField>().text = AdsController.Instance.IntersticialDelay.ToString();
        dev_panel.transform.Find("togglegroup/cb_resetLevel").GetComponent<UnityEngine.UI.Toggle>().isOn = false;
        dev_panel.transform.Find("togglegroup/cb_LockAllSkins").GetComponent<UnityEngine.UI.Toggle>().isOn = false;
        dev_panel.transform.Find("togglegroup/cb_UnlockAllSkins").GetComponent<UnityEngine.UI.Toggle>().isOn = false;
        dev_panel.transform.Find("cb_immortality").GetComponent<UnityEngine.UI.Toggle>().isOn = GameController.Instance.skinsController.Immortal;
        dev_panel.transform.Find("cb_winbutton").GetComponent<UnityEngine.UI.Toggle>().isOn = dev_btnwin.gameObject.activeInHierarchy;
        dev_panel.transform.Find("cb_spawnwholelevel").GetComponent<UnityEngine.UI.Toggle>().isOn = GameController.Instance.Spawn.SpawnWholeLevel;
        dev_panel.transform.Find("cb_disablecolliders").GetComponent<UnityEngine.UI.Toggle>().isOn = GameController.Instance.Spawn.dev_disablecolliders;
        dev_panel.transform.Find("cb_disableads").GetComponent<UnityEngine.UI.Toggle>().isOn = AdsController.Instance.DisableInterstitials;

		wasTimerActive = uiTimer.gameObject.activeInHierarchy;
		uiTimer.gameObject.SetActive(false);

		if (freemodeSkin)
		{
			freemodeSkin.gameObject.SetActive(false);
		}
    }

    public void HideDevPanel() 
    { 
        dev_panel.SetActive(false);
		uiTimer.gameObject.SetActive(wasTimerActive);

		if (freemodeSkin)
		{
			freemodeSkin.gameObject.SetActive(true);
		}
	}

    public void DevApply()
    {
        double notificationDelay = -1;
        if (!double.TryParse(dev_panel.transform.Find("ed_notification_delay").GetComponent<UnityEngine.UI.InputField>().text, out notificationDelay)) notificationDelay = -1;
        if (notificationDelay >= 0)
        {
            double prevDelay = GameSession.Instance.LocalNotificationDelay;
            GameSession.Instance.LocalNotificationDelay = notificationDelay;
            if ( notificationDelay != prevDelay )
                GameSession.Instance.ScheduleLocalNotification();
        }

        float adsDelay = -1;
        if (!float.TryParse(dev_panel.transform.Find("ed_ads_delay").GetComponent<UnityEngine.UI.InputField>().text, out adsDelay)) adsDelay = -1;
        if (adsDelay >= 0)
        {
            AdsController.Instance.IntersticialDelay = adsDelay;
        }

        float swLen = -1;
        if (!float.TryParse(dev_panel.transform.Find("ed_swipelen").GetComponent<UnityEngine.UI.InputField>().text, out swLen)) swLen = -1;
        if (swLen >= 0)
        {
            GameController.Instance.skinsController.SwipeLength = swLen;
            if (GameController.Instance.player)
            {
                GameController.Instance.player.SwipeLen = swLen;
            }
        }

        int maxTime = -1;
        int.TryParse(dev_panel.transform.Find("ed_maxtime").GetComponent<UnityEngine.UI.InputField>().text, out maxTime);
        if (maxTime >= 0)
        {
            GameSession.Instance.SkinAviableSeconds = maxTime;
        }

        int timeAmount = -1;
        int.TryParse(dev_panel.transform.Find("ed_timeleft").GetComponent<UnityEngine.UI.InputField>().text, out timeAmount);
        if (timeAmount > 0)
        {
            GameSession.Instance.AddVideoTime(timeAmount - (int)GameSession.TimeLeft.TotalSeconds, true);
        }
		if (dev_panel.transform.Find("cb_immortality").GetComponent<UnityEngine.UI.Toggle>().isOn)
		{
			GameController.Instance.skinsController.Immortal = true;
			if (GameController.Instance.player)
				GameController.Instance.player.Immmortal = true;
        }

        dev_btnwin.gameObject.SetActive(dev_panel.transform.Find("cb_winbutton").GetComponent<UnityEngine.UI.Toggle>().isOn); 

        if (dev_panel.transform.Find("togglegroup/cb_resetLevel").GetComponent<UnityEngine.UI.Toggle>().isOn)
        {
            GameSession.Instance.ResetPlayerPrefs();
            GameController.Instance.skinsController.ResetPlayerPrefs();
            Application.Quit();
        }
        else
        {
            if (dev_panel.transform.Find("togglegroup/cb_LockAllSkins").GetComponent<UnityEngine.UI.Toggle>().isOn)
            {
                GameController.Instance.skinsController.ChangeSkinsLock(true);
            }
            else if (dev_panel.transform.Find("togglegroup/cb_UnlockAllSkins").GetComponent<UnityEngine.UI.Toggle>().isOn)
            {
                GameController.Instance.skinsController.ChangeSkinsLock(false);
            }
        }

        GameController.Instance.Spawn.SpawnWholeLevel = dev_panel.transform.Find("cb_spawnwholelevel").GetComponent<UnityEngine.UI.Toggle>().isOn;
        GameController.Instance.Spawn.dev_disablecolliders = dev_panel.transform.Find("cb_disablecolliders").GetComponent<UnityEngine.UI.Toggle>().isOn; 
        AdsController.Instance.DisableInterstitials = dev_panel.transform.Find("cb_disableads").GetComponent<UnityEngine.UI.Toggle>().isOn;

        if (isGameoverInited)
        {
            InitGameOver();
        }
        else if (isMainInited)
        {
            InitMain();
        }
        HideDevPanel();
    }

    private void OnVideoRewardAvailability(bool isAviable)
    {
		if (!ShowAdsButton || GameSession.Instance.SpecialOfferEnabled)
		{
			btn_addTime_main.gameObject.SetActive(false);
			btn_addTime_gameover.gameObject.SetActive(false);

			bool showFreemodeButtons = (!isAviable && AdsController.HasInternetConnection)
				|| GameSession.Instance.NeedsPickUpNewMainSkin
				|| GameController.Instance.skinsController.LockedSkinsCount == 0;

			if (showFreemodeButtons && !GameSession.Instance.SpecialOfferEnabled)
			{
				btns_play_group_freemode.gameObject.SetActive( true );
				btns_replay_group_freemode.gameObject.SetActive( true );
				btns_play_group.gameObject.SetActive( false );
				btns_replay_group.gameObject.SetActive( false );
			}
			else
			{
				btns_play_group_freemode.gameObject.SetActive( false );
				btns_replay_group_freemode.gameObject.SetActive( false );
				btns_play_group.gameObject.SetActive( true );
				btns_replay_group.gameObject.SetActive( true );
			}
			return;
		}

        if (popup_specialOffer.CanPopupBeShown())
        {
            string specialPrice = PlayerPrefs.GetString("SPECIALPRICE", string.Empty); 
            if (!specialPrice.Trim().Equals(string.Empty))
            {
                Debug.Log("SETTING SPECIAL PRICE HERE:" + specialPrice);
                popup_specialOffer.SetPriceText(specialPrice);
            }

            btn_show_special.gameObject.SetActive(true);
            GameSession.Instance.ResetSkipExpireCounter();
            if (GameSession.Instance.MainSkinPrefab && GameSession.Instance.MainSkinPrefab.ID == 11)
            {
                btn_show_special.image.color = popup_specialOffer.darkenColor;
            }
            else
            {
                btn_show_special.image.color = Color.white;
            }
        }

        if (isAviable || !AdsController.HasInternetConnection)
        {
            // Show ad button
            btn_addTime_main.gameObject.SetActive(true);
            btn_addTime_main.image.color = buttonAddTimeOriginalColor;
            btn_addTime_gameover.gameObject.SetActive(true);
        }
        else
        {
            // Grey out ad button
            btn_addTime_main.gameObject.SetActive(true);
            btn_addTime_main.image.color = buttonAddTimeGreyColor;
            btn_addTime_gameover.gameObject.SetActive(false);
        }
    }

    public void OnShowSpecialClick()
    {
		wasTimerActive = uiTimer.gameObject.activeInHierarchy;
		uiTimer.gameObject.SetActive(false);
        popup_specialOffer.Show(OnSkipSkinPopupClosed);

    }

    public void ShowSkipSkinsPopup()
    {
        popup_skinSkip.Show(OnSkipSkinPopupClosed);
    }

	public void OnGachaClick()
	{
		wasTimerActive = uiTimer.gameObject.activeInHierarchy;
		AdsController.Instance.UnPauseStuff();
		if (GameSession.IsPlayingMainSkinLoop)
		{
			// analytics
			string key = "Btn gacha";
			Dictionary<string,string> param = new Dictionary<string, string>();
			param.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
			AnalyticsController.LogEvent( key, param, false );

            uiTimer.gameObject.SetActive(false);
            if (GameController.Instance.skinsController.LockedSkinsCount > 1)
            {
                ShowSkipSkinsPopup();
            }
            else
            {
                key = AnalyticsEvents.POPUP_COMING_SOON;
                param = new Dictionary<string, string>();
                param.Add(AnalyticsParams.SCREEN, UIController.Instance.Screen);
                AnalyticsController.LogEvent(key, param, false);
                UIController.Instance.popup_comingsoon.Show(OnSkipSkinPopupClosed);
            }
		}
		else if (GameSession.IsPlayingMainSkin)
		{
			UIController.Instance.OnSkinsMachineClick();
		}
		else
		{
			UIController.Instance.anim.Play("UIScreenFlash");
		}
	}

    // from gameover
    public void OnBackToCollectionClick()
    {
        UIController.Instance.OnCollectionClick(false);
    }

    // from gameover
    public void OnBackToMenuClick()
    {
        UIController.Instance.OnReplayClick(false);
    }

    void OnSkipSkinPopupClosed()
    {
        uiTimer.gameObject.SetActive(wasTimerActive);
    }

    void SpawnFreemodeSkin ()
	{
		if (freemodeSkin)		
		{
			if (freemodeSkin.ID != GameController.Instance.player.ID)
			{
				Object.Destroy(freemodeSkin.gameObject);
			}
			else
			{
				freemodeSkin.gameObject.SetActive(true);
				return;
			}
		}

		freemodeSkin = UIController.Instance.SpawnSkinForUI(GameSession.Instance.CurrentSkinPrefab, freeModeSkinContainer);
	}

	void RemoveFreemodeSkin ()
	{
		if (freemodeSkin)
		{
			Object.Destroy(freemodeSkin.gameObject);
			freemodeSkin = null;
		}
	}

	public void EnableFreeSkinContainer( float y )
	{
		if (!isActiveAndEnabled)
		{
			return;
		}
		
		freeModeSkinContainer.gameObject.SetActive(true);
		Vector3 pos = freeModeSkinContainer.localPosition;
		pos.y = y;
		freeModeSkinContainer.localPosition = pos;
	}
}
