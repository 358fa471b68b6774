/*
 * Page that shows one skin. Init hides the game scene, swaps the camera background and spawns a
 * preview of the skin, reusing the current one if it has the same ID. It also plays the crystal
 * unlock animations and sets the labels and the buy or play/share buttons. The buttons stay
 * disabled until the crystal sequence ends and, if a recording is running, until it is stopped
 * shortly afterwards. Unload restores the camera and scene, destroys the preview and can also
 * unload the collection. Play applies a skin and returns to the main menu, and Back reopens the
 * collection.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization.Editor;
using System;
using System.Collections.Generic;

public class UISkinPage : MonoBehaviour
{

	public Text lbl_title;
	public UIPanelCrystals uiCrystal;
	Player curSkinView;

	public Text lbl_rating;
	public Text lbl_rarity;

	public Transform skinContainer;

	bool initialized;

	Color prevCameraColor;
	public Color cameraBgColor;
	Vector3 prevCameraPos;
	Quaternion prevCameraRot;
	bool prevMainCameraState;
	/// <summary>
	/// While true, play, share, back and Escape are all ignored.
	/// </summary>
	bool inactive;

	public Button btn_play;
	public Transform btn_buy;
	public Button btn_share;
	public Button btn_back;

	Player skinPrefab;

	public Image img_everyplay_thumb;

	public ScreenshotShareSkin shareSkin;

	void MakeInactive()
	{
		inactive = true;
		btn_play.interactable = false;
		btn_share.interactable = false;
		btn_back.interactable = false;
	}

	void MakeActive()
	{
		inactive = false;
		btn_play.interactable = true;
		btn_share.interactable = true;
		btn_back.interactable = true;
	}

	public void Init(Player _skinPrefab, bool _doUnload = true)
	{
		// Only the first Init captures the camera color; a later one would record the already
		// swapped color.
		if (!initialized)
			prevCameraColor = Camera.main.backgroundColor;
		initialized = true;
		skinPrefab = _skinPrefab;

		MakeInactive();

		GameController.Instance.skinsController.LoadPlayerPrefabsFromFolder();

		GameController.Instance.HideAllGameobjects();
		
		Camera.main.backgroundColor = cameraBgColor;
		
		// A preview of a different skin is destroyed, while one with the same ID is kept instead
		// of being spawned again.
		if (curSkinView && curSkinView.ID != skinPrefab.ID)
		{
			Destroy(curSkinView.gameObject);
			curSkinView = null;
		}

		if (!curSkinView)
			curSkinView = GameController.Instance.uiController.SpawnSkinForUI(skinPrefab, skinContainer);
		
		// Runs once the crystal queue is empty; while recording, the buttons are re-enabled and
		// the recording stopped after 0.1 seconds.
		uiCrystal.Init(skinPrefab, false, delegate() {
			
			if (Everyplay.IsRecording())
			{
				StartCoroutine(Timer.Start(0.1f, delegate() {
					MakeActive();
					GameController.Instance.StopEveryplayRecording(true);
				}));
			}
			else
				MakeActive();
		});

		lbl_title.text = skinPrefab.Label;
		var loc_title = lbl_title.GetComponent<LocalizedText>();
        loc_title.ChangeKey("lbl_skin_"+ skinPrefab.name);

        lbl_rating.GetComponent<LocalizedText>().ChangeKey("lbl_rating_" + skinPrefab.Rating.ToString().ToLower());
		lbl_rarity.GetComponent<LocalizedText>().ChangeKey("lbl_rarity_" + skinPrefab.Rarity.ToString().ToLower());

		// Locked skins offer only buying; unlocked skins offer play and share.
		if (skinPrefab.IsUnlocked)
		{
			btn_buy.gameObject.SetActive(false);
			btn_play.gameObject.SetActive(true);
			btn_share.gameObject.SetActive(true);
		}
		else
		{
			btn_buy.gameObject.SetActive(true);
			btn_share.gameObject.SetActive(false);
			btn_play.gameObject.SetActive(false);
		}

		var isEveryplayRecording = Everyplay.IsRecording();
		img_everyplay_thumb.gameObject.SetActive(isEveryplayRecording);
		if (isEveryplayRecording)
		{
			UIController.Instance.uiMenu.CreateEveryplayPreview(img_everyplay_thumb);
		}
	}

	public void Unload(bool unloadCollection = true)
	{
		if (!initialized)
			return;

		initialized = false;
		Camera.main.backgroundColor = prevCameraColor;
		GameController.Instance.ShowGameobjects();
		// The preview is gone after this, so Init must run again before the page is used.
		Destroy(curSkinView.gameObject);
		curSkinView = null;

		if (unloadCollection)
		{
			UIController.Instance.uiCollection.Unload();
			UIController.Instance.uiCollection.gameObject.SetActive(false);
		}
	}

	public void OnBuyClick()
	{
		if (!skinPrefab.IsUnlocked)
		{
			PurchaseController.Instance.BuyItem(skinPrefab.PurchaseIds, skinPrefab.name);
		}
		else 
		{
			Debug.LogError("Trying to buy wrong skin");
		}
	}

	public void OnPlayClick(bool changeSkinToCurrent = true)
	{
		if (inactive)
			return;
		
		AnalyticsController.LogEvent("Btn skinpage play");
		
		// The ID is read before Unload destroys the preview.
		var chosenSkin = curSkinView.ID;
		Unload();
		gameObject.SetActive(false);

		// With false, the session's main skin is restored instead of the viewed one.
		if (changeSkinToCurrent)
			GameController.Instance.ChangeSkin(chosenSkin);
		else
			GameController.Instance.ChangeSkin(GameSession.Instance.MainSkinPrefab);
		
		UIController.Instance.Screen = "MAIN";

		UIController.Instance.uiMenu.gameObject.SetActive(true);
		UIController.Instance.uiMenu.InitMain();
		UIController.Instance.ui_menu.gameObject.SetActive(true);
		UIController.Instance.anim.Play("Idle");
	}
	
	public void OnBackClick()
	{
		if (inactive)
			return;

		UIController.Instance.uiCollection.gameObject.SetActive(true);
		// Reopens the collection on the viewed skin and plays the transition; this page is not
		// unloaded here.
		UIController.Instance.uiCollection.Init(GameController.Instance.skinsController.FindSkinByID(curSkinView.ID), false);
		UIController.Instance.anim.Play("UISkinPageToCollection");

		UIController.Instance.Screen = "COLLECTION";
	}

	public void OnShareClick()
	{
		if (inactive)
			return;
		
		AnalyticsController.LogEvent("Btn share" ,new Dictionary<string, string>
		                             {
			                             {AnalyticsParams.SCREEN, "SKINPAGE"}
		                             });
		
		shareSkin.Init(skinPrefab);
		shareSkin.TakeShot();
	}

	void Update()
	{
		if (!initialized)
			return;

		// Escape acts as Back, so it is also ignored while inactive.
		if (Input.GetKeyDown(KeyCode.Escape))
			OnBackClick();
	}

	public void OnFromCollectionAnimEnded()
	{
		// Hides the collection behind the page and re-enables the buttons.
		UIController.Instance.uiCollection.gameObject.SetActive(false);
		MakeActive();
	}
}
