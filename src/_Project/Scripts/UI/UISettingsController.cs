/*
 * Settings screen controller. Init runs once per opening: it reads the sound and music state,
 * hides game objects, swaps the camera background, syncs the toggles and follows the ads-disabled
 * flag to hide the no-ads button. Unload undoes each of these steps and closes the language popup.
 * The sound and music properties save their values to PlayerPrefs and pass them to the audio
 * controller. Escape goes back unless the language popup is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization.Editor;

public class UISettingsController : MonoBehaviour
{
	public UIController uiController;
	public ToggleButton btn_sound;
	public ToggleButton btn_music;
	public ToggleButton btn_graphics;

	public Button btn_restore;
	public Button btn_noads;
	public Color cameraBgColor;

	/// <summary>
	/// Makes Init and Unload each run once per open and close, keeping the saved camera color and
	/// the event subscription balanced.
	/// </summary>
	bool initialized;

	Color prevCameraColor = Color.black;
	bool _isSoundOn = true;
	bool _isMusicOn = true;

	public UIPopupLanguages popupLang;

	public void Init()
	{
		if (initialized)
			return;

        // Assigning through the properties also writes these values back to PlayerPrefs.
        IsSoundOn = SfxController.Instance.SoundOn;
        IsMusicOn = SfxController.Instance.MusicOn;

		initialized = true;
		GameController.Instance.HideAllGameobjects();

		btn_sound.IsON = IsSoundOn;
		btn_music.IsON = IsMusicOn;
		btn_graphics.IsON = !GameController.Instance.LowGraphicsQuality;

		// Saved so Unload can restore it.
		prevCameraColor = Camera.main.backgroundColor;
		Camera.main.backgroundColor = cameraBgColor;

		popupLang.gameObject.SetActive(false);

		btn_restore.gameObject.SetActive(false);

		AdsController.Instance.OnInterstitialAdsDisabledChanged += OnAdsDisabled;

		// Applies the current flag now; the subscription handles changes while the screen is open.
		OnAdsDisabled(AdsController.Instance.DisableInterstitials);
	}

	void OnAdsDisabled(bool isDisabled)
	{
		btn_noads.gameObject.SetActive(!isDisabled);
	}

	public void Unload()
	{
		if (!initialized)
			return;

		initialized = false;
		popupLang.OnClose();

		GameController.Instance.ShowGameobjects();
		Camera.main.backgroundColor = prevCameraColor;

		AdsController.Instance.OnInterstitialAdsDisabledChanged -= OnAdsDisabled;
	}

	public bool IsSoundOn
	{
		get { return _isSoundOn;}
		set
		{
			// Stored as 1 or 0 under settings_sound and saved at once.
			_isSoundOn = value;
			if (_isSoundOn)
			{
				PlayerPrefs.SetInt("settings_sound", 1);
				SfxController.Instance.SoundOn = true;
			}
			else
			{
				PlayerPrefs.SetInt("settings_sound", 0);
				SfxController.Instance.SoundOn = false;
			}
			PlayerPrefs.Save();
		}
	}

	public bool IsMusicOn
	{
		get { return _isMusicOn;}
		set
		{
            _isMusicOn = value;
            if (_isMusicOn)
			{
				PlayerPrefs.SetInt("settings_music", 1);
				SfxController.Instance.MusicOn = true;

            }
			else
			{
				PlayerPrefs.SetInt("settings_music", 0);
				SfxController.Instance.MusicOn = false;
			}
			PlayerPrefs.Save();
		}
	}



	public void OnSoundClick()
	{
		// Toggles from the audio controller's state rather than from the cached field.
		IsSoundOn = !SfxController.Instance.SoundOn;
        AnalyticsController.LogEvent("Btn settings sound", 
		                             new Dictionary<string, string>
		{
			{AnalyticsParams.SCREEN, "SETTINGS"},
			{ AnalyticsParams.TOGGLE_ENABLED, IsSoundOn.ToString()}});
	}

	public void OnMusicClick()
	{
		IsMusicOn = !SfxController.Instance.MusicOn;
        AnalyticsController.LogEvent("Btn settings music",
									 new Dictionary<string, string>
		{
			{AnalyticsParams.SCREEN, "SETTINGS"},
			{ AnalyticsParams.TOGGLE_ENABLED, IsMusicOn.ToString()}});
	}

	public void OnGraphicsClick()
	{
		GameController.Instance.LowGraphicsQuality = 
			!GameController.Instance.LowGraphicsQuality;
		
		AnalyticsController.LogEvent("Btn settings low visual",
									 new Dictionary<string, string>
		{
			{AnalyticsParams.SCREEN, "SETTINGS"},
			{ AnalyticsParams.TOGGLE_ENABLED, GameController.Instance.LowGraphicsQuality.ToString()}});
	}
	
	void Update()
	{
		if (!initialized)
			return;
		
		// While the language popup is showing, Escape is left to it.
		if (Input.GetKeyDown(KeyCode.Escape) && !popupLang.isActiveAndEnabled)
			uiController.OnSettingsBackClick();
	}

	public void OnRestoreClick()
	{
		AnalyticsController.LogEvent("Btn restore iap");
		PurchaseController.Instance.Restore();
	}


	public void OnEveryplayClick()
	{
		AnalyticsController.LogEvent("Btn Everyplay account");
		Everyplay.Show ();
	}

	public void OnRateClick()
	{
		UIController.Instance.uiMenu.OnRateClick();
	}

	public void OnCollectionClick()
	{
		UIController.Instance.OnCollectionClick();
	}

	public void OnLanguagesClick()
	{
		popupLang.Show(null);
	}

}
