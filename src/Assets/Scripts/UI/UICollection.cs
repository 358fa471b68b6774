/*
 * Shows every skin as a paged grid of 3D views that the player swipes through, and plays an unlock
 * animation when opened for a newly won skin. Init spawns one view per skin prefab, sorts the
 * views, lays them out PageWidth by PageHeight per page, adds one pagination bubble per page and
 * sets up swipeCtrl. Update then slides the pages and bubbles from swipeCtrl.smoothValue each
 * frame. When opened for an unlock, the screen stays inactive while the won skin flies onto its
 * locked slot, and OnCounterAnimEnded later reactivates it. Init runs only once until Unload
 * clears the initialized flag, and both OnBackClick and OnRollClick go through Unload.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;
using System.Collections.Generic;
using SmartLocalization;
using System;


public class UICollection : MonoBehaviour
{
	[Space(10)]
	public Transform Container;
	/// <summary>
	/// Index of a page, not of a skin: Init sets it to the page holding the initial skin, and
	/// Update sets it to the rounded swipe position. It is -1 until Init runs.
	/// </summary>
	int SelectedIndex = -1;
	public Vector3 DefaultPaginationScale = Vector3.one;
	
	public Image img_everyplay_thumb;
	public Button btn_back;
	public Button btn_share;
	public Color cameraBgColor;
	public RectTransform counterPanel;
	public Text lbl_totalCount;
	public Text lbl_unlockedCount;

	Color prevCameraColor;
	bool initialized;
	GameObject[] pages;
	Player[] skins;
	Image[] pagination;
	/// <summary>
	/// Taken from the first bubble on the first Init only; SetSlideSkinsPositions adds the
	/// highlight alpha on top of it.
	/// </summary>
	Color deafultPaginationColor;
	public SwipeControl swipeCtrl;
	float minXPos = 0f;
	/// <summary>
	/// Init recomputes this as PageWidth * SkinInPageDistance, e.g. 3 * 1 = 3.
	/// </summary>
	float PageDistance = 2.8f;
	float maxXPos = 30f;
	float xDist;
	float rememberYPos;
	float swipeSmoothFactor = 1f;
	public Button btn_gacha;
	public Material LockedSkinMat;
	public float unlockingSkinMoveSpeed = 1f;

	/// <summary>
	/// State for the two-phase unlock animation in Update; both phases share t, which each phase
	/// resets to 0 before it starts.
	/// </summary>
	bool isMovingUnlockigSkin;
	Vector3 unlockStartPos, unlockTargetPos, unlockStartScale;
	float t;
	Transform unlockingSkin;
	UIPanelCrystals unlockingSkinCryPanel;
	Transform lockingSkin;
	Player initSkin;
	bool isScalingBack;

	public ParticleSystem psUnlocking;

	/// <summary>
	/// Places each page at (i - smoothValue) * xDist / maxValue. With 3 pages and PageDistance 3,
	/// xDist is 9 and the spacing is 4.5, so at smoothValue 1 page 1 sits at 0 and pages 0 and 2
	/// sit at -4.5 and 4.5. Returning early with one page keeps this from dividing by a maxValue of
	/// zero.
	/// </summary>
	void SetSlideSkinsPositions()
	{
		if (inactive || pages.Length <= 1)
			return;

		swipeSmoothFactor = 1f / swipeCtrl.maxValue;

		for (int i = 0; i < pages.Length; i++)
		{
			Vector3 newVector3 = Vector3.zero;
			newVector3.x = minXPos + i * (xDist * swipeSmoothFactor) - swipeCtrl.smoothValue * swipeSmoothFactor * xDist;

			// Nearness is 1 minus the clamped distance to the swipe position. The bubble of the
			// current page grows by one in each axis and gains 0.5 alpha, and both fade back to
			// default one page away.
			pagination[i].transform.localScale = DefaultPaginationScale + Vector3.one * (1f - Mathf.Clamp(Mathf.Abs(i - swipeCtrl.smoothValue), 0f, 1f));
			Color col = deafultPaginationColor;
			col.a = deafultPaginationColor.a + (1f - Mathf.Clamp(Mathf.Abs(i - swipeCtrl.smoothValue), 0f, 1f)) * (0.5f);
			pagination[i].color = col;

			pages[i].transform.localPosition = newVector3;
		}
	}

	public float swipeLen;
	float swipeDir;
	Vector2 startSwipePos;
	bool isSwiping;
	/// <summary>
	/// Reports a swipe only on release, when the horizontal drag as a fraction of screen width is
	/// beyond swipeLen. Dragging left gives a positive delta: with a width of 1000 px, a press at
	/// 700 and a release at 400 give 0.3, so with swipeLen 0.2 swipeDir is +1, the next page.
	/// </summary>
	bool DetectSwipe()
	{
		if (Input.GetMouseButtonDown(0))
		{
			startSwipePos = Input.mousePosition;
			swipeDir = 0;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			var delta = (startSwipePos.x - Input.mousePosition.x) / Screen.width;

			if (Mathf.Abs(delta) > swipeLen)
			{
				swipeDir = Mathf.Sign(delta);
				return true;
			}
		}

		return false;
	}

	public AudioClip shakeSound;

	public void Update()
	{
		if (!initialized)
			return;

		// Escape goes back when the back button is usable and the share popup is hidden. With the
		// popup hidden but the back button not usable, it quits the application instead.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (btn_back.isActiveAndEnabled && btn_back.interactable && !popupShare.isActiveAndEnabled)
				OnBackClick();
			else if (!popupShare.isActiveAndEnabled)
			{
				Application.Quit();
				return;
			}
		}

		if (DetectSwipe())
		{
			// Steps one page in the swipe direction and clamps the result to 0 .. pages.Length -
			// 1.
			swipeCtrl.currentValue += (int)swipeDir;

			if (swipeCtrl.currentValue < 0)
				swipeCtrl.currentValue = 0;
			else if (swipeCtrl.currentValue >= pages.Length)
				swipeCtrl.currentValue = pages.Length - 1;
		}

        if (swipeCtrl.enabled)
        {
            SetSlideSkinsPositions();

			// Counts as selected only within 0.33 of a whole page, so the state is cleared while
			// between pages. Select and Deselect only toggle isSelected.
			if (Mathf.Abs(swipeCtrl.smoothValue - Mathf.Round(swipeCtrl.smoothValue)) < 0.33f)
			{
				SelectedIndex = Mathf.RoundToInt(swipeCtrl.smoothValue);
				SelectedIndex = Mathf.Clamp(SelectedIndex, 0, pages.Length - 1);
				Select();
			}
			else
				Deselect();
        }

		// First phase: t goes from 0 to 1 at unlockingSkinMoveSpeed per second, about one second
		// at speed 1. The won skin moves to the slot and scales toward 0.8 while the locked slot
		// shrinks to nothing.
		if (isMovingUnlockigSkin)
		{
			t += Time.deltaTime * unlockingSkinMoveSpeed;

			unlockingSkin.transform.position = Vector3.Lerp(unlockStartPos, unlockTargetPos, t);
			unlockingSkin.transform.localScale = Vector3.Lerp(unlockStartScale, Vector3.one * 0.8f, t);
			lockingSkin.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);

			// Snaps to the exact end values, fires the particles at the slot and starts the second
			// phase from the current scale.
			if (t >= 1f)
			{
				isMovingUnlockigSkin = false;

				unlockingSkin.transform.position = unlockTargetPos;
				lockingSkin.transform.localScale = Vector3.zero;
				psUnlocking.transform.position = unlockTargetPos;
				psUnlocking.Play();

				isScalingBack = true;
				t = 0;
				unlockStartScale = unlockingSkin.transform.localScale;
			}
		}
		// Second phase runs at half speed, about two seconds at speed 1, and scales the skin back
		// to 1. The crystal panel then goes under the unlocked skin so it moves and scales with it
		// from then on.
		if (isScalingBack)
		{
			t += Time.deltaTime * unlockingSkinMoveSpeed / 2f;
			unlockingSkin.transform.localScale = Vector3.Lerp(unlockStartScale, Vector3.one, t);
			if (t >= 1f)
			{
				unlockingSkin.transform.localScale = Vector3.one;
				isScalingBack = false;
				UIController.Instance.anim.Play("UICounterLabel", 0, 0);
				unlockingSkinCryPanel.transform.SetParent(unlockingSkin.transform, true);
			}
		}
	}

	/// <summary>
	/// Total prefabs minus locked ones, padded to two digits, e.g. 12 - 5 gives "07".
	/// </summary>
	public void IncLblUnlockedSkinsCount()
	{
		lbl_unlockedCount.text = (GameController.Instance.skinsController.playerPrefabs.Length - GameController.Instance.skinsController.LockedSkinsCount).ToString("D2");
	}

	public void OnCounterAnimEnded()
	{
		// Deferred by one frame. The Container animator is enabled, set to the shaker state and
		// disabled again within this call.
		StartCoroutine(Timer.NextFrame(() => {
			Animator unlocker = Container.GetComponent<Animator>();
			unlocker.enabled = true;
			unlocker.Play("UICollectionShacker", 0, 0);
			SfxController.Instance.ChangeMusicTrack (false, true);
			unlocker.enabled = false;

			// While Everyplay is recording, reactivation waits 0.1 s and recording then stops;
			// otherwise the screen reactivates at once.
			if (Everyplay.IsRecording())
			{
				this.StartCoroutine(Timer.Start(0.1f, false, () =>
{
					MakeActive();
					GameController.Instance.StopEveryplayRecording(true);
				}));
			}
			else
				MakeActive();

			if (AdsController.HasInternetConnection)
			{				
				// With a connection, after 0.5 s it asks for notification permission, and if
				// rating was never clicked it opens the fun dialog only when exactly 2 or 7 levels
				// are completed.
				this.StartCoroutine(Timer.Start(0.5f, false, () =>
{
	                GameSession.Instance.RequestNotificationsPermission();

					Debug.Log("ShowDialog " + RateTool.Instance.WasRateClicked + " " + GameController.Instance.LevelsCompletedCount);
					if (!RateTool.Instance.WasRateClicked)
					{
						if (GameController.Instance.LevelsCompletedCount == 2 || GameController.Instance.LevelsCompletedCount == 7)
						{
								UICollection.ShowDialog(string.Empty, "msgbox_rate_fun", "msgbox_yes", "msgbox_no", HavingFun);
						}
					}
				}));
			}
        }));
	}

	/// <summary>
	/// A single static slot: a second ShowDialog replaces the callback of any earlier dialog still
	/// open.
	/// </summary>
	static System.Action<bool> dialogCallback;
	/// <summary>
	/// Looks up all four keys through LanguageManager before creating the native Android dialog.
	/// The callers here pass an empty title key.
	/// </summary>
	public static void ShowDialog(string titleKey, string contentKey, string okBtnKey, string noBtnKey, System.Action<bool> OnClose)
	{
		LanguageManager lm = LanguageManager.Instance;

		string title = lm.GetTextValue(titleKey);
		string content = lm.GetTextValue(contentKey);
		string ok = lm.GetTextValue(okBtnKey);
		string no = lm.GetTextValue(noBtnKey);

		dialogCallback = OnClose;
		AndroidDialog aDialog = AndroidDialog.Create(title, content, ok, no);
		aDialog.ActionComplete += OnDialogAndroidClose;
	}

	/// <summary>
	/// Only YES and NO reach the stored callback; any other result leaves it uncalled.
	/// </summary>
	static void OnDialogAndroidClose(AndroidDialogResult result)
	{
		switch (result)
		{
			case AndroidDialogResult.YES:
				dialogCallback(true);
				break;
			case AndroidDialogResult.NO:
				dialogCallback(false);
				break;
		}
	}

	/// <summary>
	/// A yes logs the answer and chains into a second dialog asking to rate, handled by RateUs. A
	/// no only logs the answer.
	/// </summary>
	void HavingFun(bool yes)
	{
		if (yes)
		{
			AnalyticsController.LogEvent("Having_fun", new Dictionary<string, string>() { { "Answer", "Yes" } });
			UICollection.ShowDialog(string.Empty, "msgbox_rate_ask", "msgbox_ok", "msgbox_cancel", RateUs);
		}
		else
		{
			AnalyticsController.LogEvent("Having_fun", new Dictionary<string, string>() { { "Answer", "No" } });
			Debug.Log("HavingFun no");
		}
	}

	void RateUs(bool yes)
	{
		if (yes)
		{
			UIController.Instance.uiMenu.OnRateClick();
			AnalyticsController.LogEvent("Ask to rate", new Dictionary<string, string>() { { "Answer", "Yes" } });
		}
		else
		{
			AnalyticsController.LogEvent("Ask to rate", new Dictionary<string, string>() { { "Answer", "No" } });
			Debug.Log("RateUs no");
		}
	}

	bool isSelected;
	/// <summary>
	/// noTransition forces the call through even when already selected, as Init does.
	/// </summary>
	void Select(bool noTransition = false)
	{
		if (isSelected && !noTransition)
			return;

		isSelected = true;
	}

	void Deselect()
	{
		if (!isSelected)
			return;

		isSelected = false;
	}

	/// <summary>
	/// Runs from Init and from GameSession's OnSkinExpired event and sets whether the gacha button
	/// is shown.
	/// </summary>
	void OnSkinExpired()
	{
		bool hasTimeLeft = false;
		btn_gacha.gameObject.SetActive(!hasTimeLeft);
	}

	public Vector3 PageFirstSkinPos;
	public RectTransform PaginationPanel;
	public Transform SelectedSkinContainer;
	public UIPanelCrystals crystalPanelPrefab;
	public Transform dev_set;
	/// <summary>
	/// Grid size of one page; each page holds PageWidth * PageHeight skins.
	/// </summary>
	public int PageWidth = 3;
	public int PageHeight = 4;
	public float SkinInPageDistance = 1f;
	/// <summary>
	/// While set, swipe layout, skin clicks, share, roll and back (unless forced) are all ignored.
	/// </summary>
	bool inactive;
	bool isUnlocking;

	/// <summary>
	/// Early return while initialized. Remembers the current screen for OnBackClick, hides the game
	/// world and swaps the camera colour that Unload restores.
	/// </summary>
	public void Init(Player _initSkin, bool _isUnlocking = false)
	{
		if (initialized)
			return;

		GameController.Instance.LockedSkinMat = LockedSkinMat;

		GameSession.Instance.OnSkinExpired += OnSkinExpired;

		initSkin = _initSkin;
		initialized = true;
		isSelected = false;
		inactive = false;

			prevScreen = UIController.Instance.Screen;

		popupShare.gameObject.SetActive(false);
		isMovingUnlockigSkin = isScalingBack = false;

		GameController.Instance.skinsController.LoadPlayerPrefabsFromFolder();
		GameController.Instance.HideAllGameobjects();
		GameController.Instance.mainCamera.enabled = false;

		prevCameraColor = Camera.main.backgroundColor;
		Camera.main.backgroundColor = cameraBgColor;

		Player[] prefabs = GameController.Instance.skinsController.playerPrefabs;
		skins = new Player[prefabs.Length];
		Player unlockedSkin_ = null;

		for (int i = 0; i < prefabs.Length; i++)
		{
			Player prefab = prefabs[i];
			Player skin = UIController.Instance.SpawnSkinForUI(prefab, Container);
			// OnClick is reset before subscribing. prefab is declared inside the loop, so each
			// handler keeps its own skin.
			ClickDetector cd = skin.gameObject.AddComponent<ClickDetector>();
			cd.OnClick = null;
			cd.OnClick += (GameObject sender) => { OnSkinClick(prefab); };
			skins[i] = skin;

			if (skin.ID == initSkin.ID)
				unlockedSkin_ = skin;
		}
		// Ordered by SortingOrder, with ties broken by Label.
		SortSkins(skins);

		// Centres the grid on the page: PageWidth 3 and distance 1 give x = -1, and PageHeight 4
		// gives y = 1.5, so skins span -1..1 and 1.5..-1.5.
		PageFirstSkinPos.x = -(PageWidth - 1) * SkinInPageDistance / 2f;
		PageFirstSkinPos.y = (PageHeight - 1) * SkinInPageDistance / 2f;

		// Rounds up, so a partly filled last page still counts, e.g. 13 skins at 12 per page give
		// 2 pages.
		int pagesCount = Mathf.CeilToInt((float)skins.Length / (PageWidth * PageHeight));
		pages = new GameObject[pagesCount];
		Vector3 pagePos = Vector3.zero;
		PageDistance = PageWidth * SkinInPageDistance;
		Vector3 increment = new Vector3(PageDistance, 0, 0);
		int nextSkinIndex = 0;
		SelectedIndex = 0;

		// The panel's first child is the template bubble and stays in pagination[0]. On a later
		// Init the extra bubbles from the previous run are destroyed and then created again.
		Transform baseBubble = PaginationPanel.GetChild(0);
		if (pagination == null)
		{
			pagination = new Image[pagesCount];
			deafultPaginationColor = baseBubble.GetComponent<Image>().color;
		}
		else
			for (int i = 1; i < pagination.Length; i++)
				Destroy(pagination[i].gameObject);
		pagination[0] = baseBubble.GetComponent<Image>();

		// Pages start PageDistance apart; SetSlideSkinsPositions then moves them to their swipe
		// positions.
		for (int i = 0; i < pagesCount; i++)
		{
			GameObject page = new GameObject("page" + i);
			page.transform.SetParent(Container);
			page.transform.localPosition = pagePos;
			page.transform.localRotation = Quaternion.identity;
			page.transform.localScale = Vector3.one;
			pagePos += increment;

			if (i > 0)
			{
				var newBubble = Instantiate<Transform>(baseBubble);
				newBubble.SetParent(PaginationPanel);
				newBubble.transform.localScale = Vector3.one;
				newBubble.transform.localRotation = Quaternion.identity;
				newBubble.transform.localPosition = Vector3.zero;

				pagination[i] = newBubble.GetComponent<Image>();
			}

			pages[i] = page;
			Vector3 skinPos = PageFirstSkinPos;
			for (int y = 0; y < PageHeight; y++)
			{
				skinPos.x = PageFirstSkinPos.x;

				bool repeat = false;
				for (int x = 0; x < PageWidth; x++)
				{
					// Stops filling once all skins are placed, leaving the last page partly empty.
					if (nextSkinIndex >= skins.Length)
					{
						repeat = false;
						break;
					}

					// Selects the page, not the skin, so the swipe starts on the page showing the
					// initial skin.
					if (initSkin != null && initSkin.ID == skins[nextSkinIndex].ID)
						SelectedIndex = i;

					Player skin = skins[nextSkinIndex];
					skin.transform.SetParent(page.transform, true);
					skin.transform.localPosition = skinPos;
					skinPos += new Vector3(SkinInPageDistance, 0, 0);

					// The skin being unlocked gets a crystal panel too, though it is not flagged
					// unlocked yet.
					if (skin.IsUnlocked || (_isUnlocking && skin.ID == _initSkin.ID))
					{
						UIPanelCrystals cryPanel = Instantiate(crystalPanelPrefab);
						cryPanel.transform.SetParent(skin.transform);
						cryPanel.transform.localPosition = crystalPanelPrefab.transform.localPosition;
						cryPanel.transform.rotation = page.transform.rotation;
						cryPanel.transform.localScale = crystalPanelPrefab.transform.localScale;
						cryPanel.Init(skin,noanim:true);
					}

					nextSkinIndex++;
				}
				if(repeat)
					break;
				skinPos += new Vector3(0, -SkinInPageDistance);
			}
		}

		InitSwipeControl(SelectedIndex);
		SetSlideSkinsPositions();
		Select(true);

		btn_back.gameObject.SetActive(!_isUnlocking);

		var isEverplaying = _isUnlocking && Everyplay.IsRecording();
		img_everyplay_thumb.gameObject.SetActive(isEverplaying);
		if (isEverplaying)
			UIController.Instance.uiMenu.CreateEveryplayPreview(img_everyplay_thumb);

		counterPanel.gameObject.SetActive(true);
		lbl_totalCount.text = GameController.Instance.skinsController.playerPrefabs.Length.ToString("D2");
		// While unlocking, the count is one lower; IncLblUnlockedSkinsCount recomputes it without
		// that subtraction.
		lbl_unlockedCount.text = (GameController.Instance.skinsController.playerPrefabs.Length - GameController.Instance.skinsController.LockedSkinsCount - (_isUnlocking ? 1 : 0)).ToString("D2");

		isUnlocking = _isUnlocking;

		OnSkinExpired();

		PaginationPanel.gameObject.SetActive(true);

		// Swiping is disabled, the skin view from the level complete screen goes under the
		// "Unlocked" child and both views are marked unlocked.
		if (_isUnlocking)
		{
			swipeCtrl.enabled = false;

			SelectedSkinContainer.position = unlockedSkin_.transform.position;
			unlockedSkin_.SwitchVisualMode(true, true);

			Player unlockedSkin = UIController.Instance.uiLevelComplete.CurSkinView;

			SelectedSkinContainer.Find("Unlocked").transform.position = unlockedSkin.transform.position;
			unlockedSkin.transform.SetParent(SelectedSkinContainer.Find("Unlocked"), true);
			unlockedSkin.IsUnlocked = true;
			unlockedSkin_.IsUnlocked = true;

			Quaternion savedRot = unlockedSkin.transform.rotation;
			Animator unlockAnim = SelectedSkinContainer.GetComponent<Animator>();
			unlockAnim.enabled = true;
			unlockAnim.Play("UICollectionSkinUnlockContainer", 0, 0);
			SfxController.PlaySound(shakeSound);

			unlockingSkin = unlockedSkin.transform;
			lockingSkin = unlockedSkin_.transform;
			unlockingSkinCryPanel = lockingSkin.GetComponentInChildren<UIPanelCrystals>();
			// The panel is moved up to Container. Otherwise, as a child of the locked slot, it
			// would shrink to nothing with that slot in Update.
			unlockingSkinCryPanel.transform.SetParent(pages[0].transform.parent);

			t = 0;
			unlockStartPos = unlockingSkin.position;
			unlockTargetPos = unlockedSkin_.transform.position;

			ClickDetector cd = unlockingSkin.gameObject.AddComponent<ClickDetector>();
			Player unlockedSkinPrefab = GameController.Instance.skinsController.FindSkinByID(unlockedSkin.ID);
			cd.OnClick += (GameObject sender) => { OnSkinClick(unlockedSkinPrefab); };

			// After 0.5 s the saved rotation is restored, the animator stops and the first phase
			// starts. The skin goes under the page, so its start scale is read in the page's
			// space.
			this.StartCoroutine(Timer.Start(0.5f, false, () =>
{
				unlockedSkin.transform.rotation = savedRot;
				unlockAnim.enabled = false;
				isMovingUnlockigSkin = true;
				unlockingSkin.transform.SetParent(lockingSkin.transform.parent, true);
				unlockStartScale = unlockingSkin.transform.localScale;
			}));

			MakeInactive();
		}
		else
			MakeActive();
	}

	/// <summary>
	/// allowInput is false, so page changes come from DetectSwipe writing currentValue. The value
	/// range 0 .. pages.Length - 1 matches the page indices used in Update.
	/// </summary>
	void InitSwipeControl(int statPos = 0)
	{
		swipeCtrl.enabled = true;
		swipeCtrl.allowInput = false;

		minXPos = 0;
		maxXPos = pages.Length * PageDistance;
		xDist = maxXPos - minXPos;

		swipeCtrl.skipAutoSetup = true;
		swipeCtrl.clickEdgeToSwitch = false;
		// The mouse area starts 15% of the screen height from the bottom.
		swipeCtrl.SetMouseRect(new Rect(0f, Screen.height * 0.15f, Screen.width, Screen.height * 1f));
		swipeCtrl.maxValue = pages.Length - 1;
		swipeCtrl.currentValue = statPos;
		swipeCtrl.startValue = statPos;
		swipeCtrl.partWidth = PageDistance;
		swipeSmoothFactor = 1f / swipeCtrl.maxValue;

		swipeCtrl.Setup();
	}

	void SortSkins(Player[] skins)
	{
		Array.Sort(skins, (a, b) =>
		{
			if (a.SortingOrder != b.SortingOrder)
				return a.SortingOrder.CompareTo(b.SortingOrder);

			return a.Label.CompareTo(b.Label);
		});
	}

	/// <summary>
	/// Destroying the pages also removes the skin views parented under them. The pagination bubbles
	/// are kept for the next Init, and a detached crystal panel is destroyed here.
	/// </summary>
	public void Unload()
	{
		if (!initialized)
			return;

		initialized = false;

		UIController.Instance.uiSkinPage.Unload(false);

		GameSession.Instance.OnSkinExpired -= OnSkinExpired;

		for (int i = 0; i < skins.Length; i++)
			skins[i] = null;

		skins = null;

		for (int i = 0; i < pages.Length; i++)
			Destroy(pages[i].gameObject);

		pages = null;

		Camera.main.backgroundColor = prevCameraColor;

		GameController.Instance.ShowGameobjects();
		GameController.Instance.skinsController.UnloadPlayerPrefabs();

		swipeCtrl.enabled = false;

		if (unlockingSkinCryPanel)
		{
			Destroy(unlockingSkinCryPanel.gameObject);
			unlockingSkinCryPanel = null;
		}
	}

	public void OnApply()
	{
		if (dev_set && dev_set.gameObject.activeInHierarchy)
		{
				// TryParse writes 0 on failure, so an unparseable field sets the value to 0, and
				// mouseDataSize also ends at 0, not -1.
				float.TryParse(dev_set.Find("ed_max_speed").GetComponent<InputField>().text, out swipeCtrl.maxSpeed);
				float.TryParse(dev_set.Find("ed_kLen").GetComponent<InputField>().text, out swipeCtrl.kLen);
				float.TryParse(dev_set.Find("ed_kVel").GetComponent<InputField>().text, out swipeCtrl.kVel);
				int mouseDataSize = -1;
				int.TryParse(dev_set.Find("ed_lastMouseDataSize").GetComponent<InputField>().text, out mouseDataSize);
				swipeCtrl.LastMouseDataSize = mouseDataSize;
			}
	}

	public void OnDevSettingClick()
	{
		// Toggles the panel, then shows it briefly to fill its fields with the current swipe
		// settings and restores the toggled state.
		dev_set.gameObject.SetActive(!dev_set.gameObject.activeInHierarchy);
		if (dev_set)
		{
			bool prevActiveState = dev_set.gameObject.activeInHierarchy;
			dev_set.gameObject.SetActive(true);

				dev_set.Find("ed_max_speed").GetComponent<InputField>().text = swipeCtrl.maxSpeed.ToString();
				dev_set.Find("ed_kLen").GetComponent<InputField>().text = swipeCtrl.kLen.ToString();
				dev_set.Find("ed_kVel").GetComponent<InputField>().text = swipeCtrl.kVel.ToString();
				dev_set.Find("ed_lastMouseDataSize").GetComponent<InputField>().text = swipeCtrl.LastMouseDataSize.ToString();

			dev_set.gameObject.SetActive(prevActiveState);
		}
	}

	void MakeInactive()
	{
		inactive = true;
		swipeCtrl.enabled = false;
		if (pages != null)
			for (int p = 0; p < pages.Length; p++)
			{
				// Only the selected page stays visible while inactive.
				if (p != SelectedIndex)
					pages[p].SetActive(false);
			}
		btn_gacha.interactable = false;
		btn_share.interactable = false;
		btn_back.interactable = false;
	}

	public void MakeActive()
	{
		inactive = false;
		swipeCtrl.enabled = true;
		if (pages != null)
			for (int p = 0; p < pages.Length; p++)
				pages[p].SetActive(true);
		btn_gacha.interactable = true;
		btn_share.interactable = true;
		btn_back.interactable = true;
	}

	public void OnSkinClick(Player skinPrefab, bool isMainSkin = false)
	{		
		// Ignored while inactive or while the dev panel is open. Otherwise this screen goes
		// inactive and hands the prefab to the skin page.
		if (inactive || dev_set.gameObject.activeInHierarchy)
			return;
		SfxController.Instance.PlayButtonClick();
		AnalyticsController.LogEvent("Btn skin",
			new Dictionary<string, string>() { { AnalyticsParams.SCREEN, "COLLECTION" }, { "IsUnlocked", skinPrefab.IsUnlocked ? "True" : "False" } });
		MakeInactive();
		var skinPage = UIController.Instance.uiSkinPage;
		skinPage.gameObject.SetActive(true);
		skinPage.Init(skinPrefab);

		UIController.Instance.anim.Play("UICollectionToSkinPage", 0, 0);
		UIController.Instance.Screen = "SKINPAGE";
			}

	public void OnBackClick(bool ignoreInactivity = false)
	{
		 // ignoreInactivity lets a caller leave while inactive.
		 if (inactive && !ignoreInactivity)
			return;

		Unload();
		UIController.Instance.uiSkinPage.Unload(true);
		gameObject.SetActive(false);
		UIController.Instance.uiSkinPage.gameObject.SetActive(false);
		UIController.Instance.uiMenu.gameObject.SetActive(true);
		// Routes by the screen recorded in Init: a game over screen is restored as it was.
		if (prevScreen == "GAME_OVER")
		{
			UIController.Instance.uiMenu.InitGameOver();
			UIController.Instance.ui_levelProgress.gameObject.SetActive(GameController.Instance.player.level != null);
			UIController.Instance.ui_menu_gameover.gameObject.SetActive(true);
			UIController.Instance.ui_menu_main.gameObject.SetActive(false);
			UIController.Instance.Screen = "GAME_OVER";
		}
		else
		{
			// The game restarts after an unlock, from settings or pause, or when the game is over,
			// before the main menu shows.
			if (isUnlocking || prevScreen == "SETTINGS" || GameController.Instance.IsGameOvered
                || prevScreen == "PAUSE" 
				)
				GameController.Instance.RestartGame(false);
			UIController.Instance.uiNewSkin.gameObject.SetActive(false);
			UIController.Instance.uiMenu.InitMain();
			UIController.Instance.ui_levelProgress.gameObject.SetActive(false);
			UIController.Instance.ui_menu_gameover.gameObject.SetActive(false);
			UIController.Instance.ui_menu_main.gameObject.SetActive(true);
			UIController.Instance.Screen = "MAIN";
		}

		Camera.main.backgroundColor = GameController.Instance.envController.CameraBgColorIngame;
	}

	string prevScreen;
	public void OnRollClick()
	{
		if (inactive)
			return;

		AnalyticsController.LogEvent("Btn new pick", new Dictionary<string, string>() { { AnalyticsParams.SCREEN, "COLLECTION" },
            { AnalyticsParams.SKIN_NAME,(GameSession.Instance.MainSkinPrefab != null ? GameSession.Instance.MainSkinPrefab.name : string.Empty) } });

		// With a pick available and locked skins left, it opens the skins machine; otherwise it
		// goes back and opens the gacha menu.
		if (GameSession.Instance.NeedsPickUpNewMainSkin || GameSession.IsTimeLeft)
		{
			if (GameController.Instance.skinsController.LockedSkinsCount > 0)
			{
				Unload();
				gameObject.SetActive(false);
				GameController.Instance.uiController.uiSkinsMachineCotrnol.Init(true);
				GameController.Instance.uiController.uiSkinsMachineCotrnol.gameObject.SetActive(true);
				return;
			}
		}

			OnBackClick();
			UIController.Instance.uiMenu.OnGachaClick();
		}

	public ScreenshotShare share;
	public UIPopupShare popupShare;
	public void OnShareClick()
	{
		if (inactive)
			return;

		// The share button hides before the shot is taken, and the popup opens with the screenshot
		// once capture completes.
		btn_share.gameObject.SetActive(false);
		share.Init();
		share.TakeShot(() => { popupShare.Show(share.screenShot); });
		AnalyticsController.LogEvent("Btn share", new Dictionary<string, string>() { { AnalyticsParams.SCREEN, "COLLECTION" } });
	}
}
