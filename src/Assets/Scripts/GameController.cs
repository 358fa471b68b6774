/*
 * Runs one play session of a runner game. Awake wires up the player, settings and services, and
 * Start restarts the scene. StartGameFromMenu sets the player moving and starts a difficulty
 * timer, and the run ends through PlayerDied, LevelComplete or GameOver. The shared flags
 * isGamePaused and isGameOvered gate the clock in LateUpdate, pausing and the game-over path,
 * while PauseGame saves Time.timeScale and ResumeGame restores it. RestartGame clears spawned rows
 * and clones and puts the main player back at playerPos, and ChangeSkin replaces the player object
 * before calling it. Score, high score, completed levels and lifetime rows persist through
 * PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Assigned in the constructor, so Instance returns the most recently constructed controller.
    /// </summary>
    static GameController _instance;

	public UIController uiController;
    public GameObject ui_settingPanel;
    public SkinsManager skinsController;
	public EnvironmentController envController;
    public GameSession session;
    public Spawner Spawn;
    public Camera SkyCamera;

    public CameraFollower mainCamera;
    public ObjectsFader objFader;

    /// <summary>
    /// Backing field for LowGraphicsQuality; writing it directly skips both the quality switch and
    /// the saved preference.
    /// </summary>
    [SerializeField, Space(5)] bool lowGraphicsQuality;

    public bool LowGraphicsQuality
    {
        get { return lowGraphicsQuality; }
        // Applies the shadow and quality level at once and stores the choice as 1 or 0 under
        // LowGraphicsQuality, which InitGraphicsQualitySettings reads back on the next start.
        set
        {
            lowGraphicsQuality = value;
            SwitchQualityMode();
            PlayerPrefs.SetInt("LowGraphicsQuality", (lowGraphicsQuality) ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
    public bool ShadowsEnabled;
    [Space(10)] public bool SoundOn = true;
    public Player player;
    /// <summary>
    /// Spawn point used by RestartGame and ChangeSkin; outside the initial spawn the camera is
    /// placed at this point plus its offset.
    /// </summary>
    public Vector3 playerPos = new Vector3(0, 0.3f, 1.471f);
    public string PurgeSettingValue;
    /// <summary>
    /// Physics.gravity captured in Awake and restored by ChangeSkin before the new player is built.
    /// </summary>
    [HideInInspector] public Vector3 deafultGravity;
    public Material LockedSkinMat;

    /// <summary>
    /// Set by CleanResources and consumed by the next LateUpdate, so several requests in one frame
    /// cause a single Resources.UnloadUnusedAssets call.
    /// </summary>
    bool isUnloadUnusedResourcesPending;

    public static string PREFS_HIGHSCORE = "prefs_highscore";

    bool isGameobjectsHidden;
    public GameObject skinsContainer;

    [Space(5)]public bool TakeScreenshots;
    public float ScreenshotDelay;
    public Screenshoter screenshoter;

    public bool IsGameOvered
    {
        get { return isGameOvered; }
    }

    public bool IsGamePaused
    {
        get { return isGamePaused; }
    }


	#region increse difficulty
    /// <summary>
    /// Each IncreaseDifficulty call adds incPlayerSpeed to the speed, or only incPlayerSpeed *
    /// slowerSpeedIncRatio once the speed is at or above slowerSpeedIncAfter, capped at
    /// maxPlayerSpeed; barrier probability grows by incSpawnProb up to maxSpawnProb.
    /// </summary>
    [Space(10)]
    public float diffIncreaseDelay = 10f;
    public float incPlayerSpeed = 0.5f;
    public float maxPlayerSpeed = 8;
    public float slowerSpeedIncAfter = 6;
    public float slowerSpeedIncRatio = 0.1f;
    public float incSpawnProb = 0.005f;
    public float maxSpawnProb = 0.4f;
	#endregion

    public TitleObject Title;

    /// <summary>
    /// SessionTime accumulates unscaled seconds; SessionSeconds holds its last whole-second value
    /// shown on the timer label.
    /// </summary>
    float SessionTime;
    int SessionSeconds;
    public Text ui_lbl_timer;
    public Text ui_lbl_dir;

    bool isGameOvered;
    bool isGamePaused;

    #region stats properties
    public int Score
    {
        get
        {
            return _score;
        }
        set
        {
            // Every change refreshes the score label. When the new score is a positive multiple of
            // the generator's BlockUpdateRate (with a rate of 10: at 10, 20, 30), the generator is
            // notified; the reset to 0 in RestartGame never notifies it.
            _score = value;
            uiController.lbl_score.text = _score.ToString();
            if (_score > 0 && _score % Spawn.Generator.BlockUpdateRate == 0)
            {
                Spawn.Generator.OnScoreChange(_score);
            }
        }
    }
    public int LevelsCompletedCount
    {
        get
        {
            // Read from PlayerPrefs on each access, so the value survives restarts.
            return PlayerPrefs.GetInt("LevelsCompletedCount", 0);
        }
        set
        {
            PlayerPrefs.SetInt("LevelsCompletedCount", value);
            PlayerPrefs.Save();
        }
    }
	public float Progress
	{
		get
		{
			// Fraction of the level passed: 0 with no level or an empty one, 1 once completed,
			// else rows passed over level length clamped to 0..1; 30 of 120 rows gives 0.25.
			if (player.level == null || player.level.Length == 0)
			{
				return 0;
			}
			if (isLevelCompleted)
			{
				return 1;
			}
			return Mathf.Clamp01( (float)playerRowsPassedCount / player.level.Length );
		}
	}

    public void OnApplicationPause(bool isPaused)
    {
        // Unity passes false when the app comes back. A running, unpaused game on the GAME screen
        // is paused through the UI handler, so the pause menu and pause state stay in step.
        if (!isPaused && !IsGamePaused && UIController.Instance.Screen == "GAME")
        {
            Debug.Log("AUTOPAUSE");
            UIController.Instance.OnPauseClick();
        }
    }
    #endregion
    #region score
    private int _score;
    #endregion
    #region counters
    /// <summary>
    /// Sum of the positions passed to AddCoin; coinsCollectCounterCnt counts the calls. Both are
    /// zeroed by RestartGame and reported by LevelComplete.
    /// </summary>
    uint coinsCollectCounterPos;
    [System.NonSerialized]
    public uint coinsCollectCounterCnt;

    public bool CanTutorialBeShown = true;
    public float TutorialDisablePoint = 0.2f;

    /// <summary>
    /// Rows passed in the current run; LevelComplete sets it to the level length and GameOver
    /// subtracts the four safe rows.
    /// </summary>
    int playerRowsPassedCount;

    bool isLevelCompleted;
    public int PlayerRowsPassedCountByID
    {
        get
        {
            return playerRowsPassedCount;
        }
        // The progress bar is only updated while a non-empty level exists and play is not paused.
        set
        {
            playerRowsPassedCount = value;
            if (player.level != null && player.level.Length > 0 && !isGamePaused)
			{
                uiController.SetLevelProgress(Progress);
			}
        }
    }

    #endregion
    #region limiter
    /// <summary>
    /// Applied to Application.targetFrameRate in Awake.
    /// </summary>
    public int TargetFPS = 60;
    #endregion

    public void CleanResources()
    {
        isUnloadUnusedResourcesPending = true;
    }



    bool _isEveryPlayRecordingEnabled;
    public bool IsEveryPlayRecordingEnabled
    {
        get
        {
            return _isEveryPlayRecordingEnabled;
        }
        set
        {
            _isEveryPlayRecordingEnabled = value;
        }
    }

    public static GameController Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Sets the static instance as soon as the component object is created, before Awake runs.
    /// </summary>
    public GameController()
    {
		_instance = this;
	}

    /// <summary>
    /// Extra players running next to the main one; when the controlled player dies, PlayerDied
    /// hands control to the first clone here. Finished clones go to deadClones so CleanUpObjects
    /// can destroy them.
    /// </summary>
    public List<Player> playerClones = new List<Player>();
    public List<Player> deadClones = new List<Player>();
    public int InitialSkinID = 0;

	/// <summary>
	/// Time scale saved by PauseGame and restored by ResumeGame; starts at 1.
	/// </summary>
	private float ingameTimescale = 1;

    #region settings

    /// <summary>
    /// Binds settings keys to fields of other components; filled in initSettingsManager.
    /// </summary>
    SettingsManager sm = new SettingsManager();

    #endregion

    private void LateUpdate()
    {
        // Performs the unload requested through CleanResources, once.
        if (isUnloadUnusedResourcesPending)
        {
            isUnloadUnusedResourcesPending = false;
            Resources.UnloadUnusedAssets();
        }

        // While a music clip is assigned, passes every frame whether play is active (neither
        // paused nor over) to ChangeMusicTrack.
        if (SfxController.Instance.MusicPlayer.clip != null)
        {
            SfxController.Instance.ChangeMusicTrack(!(isGamePaused || isGameOvered), false);
        }

        // The clock below only advances during active play.
        if (isGameOvered || isGamePaused ) return;
        // --- ingame clock ---
        SessionTime += Time.unscaledDeltaTime;
        // The label changes only after a whole second has passed; 125.4 s gives SessionSeconds 125
        // and the text 2:05.
        if (SessionTime - SessionSeconds >= 1)
        {
            SessionSeconds = (int)SessionTime;
            ui_lbl_timer.text = (SessionSeconds / 60) + ":" + (SessionSeconds % 60).ToString("00");
        }
    }
    private void Awake()
    {
        Debug.Log("API: Pass: " + Camera.main.actualRenderingPath);

        skinsController.Init();

        deafultGravity = Physics.gravity;

        // Without a player set in the inspector, the object tagged Player is used and given the
        // skin manager's immortality and swipe options, as ChangeSkin does for new instances.
        if (player == null)
        {
            player = GameObject.FindWithTag("Player").GetComponent<Player>();
            player.LoadAssets();
            mainCamera.target =player.transform;

            player.Immmortal = skinsController.Immortal;
            player.SwipeLen = skinsController.SwipeLength;

            player.SwipeControl = skinsController.SwipeControl;
        }
        // Keeps the main player so that control can pass to clones and later return to it.
        mainPlayerInstance = player;

        objFader.target = player.transform;
        objFader.enabled = false;

        Application.targetFrameRate = TargetFPS;

        // --- menu settings ---
        ui_settingPanel.SetActive(true);
        initSettingsManager();

        SettingsStorage.DeleteConfigFile();
        loadSettings();
        // --- setup bindings ---
        ui_lbl_timer.gameObject.SetActive(false);
        ui_lbl_dir.gameObject.SetActive(false);

        ui_settingPanel.SetActive(false);

        session.Init();

        AdsController.Instance.Init();
        AnalyticsController.Instance.Init();

        // The tutorial stays allowed until LevelComplete stores IsTutorialCompleted.
        CanTutorialBeShown = !PlayerPrefsX.GetBool("IsTutorialCompleted");

        uiController.uiMenu.initEveryplayButtons();
        Everyplay.WasClosed += OnEveryplayWindowClosed;
        // Without a main skin prefab in the session, the initial skin is loaded through
        // ChangeSkin, which restarts the game in either of its paths; otherwise only the
        // game-center service starts here.
        if (session.MainSkinPrefab == null)
        {
            ChangeSkin(InitialSkinID);
        }
        else
        {
            InitNotSoImportantStuff();
        }
        // Assigned through the property, which also writes the value back and saves PlayerPrefs.
        TotalRowsPassedCount = PlayerPrefsX.GetLong("TotalRowsPassedCount", 0);
    }

    public void InitNotSoImportantStuff()
    {
        Debug.Log("INITING PLAY CENTER");
        GamecenterController.Instance.Init();
    }

    private void InitGraphicsQualitySettings()
    {
        // Assigning through LowGraphicsQuality applies the saved choice and stores it again.
        if (PlayerPrefs.HasKey("LowGraphicsQuality"))
        {
            LowGraphicsQuality = PlayerPrefs.GetInt("LowGraphicsQuality", 0) == 1;
        }
        else
        {


            bool IsHighQualityDevice = false;

            IsHighQualityDevice = true;
			
            LowGraphicsQuality = !IsHighQualityDevice;
        }

    }

    /// <summary>
    /// Runs after Awake: switches the environment, applies quality, places the title, then
    /// restarts.
    /// </summary>
    private void Start()
    {
        envController.SwitchEnvironment();
        InitGraphicsQualitySettings();
        Title.ApplyLevelPos();


        // With no main skin prefab, the initial layout is spawned with the camera parked and not
        // following, and the player is hidden until StartGameFromMenu activates it.
        if (session.MainSkinPrefab == null)
        {
            RestartGame(true);
            player.gameObject.SetActive(false);
            Title.SwitchVisual(EnvironmentController.NightMode,true);
            SfxController.Instance.ChangeMusicTrack(true,true);
        }
        else
        {
            RestartGame();
            Title.SwitchVisual(EnvironmentController.NightMode);
            SfxController.Instance.ChangeMusicTrack(false,true);
        }
    }

    // --- methods ---
    public void AddCoin(uint pos)
    {
        // Only accumulates; the totals are handed to the session on LevelComplete.
        coinsCollectCounterPos += pos;
        coinsCollectCounterCnt++;
    }

    public void LevelComplete()
    {
        // A run that has already ended cannot complete the level.
        if (isGameOvered)
        {
            return;
        }
        // Counts the whole level as passed before GameOver applies its four-row deduction.
        if (player.level)
        {
            playerRowsPassedCount = player.level.Length;
        }
        if (player.Rating == SkinRating.Hard || player.Rating == SkinRating.Extreme)
        {
            PlayerPrefsX.SetBool(SkinRandomizer.PLAYER_COMPLETED_HARD,true);
        }
        if (player.Rating == SkinRating.Extreme)
        {
            PlayerPrefsX.SetBool(SkinRandomizer.PLAYER_COMPLETED_EXTREME, true);
        }
        isLevelCompleted = true;
        // Ends the run with time still running and no game-over UI; the level complete screen is
        // shown below instead.
        GameOver(false, true);

        // A clone that finishes is queued for destruction, and control returns to the main player.
        if (player.IsClone)
        {
            deadClones.Add(player);
        }
        player = mainPlayerInstance;
        player.DisableTrails();

        PlayerPrefsX.SetBool("IsTutorialCompleted", true);
        CanTutorialBeShown = false;
        uiController.ShowLevelCompleteScreen();
        session.LevelCompleted(coinsCollectCounterCnt, coinsCollectCounterPos);
        // Unlocks the skin with the main player's ID.
        skinsController.UnlockSkin(player.ID);

        GamecenterController.Instance.ReportAchievment(player.AchievementIds, 100f);
        // Completed levels are counted only while playing the main skin.
        if (GameSession.IsPlayingMainSkin)
            LevelsCompletedCount++;
        AnalyticsController.LogEvent(AnalyticsEvents.LEVEL_COMPLETED, new Dictionary<string, string>()
        {
            {AnalyticsParams.LEVEL_NAME, Spawn.CurrentLevel ? Spawn.CurrentLevel.name : string.Empty },
            {AnalyticsParams.GAME_MODE, GameSession.IsPlayingMainSkinLoop ? "Standart":"Freeplay" },
            {AnalyticsParams.CRYSTALS, coinsCollectCounterCnt.ToString()}
        });
    }

    #region rows counter

    public long TotalRowsPassedCount
    {
        get
        {
            return _totalRowsPassedCount;
        }
        set
        {
            // Every write is saved straight away.
            _totalRowsPassedCount = value;
            PlayerPrefsX.SetLong("TotalRowsPassedCount", _totalRowsPassedCount);
            PlayerPrefs.Save();
        }
    }
    
    long _totalRowsPassedCount;

    #endregion

    // game controll
    public void GameOver(bool stopTime = true, bool noUIAction = false)
    {
        // Runs once per run; later calls return early. A paused game is resumed first so that its
        // saved time scale is restored before time is optionally stopped.
        if (isGameOvered)
        {
            return;
        }
        if (isGamePaused)
        {
            ResumeGame();
        }
        isGameOvered = true;
        if (stopTime)
        {
            Time.timeScale = 0;
        }
        // The high score is only raised, never lowered.
        if (_score > PlayerPrefs.GetInt(PREFS_HIGHSCORE, 0))
        {
            PlayerPrefs.SetInt(PREFS_HIGHSCORE, _score);
        }
		//--statistic--
		playerRowsPassedCount -= 4; //first four platforms are always safe --metal platforms itself in game--
        // Only a positive remainder is added to the lifetime total: 10 rows adds 6, and 3 rows
        // adds nothing.
        if (playerRowsPassedCount > 0)
        {
            TotalRowsPassedCount += playerRowsPassedCount;
            GamecenterController.Instance.ReportScore(GamecenterController.Instance.LeaderboardDistanceIds, TotalRowsPassedCount);
        }
        PlayerPrefs.Save();
        // noUIAction skips the game-over menu, the recording stop and the interstitial;
        // LevelComplete passes true.
        if (!noUIAction)
        {
            uiController.OnShowGameoverMenu();
            StopEveryplayRecording();
            AdsController.Instance.ShowInterstitial();
        }
        player.StopMoving(false);
        // Ends the difficulty timer and any pending start timers.
        StopAllCoroutines();

		objFader.enabled = false;

    }


    public void StopEveryplayRecording(bool showShareWindow = false)
    {
        // Tags the recording with the player label and rounded percent, so progress 0.734 stores
        // 73.
        if (Everyplay.IsRecording())
        {
            Everyplay.SetMetadata("Name", player.Label);
            Everyplay.SetMetadata("Percent", Mathf.RoundToInt(Progress * 100));
            Everyplay.StopRecording();
            EveryPlayRecordedVideo = true;
            if (showShareWindow)
            {
                Everyplay.ShowSharingModal();
            }
        }
    }

    void CleanUpObjects()
    {
        // Pooled objects are found by these tags below.
        string[] spawnableTags = new string[] { "PlayerTrigger", "CameraTrigger" };

        // Containers are activated first because GetComponentsInChildren skips inactive children
        // by default, so rows under a hidden container would be missed.
        Spawn.BonusContainer.SetActive(true);
        Spawn.Container.SetActive(true);

        PlatformsRow[] rows = Spawn.BonusContainer.GetComponentsInChildren<PlatformsRow>();

        foreach (PlatformsRow row in rows)
        {
            row.DestroyRow(false);
        }

        rows = Spawn.Container.GetComponentsInChildren<PlatformsRow>();

        foreach (PlatformsRow row in rows)
        {
            row.DestroyRow(false);
        }

        // Afterwards the bonus container is left inactive and the main container active.
        Spawn.BonusContainer.SetActive(false);

        foreach (string tag in spawnableTags)
        {
            // FindGameObjectsWithTag returns only active objects.
            var objs = GameObject.FindGameObjectsWithTag(tag);
            foreach (GameObject obj in objs)
            {
                ObjectsPool.Remove(obj);
            }
        }

        GameObject tempContainer = GameObject.Find("PlatformsTEMP");

        if (tempContainer)
        {
			// Destroy is deferred to the end of the frame, so childCount stays the same while this
			// loop runs.
			for ( int i = 0; i < tempContainer.transform.childCount; i++)
			{
				Destroy(tempContainer.transform.GetChild(i).gameObject);
			}
        }

        List<GameObject> bgo = new List<GameObject>();

        for (int i = 0; i < Spawn.BackgroundsContainer.childCount; i++)
        {
            bgo.Add(Spawn.BackgroundsContainer.GetChild(i).gameObject);
        }

        foreach (GameObject obj in bgo)
        {
            ObjectsPool.Remove(obj);
        }

        foreach (Player clone in playerClones)
        {
            Destroy(clone.gameObject);
        }
        playerClones.Clear();

        // Unity's null check skips clones that are already destroyed.
        foreach (Player dead in deadClones)
        {
            if (dead)
                Destroy(dead.gameObject);
        }
        deadClones.Clear();

        CoroutineManager.StopAll();
    }

    /// <summary>
    /// Resets counters, clock, flags and time, clears the field, puts the main player at playerPos
    /// and prespawns rows; movement only starts when StartGameFromMenu calls StartMoving.
    /// </summary>
    public void RestartGame(bool InitialSpawn = false)
    {
        MusicVisualizer.VisibleMusicPlatformsCount = 0;
        coinsCollectCounterPos = 0;
        coinsCollectCounterCnt = 0;
        playerRowsPassedCount = 0;
        uiController.SetLevelProgress(0, true);
        ui_lbl_timer.text = "0:00";
        SessionSeconds = 0;
        isLevelCompleted = false;
        // ResumeGame restores a saved time scale and audio if a pause was active; isGamePaused is
        // then forced to true, so the game waits until StartMoving clears it.
        ResumeGame();
        isGamePaused = true;
        isGameOvered = false;
        StopAllCoroutines();
        // Time is reset after the timescale controller is restored, so the run always starts at
        // scale 1.
        TimeScaleController.Instance.RestoreDefaultTimescale();
		Time.timeScale = 1;
		Score = 0;
        CleanUpObjects();

        player = mainPlayerInstance;
        mainCamera.offset = new Vector3(-16, 21, -20);
        
        // The initial spawn uses a fixed camera position, and following stays off until
        // StartGameFromMenu.
        if (!InitialSpawn)
            mainCamera.transform.position = playerPos + mainCamera.offset;
        else
            mainCamera.transform.position = new Vector3(-15.88f, 21.85f, -19.88f);
        
        mainCamera.enabled = !InitialSpawn;
        mainCamera.ScaleDist = 1;

        Spawn.Prespawn(InitialSpawn);
        
        // Cancels a game-over timer left by PlayerDied so that it cannot end the new run.
        if (dieCoroutine != null)
        {
            StopCoroutine(dieCoroutine);
        }

        if (player)
        {
            player.Reset();
            player.transform.rotation = Quaternion.identity;
            player.transform.localScale = Vector3.one;
            player.transform.position = playerPos;
            mainCamera.target = player.transform;
        }

        if (player.WeatherEffect != null)
        {
            player.WeatherEffect.OnPlayerChangedDirection();
            player.WeatherEffect.Reset();
        }

        // On a tutorial level, while the tutorial may still be shown, player input is disabled.
        if (player.level && player.level.IsTutorialLevel && CanTutorialBeShown)
        {
            player.DisableControl = true;
        }
        else
        {
            player.DisableControl = false;
        }

        System.GC.Collect();
        // A recording still running is stopped without being tagged or shared.
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
            Debug.LogWarning("Everyplay recording stoped on restart");
        }
    }

    public void PauseGame(bool muteSfx = true)
    {
        // Returns early when already paused, so ingameTimescale keeps the scale from before the
        // pause rather than 0. With muteSfx false, audio and recording keep running.
        if (isGameOvered || isGamePaused) return;
        ingameTimescale = Time.timeScale;
        Time.timeScale = 0;
        isGamePaused = true;
        if (muteSfx)
        {
            SfxController.Instance.Pause();
            Everyplay.PauseRecording();
        }
    }
    public void ResumeGame()
    {
        // Returns unless paused; recording resumes only if recording is enabled.
        if (!isGamePaused)
            return;
		Time.timeScale = ingameTimescale;
        isGamePaused = false;
        SfxController.Instance.Unpause();
        if (IsEveryPlayRecordingEnabled)
            Everyplay.ResumeRecording();
    }

    // --- death procedure ---
    public void PlayerDied(Player deadPlayer)
    {
        // Dead clones are kept for destruction in CleanUpObjects.
        if (deadPlayer.IsClone)
        {
            deadClones.Add(deadPlayer);    
        }

        // A dying clone is just dropped from the live list. When the controlled player dies, the
        // first live clone takes control and the camera follows it; only with no clone left does
        // the game end, 0.5 s later, with camera follow, weather and sky motion stopped.
        if (playerClones.Contains(deadPlayer))
        {
            playerClones.Remove(deadPlayer);
        }
        else
        {
            if (playerClones.Count > 0)
            {
                player = playerClones[0];
                playerClones.Remove(player);
                mainCamera.target = player.transform;
            }
            else
            {
                //game over
                dieCoroutine = StartCoroutine(Timer.Start(0.5f, false, () =>
                {
                    GameOver(false);
                }));
                mainCamera.enabled = false;
                if (player.WeatherEffect)
                {
                    player.WeatherEffect.OnPlayerStops();
                }
                if (envController.theme && envController.theme.SkyStopOnPlayerStand)
                {
                    envController.DisableSkyMovement();
                }
            }
        }
    }

	private void IncreaseDifficulty()
	{
        // Worked case with incPlayerSpeed 0.5, ratio 0.1 and threshold 6: speed 5.8 becomes 6.3,
        // then 6.35 on the next call, never more than maxPlayerSpeed.
        var sp = player.Speed;
        if (sp >= slowerSpeedIncAfter)
        {
            sp += incPlayerSpeed * slowerSpeedIncRatio;
        }
        else
        {
            sp += incPlayerSpeed;
        }
        if (sp > maxPlayerSpeed)
        {
            sp = maxPlayerSpeed;
        }
        player.ChangeSpeed(sp);
        // Clones always get the same speed as the controlled player.
        foreach (Player clone in playerClones)
        {
            clone.ChangeSpeed(sp);
        }
		Spawn.Generator.BarrierProbability += incSpawnProb;
		if (Spawn.Generator.BarrierProbability > maxSpawnProb)
			Spawn.Generator.BarrierProbability = maxSpawnProb;


        // Adds one free row for turns each time the gain over the start speed passes
        // FreeRowsForTurnSpeedStep times baseFreeSpaceIter; with a step of 1, first above +1, then
        // above +2. barrierMinGap is raised so it is never below that count.
        if (player.Speed - skinsController.StartSpeed > Spawn.Generator.FreeRowsForTurnSpeedStep * baseFreeSpaceIter)
        {
            Spawn.Generator.FreeRowsForTurnCount ++;
            if (Spawn.Generator.barrierMinGap < Spawn.Generator.FreeRowsForTurnCount)
                Spawn.Generator.barrierMinGap = Spawn.Generator.FreeRowsForTurnCount;
            baseFreeSpaceIter++;
        }

	}
    int baseFreeSpaceIter = 1;
	/// <summary>
	/// Restores start speed and generator values from the skin manager and stored settings, then
	/// starts a Timer coroutine for IncreaseDifficulty; GameOver and RestartGame end it through
	/// StopAllCoroutines.
	/// </summary>
	public void ResetDifficulty()
	{
        player.Speed = skinsController.StartSpeed;
        Spawn.Generator.BarrierProbability =(float) SettingsStorage._["spawn_prob"];
        Spawn.Generator.FreeRowsForTurnCount = (int)SettingsStorage._["spawn_min_trurn_space"];
        Spawn.Generator.barrierMinGap = Spawn.Generator.FreeRowsForTurnCount;
        baseFreeSpaceIter = 1;

		StartCoroutine(Timer.Start(diffIncreaseDelay, true, IncreaseDifficulty) );
	}

    /// <summary>
    /// Game-over timer started by PlayerDied; RestartGame stops it.
    /// </summary>
    private Coroutine dieCoroutine = null;

    public ParticleSystem psPlayerRestart;
    public ParticleSystem psPlayerRestartEnd;

    /// <summary>
    /// The player that control returns to after clones; ChangeSkin replaces it.
    /// </summary>
    private Player mainPlayerInstance;
    private Player playerPrefab;

    //NEW SKINS

    public void ChangeSkin(int skinID, bool DoRestart = true)
    {
        // Loads the prefabs first so FindSkinByID can resolve the ID.
        skinsController.LoadPlayerPrefabsFromFolder();
	    ChangeSkin(skinsController.FindSkinByID(skinID), null, DoRestart);
    }

    /// <summary>
    /// The same ID only restarts when asked. Otherwise the old player is unloaded and destroyed,
    /// and a new instance is built at playerPos; pools are cleared and the game restarted. A given
    /// level is assigned to the new player and the session skin is left untouched; without a level,
    /// the prefab becomes the session's current skin.
    /// </summary>
    public void ChangeSkin(Player skinPrefab, Level lvl = null, bool DoRestart=true)
	{
        if (!skinPrefab)
        {
            return;
        }
	    if (player.ID == skinPrefab.ID)
	    {
            if(DoRestart) RestartGame();
	        return;
	    }

        Physics.gravity = deafultGravity;

        Player playerOld = player;

	    envController.RemoveWeather();

		if (player.level && player.level.MusicClip)
		{
			SfxController.Instance.StopMusic();
		}

        player.UnloadAssets();

        Destroy(player.gameObject);

        Player newPlayer = skinsController.GetPrefabForGame(skinPrefab);

        player = Instantiate(newPlayer, playerPos, Quaternion.identity);
        player.gameObject.SetActive(true);

        player.LoadAssets();

        player.Immmortal = skinsController.Immortal;
        player.SwipeLen = skinsController.SwipeLength;

        player.SwipeControl = skinsController.SwipeControl;
        mainPlayerInstance = player;


        envController.SwitchEnvironment();

        mainCamera.target = player.transform;

        // Swipe options are carried over from the old player, overriding the skin manager values
        // set above; playerOld is still readable because Destroy takes effect at the end of the
        // frame.
        player.SwipeLen = playerOld.SwipeLen;

        player.SwipeControl = playerOld.SwipeControl;


        CleanUpObjects();
        ObjectsPool.CleanUpPools();
        // The actual unload happens in the next LateUpdate.
        CleanResources();

        if (lvl)
        {
            player.level = lvl;
        }
        else
        {
            GameSession.Instance.CurrentSkinPrefab = skinPrefab;
            IsPlayingAsSkin = false;
        }
        
        Title.ApplyLevelPos();

        RestartGame();
        Title.SwitchVisual(EnvironmentController.NightMode);
        SwitchQualityMode();

        SfxController.Instance.ChangeMusicTrack(false,true);


        objFader.target = player.transform;
    
    }

    public void StartGameFromMenu(bool withEffect = false)
    {
        AdsController.Instance.UnPauseStuff();
        SfxController.Instance.ChangeMusicTrack(true,true);
        SessionTime = 0.0f;
        SessionSeconds = 0;
        mainCamera.enabled = true;

        SwipeCounter.Reset();

        ResetDifficulty();

        // With the effect, the restart particles play, the player appears after 0.3 s and starts
        // moving after 0.6 s; otherwise both happen at once.
        if (withEffect)
        {
            psPlayerRestart.Play();

            StartCoroutine(Timer.Start(0.3f, false, () =>
            {
                psPlayerRestartEnd.Play();
                Instance.player.gameObject.SetActive(true);
            }));
            StartCoroutine(Timer.Start(0.6f, false, StartMoving));
        }
        else
        {
            Instance.player.gameObject.SetActive(true);
            StartMoving();
        }

        if (IsEveryPlayRecordingEnabled)
        {
            Everyplay.StartRecording();
            // The thumbnail is taken one second into the recording.
            StartCoroutine(TakeThumbnail());
        }

        AnalyticsController.LogEvent(AnalyticsEvents.GAME_STARTED, new Dictionary<string, string>()
        {
            {AnalyticsParams.LEVEL_NAME, Spawn.CurrentLevel ? Spawn.CurrentLevel.name : string.Empty },
            {AnalyticsParams.GAME_MODE, GameSession.IsPlayingMainSkinLoop ? "Standart":"Freeplay" }
        });

        // Disabled again by GameOver.
        objFader.enabled = true;

    }

    private void StartMoving()
    {
        player.StartMoving();
        SfxController.PlaySound(SfxController.Instance.StartSound);
        if (envController.IsSkyEnabled)
            envController.EnableSkyMovement();
        // Clearing the pause flag starts the clock in LateUpdate and allows PauseGame.
        isGamePaused = false;
        if (player.WeatherEffect)
        {
            player.WeatherEffect.OnGameStarts();
        }
    }

    IEnumerator TakeThumbnail()
    {
        yield return new WaitForSeconds(1);
        Everyplay.TakeThumbnail();
    }

    public void HideAllGameobjects()
    {
        // Guarded by the flag, so repeated hide or show calls do nothing; ShowGameobjects reverses
        // it.
        if (isGameobjectsHidden) return;

        isGameobjectsHidden = true;
        player.Hide();
        if (Spawn.CurrnetContainer)
        {
            Spawn.CurrnetContainer.SetActive(false);
        }
        
        if (skinsContainer)
        {
            skinsContainer.SetActive(false);
        }

		envController.HideGameEnv();
        if (envController.IsSkyEnabled)
            envController.Sky.SetActive(false);

        Title.gameObject.SetActive(false);
		Spawn.BackgroundsContainer.gameObject.SetActive(false);

        foreach (Player clone in playerClones)
        {
            clone.gameObject.SetActive(false);
        }
        foreach (Player clone in deadClones)
        {
            clone.gameObject.SetActive(false);
        }
    }
    public void ShowGameobjects()
    {
        if (!isGameobjectsHidden) return;

        isGameobjectsHidden = false;
        player.Show();
        if (Spawn.CurrnetContainer)
        {
            Spawn.CurrnetContainer.SetActive(true);
        }

        if (skinsContainer)
        {
            skinsContainer.SetActive(true);
        }
        envController.ShowGameEnv();

        Title.gameObject.SetActive(true);
        Spawn.BackgroundsContainer.gameObject.SetActive(true);

        foreach (Player clone in playerClones)
        {
            clone.gameObject.SetActive(true);
        }
        foreach (Player clone in deadClones)
        {
            clone.gameObject.SetActive(true);
        }
    }

    public void SwitchQualityMode(bool forceHigh = false)
    {
        // Shadows follow LowGraphicsQuality, overwriting any value set from the settings panel.
        if (LowGraphicsQuality)
        {
            ShadowsEnabled = false;
        }
        else
        {
            ShadowsEnabled = true;
        }

        // Quality level 1 only when forced, or in day mode with shadows; otherwise 0.
        bool isFull = forceHigh || (!EnvironmentController.NightMode && ShadowsEnabled);
        
        QualitySettings.SetQualityLevel(isFull ? 1 : 0);
        if (player)
        {
            player.ApplyVisualQualitySettings();
        }
        envController.ApplyGraphicsQuality();
    }

    private void initSettingsManager()
    {
        // Each key is tied to a named field of the given object.
        sm.AddParameter("ed_player_speed", skinsController, "StartSpeed");
        sm.AddParameter("ed_spawn_prob", Spawn.Generator, "BarrierProbability");
        sm.AddParameter("ed_spawn_min_gap", Spawn.Generator, "barrierMinGap");
        sm.AddParameter("ed_spawn_min_trurn_space", Spawn.Generator, "FreeRowsForTurnCount");

        // Seeds the stored minimum gap with the generator's current value.
        SettingsStorage._["spawn_min_gap"] = Spawn.Generator.barrierMinGap;  
    }
    public void ShowSettings()
    {
        PauseGame();
        ui_settingPanel.SetActive(true);
        sm.readToInputFields();

        // GameObject.Find only finds active objects, so the panel must be activated before these
        // toggles are looked up.
        GameObject.Find("cb_immortality").GetComponent<Toggle>().isOn =player.Immmortal;
        GameObject.Find("cb_shadows").GetComponent<Toggle>().isOn = ShadowsEnabled;
    }
    public void applySettings()
    {
        // Reads the toggles while the panel is still active, and only then closes it.
        sm.writeFromInputFields();
        player.Immmortal = GameObject.Find("cb_immortality").GetComponent<Toggle>().isOn;
        ShadowsEnabled = GameObject.Find("cb_shadows").GetComponent<Toggle>().isOn;

        closeSettingsPanel();
    }

    public void loadSettings()
    {
        // On a successful load the bound fields take the stored values; otherwise the current
        // values are saved as the stored settings.
        if (SettingsStorage.load())
        {
            sm.updateFromStorage();
        }
        else
            SettingsStorage.save();
    }
    public void saveSettings()
    {
        applySettings();
        SettingsStorage.save();
    }

    public void closeSettingsPanel()
    {
        // Play resumes only if the run has not ended.
        if (!isGameOvered)
        {
            ResumeGame();
        }
        ui_settingPanel.SetActive(false);
    }

    [System.NonSerialized]
    public bool EveryPlayRecordedVideo = false;

    public bool IsPlayingAsSkin = false;


    public void PlayAsSkin(Player currentSkinPrefab)
    {
        // Same level and same ID: nothing is swapped.
        if (player.level == currentSkinPrefab.level && player.ID == currentSkinPrefab.ID)
        {
            IsPlayingAsSkin = false;
            return;
        }

        // Passing the current level keeps it on the new skin. The flag is set afterwards because
        // ChangeSkin leaves it alone when a level is given.
        Instance.ChangeSkin(currentSkinPrefab, player.level);
        IsPlayingAsSkin = true;
    }

    public void CancelPlayAsSkin()
    {
        if (!IsPlayingAsSkin)
        {
            return;
        }
        // Returns to the session's skin; ChangeSkin without a level also clears the flag.
        Instance.ChangeSkin(GameSession.Instance.CurrentSkinPrefab);
        IsPlayingAsSkin = false;
    }


    void OnEveryplayWindowClosed()
    {
        // The screen goes back to portrait when the Everyplay window closes.
        Screen.orientation = ScreenOrientation.Portrait;
    }
}
