/*
 * Drives the game's screen flow: the current screen is kept as a string in Screen, and button
 * handlers and game events queue parameterless transition callbacks that Update starts one at a
 * time. A transition sets Screen, runs a matching "Before" setup that switches panel holders on
 * and off, and usually plays an Animator clip. isTransitioning blocks the next queued transition
 * until some method clears it, either inside the transition itself or in an "After" method. Init
 * picks the UI language and the opening screen, and Update also eases the level progress fill and
 * handles the Escape key. SpawnSkinForUI builds display-only copies of skin prefabs on the UILight
 * layer for menu panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages UIs
/// </summary>
public class UIController : MonoBehaviour
{
	/// <summary>
	/// Screen identifiers stored in Screen and prevScreen; the transitions and the Escape handling
	/// compare against them by string equality.
	/// </summary>
	public const string SCREEN_MAIN = "MAIN";
	public const string SCREEN_PAUSE = "PAUSE";
	public const string SCREEN_GAMEOVER = "GAME_OVER";
	public const string SCREEN_GAME = "GAME";
	public const string SCREEN_SKINS = "COLLECTION";
	public const string SCREEN_MACHINE = "MACHINE";
	public const string SCREEN_SETTINGS = "SETTINGS";
	public const string SCREEN_NEWSKIN = "NEW_SKIN";
	public const string SCREEN_INIT = "INITIAL";
    public const string SCREEN_LEVELCOMPLETE = "LEVEL_COMPLETE";
    public const string SCREEN_SKINPAGE = "SKINPAGE";

	/// <summary>
	/// Assigned in the private constructor, so Instance returns the most recently constructed
	/// UIController.
	/// </summary>
	public static UIController _instance;

    /// <summary>
    /// Canava with UI elements
    /// </summary>
    public Canvas UICanvas;

    /// <summary>
    /// GameController reference
    /// </summary>
    public GameController gameController;

    /// <summary>
    /// UI animations controller
    /// </summary>
    public Animator anim;

	/// <summary>
    /// Holder of in game ui elements
    /// </summary>
    public GameObject ui_ingame;
    
	/// <summary>
    /// Holder of in game pause ui elements
    /// </summary>
    public GameObject ui_ingame_pause;
    
	/// <summary>
	/// Holder of menu ui elements
	/// </summary>
	public GameObject ui_menu;
    
	/// <summary>
	/// Holder of Gameover ui elements
	/// </summary>
	public GameObject ui_menu_gameover;
    
	/// <summary>
	/// Holder of main screen ui elements
	/// </summary>
	public GameObject ui_menu_main;
    
	/// <summary>
	/// Holder of score ui elements
	/// </summary>
	public GameObject ui_score;
    
	/// <summary>
	/// Level progress ui elements
	/// </summary>
	public GameObject ui_levelProgress;

	/// <summary>
    /// Initial lelel wall change screen
    /// </summary>
    public GameObject ui_firstScreen;

	/// <summary>
	/// Calldown after pause was clicked
	/// </summary>
	public GameObject ui_pausecalldown;

	//Score labels
	[SpaceAttribute(10)]
	public Text lbl_score;
	//Level progress labels
	public Text lbl_levelProgress;
    public Image img_levelProgressFill;

	/// <summary>
    /// Skins machine controller. Controlls buttons behaviour in skins machine screen
    /// </summary>
    public UISkinsMachineController uiSkinsMachineCotrnol;
	/// <summary>
    /// Settings menu controller
    /// </summary>
    public UISettingsController uiSettingsControl;
    /// <summary>
    /// Menu controller. Controlls main menu and gameover screen
    /// </summary>
    public UIMenuController uiMenu;
    /// <summary>
    /// Skin preview page controller
    /// </summary>
    public UISkinPage uiSkinPage;
    /// <summary>
    /// Initializer of new skin page
    /// </summary>
    public UINewSkin uiNewSkin;
	/// <summary>
    /// Screen for skins collection
    /// </summary>
    public UICollection uiCollection;
    /// <summary>
    /// Level complete screen
    /// </summary>
    public UILevelComplete uiLevelComplete;

    //Scores labels
    [Space(10)]
    public Text labelScore;
    public Text labelHighScore;
    public Text labelTotalCoinsCount;
    //Play as labels
    public Text lbl_playAsTries;

    //Pause buttons
    public ToggleButton btn_pause_sound;
    public ToggleButton btn_pause_music;
    public Button btn_touchtostart;
    public Button btn_pause;
    public Button btn_pause_menu;
    public Button btn_pause_collection;

    public Light uiSun;

	public UITitleTimer lbl_TitleTimer;

    //All animations that are used in UI
    [SpaceAttribute(10)]
	public AnimationClip MainToIngameClip;
	public AnimationClip GameoverToIngameClip;
	public AnimationClip NewSkinToIngameClip;
	public AnimationClip ShowPauseClip;
	public AnimationClip HidePauseClip;
	public AnimationClip IngameToGameoverClip;
	public AnimationClip GameoverToMainClip;
	public AnimationClip PasueToMainClip;
    public AnimationClip IngameToLevelComleteClip;
    public AnimationClip AdditionsButtonsShow;
    public AnimationClip AdditionsButtonsHide;

    public ParticleSystem ps_confetti;

    //Flags indicating of the transition
    private bool isTransitioning;
    /// <summary>
    /// Queue of transitions. Callbacks are invoked in Update based
    /// </summary>
    private Queue transitionsQueue = new Queue();

    /// <summary>
    /// Written only by the Screen setter, which stores the screen being left; the settings
    /// transitions read it to decide where to return.
    /// </summary>
    public string prevScreen;
    string _screen;
    public string Screen
    {
        get
        {
            return _screen;
        }
        set
        {
            // Assigning the current screen again is ignored, so prevScreen keeps the real previous
            // screen. Example: MAIN then SETTINGS gives prevScreen MAIN, and a second SETTINGS
            // assignment leaves it MAIN.
            if (value == _screen)
            {
                return;
            }
            prevScreen = _screen;
            _screen = value;
        }
    }

    /// <summary>
    /// Starts at -1 so that the first assignment, even 0, differs from it and writes the label.
    /// </summary>
    private int _totalCoinsCount = -1;
    public int TotalCoinsCount
    {
        get
        {
            return _totalCoinsCount;
        }
        set
        {
            if (value == _totalCoinsCount)
            {
                return;
            }
            _totalCoinsCount = value;
            // The label is optional; without it only the stored count changes.
            if (labelTotalCoinsCount)
            {
                labelTotalCoinsCount.text = _totalCoinsCount.ToString();
            }
        }
    }

    private float _LevelProgressPointerMaxPos;
    private bool isMainMenuAdditionalButtonsShown;

    public UIPopup popup_comingsoon;

    /// <summary>
    /// While wasEscapePressed is set, Update adds unscaled time to lastEscapePressTime and clears
    /// the flag once AndroidQuitDoubleBackDelay seconds have passed.
    /// </summary>
    private bool wasEscapePressed = false;
    private float lastEscapePressTime;
    public float AndroidQuitDoubleBackDelay = 0.5f;

    public UIPanelCrystals PauseCrystalsPanel;

    /// <summary>
    /// Skin shown by the level complete panel; set by transitionIngameToLevelComplete or
    /// ShowLevelCompleteScreenAfterPurchase, and read by setupIngameToLevelcompleteAfter and
    /// OnCollectionClick.
    /// </summary>
    private Player levelCompletePrefab;

    private UIController()
    {
        _instance = this;
    }

    public static UIController Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Layer index of "UILight", resolved in Awake and given to the renderers of every icon made by
    /// SpawnSkinForUI.
    /// </summary>
    private int LayerUILight;

    public GameObject ui_tutorial;

    /// <summary>
    /// ShowTutorial sets this to its pauseGame argument and HideTutorial clears it.
    /// </summary>
    public bool IsTutorialShown;

    void Awake()
    {
		// The canvas is activated in Awake, so it is already active when Init runs from Start and
		// switches its child panels.
		UICanvas.gameObject.SetActive(true);
		LayerUILight = LayerMask.NameToLayer("UILight");
    }

	void Start()
	{
		Init();
	}

	/// <summary>
	/// Collects each distinct character used by any localized string and logs them as one string.
	/// Keys and values come from the LanguageManager, and List.Contains checks every character
	/// against those already collected.
	/// </summary>
	void PrintAllChars()
	{
		var keys = LanguageManager.Instance.GetAllKeys();
		List<char> chars = new List<char>();
		foreach (var key in keys)
		{
			string textValue = LanguageManager.Instance.GetTextValue(key);
			foreach (var c in textValue.ToCharArray())
			{
				if (!chars.Contains(c))
				{
					chars.Add(c);
				}
			}
		}
		string res = string.Empty;
		foreach (var c in chars)
		{
			res += c;
		}
		Debug.Log("res");
		Debug.LogWarning(res);
	}

	/// <summary>
	/// Initializes UI
	/// </summary>
	public void Init()
	{
		// Language choice order: a saved UILangualgeCode preference first, then "zh-CHT" when the
		// first user language has script "hant" (case and surrounding spaces ignored), then the
		// device culture if supported, and finally "en".
		List<BabelfishLanguage> userLangs = Babelfish.GetAllLanguages();
		bool isUseTraditionalChinese = false;
		// Only the first entry is checked; an empty list or a null language or script leaves
		// Traditional Chinese off.
		if (userLangs.Count > 0)
		{
			BabelfishLanguage lang = userLangs[0];
			if (lang != null)
			{
				if (lang.script != null)
				{
					if (lang.script.ToLower().Trim().Equals("hant"))
					{
						isUseTraditionalChinese = true;
						Debug.Log("USING TRADITIONAL CHINESE BH HERE!");
					}
				}
			}
		}

        if (PlayerPrefs.HasKey("UILangualgeCode"))
        {
			var langCode = PlayerPrefs.GetString("UILangualgeCode", 
			                                     LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			LanguageManager.Instance.ChangeLanguage(langCode);
        }
		else if (isUseTraditionalChinese)
		{
			LanguageManager.Instance.ChangeLanguage("zh-CHT");
		}
        else
        {
			var deviceCulture = LanguageManager.Instance.GetDeviceCultureIfSupported();
            if(deviceCulture !=null){
				LanguageManager.Instance.ChangeLanguage(deviceCulture);
            }
            else
            {
				LanguageManager.Instance.ChangeLanguage("en");
            }
        }

		FontsLocalization.Instance.UnloadAll();

		// Every optional panel starts hidden; the branch below then enables either the main menu
		// or the first screen.
		popup_comingsoon.gameObject.SetActive(false);
        ui_ingame.SetActive(false);
		ui_levelProgress.SetActive(false);
        uiSkinsMachineCotrnol.gameObject.SetActive(false);
        uiSettingsControl.gameObject.SetActive(false);
        uiNewSkin.gameObject.SetActive(false);
		uiCollection.gameObject.SetActive(false);
		uiSkinPage.gameObject.SetActive(false);
		uiMenu.uiTimer.gameObject.SetActive(false);
		uiLevelComplete.gameObject.SetActive(false);
		ui_tutorial.gameObject.SetActive(false);
		ui_firstScreen.gameObject.SetActive(false);
		ui_pausecalldown.gameObject.SetActive(false);

		// With a main skin already chosen, the game opens on the main menu and the first screen is
		// destroyed. Otherwise the first screen is shown, Screen becomes INITIAL, and the menu,
		// its shading and the title timer stay hidden.
		if (GameSession.Instance.MainSkinPrefab)
		{
			ui_menu.SetActive(true);
			lbl_TitleTimer.gameObject.SetActive(!GameSession.Instance.SpecialOfferEnabled);

			setupMainMenu();
			Destroy(ui_firstScreen.gameObject);
		}
		else
		{
			uiMenu.img_shading.gameObject.SetActive(false);
			uiMenu.gameObject.SetActive(false);

			ui_firstScreen.gameObject.SetActive(true);
			Screen = SCREEN_INIT;
			lbl_TitleTimer.gameObject.SetActive(false);
		}
		uiSun.gameObject.SetActive(true);

		// Fills the score and high score labels for whichever screen opened.
		UpdateScoresLabels();
    }
    
	void Update()
    {
        // Starts at most one queued transition per frame, and only when none is running. The flag
        // is set before the call, so a transition that ends at once can clear it inside the
        // callback.
        if (!isTransitioning && transitionsQueue.Count > 0)
        {
			//Start playing next queued transition
            isTransitioning = true;
            StartTransitionCallback transition = (StartTransitionCallback) transitionsQueue.Dequeue();
            transition();
        }
		//Level progress icon animation
		if (ui_levelProgress.activeInHierarchy)
		{
			float velocity = 0f;
			// Eases the fill toward levelProgressTargetValue with a 0.05 s smoothing time;
			// velocity is a fresh local each frame.
			img_levelProgressFill.fillAmount = Mathf.SmoothDamp(img_levelProgressFill.fillAmount, levelProgressTargetValue, ref velocity, 0.05f);
		}
		//Back excaped functionality
		if (wasEscapePressed)
		{
			lastEscapePressTime += Time.unscaledDeltaTime;
			if (lastEscapePressTime >= AndroidQuitDoubleBackDelay)
			{
				lastEscapePressTime = 0;
				wasEscapePressed = false;
			}
		}

        // Escape is ignored while the level complete panel is active. On GAME_OVER, MAIN, MACHINE
        // or LEVEL_COMPLETE it quits the application, in GAME it pauses, in PAUSE it resumes, and
        // any other screen does nothing.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			lastEscapePressTime = 0;
			if (!uiLevelComplete.gameObject.activeInHierarchy)
			{
				if (Screen == UIController.SCREEN_GAMEOVER || Screen == UIController.SCREEN_MAIN ||
				   Screen == UIController.SCREEN_MACHINE || Screen == UIController.SCREEN_LEVELCOMPLETE)
				{
					Application.Quit();
				}
				else if (Screen == UIController.SCREEN_GAME)
				{
					OnPauseClick();
				}
				else if (Screen == UIController.SCREEN_PAUSE)
				{
					OnResumeClick();
				}
			}
        }
    }

	/// <summary>
	/// Updates the scores labels
	/// </summary>
	private void UpdateScoresLabels()
	{
		// The high score comes from PlayerPrefs, which returns 0 when the key is absent.
		labelScore.text = gameController.Score.ToString();
		labelHighScore.text = PlayerPrefs.GetInt(GameController.PREFS_HIGHSCORE).ToString();
	}

	/// <summary>
	/// Setups UI for menu
	/// </summary>
	private void setupMainMenu()
	{
		// The score panel shows only when the player has no level; setupMainToIngameBefore uses
		// the opposite test to show level progress.
		ui_score.SetActive(gameController.player.level == null);
		ui_menu_main.gameObject.SetActive(true);
		ui_menu.gameObject.SetActive(true);
		ui_menu_gameover.gameObject.SetActive(false);
		// Reset so that the next OnMainAddtitionalButtonsClick plays the show clip.
		isMainMenuAdditionalButtonsShown = false;
		ui_levelProgress.gameObject.SetActive(false);

		uiMenu.InitMain();

		Screen = SCREEN_MAIN;
	}

	/// <summary>
	/// Setups UI for gameover menu
	/// </summary>
	private void setupGameoverMenu()
	{
		ui_score.SetActive(false);
		ui_menu_main.gameObject.SetActive(false);
		ui_menu.gameObject.SetActive(true);
		ui_menu_gameover.gameObject.SetActive(true);
		isMainMenuAdditionalButtonsShown = false;
		uiMenu.InitGameOver();
		Screen = SCREEN_GAMEOVER;
	}

    /// <summary>
    /// Activates in-game screen and deactivates menu screen.
    /// </summary>
	public void setupMainToIngameAfter()
	{
		// Gameplay uses ScreenSpaceOverlay, while the gameover, pause and level complete setups
		// switch to ScreenSpaceCamera. Clearing isTransitioning lets Update start the next queued
		// transition.
		UICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
		uiNewSkin.gameObject.SetActive(false);
		ui_menu.SetActive(false);
		ui_ingame.SetActive(true);
		ui_tutorial.gameObject.SetActive(false);

		isTransitioning = false;
		uiSun.gameObject.SetActive(false);

		uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
	}

    /// <summary>
    /// Same end state as setupMainToIngameAfter, except that the new skin panel is not touched.
    /// </summary>
    public void setupGameoverToIngameAfter()
    {
        UICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        ui_menu.SetActive(false);
        ui_ingame.SetActive(true);
		ui_tutorial.gameObject.SetActive(false);

        isTransitioning = false;
		uiSun.gameObject.SetActive(false);

		uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
    }
    
	//Setups in-game ui
	private void setupMainToIngameBefore()
	{
		ui_ingame_pause.SetActive(false);
		btn_pause.gameObject.SetActive(true);

		// Level progress shows only for a player with a level. StartGameFromMenu runs when the
		// transition starts, before the clip plays.
		ui_levelProgress.SetActive(gameController.player.level != null);

		gameController.StartGameFromMenu();
	}

    public void setupIngameToGameoverAfter()
    {
        isTransitioning = false;
        // Ends the transition begun by transitionIngameToGameover and switches the music track.
        SfxController.Instance.ChangeMusicTrack(false, true);
    }
    /// <summary>
    /// Setups UI for game over screen
    /// </summary>
    private void setupIngameToGameoverBefore()
    {
        // Switches to camera render mode, swaps the in-game panel for the gameover menu and
        // refreshes the scores before IngameToGameoverClip plays.
        UICanvas.renderMode = RenderMode.ScreenSpaceCamera;

		ui_ingame.SetActive(false);
		ui_menu.SetActive(true);
		ui_menu_main.gameObject.SetActive(false);
		ui_menu_gameover.gameObject.SetActive(true);
		uiMenu.InitGameOver();
        
		uiSun.gameObject.SetActive(true);

		UpdateScoresLabels();
    }

    private void setupGameoverToMainBefore()
    {
        ui_menu.gameObject.SetActive(true);
        ui_menu_main.gameObject.SetActive(true);
		isMainMenuAdditionalButtonsShown = false;
		uiMenu.InitMain();
    }

    /// <summary>
    /// Deactivates the gameover panel that setupGameoverToMainBefore leaves active, hides level
    /// progress and clears the transition flag.
    /// </summary>
    public void setupGameoverToMainAfter()
    {
        ui_menu_gameover.gameObject.SetActive(false);
		ui_levelProgress.SetActive(false);
        isTransitioning = false;
    }

    private void setupMainToSkinsMachineBefore()
    {
        uiSkinsMachineCotrnol.gameObject.SetActive(true);
        uiSkinsMachineCotrnol.Init(false);
        uiNewSkin.gameObject.SetActive(false);
		uiMenu.img_shading.gameObject.SetActive(false);

        ui_menu.SetActive(false);
		ui_score.gameObject.SetActive(false);
		ui_levelProgress.SetActive(false);

		// The first screen is hidden when it still exists, and its object is then destroyed.
		if (ui_firstScreen)
		{
			ui_firstScreen.gameObject.SetActive(false);
		}

		Destroy(ui_firstScreen.gameObject);

		ui_ingame.gameObject.SetActive(false);
        ui_ingame_pause.gameObject.SetActive(false);

        // No clip plays, so the transition ends immediately.
        isTransitioning = false;
    }

    private void setupSkinsMachineToGameoverBefore()
    {
        ui_menu.SetActive(true);
		// The player reference is tested first, so a missing player hides both the score and the
		// level progress.
		ui_score.SetActive(gameController.player && gameController.player.level == null);
		uiSkinsMachineCotrnol.Unload(false);
        uiSkinsMachineCotrnol.gameObject.SetActive(false);
		ui_levelProgress.SetActive(gameController.player && gameController.player.level != null);
        isTransitioning = false;
    }

    private void setupMainToSettingsBefore()
    {
        ui_menu.gameObject.SetActive(false);
		ui_score.SetActive(false);
        uiSettingsControl.gameObject.SetActive(true);
		ui_levelProgress.SetActive(false);
        uiSettingsControl.Init();
    }

    private void setupSettingsToMainBefore()
    {
        uiSettingsControl.Unload();
        uiSettingsControl.gameObject.SetActive(false);

        ui_menu.gameObject.SetActive(true);
        // Re-initializes the menu page that settings were opened from. The gameover page is used
        // when prevScreen is GAME_OVER, or when it is SETTINGS and the main page is not
        // initialized; the main page is used when prevScreen is MAIN. This runs before Screen is
        // restored, so prevScreen still names the screen before settings.
        if (prevScreen == SCREEN_GAMEOVER || (prevScreen == SCREEN_SETTINGS && !uiMenu.IsMainInited))
        {
            uiMenu.InitGameOver();
			ui_levelProgress.SetActive(gameController.player.level != null);
        }
        else if (prevScreen == SCREEN_MAIN)
        {
            uiMenu.InitMain();
        }
		ui_score.SetActive(gameController.player.level == null);
    }

    private void setupPauseShowBefore()
    {
		// The toggles copy the current sound and music state each time pause opens.
		btn_pause_sound.IsON = SfxController.Instance.SoundOn;
		btn_pause_music.IsON = SfxController.Instance.MusicOn;

		UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
		ui_ingame_pause.gameObject.SetActive(true);

		uiMenu.gameObject.SetActive(true);
		uiMenu.HideBoth();

		uiMenu.btns_top_left.gameObject.SetActive(false);
		uiMenu.btns_top_right.gameObject.SetActive(false);

		// During main-skin loop play the pause shows the timer at y -40. Otherwise it shows the
		// free skin container and the crystals panel for the current skin.
		if (GameSession.IsPlayingMainSkinLoop)
		{
			uiMenu.uiTimer.gameObject.SetActive(true);
			uiMenu.uiTimer.SetTimerY(-40);
			uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
			PauseCrystalsPanel.gameObject.SetActive(false);
		}
		else
		{
			uiMenu.uiTimer.gameObject.SetActive(false);
			uiMenu.EnableFreeSkinContainer(2.65f);
			PauseCrystalsPanel.gameObject.SetActive(true);
			PauseCrystalsPanel.Init(GameSession.Instance.CurrentSkinPrefab, true);
		}
		btn_pause_collection.gameObject.SetActive(true);
		uiMenu.img_shading.gameObject.SetActive(true);

		btn_pause.gameObject.SetActive(false);
		uiSun.gameObject.SetActive(true);
    }

    public void setupPauseShowAfter()
    {
		isTransitioning = false;
    }

    /// <summary>
    /// Plays UIPauseCalldown. The game resumes only in OnPauseCalldownEnded, so gameplay stays
    /// paused during the calldown.
    /// </summary>
    public void setupPauseHideAfter()
	{
		UICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
		ui_ingame_pause.gameObject.SetActive(false);
		btn_pause.gameObject.SetActive(true);
		isTransitioning = false;
		uiSun.gameObject.SetActive(false);

		uiMenu.uiTimer.gameObject.SetActive(false);
		uiMenu.img_shading.gameObject.SetActive(false);
		uiMenu.gameObject.SetActive(false);
		uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
		anim.Play("UIPauseCalldown");
	}

    private void setupPauseToMainBefore()
    {
        ui_menu.gameObject.SetActive(true);
        ui_menu_gameover.gameObject.SetActive(false);
        ui_menu_main.gameObject.SetActive(true);
		uiMenu.InitMain();
    }

	/// <summary>
	/// Called from calldown animation
	/// </summary>
	public void OnPauseCalldownEnded()
	{
		// Hides the calldown overlay that transitionHidePause showed, then resumes play.
		ui_pausecalldown.gameObject.SetActive(false);
		gameController.ResumeGame ();
	}

    public void setupPauseToMainAfter()
    {
		ui_ingame_pause.gameObject.SetActive(false);
        ui_ingame.gameObject.SetActive(false);
        isTransitioning = false;
		ui_levelProgress.SetActive(gameController.player.level != null);
		uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// isTransitioning stays set until setupMainToIngameAfter clears it.
    /// </summary>
    private void transitionMainToIngame()
    {
		Screen = SCREEN_GAME;
		setupMainToIngameBefore();
		anim.Play(MainToIngameClip.name);
    }

	private void transitionNewToIngame()
	{
		Screen = SCREEN_GAME;
		setupMainToIngameBefore();
		anim.Play(NewSkinToIngameClip.name);
	}

    /// <summary>
    /// The transition ends at once; the color fade clip plays without holding the queue.
    /// </summary>
    private void transitionSkinMachineToNewSkin()
    {
		Screen = SCREEN_NEWSKIN;
		uiSkinsMachineCotrnol.gameObject.SetActive(false);
		uiNewSkin.gameObject.SetActive(true);
		anim.Play("UIScreenColorFade");
		isTransitioning = false;
    }

    private void transitionIngameToLevelComplete()
    {
        // The flag is cleared first, so later queued transitions may start while the level
        // complete or skin page visuals are still playing.
        isTransitioning = false;

        UICanvas.renderMode = RenderMode.ScreenSpaceCamera;

		uiMenu.img_shading.gameObject.SetActive(false);

		// Uses the pick-new-skin value captured when ShowLevelCompleteScreen queued this
		// transition, not the current session value. Main-skin play with no pending pick gets the
		// level complete clip. Any other case opens the skin page and plays the crystal unlock
		// animations after 0.5 s.
		if (GameSession.IsPlayingMainSkin && !tmpGamesessionNeedsPickNewSkinValue)
		{
			Screen = SCREEN_LEVELCOMPLETE;
			anim.Play(IngameToLevelComleteClip.name);
			SfxController.Instance.StopMusic();
		}
		else
		{
			ui_levelProgress.SetActive(false);
			uiSkinPage.gameObject.SetActive(true);
			uiSkinPage.Init(GameSession.Instance.CurrentSkinPrefab, true);
			Screen = SCREEN_SKINPAGE;
			StartCoroutine(Timer.Start(0.5f, false, uiSkinPage.uiCrystal.PlayUnlockAnims));
			uiSun.gameObject.SetActive(true);
			ui_ingame.gameObject.SetActive(false);
			SfxController.Instance.ChangeMusicTrack(false, true);

		}

		// The level complete skin is the main skin when the player's LevelPath equals the main
		// skin's LevelPath; otherwise it is the current skin.
		if (GameSession.Instance.MainSkinPrefab &&
		    (gameController.player.LevelPath == GameSession.Instance.MainSkinPrefab.LevelPath))
		{
			levelCompletePrefab = GameSession.Instance.MainSkinPrefab;
		}
		else
		{
			levelCompletePrefab = GameSession.Instance.CurrentSkinPrefab;
		}

        // Stop followed by Play restarts the confetti even if it is still running.
        ps_confetti.Stop();
        ps_confetti.Play();
        SfxController.PlaySound(SfxController.Instance.FinishSound, null, true);
    }

	private void transitionMenuToLevelComplete()
	{
		isTransitioning = false;
		// From the skin page or the collection, the collection is closed and the level complete
		// panel opens directly with no clip. From MAIN or GAME_OVER the clip plays. Any other
		// screen gets no change, though the flag is already cleared.
		if (Screen == SCREEN_SKINPAGE || Screen == SCREEN_SKINS)
		{
			uiCollection.OnBackClick(true);
			SfxController.Instance.StopMusic();
			setupIngameToLevelcompleteAfter();
		}
		else if (Screen == SCREEN_MAIN || Screen == SCREEN_GAMEOVER)
		{
			uiMenu.img_shading.gameObject.SetActive(false);
			anim.Play(IngameToLevelComleteClip.name);
			SfxController.Instance.StopMusic();
			SfxController.PlaySound(SfxController.Instance.FinishSound, null, true);
		}
	}

    public void setupIngameToLevelcompleteAfter()
    {
        // Needs levelCompletePrefab to be set by one of the level complete requests before this
        // runs.
        uiLevelComplete.gameObject.SetActive(true);
        uiLevelComplete.Init(levelCompletePrefab);
		uiSun.gameObject.SetActive(true);

        ui_ingame.gameObject.SetActive(false);
        uiMenu.gameObject.SetActive(false);
		ui_levelProgress.gameObject.SetActive(false);

        isTransitioning = false;

		anim.Play("UIScreenColorFade");
    }

    private void transitionIngameToGameover()
    {
        Screen = SCREEN_GAMEOVER;
        setupIngameToGameoverBefore();
        anim.Play(IngameToGameoverClip.name);
    }

    private void transitionGameoverToMain()
    {
        // Reuses the no-animation path for the screen change and the restart, then adds
        // GameoverToMainClip.
        transitionGameoverToMainNoAnim();
        anim.Play(GameoverToMainClip.name);
    }

	private void transitionGameoverToIngame()
	{
		Screen = SCREEN_GAME;
        // After RestartGame, repeats the in-game setup from setupMainToIngameBefore, then plays
        // GameoverToIngameClip.
        gameController.RestartGame(false);

		ui_ingame_pause.SetActive(false);
		btn_pause.gameObject.SetActive(true);

		ui_levelProgress.SetActive(gameController.player.level != null);

		gameController.StartGameFromMenu();
        anim.Play(GameoverToIngameClip.name);
	}

    private void transitionGameoverToMainNoAnim()
    {
        Screen = SCREEN_MAIN;
        setupGameoverToMainBefore();
        gameController.RestartGame(false);
    }

    private void transitionMainToSkinsMachine()
    {
		// Opens the machine when there is no main skin yet or some skins are still locked. When
		// every skin is unlocked, it logs an analytics event, shows the coming soon popup and ends
		// the transition.
		if (GameSession.Instance.MainSkinPrefab == null || GameController.Instance.skinsController.LockedSkinsCount > 0)
		{
			setupMainToSkinsMachineBefore();
		}
		else
		{
			AnalyticsController.LogEvent(AnalyticsEvents.POPUP_COMING_SOON,
			                             new Dictionary<string, string>
			                             {
				{AnalyticsParams.SCREEN, Instance.Screen},
			});
			
			popup_comingsoon.Show();
			isTransitioning = false;
		}
    }

	private void transitionSkinsMachineToGameover()
	{
        Screen = SCREEN_GAMEOVER;
		setupSkinsMachineToGameoverBefore();
	}

	private void transitionMainToSettings()
	{
		// The event records the screen before it changes to SETTINGS.
		AnalyticsController.LogEvent("Btn settings",
		                             new Dictionary<string, string>
		                             {
			{AnalyticsParams.SCREEN, Instance.Screen},
		});
		
		Screen = SCREEN_SETTINGS;
		setupMainToSettingsBefore();
		isTransitioning = false;
	}

	private void transitionSettingsToMain()
	{
		setupSettingsToMainBefore();
		
		// Assigning prevScreen while on SETTINGS makes prevScreen SETTINGS. Example: MAIN, then
		// SETTINGS, then back gives Screen MAIN and prevScreen SETTINGS.
		Screen = prevScreen;
		isTransitioning = false;
	}

	private void transitionSettingsToCollection()
	{
		uiSettingsControl.Unload();
		uiSettingsControl.gameObject.SetActive(false);
		
		// Returns Screen to the screen before settings, then shows the collection without calling
		// its Init.
		Screen = prevScreen;
		uiCollection.gameObject.SetActive(true);
		isTransitioning = false;
	}

	private void transitionShowPause()
	{
		Screen = SCREEN_PAUSE;
		setupPauseShowBefore();
		anim.Play(ShowPauseClip.name);
	}

	private void transitionHidePause()
	{
		Screen = SCREEN_GAME;
		// The calldown overlay stays until OnPauseCalldownEnded hides it.
		ui_pausecalldown.gameObject.SetActive(true);

		anim.Play(HidePauseClip.name);
	}

    private void transitionPauseToMain()
    {
        Screen = SCREEN_MAIN;
        setupPauseToMainBefore();
        anim.Play(PasueToMainClip.name);
        SfxController.Instance.ChangeMusicTrack(false, true);
    }

	/// <summary>
	/// Called when Play button is clicked from main screen to start the game.
	/// </summary>
    public void OnPlayClick()
    {
        // Clicks made during a running transition are dropped. A new delegate for the same method
        // on this instance equals the one already queued, so Contains prevents duplicate entries.
        if (isTransitioning)
        {
            return;
        }
        StartTransitionCallback callback = new StartTransitionCallback(transitionMainToIngame);
        if (!transitionsQueue.Contains(callback))
        {
            transitionsQueue.Enqueue(callback);
        }
    }

    /// <summary>
    /// Called when gameover screen must be shown
    /// </summary>
	public void OnShowGameoverMenu()
	{
		// This handler has no isTransitioning check, so the gameover transition is queued even
		// mid-transition and starts once the flag clears.
		GameController.Instance.StopEveryplayRecording();
		StartTransitionCallback callback = new StartTransitionCallback(transitionIngameToGameover);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Called when clicked on "Main" screen
	/// </summary>
	/// <param name="noAnim">If set to <c>true</c> no animation.</param>
	public void OnReplayClick(bool noAnim = false)
	{
		if (isTransitioning)
		{
			return;
		}
		StartTransitionCallback callback;
		// noAnim selects the path that skips GameoverToMainClip.
		if (noAnim)
		{
			callback = new StartTransitionCallback(transitionGameoverToMainNoAnim);
		}
		else
		{
			callback = new StartTransitionCallback(transitionGameoverToMain);
		}
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Called when "Play" button is clicked on gameover screen
	/// </summary>
	public void OnPlayGameoverClick()
	{
		if (isTransitioning)
		{
			return;
		}
		StartTransitionCallback callback = new StartTransitionCallback(transitionGameoverToIngame);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Called when BTN NEW PICK is clicked on main screen
	/// </summary>
	public void OnSkinsMachineClick()
	{
		if (isTransitioning)
		{
			return;
		}
		// The skin name is empty when there is no main skin.
		AnalyticsController.LogEvent("Btn new pick",
		                             new Dictionary<string, string>
		                             {
            {AnalyticsParams.SCREEN, Screen},
			{AnalyticsParams.SKIN_NAME,
                GameSession.Instance.MainSkinPrefab? GameSession.Instance.MainSkinPrefab.name
			                                        : string.Empty}
		});
		StartTransitionCallback callback = new StartTransitionCallback(transitionMainToSkinsMachine);
		transitionsQueue.Enqueue(callback);
	}

	/// <summary>
	/// Called when Back button is clicked on skins machine screen
	/// </summary>
	public void OnSkinsMachineBackClick()
	{
		if (isTransitioning)
		{
			return;
		}
		StartTransitionCallback callback = new StartTransitionCallback(transitionSkinsMachineToGameover);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Called when Settings hambuger is clicked from main menu screen
	/// </summary>
	public void OnSettingsClick()
	{
		if (isTransitioning)
		{
			return;
		}
		StartTransitionCallback callback = new StartTransitionCallback(transitionMainToSettings);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Called when Settings hambuger is clicked from settings screen
	/// </summary>
	public void OnSettingsBackClick()
	{
		if (isTransitioning)
		{
			return;
		}
		StartTransitionCallback callback = new StartTransitionCallback(transitionSettingsToMain);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Called when Pause is clicked on in-game screen
	/// </summary>
	public void OnPauseClick()
	{
		if (isTransitioning)
		{
			return;
		}

		// Pausing is refused when the player is dead and no clones remain. The game pauses at
		// click time, before the queued transition shows the pause UI.
		if (gameController.player.IsDead && gameController.playerClones.Count == 0)
		{
			return;
		}
        gameController.PauseGame();

		StartTransitionCallback callback = new StartTransitionCallback(transitionShowPause);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Called when resume button is clicked in pause menu.
	/// </summary>
	public void OnResumeClick()
	{
		if (isTransitioning)
		{
			return;
		}

		StartTransitionCallback callback = new StartTransitionCallback(transitionHidePause);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	public void OnMainAddtitionalButtonsClick()
	{
		// Not queued: it plays the show or hide clip directly and flips the flag after choosing.
		if (!isMainMenuAdditionalButtonsShown)
		{
			anim.Play(AdditionsButtonsShow.name);
		}
		else
		{
			anim.Play(AdditionsButtonsHide.name);
		}
		isMainMenuAdditionalButtonsShown = !isMainMenuAdditionalButtonsShown;
	}

    /// <summary>
    /// Called when main menu button clicked from pause screen
    /// </summary>
	public void OnPasueToMainClick()
	{
		if (isTransitioning)
		{
			return;
		}
		StartTransitionCallback callback = new StartTransitionCallback(transitionPauseToMain);
		// GameOver and RestartGame run only when the pause-to-main transition was not already
		// queued, so repeated clicks end the run once.
		if (!transitionsQueue.Contains(callback))
		{
			gameController.GameOver(true);
            gameController.RestartGame();
			transitionsQueue.Enqueue(callback);
		}
	}

	public void dev_OnSwipeLenChange()
	{
		// Reads a debug input field found by name. If parsing fails, TryParse writes 0 into
		// SwipeLen.
		InputField sLeninputfield = GameObject.Find("ed_player_swipe_len").GetComponent<InputField>();
		Single.TryParse(sLeninputfield.text, out gameController.player.SwipeLen);
	}

	float levelProgressTargetValue;
	/// <summary>
	/// Changes level progress icon value
	/// </summary>
	/// <param name="progress">number from 0 to 1</param>
	public void SetLevelProgress(float progress, bool instant = false)
	{
        // Values above 1 are clamped, and the label shows the rounded percent: 0.456 gives 46 and
        // 1.3 gives 100. Unless instant is set, Update eases the fill toward the target.
        if (progress > 1)
        {
            progress = 1;
        }
		lbl_levelProgress.text = Mathf.RoundToInt(100 * progress).ToString();
		levelProgressTargetValue = progress;
		if (instant)
		{
			img_levelProgressFill.fillAmount = progress;
		}
	}

	bool tmpGamesessionNeedsPickNewSkinValue;

    public void ShowLevelCompleteScreen()
    {
		// Captured at request time because the queued transition may run frames later.
		tmpGamesessionNeedsPickNewSkinValue = GameSession.Instance.NeedsPickUpNewMainSkin;
        StartTransitionCallback callback = new StartTransitionCallback(transitionIngameToLevelComplete);
        if (!transitionsQueue.Contains(callback))
        {
            transitionsQueue.Enqueue(callback);
        }
    }

	public void ShowLevelCompleteScreenAfterPurchase(Player boughtPrefab)
	{
		// The skin is set before queuing, so transitionMenuToLevelComplete and the level complete
		// panel use the bought prefab.
		levelCompletePrefab = boughtPrefab;
		StartTransitionCallback callback = new StartTransitionCallback(transitionMenuToLevelComplete);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

	/// <summary>
	/// Returns null for a null prefab. Default parameters must be constants, so new Vector3() means
	/// zero. A zero scale becomes one, which means zero scale cannot be requested, while the
	/// position stays zero.
	/// </summary>
	public Player SpawnSkinForUI(Player prefab, Transform container, bool IgnoreSkinLock = false,
	                             Vector3 defaultScale = new Vector3(), Vector3 defaultPos = new Vector3())
	{
		if (prefab == null)
		{
			return null;
		}
		Player iconInstance = Instantiate(prefab);
		iconInstance.gameObject.SetActive(true);
		if (defaultScale == Vector3.zero)
		{
			defaultScale = Vector3.one;
		}
		iconInstance.transform.SetParent(container);
		iconInstance.transform.localPosition = defaultPos;
		iconInstance.transform.localScale = defaultScale;
		// Rotation is set in world space to 90 degrees about Y, unlike the local position and
		// scale.
		iconInstance.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		//Disable locked mode for already unlocked prefabs
		iconInstance.SwitchVisualMode(true, (!iconInstance.IsUnlocked && !IgnoreSkinLock));
		iconInstance.DisableTrails();

		//Disable everything but the visuals
		Destroy(iconInstance.gameObject.GetComponent<AudioSource>());
		Destroy(iconInstance.gameObject.GetComponent<Animator>());
		Destroy(iconInstance.gameObject.GetComponent<Rigidbody>());
		// SkinsViewRotation, the offset and the scale factor adjust only the Visual child; a zero
		// rotation is skipped.
		if (iconInstance.SkinsViewRotation != Vector3.zero)
		{
			iconInstance.Visual.transform.Rotate(iconInstance.SkinsViewRotation);
		}

		iconInstance.Visual.transform.localPosition += iconInstance.SkinsViewVisualOffset;
		iconInstance.Visual.transform.localScale *= iconInstance.SkinsViewScale;
		// Disabling the Player component stops its Unity update callbacks, leaving only the
		// visuals.
		iconInstance.enabled = false;

        // Called without an argument, GetComponentsInChildren returns only renderers on active
        // objects, and those are moved to LayerUILight.
        var renderers = iconInstance.gameObject.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            //Set 'UILight' layer
            renderer.gameObject.layer = LayerUILight;
        }
		return iconInstance;
	}

	/// <summary>
	/// Opens the collection directly instead of through the queue. Screen is checked before it
	/// becomes COLLECTION at the end, so the settings and pause branches see the screen the
	/// collection was opened from.
	/// </summary>
	public void OnCollectionClick(bool levelComplete = false)
	{
		if (isTransitioning)
		{
			return;
		}

		if (Screen == SCREEN_SETTINGS)
		{
			uiSettingsControl.Unload();
			uiSettingsControl.gameObject.SetActive(false);
		}
		else
		{
			ui_levelProgress.gameObject.SetActive(false);
			ui_menu.gameObject.SetActive(false);
			uiMenu.img_shading.gameObject.SetActive(false);
			uiMenu.uiTimer.gameObject.SetActive(false);
			uiMenu.freeModeSkinContainer.gameObject.SetActive(false);
		}

		uiCollection.gameObject.SetActive(true);

		// The collection opens on the current player, or on levelCompletePrefab when coming from
		// level complete.
		Player prefab = this.gameController.player;
		if (levelComplete)
		{
			uiLevelComplete.Unload(false);
			uiLevelComplete.gameObject.SetActive(false);
			prefab = levelCompletePrefab;
		}
		else
		{
			AnalyticsController.LogEvent("Btn collection",
			                             new Dictionary<string, string>
			                             {
				{AnalyticsParams.SCREEN, Instance.Screen},
			});
		}
		// Opening from pause ends the current run and switches the music track.
		if (Screen == SCREEN_PAUSE)
		{
			ui_ingame.gameObject.SetActive(false);
			gameController.StopEveryplayRecording(false);
			gameController.GameOver(false, true);

			SfxController.Instance.ChangeMusicTrack(false, true);
		}
        uiCollection.Init(prefab, levelComplete);
		Screen = SCREEN_SKINS;
	}

	/// <summary>
	/// Called when PLAY button is clickd on NewSkin screen
	/// </summary>
	public void OnNewSkinPlayClick()
	{
		if (isTransitioning)
		{
			return;
		}
		StartTransitionCallback callback = new StartTransitionCallback(transitionNewToIngame);
		if (!transitionsQueue.Contains(callback))
		{
			transitionsQueue.Enqueue(callback);
		}
	}

    /// <summary>
    /// Transition skins machine screen to new skin screen. This function is called from skins machine animation
    /// </summary>
	public void ShowNewSkinScreen()
    {
        if (isTransitioning)
        {
            return;
        }
        StartTransitionCallback callback = new StartTransitionCallback(transitionSkinMachineToNewSkin);
        if (!transitionsQueue.Contains(callback))
        {
            transitionsQueue.Enqueue(callback);
        }
        // Reactivates this object and component and sets timeScale to 1, so Update runs and
        // dequeues the new skin transition.
        gameObject.SetActive(true);
        enabled = true;
        Time.timeScale = 1;
    }

    /// <summary>
    /// Applies the main skin and rebuilds the menu at once, clearing isTransitioning at the end.
    /// Timed main-skin play with time left gets the gameover menu, otherwise the main menu. The
    /// skip-skins popup appears only when more than one skin is locked.
    /// </summary>
    public void SwitchMenuTOMainSkin()
    {
        gameController.ChangeSkin(GameSession.Instance.MainSkinPrefab);

		if (Screen == UIController.SCREEN_PAUSE)
		{
			ui_ingame.gameObject.SetActive(false);
			ui_ingame_pause.gameObject.SetActive(false);
		}
		if (GameSession.IsTimeLeft && GameSession.IsPlayingMainSkinLoop)
		{
			setupGameoverMenu();
		}
		else
		{
			setupMainMenu();
		}
        if (GameController.Instance.skinsController.LockedSkinsCount > 1)
        {
            uiMenu.ShowSkipSkinsPopup();
        }
        isTransitioning = false;
    }

	public void HideTutorial()
	{
		btn_pause.gameObject.SetActive(true);
		IsTutorialShown = false;

		ui_tutorial.gameObject.SetActive(false);
		GameController.Instance.ResumeGame();
	}

	/// <summary>
	/// Any type other than SwipeLeft plays the right-swipe animation. pauseGame sets the Animator's
	/// Loop flag and IsTutorialShown, and pauses the game through PauseGame(false).
	/// </summary>
	public void ShowTutorial(TutorialType type, bool pauseGame = true)
	{
		btn_pause.gameObject.SetActive(false);

		ui_tutorial.gameObject.SetActive(true);

		string animName = string.Empty;
		if (type == TutorialType.SwipeLeft)
		{
			animName = "TutorialSwipeLeft";
		}
		else
		{
			animName = "TutorialSwipeRight";
		}
        //Play animation for tutorial bottom gesture
		var anim = ui_tutorial.GetComponent<Animator>();
		// This Animator belongs to ui_tutorial; the local named anim hides the UI Animator field.
		anim.Play(animName);
		anim.SetBool("Loop", pauseGame);
		//Pause gameplay before user clicks on tutorial
        IsTutorialShown = pauseGame;
		if (pauseGame)
			GameController.Instance.PauseGame(false);
	}

	/// <summary>
	/// Called when play button is clicked on initial screen
	/// </summary>
	public void OnInitialScreenPlayClick()
	{
        // Only the first click plays UIFirstScreenToClaw and logs analytics;
        // isInitialScreenClicked is never reset in this class.
        if (isInitialScreenClicked)
        {
            return;
        }
        isInitialScreenClicked = true;
		anim.Play("UIFirstScreenToClaw");
		AnalyticsController.LogEvent("Btn first play");
	}

    private bool isInitialScreenClicked;

	/// <summary>
	/// Parameterless transition callbacks held in transitionsQueue. Delegates to the same method on
	/// the same instance compare equal, which the Contains checks rely on.
	/// </summary>
	private delegate void StartTransitionCallback();
}
