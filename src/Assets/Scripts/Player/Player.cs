/*
 * Runs the player character of a lane runner: Update turns swipes or arrow keys into column moves
 * on the current PlatformsRow, and the Rigidbody keeps a forward velocity along MovingDirection.
 * FixedUpdate casts a ray along floorDirection against the "Rows" layer to track which row is
 * underneath, raising the score as rows pass and finishing pending position corrections. Collision
 * and trigger callbacks both go through handleCollision, which starts deaths, falls, turns, flight
 * landings and erasing depending on the platform that was hit. Flight, jumping, erasing and Die
 * share the isAlive, isFalling, IsFlying and EmulateGravity flags, and Reset restores all of them
 * before a run. The same component also holds skin metadata, asset paths and the light and
 * material switching used to show the skin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
    public Vector3 SkinsViewVisualOffset = Vector3.zero;  //temp
    public float SkinsViewScale = 1f; //temp
    public Vector3 SkinsViewRotation;
    public SkinPurchaseIDs PurchaseIds;
    public GamecenterIDs AchievementIds;
    public SkinRating Rating = SkinRating.Normal;
    public int SortingOrder = -1;
    public float FlightAnimationSpeed = 1f;

    /// <summary>
    /// GetCollectedCrystalsCount reads this as a bit mask: each set bit among the lowest
    /// CrystalsCountPerLevel bits counts as one collected crystal.
    /// </summary>
    [Space(10)]
    public uint CollectedCrystalsPos;
    public uint CollectedCrystalsMax;
    [System.NonSerialized]
    public uint CollectedCrystalsBefore;
    [System.NonSerialized]
    public Level level;
    public string LevelPath;
    public string Label;
    public int ID;
    public SkinRarity Rarity;
    public bool IsUnlocked;
    public AudioClip[] MoveSounds;
    public AudioClip DeathSound;
    public AudioSource audioSrc;

    [Space(10)]
    public bool Immmortal;
    [System.NonSerialized]
    public bool IsClone;
    /// <summary>
    /// Comma-separated integers that Awake parses into AllowedColorIndices; an entry that
    /// int.TryParse rejects becomes 0.
    /// </summary>
    [SerializeField]
    private string ColorSchemasIndices;
    [System.NonSerialized]
    [Space(30)]
    public Theme theme;
    public string ThemePath;    
    [Space(10)]
    public bool HasTurnAnimation;
    public bool HasFlightAnimation;
    public bool EnableDayLights;
    public EnvironmentType env;
    public ColorCorrectionType ColorCorrection;
    public Color ColorCorrectionColor = Color.black;
    public WeatherEffect WeatherEffectPrefab;
    public bool DisableLightForLowSettings;
    [Space(5)]
    public Color CameraBackground = Color.black;
    [System.NonSerialized]
    public bool NightMode = true;
    public bool DisableParticleTrailAtStart = true;
    /// <summary>
    /// Awake turns these names into lightningMask and adds 1 to that mask, which sets bit 0 (layer
    /// 0) alongside the named layers.
    /// </summary>
    private string[] lightCullingLayers = new string[] { "Ground" };
    /// <summary>
    /// Index of the platform column the player stands on; Reset sets it back to 1, and every move
    /// updates it.
    /// </summary>
    protected int currentCol = 1;
    [Space(20)]
    private bool isAlive;
    public float Speed = 100;
    private GameController gameController;
    [System.NonSerialized]
    public PlatformsRow currentRow;
    /// <summary>
    /// Set by ChangeDirection and EndErasing. FixedUpdate clears it once the player enters a new
    /// row whose rotation matches its own, snapping it to currentCol, and Update holds back a
    /// delayed move while it is set.
    /// </summary>
    private bool correctPos;
    public float SwipeLen = 0.1f;
    /// <summary>
    /// Height above a platform, along the player's local up axis, used whenever the player is
    /// snapped onto a platform.
    /// </summary>
    private float initialYPos = 0.6f;
    /// <summary>
    /// Column target saved from a swipe made while turning or teleporting; -2 means nothing is
    /// pending, and Update replays any other value later.
    /// </summary>
    private int delayedMove;
    /// <summary>
    /// True while the Rigidbody is held still; Update ignores input in this state unless the player
    /// is flying.
    /// </summary>
    private bool isNotMoving = true;
    private BoxCollider boxCollider;
    /// <summary>
    /// When set, MoveToCol goes through PerfomeTiledMove, which may aim at the next row's platform
    /// instead of the current one.
    /// </summary>
    public bool TiledMoving;
    public Vector3 devVisualInitPos = Vector3.zero;
    public Vector3 devVisualInitScale = Vector3.one;
    /// <summary>
    /// Forward distance from the current row's origin below which a tiled move targets the current
    /// row; at or above it, the move targets the next row.
    /// </summary>
    public float TileMovingOffset = 0;
    [HideInInspector]
    public float GravityMultiplier = 1f;
    private Rigidbody rg;
    protected bool isFalling;
    [System.NonSerialized]
    public int[] AllowedColorIndices;
    public Light playerLight;
    public Light playerLightSelfIllum;
    public ParticleSystem DeathParticleSystem;
    public ParticleSystem LavaParticleSystem;
    private TrailRenderer[] trails;
    private CustomTrail[] customTrails;
    private ParticleSystem[] particleTrails;

    [System.NonSerialized]
    public Vector3 MovingDirection;
    [System.NonSerialized]
    public WeatherEffect WeatherEffect;
    public ParticleSystem AnimationParcticleSys;
    private Animator anim;
    /// <summary>
    /// While true, FixedUpdate adds the controller's gravity, rotated into the player's frame, as
    /// an acceleration every physics step. It is on during flight and falls.
    /// </summary>
    private bool EmulateGravity;
    [Space(20)]
    public int DropWeight = 1;
    /// <summary>
    /// Read-only view of currentCol; columns change only through MoveToCol and its helpers.
    /// </summary>
    public int CurrentCol
    {
        get
        {
            return currentCol;
        }
    }
    /// <summary>
    /// Counts a player that is falling as dead already, even before Die has cleared isAlive.
    /// </summary>
    public bool IsDead
    {
        get
        {
            return isFalling || !isAlive;
        }
    }

    private GameObject visual;
    protected PlatformBase lastPlatform;
    /// <summary>
    /// Looks up the "Visual" child on first access when nothing has been assigned, and caches it
    /// after that.
    /// </summary>
    public GameObject Visual
    {
        get
        {
            if (!visual)
            {
                visual = transform.Find("Visual").gameObject;
            }
            return visual;
        }
        set
        {
            visual = value;
        }
    }
    private float odometer;
    public float Odometer
    {
        get
        {
            return odometer;
        }
    }


    /// <summary>
    /// Column offset of the last swipe (+1 or -1). Die reports its sign to analytics as "left" or
    /// "right".
    /// </summary>
    private int lastSwipe;
    public Vector3 debug_Velocity;
    protected bool IsFlying;
    /// <summary>
    /// Layer mask for "Rows", filled in Awake and used by the floor raycast in FixedUpdate.
    /// </summary>
    private int rowsLayer;


    /// <summary>
    /// Set by Die when the light was on; Update then shrinks the light's range and intensity every
    /// frame.
    /// </summary>
    private bool isFadingFlash;
    private float defaultLightIntensity, defaultLightRange;

    /// <summary>
    /// Counts row changes; each fifth change adds one point to the score.
    /// </summary>
    private int toIncScore;
    /// <summary>
    /// ID of the row a flight started from. Landings only end the flight on rows whose ID is
    /// greater than this plus one.
    /// </summary>
    private int flightStartRowID;
    private PlatformsRow targetFlyingRow;
    private DistanceMarker currentDistanceMarker;
    /// <summary>
    /// Awake fills both collider shapes; StartFlying switches to the flying shape and StopFlying
    /// switches back.
    /// </summary>
    private Vector3 defaultBoxColliderCenter;
    private Vector3 flyingBoxColliderCenter;
    private Vector3 defaultBoxColliderSize;
    private Vector3 flyingBoxColliderSize;
    private int AnimationBoolMoving;
    private int AnimationBoolFlying;
    private int AnimationTriggerTurnLeft;
    private int AnimationTriggerTurnRight;
    private int AnimationStateIdle;
    /// <summary>
    /// Direction of the floor raycast: Vector3.down after Reset, then the player's local down (or
    /// local up in the flipped orientation) after each turn.
    /// </summary>
    private Vector3 floorDirection;
    private Vector2 currentMousePos;
    private Vector3 defaultLavaEffectLocalPos;
    [System.NonSerialized]
    public bool IsTeleporting;
    /// <summary>
    /// Distance to the turning platform on the previous frame. Update uses it to tell when the
    /// player has started moving away from that platform.
    /// </summary>
    private float lastMagnitude;
    public Transform TrailsContainer;
    private int lightningMask;
    public bool SwipeControl;

    /// <summary>
    /// Falls back to the shared SfxController clips when the skin has no death sound or no move
    /// sounds of its own.
    /// </summary>
    void InitSounds()
    {
        if (DeathSound == null)
        {
            DeathSound = SfxController.Instance.DeathSound;
        }
        if (MoveSounds == null || MoveSounds.Length == 0)
        {
            MoveSounds = SfxController.Instance.PlayerMoveSounds;
        }
    }

    /// <summary>
    /// Loads the theme and the level from Resources when their paths are non-empty, then lets the
    /// level load its own assets; an empty path leaves the field as it was.
    /// </summary>
    public void LoadAssets()
    {
        if (ThemePath.Length > 0)
        {
            theme = Resources.Load<Theme>(ThemePath);
        }
        if (LevelPath.Length > 0)
        {
            level = Resources.Load<Level>(LevelPath);
        }
        if (level)
        {
            level.LoadAssets();
        }
    }

    /// <summary>
    /// Clears the theme and asks GameController to clean up resources, then lets the level unload
    /// its own assets.
    /// </summary>
    public void UnloadAssets()
    {
        if (theme)
        {
            theme = null;
            GameController.Instance.CleanResources();
        }
        if (level)
        {
            level.UnloadAssets();
        }
    }

    /// <summary>
    /// Runs each physics step: applies emulated gravity, then finds the row under the player and
    /// reacts when a new row is reached in the current moving direction.
    /// </summary>
    void FixedUpdate()
    {
        if (EmulateGravity)
            rg.AddForce(transform.rotation * gameController.deafultGravity * GravityMultiplier, ForceMode.Acceleration);
        RaycastHit hit;
        // The ray starts half a unit up along the local up axis, so it still hits the row while
        // the player sits on or slightly inside it; it reaches 5 units.
        var from = transform.TransformPoint(Vector3.up * .5f);
        Debug.DrawRay(from, floorDirection, Color.white, 1f);
        if (Physics.Raycast(from, floorDirection, out hit, 5f, rowsLayer))
        {
            var row = hit.collider.gameObject.GetComponent<PlatformsRow>();
            // The first hit after Reset only records the row. Later hits count as progress only
            // when the row ID differs and the row faces the way the player is moving, so rows from
            // other branches are ignored.
            if (!currentRow)
            {
                currentRow = row;
            }
            else if (currentRow.ID != row.ID && MovingDirection == row.Direction)
            {

                // The new row's collider is turned off only when there are no player clones, since
                // clones may still need it.
                if (gameController.playerClones.Count == 0)
                    row.collide.enabled = false;
                currentRow = row;
                // The row and both of its side neighbours get handleCollision, so all three can
                // react to the player's arrival.
                currentRow.handleCollision(gameObject);
                if (currentRow.LeftRow)
                    currentRow.LeftRow.handleCollision(gameObject);
                if (currentRow.RightRow)
                    currentRow.RightRow.handleCollision(gameObject);
                // A pending correction is applied only once the row's rotation matches the
                // player's, which snaps the player onto the column of that row.
                if (correctPos && row.transform.rotation == transform.rotation && !IsTeleporting)
                {
                    MoveToCol(currentCol, true, false, false);
                    correctPos = false;
                }


                // Score rises once per five row changes: toIncScore goes 1,2,3,4,5, then Score
                // increases and the counter goes back to 0.
                if (++toIncScore == 5)
                {
                    gameController.Score++;
                    toIncScore = 0;
                }
                gameController.PlayerRowsPassedCountByID = currentRow.ID;
            }
        }
    }


    /// <summary>
    /// Lets Awake run its setup only once, even though SwitchVisualMode and Reset call it directly
    /// before Unity might have done so.
    /// </summary>
    bool _isAwake;
    void Awake()
    {
        	if (_isAwake) return;
	        audioSrc = GetComponent<AudioSource>();
	        InitSounds();
	        _isAwake = true;
	        if (!DeathParticleSystem)
	            DeathParticleSystem = GetComponentInChildren<ParticleSystem>();
	        if (!TrailsContainer)
	            TrailsContainer = transform.Find("Trails");
	        // The trails container is switched on for a moment because GetComponentsInChildren
	        // skips inactive objects by default. It is switched off again so the trails stay
	        // hidden until StartMoving enables them.
	        if (TrailsContainer)
	        {
	            TrailsContainer.gameObject.SetActive(true);
	            if (trails == null)
	                trails = GetComponentsInChildren<TrailRenderer>();
	            if (customTrails == null)
	                customTrails = GetComponentsInChildren<CustomTrail>();
	            if (particleTrails == null && TrailsContainer)
	                particleTrails = TrailsContainer.GetComponentsInChildren<ParticleSystem>(true);
	
	            TrailsContainer.gameObject.SetActive(false);
	        }
	        if (!playerLight)
	            playerLight = GetComponentInChildren<Light>();
	
	
	        gameController = GameController.Instance;
	        rg = GetComponent<Rigidbody>();
	        // Builds a display label from the object name, e.g. "PlayerFox(Clone)" becomes "Fox".
	        if (Label == string.Empty)
	            Label = name.Replace("Player", string.Empty).Replace("(Clone)", string.Empty);
	
	        gameObject.layer = LayerMask.NameToLayer("Players");
	        boxCollider = GetComponent<BoxCollider>();
	        // The flying collider keeps the default x and z of the center and size but uses a y of
	        // .2 for the center and .8 for the size.
	        if (boxCollider)
	        {
	            defaultBoxColliderCenter = boxCollider.center;
	            defaultBoxColliderSize = boxCollider.size;
	            flyingBoxColliderCenter = defaultBoxColliderCenter;
	            flyingBoxColliderCenter.y = .2f;
	            flyingBoxColliderSize = defaultBoxColliderSize;
	            flyingBoxColliderSize.y = .8f;
	        }
	
	
	        rowsLayer = LayerMask.GetMask(new string[] { "Rows" });
	
	        // e.g. "0,2,x" gives AllowedColorIndices {0, 2, 0}; an empty string leaves the array
	        // null.
	        if (ColorSchemasIndices.Length > 0)
	        {
	            var items = ColorSchemasIndices.Split(new char[] { ',' });
	            AllowedColorIndices = new int[items.Length];
	            for (int i = 0; i < items.Length; i++)
	            {
	                int.TryParse(items[i], out AllowedColorIndices[i]);
	            }
	        }
	
	
	        // Every environment other than Day counts as night, which controls whether
	        // SwitchVisualMode turns the player light on.
	        NightMode = env != EnvironmentType.Day;
	        anim = GetComponent<Animator>();
	        visual = transform.Find("Visual").gameObject;
	        lightningMask = LayerMask.GetMask(lightCullingLayers) + 1;
		

        // Parameter hashes are cached once so Reset, Die, MoveToCol and the flight methods can set
        // them without looking up strings.
        if (anim)
        {
            AnimationTriggerTurnLeft = Animator.StringToHash("TurnLeft");
            AnimationTriggerTurnRight = Animator.StringToHash("TurnRight");
            AnimationBoolMoving = Animator.StringToHash("Moving");
			AnimationBoolFlying = Animator.StringToHash("Flying");
            AnimationStateIdle = Animator.StringToHash("Idle");
			anim.SetFloat("FlyingSpeed", FlightAnimationSpeed);
        }

        if (!LavaParticleSystem)
        {
            var p = transform.Find("LavaEffect");
            if (p)
                LavaParticleSystem = p.GetComponent<ParticleSystem>();
        }
        // The lava effect's starting local position is saved because Update moves the effect while
        // erasing, and ErasingEffectOff puts it back.
        if (LavaParticleSystem)
        {
            defaultLavaEffectLocalPos = LavaParticleSystem.transform.localPosition;
            LavaParticleSystem.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Handles the death light fade, then input: debug keys, lava effect placement, finishing a
    /// turn, replaying a delayed move and reading a new swipe.
    /// </summary>
    void Update()
    {
        // The range drops by five times its saved value per second and the intensity by its saved
        // value per second, so the range runs out about five times sooner.
        if (isFadingFlash)
        {
            playerLight.range -= defaultLightRange * 5f * Time.deltaTime;
            playerLight.intensity -= defaultLightIntensity * Time.deltaTime;
        }
        // Input is ignored while dead, falling, paused or with control disabled, but the tutorial
        // overrides both pause and DisableControl. It is also ignored while standing still on the
        // ground.
        if (!isAlive || isFalling || (DisableControl && !UIController.Instance.IsTutorialShown) || (gameController.IsGamePaused && !UIController.Instance.IsTutorialShown) || (isNotMoving && !IsFlying))
        {
            return;
        }



        // Debug keys: X kills the player even when it is immortal, and G with O completes the
        // level.
        if (Input.GetKey(KeyCode.X))//DEBUG!!!!!!!!!!!
        {
            Immmortal = false;
            StartCoroutine(Die(true));
            return;
        }
        if (Input.GetKey(KeyCode.G) && Input.GetKey(KeyCode.O))//DEBUG!!!!!!!!!!!
        {
            GameController.Instance.LevelComplete();
            return;
        }

        // While erasing, the lava effect's local height follows the last platform touched, plus
        // 0.205.
        if (CurrentEraseingValue > 0)
        {
            var v = transform.InverseTransformPoint(lastPlatform.transform.position);
            var v_ = LavaParticleSystem.transform.localPosition;
            LavaParticleSystem.transform.localPosition = new Vector3(v_.x, (v.y) + 0.205f, v_.z);

        }

        // A turn waits until the player is within 0.64 units of the turning platform, or until the
        // distance starts to grow. lastMagnitude starts at float.MaxValue, so the first frame
        // cannot count as moving away.
        if (isChangingDir && !IsTeleporting)
        {
            float magnitude = (changeDirPlatform.transform.position - transform.position).magnitude;
            if (magnitude < 0.64f || magnitude > lastMagnitude)
            {
                // Snaps the player onto the turning platform at initialYPos along its local up,
                // then turns with correctPos set so the next matching row realigns the column.
                rg.MovePosition(changeDirPlatform.transform.position + transform.rotation * Vector3.up * initialYPos);
                isChangingDir = false;
                ChangeDirection(changeDirPlatform.PlayerChangeRot, changeDirPlatform.PlayerChangeDir, true);
                changeDirPlatform = null;
                gameController.mainCamera.enabled = true;
            }
            lastMagnitude = magnitude;
        }

        // A stored swipe is replayed only when no correction, teleport or turn is pending. The
        // method returns so that a fresh swipe is not handled in the same frame.
        if (!correctPos && delayedMove > (-2) && !IsTeleporting && !isChangingDir)
        {
            MoveToCol(delayedMove, true, true);
            delayedMove = -2;
            return;
        }


        // -777 marks "no swipe this frame"; any other value is a target column.
        int swipe = -777;

        var swipeLeft = Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A);
        var swipeRight = Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D);


        // A left swipe targets currentCol + 1 and a right swipe currentCol - 1. Arrow keys and A/D
        // count only in the editor, and only when no touch swipe was found.
        if (DetectSwipe())
        {
            //need for AutoTuturial to be in sync
            if (this.swipeLeft)
                swipe = currentCol + 1;
            else
                swipe = currentCol - 1;
        }
        else if (Application.isEditor)
        {
            if (swipeLeft || swipeRight)
            {
                if (swipeLeft)
                    swipe = currentCol + 1;
                else
                    swipe = currentCol - 1;
            }
        }
        if (swipe != -777)
        {
            // The tutorial check below reads the swipeLeft field set by DetectSwipe, not the local
            // keyboard flag.
            lastSwipe = swipe - currentCol;
            if (UIController.Instance.IsTutorialShown)
            {
                //check tutorial logic
                if (PlatformTutorial.currentActiveTutorial == TutorialType.SwipeLeft && !this.swipeLeft)
                    return;
                if (PlatformTutorial.currentActiveTutorial == TutorialType.SwipeRight && this.swipeLeft)
                    return;
            }
            // A swipe during a turn or teleport is stored in delayedMove rather than dropped.
            if (!isChangingDir && !IsTeleporting)
            {
                if (UIController.Instance.IsTutorialShown)
                    UIController.Instance.HideTutorial();
                MoveToCol(swipe, false, true, true, false);
            }
            else
            {
                delayedMove = swipe;
            }
        }
    }

    public bool DisableControl;
    private bool isPlayerLightEnabled;

    /// <summary>
    /// Low graphics quality switches the light to per-vertex rendering. It also turns the light
    /// off, but only for skins flagged DisableLightForLowSettings and only when SwitchVisualMode
    /// left the light on.
    /// </summary>
    public void ApplyVisualQualitySettings()
    {
        if (playerLight)
        {
            playerLight.renderMode = GameController.Instance.LowGraphicsQuality ? LightRenderMode.ForceVertex : LightRenderMode.ForcePixel;
            if (DisableLightForLowSettings && isPlayerLightEnabled)
                playerLight.enabled = GameController.Instance.LowGraphicsQuality ? false : true;
        }
    }

    /// <summary>
    /// Sets the player light for night or day and, when forceDay is set, rewrites the skin's
    /// materials. Calling Awake first makes sure the light and visual references exist.
    /// </summary>
    public void SwitchVisualMode(bool forceDay = false, bool forceBlack = false)
    {
        Awake();
        if (playerLight != null)
        {
            if (forceDay)
                playerLight.enabled = false;
            else
                playerLight.enabled = NightMode || EnableDayLights;
            isPlayerLightEnabled = playerLight.enabled;
            if (playerLightSelfIllum)
                playerLightSelfIllum.enabled = playerLight.enabled;
            ApplyVisualQualitySettings();
            playerLight.cullingMask = lightningMask;
        }

        // Each renderer is disabled while its material array is edited, then re-enabled after the
        // array is written back.
        if (forceDay)
        {
            var rends = visual.GetComponentsInChildren<Renderer>();
            foreach (var rend in rends)
            {
                rend.enabled = false;
                var mats = rend.materials;
                for (int mi = 0; mi < mats.Length; mi++)
                {
                    // forceBlack puts LockedSkinMat in every slot. Otherwise self-illuminated
                    // shaders are darkened by environment (Day 0, Moon 0.2, others 0.5, so white
                    // at 0.5 becomes mid grey), and all other materials lose the _EMISSION
                    // keyword.
                    if (forceBlack)
                    {
                        mats[mi] = GameController.Instance.LockedSkinMat;
                    }
                    else if (mats[mi].shader.name.Contains("Self-Illumin"))
                    {
                        float start;
                        if (env == EnvironmentType.Day)
                            start = 0;
                        else if (env == EnvironmentType.Moon)
                            start = 0.2f;
                        else
                            start = 0.5f;
                        mats[mi].color = Color.Lerp(mats[mi].color, Color.black, start);
                    }
                    else
                    {
                        mats[mi].DisableKeyword("_EMISSION");
                    }
                }
                rend.materials = mats;
                rend.enabled = true;
            }

            // In forced day mode, direct children of the visual whose names contain "halo" are
            // hidden.
            for (int i = 0; i < visual.transform.childCount; i++)
            {
                var child = visual.transform.GetChild(i);
                if (child.name.ToLower().Contains("halo"))
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

    public bool swipeLeft;
    public bool hasSwiped;
    private Vector2 startSwipePos;
    private bool isSwiping;
    private float lastSign;

    /// <summary>
    /// Reports at most one swipe per press. The first held frame records the start position; later
    /// frames measure the horizontal travel as a fraction of screen width, and releasing the button
    /// re-arms detection.
    /// </summary>
    private bool DetectSwipe()
    {
        if (Input.GetMouseButton(0))
        {
            if (!isSwiping)
            {
                isSwiping = true;
                startSwipePos = Input.mousePosition;
            }
            else if (!hasSwiped)
            {
                // Start minus current, so a finger moving left gives a positive dx. On a 1080-wide
                // screen, moving from 600 to 480 gives 0.111, which is over the 0.1 SwipeLen, so
                // swipeLeft becomes true.
                var dx = (startSwipePos.x - Input.mousePosition.x) / Screen.width;
                if (Mathf.Abs(dx) > SwipeLen)
                {
                    swipeLeft = Mathf.Sign(dx) == 1;

                    startSwipePos = Input.mousePosition;
                    hasSwiped = true;
                    return true;
                }
            }
        }
        else
        {
            isSwiping = false;
            hasSwiped = false;
        }
        return false;
    }

    private bool DetectSwipeOLD()
    {
        if (SwipeControl)
        {
            if (Input.mousePosition.y > Screen.height * .8f)
                return false;
        }
        if (Input.GetMouseButtonDown(0))
        {
            startSwipePos = currentMousePos = Input.mousePosition;
            lastSign = 0;
            isSwiping = true;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            var o = isSwiping;
            currentMousePos = Input.mousePosition;
            isSwiping = false;
            return o;
        }
        else if (Input.GetMouseButton(0))
        {
            currentMousePos = Input.mousePosition;
            var dx = (currentMousePos.x - startSwipePos.x) / Screen.width;
            var sign = Mathf.Sign(dx);
            if (lastSign != 0)
            {
                if (lastSign != sign && Mathf.Abs(dx) > SwipeLen / 3f)
                {
                    startSwipePos = currentMousePos;
                    isSwiping = true;
                    lastSign = sign;
                    return true;    
                }
            }
            else
            {
                lastSign = sign;
            }
        }
        return isSwiping;
    }
    private bool DetectMouseClick()
    {
        if (!Input.touchSupported && Input.GetMouseButtonDown(0))
        {
            currentMousePos = Input.mousePosition;
            return currentMousePos.y < Screen.height * .8f;
        }
        else if (Input.touchCount > 0)
        {

            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    currentMousePos = touch.position;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Hides and stops the lava effect and moves it back to its saved local position.
    /// </summary>
    private void ErasingEffectOff()
    {
        if (LavaParticleSystem)
        {
            LavaParticleSystem.gameObject.SetActive(false);
            LavaParticleSystem.Stop();
            LavaParticleSystem.transform.localPosition = defaultLavaEffectLocalPos;
        }
    }

    /// <summary>
    /// Shows the lava effect and starts it; Erase calls this when erasing begins.
    /// </summary>
    private void ErasingEffectOn()
    {
        if (LavaParticleSystem)
        {
            LavaParticleSystem.gameObject.SetActive(true);
            LavaParticleSystem.Play();
        }
    }

    /// <summary>
    /// Puts the player back into a fresh pre-run state. The order matters: references come first,
    /// then pending coroutines are stopped, then the flags are reset before the movement and flight
    /// helpers run.
    /// </summary>
    public void Reset()
    {
        Awake();
        odometer = 0;
        // Stopping coroutines cancels pending death timers, jump chains and the immortality timer
        // from RestoreGameState.
        StopAllCoroutines();
        CurrentEraseingValue = -1;
        JumpsLeft = 0;
        DirChanged = 0;
        IsTeleporting = false;
        EmulateGravity = false;
        Immmortal = gameController.skinsController.Immortal;
        TrailsContainer.gameObject.SetActive(true);
        ResetTrails();
        isChangingDir = false;
        // defaultLightIntensity is only greater than 0 after Die has saved the light values, so
        // the light is restored only after a flashing death.
        if (defaultLightIntensity > 0)
        {
            playerLight.intensity = defaultLightIntensity;
            playerLight.range = defaultLightRange;
        }

        isFadingFlash = false;

        isAlive = true;
        // isFalling must be false before StopFlying, which returns early while falling and would
        // otherwise leave IsFlying set.
        isFalling = false;
        MovingDirection = Vector3.right;
        floorDirection = Vector3.down;
        
        // The starting row is the first child of the spawn container; when that container is
        // empty, currentRow keeps its old value.
        if (gameController.Spawn.Container.transform.childCount > 0)
            currentRow = gameController.Spawn.Container.transform.GetChild(0).GetComponent<PlatformsRow>();
        currentCol = 1;
        delayedMove = -2;
        correctPos = false;
        toIncScore = 0;
        visual.gameObject.SetActive(true);
        lastPlatform = null;
        boxCollider.isTrigger = true;
        isSwiping = false;
        StopFlying();
        StopMoving(true);
        ErasingEffectOff();
        if (DeathParticleSystem)
            DeathParticleSystem.Clear();
        gameController.skinsController.DeathFlashParticleSystem.Clear();
        // Particle trails are cleared, and playOnAwake is turned off so they only play when
        // EnableTrails or DisableParticleTrailAtStart allows it.
        if (particleTrails != null)
        {
            for (int i = 0; i < particleTrails.Length; i++)
            {
                if (!DisableParticleTrailAtStart)
                    particleTrails[i].Play();
                particleTrails[i].playOnAwake = false;
                particleTrails[i].Clear();
            }
        }

        // The animator jumps straight to the idle state; parameters are reset only once the
        // animator is initialized.
        if( anim != null )
        {
            anim.Play( AnimationStateIdle, 0, 0 );
            if( anim.isInitialized )
            {
                 anim.SetBool(AnimationBoolMoving,false);
                 anim.SetBool(AnimationBoolFlying,false);
                 anim.ResetTrigger(AnimationTriggerTurnLeft);
                 anim.ResetTrigger(AnimationTriggerTurnRight);
            }
        }
    }

    /// <summary>
    /// Kills the player unless it is immortal or already dead. The body never yields, so it
    /// finishes as soon as StartCoroutine calls it.
    /// </summary>
    public IEnumerator Die(bool ignoreImmortality = false)
    {
        if (Immmortal || !isAlive)
            yield break;

        // isAlive is cleared first, so further death triggers in the same frame return at the
        // check above.
        isAlive = false;

        if (anim != null)
        {
            anim.Play( AnimationStateIdle, 0, 0 );
        }

        if (IsFlying && currentDistanceMarker)
        {
            currentDistanceMarker.target = null;
            currentDistanceMarker = null;
        }

        visual.gameObject.SetActive(false);
        DeathParticleSystem.Play();

        // The light flashes to three times its intensity and twice its range; Update then fades
        // it, and Reset restores the saved values.
        if (playerLight.enabled)
        {
            isFadingFlash = true;
            defaultLightIntensity = playerLight.intensity;
            defaultLightRange = playerLight.range;

            playerLight.intensity *= 3;
            playerLight.range *= 2;
        }

        EmulateGravity = false;
        StopMoving(false);
        SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);
        SfxController.PlaySound(DeathSound, audioSrc, true, false);
        SfxController.Instance.StopMusic();
        StopAllCoroutines();
        gameController.PlayerDied(this);
        ErasingEffectOff();

        // Progress is bucketed by tens for analytics: 0.47 gives 47 and "41 - 50", 50 gives "51 -
        // 60", and 0 gives "1 - 10".
        var progress = Mathf.RoundToInt(gameController.Progress * 100);
        var range = ((progress / 10 * 10) + 1) + " - " + ((progress / 10 * 10) + 10);
        var eventName = AnalyticsEvents.PLAYER_DIED;
        var args = new Dictionary<string, string>
        {
            {AnalyticsParams.LEVEL_NAME, gameController.Spawn.CurrentLevel ? gameController.Spawn.CurrentLevel.name : string.Empty},
            {AnalyticsParams.DIED_CAUSE, isFalling ? "Fell" : "Crashed"},
            {AnalyticsParams.DIED_COL, currentCol.ToString()},
            {AnalyticsParams.DIED_PERC, progress.ToString()},
            {AnalyticsParams.DIED_PERCRANGE, range},
            {AnalyticsParams.CRYSTALS, gameController.coinsCollectCounterCnt.ToString()},
            {AnalyticsParams.DIED_LASTSWIPE, lastSwipe > 0 ? "left" : lastSwipe < 0 ? "right" : string.Empty},
        };
        AnalyticsController.LogEvent(eventName, args, false);
    }

    /// <summary>
    /// Starts forward motion at MovingDirection * Speed and turns on the trails; a dead player is
    /// ignored.
    /// </summary>
    public virtual void StartMoving()
    {
        if (!isAlive)
            return;
        isNotMoving = false;
        rg.velocity = MovingDirection * Speed;
        EnableTrails();

        if (anim != null)
        {
			anim.SetBool(AnimationBoolMoving, true);
        }
        if (this.WeatherEffect) this.WeatherEffect.OnPlayerStartMoving();
    }

    private float acceleration;
    /// <summary>
    /// Adds acceleration on top of Speed and plays the accelerate sound, the decelerate sound or
    /// silence by its sign. It has no effect while falling, flying or dead.
    /// </summary>
    public void Accelerate(float acceleration)
    {
        if (isFalling || IsFlying || !isAlive)
            return;
        // The value is kept so ChangeSpeed and landings on other platforms can apply or clear it
        // later.
        this.acceleration = acceleration;
        rg.velocity = MovingDirection * (Speed + acceleration);

        if (acceleration > 0)
            SfxController.PlaySound(SfxController.Instance.AccelSound, SfxController.Instance.AudioSrcAccelerator, false, true);
        else if (acceleration < 0)
            SfxController.PlaySound(SfxController.Instance.DeaccSound, SfxController.Instance.AudioSrcAccelerator, false, true);
        else
            SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);
    }

    /// <summary>
    /// Changes the base speed while keeping any acceleration: Speed 100 with acceleration 20 moves
    /// at 120. Velocity is only set again while moving on the ground.
    /// </summary>
    public void ChangeSpeed(float newSpeed)
    {
        if (Speed == newSpeed || isFalling)
            return;
        Speed = newSpeed;
        if (!isNotMoving && !IsFlying)
        {
            rg.velocity = MovingDirection * (Speed + acceleration);
        }
    }

    /// <summary>
    /// Zeroes velocity and gravity. LeaveTrailOn keeps both the trails and the Moving animation
    /// flag, which flight and Reset rely on.
    /// </summary>
    public virtual void StopMoving(bool LeaveTrailOn = false)
    {
        rg.velocity = Vector3.zero;
        isNotMoving = true;
        rg.useGravity = false;
        if (!LeaveTrailOn)
        {
            DisableTrails();
        }
        if (anim != null && !LeaveTrailOn)
        {
            anim.SetBool(AnimationBoolMoving, false);
        }
    }

    /// <summary>
    /// Resets the custom trails, and stops and clears the particle trails, so no old trail remains
    /// after a reset.
    /// </summary>
    public void ResetTrails()
    {
        if (customTrails != null)
        {
            for (int i = 0; i < customTrails.Length; i++)
            {
                customTrails[i].Reset();
            }
        }
        if (particleTrails != null)
        {
            for (int i = 0; i < particleTrails.Length; i++)
            {
                particleTrails[i].Stop();
                particleTrails[i].Clear();
            }
        }
    }

    /// <summary>
    /// Activates every trail object and restarts the particle trails.
    /// </summary>
    public void EnableTrails()
    {
        if (trails != null)
            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].gameObject.SetActive(true);
            }
        if (customTrails != null)
        {
            for (int i = 0; i < customTrails.Length; i++)
            {
                customTrails[i].gameObject.SetActive(true);
            }
        }
        if (particleTrails != null)
        {
            for (int i = 0; i < particleTrails.Length; i++)
            {
                particleTrails[i].gameObject.SetActive(true);
                particleTrails[i].Play();
            }
        }
    }

    /// <summary>
    /// With all set, only the whole container is hidden. Otherwise the trail objects are
    /// deactivated and the particle trails stopped, but the container stays active.
    /// </summary>
    public void DisableTrails(bool all = false)
    {
        if (all)
        {
            if (!TrailsContainer)
                TrailsContainer = transform.Find("Trails");
            if (TrailsContainer)
                TrailsContainer.gameObject.SetActive(false);
            return;
        }

        if (trails != null)
            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].gameObject.SetActive(false);
            }
        if (customTrails != null)
        {
            for (int i = 0; i < customTrails.Length; i++)
            {
                customTrails[i].gameObject.SetActive(false);
            }
        }
        if (particleTrails != null)
        {
            for (int i = 0; i < particleTrails.Length; i++)
            {
                particleTrails[i].Stop();
            }
        }
    }
    /// <summary>
    /// Neighbouring row that MoveToCol switches to when the target column runs off the current row;
    /// it is cleared on every call.
    /// </summary>
    PlatformsRow changeRow;

    /// <summary>
    /// Moves to column col of the current row. A column below 0 moves onto RightRow and one past
    /// the last column onto LeftRow, and the call is ignored when that neighbour does not exist.
    /// </summary>
    public void MoveToCol(int col, bool noTiledMove = false, bool playSound = false, bool doanim = true, bool usePlatformOnly = true)
    {
        changeRow = null;
        if (!currentRow || currentRow.Platforms == null)
        {
            Debug.LogError("NO CURRENT ROW");
            return;
        }


        // With ColsCount 3 and currentCol 2, a left swipe asks for column 3. That move proceeds
        // only if a LeftRow exists.
        if ((col < 0 && !currentRow.RightRow) || (col >= currentRow.ColsCount && !currentRow.LeftRow))
            return;

        

        // On tutorial levels, platforms marked RestictPlayerMove block moves onto them.
        if (level && level.IsTutorialLevel)
        {
        if (col >= 0 && col < currentRow.ColsCount && currentRow.Platforms[col].RestictPlayerMove)
            return;
        }

        // Moving to a higher column plays the left turn and a lower column the right turn; no turn
        // plays while flying.
        if (doanim && HasTurnAnimation && anim != null && !IsFlying)
        {
            if (col > currentCol)
            {
                anim.SetTrigger(AnimationTriggerTurnLeft);
            }
            else if (col < currentCol)
            {
                anim.SetTrigger(AnimationTriggerTurnRight);
            }
        }

        if (col < 0 && currentRow.RightRow)
        {
            changeRow = currentRow.RightRow;
        }
        else if (col >= currentRow.ColsCount && currentRow.LeftRow)
        {
            changeRow = currentRow.LeftRow;
        }


        // When switching rows, the landing column is taken from the old row's ChageRowCol before
        // currentRow changes, and the move is forced to be non-tiled.
        if (changeRow)
        {
            col = currentRow.ChageRowCol;
            ChangeDirection(changeRow.transform.rotation, changeRow.Direction);
            currentRow = changeRow;
            gameController.mainCamera.offset = changeRow.CameraOffset;
            noTiledMove = true;
        }


        if (!TiledMoving || noTiledMove)
            PerfomeMove(col, usePlatformOnly);
        else
            PerfomeTiledMove(col, usePlatformOnly);
        if (playSound && !IsFlying)
        {
            SfxController.PlaySound(MoveSounds, audioSrc, true, false);
        }
    }

    /// <summary>
    /// Works out the target position for column col and moves there through the Rigidbody, changing
    /// only some axes so forward motion is kept.
    /// </summary>
    private void PerfomeMove(int col, bool usePlatformOnly)
    {
        PlatformBase platformToMove = currentRow.Platforms[col];
        Vector3 destination;

        if (!IsFlying)
        {
            // When the player's rotation differs from the row's, a non-platform move shifts along
            // the local z axis by the column difference times platformsDistance, instead of
            // snapping to the platform.
            if (!usePlatformOnly && currentCol != col && currentRow.transform.rotation != transform.rotation)
            {
                destination = transform.position + transform.rotation * new Vector3(0, 0, (col - currentCol) * gameController.Spawn.platformsDistance);
            }
            else
            {
                // With euler z and y both 90, local up points away from the floor the other way,
                // so the height offset is inverted. The same rule is used in StopFlying,
                // ChangeDirection and Erase.
                int dir = (transform.rotation.eulerAngles.z == 90 && transform.rotation.eulerAngles.y == 90) ? -1 : 1;
                destination = platformToMove.transform.position + transform.rotation * new Vector3(0, dir * initialYPos, 0);
            }
        }
        else
        {
            // While flying, the distance marker moves to the target flight row's platform in the
            // new column, and the destination is the platform itself with no height offset.
            if (currentDistanceMarker)
            {
                currentDistanceMarker.target = null;
            }
            var markerP = targetFlyingRow.Platforms[col];
            if (markerP && markerP.distanceMarker)
            {
                currentDistanceMarker = markerP.distanceMarker;
                currentDistanceMarker.target = this.transform;
            }
            destination = platformToMove.transform.position;
        }


        // Only the axes picked here change: (0,1,1) on the ground changes local up and z, and
        // (0,0,1) in flight changes only z. With identity rotation on the ground, x keeps the
        // current position and y and z come from the destination.
        Vector3 pickToMove = Vector3.zero;
        if (!IsFlying)
            pickToMove = transform.rotation * new Vector3(0, 1, 1);
        else
            pickToMove = transform.rotation * new Vector3(0, 0, 1);

        pickToMove.x = Mathf.Abs(pickToMove.x);
        pickToMove.y = Mathf.Abs(pickToMove.y);
        pickToMove.z = Mathf.Abs(pickToMove.z);

        Vector3 move = transform.position + Vector3.Scale((destination - transform.position), pickToMove);

        rg.MovePosition(move);

        currentCol = col;

    }

    /// <summary>
    /// Tiled move: aims at the new column in either the current row or the next one, depending on
    /// how far along the current row the player is. Only the local z component changes.
    /// </summary>
    private void PerfomeTiledMove(int col, bool usePlatformOnly)
    {
        // An out-of-range column is logged here, but execution goes on to index the array.
        if (col < 0 || col >= currentRow.Platforms.Length)
        {
            Debug.LogError("inxdex " + col, currentRow);
        }
        // Falls back to the plain move when there is no next row, the row forbids tiling, the
        // player is flying, or the row is rotated differently.
        if (currentRow.nextRow == null || currentRow.NoTiledMove || IsFlying || currentRow.transform.rotation != transform.rotation)
        {
            PerfomeMove(col, usePlatformOnly);
            return;
        }

        Vector3 pickToMove = transform.rotation * new Vector3(1, 0, 0);
        pickToMove.x = Mathf.Abs(pickToMove.x);
        pickToMove.y = Mathf.Abs(pickToMove.y);
        pickToMove.z = Mathf.Abs(pickToMove.z);

        // dist is the distance along the player's local x axis from the current row's origin,
        // compared with TileMovingOffset.
        var dist = Vector3.Scale(transform.position - currentRow.transform.position, pickToMove);
        Transform destObj = null;
        if (currentRow.Platforms[col] != null)
        {
            if (dist.magnitude < TileMovingOffset)
                destObj = currentRow.Platforms[col].transform;
            else
                destObj = currentRow.nextRow.Platforms[col].transform;
        }
        else {
            Debug.LogError("No platform");
            return;
        }
        Vector3 destination = destObj.transform.position;



        // Only the local z (column) axis is taken from the destination, so the forward position
        // and the height stay the same.
        Vector3 pickToMove1 = transform.rotation * new Vector3(0, 0, 1);
        pickToMove1.x = Mathf.Abs(pickToMove1.x);
        pickToMove1.y = Mathf.Abs(pickToMove1.y);
        pickToMove1.z = Mathf.Abs(pickToMove1.z);



        destination = transform.position + Vector3.Scale((destination - transform.position), pickToMove1);

        rg.MovePosition(destination);

        currentCol = col;
    }

    /// <summary>
    /// Launches a flight toward targetRow. Any flight in progress is landed first, then the
    /// collider shrinks, gravity emulation starts and the force is applied as an instant velocity
    /// change.
    /// </summary>
    public void StartFlying(Vector3 force, int rowID,PlatformsRow  targetRow)
    {
        // StopFlying can itself start a Jumping coroutine when jumps remain; the checks below stop
        // a second launch when the player is still flying or is falling.
        StopFlying();
        if (IsFlying || isFalling)
            return;
        flightStartRowID = rowID;
        EmulateGravity = true;
        IsFlying = true;
        StopMoving(true);

        targetFlyingRow = targetRow;

        // The distance marker on the target row, in the current column, follows the player during
        // flight.
        PlatformBase markerP = targetFlyingRow.Platforms[currentCol];
                if (markerP && markerP.distanceMarker)
        {
            currentDistanceMarker = markerP.distanceMarker;
            currentDistanceMarker.target = this.transform;
        }

        boxCollider.center = flyingBoxColliderCenter;
        boxCollider.size = flyingBoxColliderSize;
        // Velocity was zeroed by StopMoving just before this, so the flight velocity equals force.
        rg.AddForce(force, ForceMode.VelocityChange);
        // Skins without a flight animation get the FlightAnimationSpeed value on MovingSpeed
        // instead.
        if (anim != null)
        {
            if (HasFlightAnimation)
                anim.SetBool(AnimationBoolFlying, true);
            else
                anim.SetFloat("MovingSpeed", FlightAnimationSpeed);
        }
        SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);
    }


    /// <summary>
    /// Ends a flight: restores the ground collider, turns gravity emulation off and detaches the
    /// marker. Unless called from a death trigger, it restarts ground motion and snaps the height
    /// onto the landing platform.
    /// </summary>
    public void StopFlying(bool fromDeathTrigger = false)
    {

        // Does nothing unless flying and not falling; this is why Reset clears isFalling before
        // calling it.
        if (!IsFlying || isFalling)
            return;

       
        boxCollider.center = defaultBoxColliderCenter;
        boxCollider.size = defaultBoxColliderSize;

        EmulateGravity = false;
        IsFlying = false;
        if (anim != null)
        {
            if (HasFlightAnimation)
                anim.SetBool(AnimationBoolFlying, false);
            else
                anim.SetFloat("MovingSpeed", 1);
        }
        if (currentDistanceMarker)
        {
            currentDistanceMarker.target = null;
        }

        // FallFromRoad passes fromDeathTrigger so the player is not lifted back onto a platform
        // while falling.
        if (!fromDeathTrigger)
        {

        StopMoving(true);
        StartMoving();

        // The landing platform is the current column of currentRow, or of the next row when that
        // one is a barrier.
        PlatformBase platformToMove = currentRow.Platforms[currentCol];
        if (platformToMove.IsBarrier && currentRow.nextRow)
        {
            platformToMove = currentRow.nextRow.Platforms[currentCol];
        }
        if (platformToMove) {


            int dir = (transform.rotation.eulerAngles.z == 90 && transform.rotation.eulerAngles.y == 90) ? -1 : 1;
            Vector3 destination = transform.rotation * new Vector3(0, dir * initialYPos, 0);

            var p = platformToMove.transform.position + destination;
                // Only the local up axis is corrected, so the forward and column position after
                // flight are kept. The position is written to both the transform and the
                // Rigidbody.
                Vector3 pickToMove = transform.rotation * new Vector3(0, 1, 0);

                pickToMove.x = Mathf.Abs(pickToMove.x);
                pickToMove.y = Mathf.Abs(pickToMove.y);
                pickToMove.z = Mathf.Abs(pickToMove.z);

                Vector3 move = transform.position + Vector3.Scale((p - transform.position), pickToMove);

                transform.position = move;
                rg.MovePosition(move);
            }
        }
        // Remaining jumps chain straight into the next flight.
        if (JumpsLeft > 0)
        {
            StartCoroutine(Jumping());
        }
    }
    /// <summary>
    /// Central reaction to anything the player touches, from either a collision or a trigger; it is
    /// ignored while the game is over or paused.
    /// </summary>
    private void handleCollision(GameObject coll)
    {
        if (gameController.IsGameOvered || gameController.IsGamePaused)
            return;

        var platformBase = coll.GetComponent<PlatformBase>();
        // Only a diagnostic: a platform that has not risen is logged, unless the player is falling
        // or the spawner is skipping ahead.
        if (platformBase && !platformBase._ISRISEN && !isFalling && gameController.Spawn.SkipToLevelDirection <= 0)
        {
            Debug.LogError("Platform was not risen" + platformBase.name, platformBase);
        }
        if (coll.tag == "Platform")
        {
            lastPlatform = coll.GetComponent<PlatformBase>();

            // Acceleration is cleared when landing on a non-accelerator platform whose row has the
            // same rotation as currentRow.
            if (acceleration != 0 && !(lastPlatform is PlatformAccelerator) && lastPlatform.parentRow && lastPlatform.parentRow.transform.rotation == this.currentRow.transform.rotation)
                Accelerate(0);

            // Touching anything but an eraser ends an active erase.
            if (CurrentEraseingValue >= 0 && !(lastPlatform is PlatformEraser))
                EndErasing();
            if (lastPlatform.IsBarrier)
            {
                StartCoroutine(Die());
            }
            else if (!(lastPlatform is PlatformEmpty) || (lastPlatform is PlatformFallingFloor && !(lastPlatform as PlatformFallingFloor).IsFalling))
            {
                // A flight ends only when the platform's row ID is more than one past the start
                // row: starting from row 10, row 11 does not end it but row 12 does.
                if (IsFlying && lastPlatform.parentRow.ID > flightStartRowID + 1)
                {
                    StopFlying();
                }
            }
            // A turning platform only queues the turn; Update completes it once the player reaches
            // the platform.
            if (lastPlatform.TriggerPlayerChangeDir)
            {
                if (lastPlatform.PlayerChangeRot != transform.rotation)
                {
                    isChangingDir = true;
                    changeDirPlatform = lastPlatform;
                    lastMagnitude = float.MaxValue;
                }
            }
        }
        else if (coll.tag == "DeathTrigger")
        {
            if (isFalling)
                return;
            // Only empty platforms act as death triggers; other trigger objects are ignored.
            var emptyPlatform = coll.GetComponent<PlatformEmpty>();
            if (!emptyPlatform)
                return;

            // Immortal players and inactive gaps do not fall, but such a gap can still end a
            // flight by the same row rule.
            if (Immmortal || !emptyPlatform.IsActive)
            {
                if (IsFlying && emptyPlatform.parentRow.ID > flightStartRowID + 1)
                {
                    StopFlying();
                }
                return;
            }
            // Unless DontCheckDirection is set, gaps in rows moving another way or rotated
            // differently are ignored.
            if (!emptyPlatform.IsActive || (!emptyPlatform.DontCheckDirection && (emptyPlatform.parentRow.Direction != MovingDirection || emptyPlatform.parentRow.transform.rotation != transform.rotation)))
                return;


            FallFromRoad(emptyPlatform, Vector3.down);
        }
    }

    /// <summary>
    /// Starts a fall into a gap and schedules death. emptyColumn means the platform after the gap
    /// is also empty.
    /// </summary>
    private void FallFromRoad(PlatformEmpty emptyPlatform, Vector3 dir)
    {
        var emptyColumn = emptyPlatform && emptyPlatform.NextPlatform && emptyPlatform.NextPlatform.GetComponent<PlatformEmpty>() != null;
        bool stopFlying = false;
        // A flight that reaches a gap past the start row plus one ends without the height snap.
        if (IsFlying && emptyPlatform && emptyPlatform.parentRow.ID > flightStartRowID + 1)
        {
            StopFlying(true);
            stopFlying = true;
        }


        // Falling physics is skipped only when a flight just ended over an empty column. A single
        // gap slows the player to 0.6 of its speed with a 200 push, while an empty column slows to
        // 0.8 with a 100 push, both along the rotated dir.
        if (!stopFlying || !emptyColumn)
        {
            EmulateGravity = true;

            var m = 100f;
            if (!emptyColumn)
            {
                rg.velocity *= 0.6f;
                m *= 2;
            }
            else
                rg.velocity *= 0.8f;

            Vector3 force = transform.rotation * dir * m;

            rg.AddForce(force, ForceMode.Acceleration);

            // For a single gap followed by a normal Platform, that platform's Rigidbody is made
            // non-kinematic so physics can move it.
            if (!emptyColumn && emptyPlatform && emptyPlatform.NextPlatform is Platform)
            {
                var c = emptyPlatform.NextPlatform.GetComponent<Collider>();
                if (c)
                {
                    var r = c.GetComponent<Rigidbody>();
                    if (r)
                    {
                        r.isKinematic = false;
                    }
                }
            }
            // The last platform touched becomes a trigger so the player can drop through it.
            lastPlatform.PlatfromCollider.isTrigger = true;
        }
        // From handleCollision emptyPlatform is never null, so on that path the player's collider
        // becomes solid.
        boxCollider.isTrigger = emptyPlatform == null;
        isFalling = true;
        SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);
        if (anim != null && HasFlightAnimation)
            anim.SetBool(AnimationBoolFlying, true);

        // Timer.Start gets a 0.8 delay and a callback that starts Die.
        StartCoroutine(Timer.Start(.8f, false, () => { StartCoroutine(Die()); }));
    }

    /// <summary>
    /// Solid contacts and triggers are both handled by handleCollision.
    /// </summary>
    void OnCollisionEnter(Collision coll)
    {
        handleCollision(coll.gameObject);
    }

    void OnTriggerEnter(Collider coll)
    {
        handleCollision(coll.gameObject);
    }

    /// <summary>
    /// Turns the player to rot and sets the velocity along dir at base Speed, which drops any
    /// acceleration. It then updates the floor ray and looks ahead for a row facing the new way to
    /// take the camera offset from.
    /// </summary>
    public void ChangeDirection(Quaternion rot, Vector3 dir, bool _correctPos = false)
    {
        isChangingDir = false;
        correctPos = _correctPos;
        MovingDirection = dir;
        transform.rotation = rot;
        rg.velocity = MovingDirection * Speed;
        if (this.WeatherEffect != null) this.WeatherEffect.OnPlayerChangedDirection();
        // Same flipped-orientation rule as PerfomeMove: in that case the floor ray points along
        // the local up axis.
        int dowmMod = (transform.rotation.eulerAngles.z == 90 && transform.rotation.eulerAngles.y == 90) ? -1 : 1;
        floorDirection = transform.rotation * new Vector3(0, -dowmMod, 0);

        // Looks at currentRow and up to four rows after it through nextRow. The first one matching
        // both dir and rot supplies the camera offset; if none match, the camera offset stays as
        // it was.
        PlatformsRow r = currentRow;

        for (int i = 0; i < 4; i++)
        {
            if (r)
            {
                if (r.Direction != dir || r.transform.rotation != rot)
                {
                    r = r.nextRow;
                    continue;
                }
            }
            break;
        }

        if (r && r.Direction == dir && r.transform.rotation == rot)
        {
            gameController.mainCamera.enabled = true;
            gameController.mainCamera.offset = r.CameraOffset;
        }

        // DirChanged counts turns; RestoreGameState sets it to the saved state's Index.
        ++DirChanged;
    }
    /// <summary>
    /// Pending turn set by handleCollision and finished in Update; ChangeDirection clears it.
    /// </summary>
    private bool isChangingDir;
    private PlatformBase changeDirPlatform;
    /// <summary>
    /// Number of turns taken so far.
    /// </summary>
    [System.NonSerialized]
    public int DirChanged;
    /// <summary>
    /// Turns still to skip, set through SkipDirections.
    /// </summary>
    private int SkipDirsLeft;

    /// <summary>
    /// Restores a saved run state: timing, music position, column, transform, velocity, row and
    /// camera. It then raises platforms behind the player and gives one second of immortality.
    /// </summary>
    public void RestoreGameState(GameStateRecord state)
    {
        // Normal time scale is restored, which undoes the speed-up from SkipDirections.
        Time.timeScale = 1;
        if (gameController.Spawn.PauseEditorAfterRestore)
            Debug.Break();
        Debug.Log("Loading state # " + state.Index);
        Speed = state.PlayerSpeed;
        SfxController.Instance.MusicPlayer.time = state.MusicPlaytime;
        // The column move uses the row that is current before the saved row is looked up; the
        // position and rotation below then overwrite it.
        MoveToCol(state.PlayerColPos);
        transform.position = state.Position;

        transform.rotation = state.Rotation;
        rg.velocity = state.PlayerVelocity;
        DirChanged = state.Index;
        // The saved row is found by ID among the current row's siblings; a rowID of 0 or less
        // keeps currentRow.
        if (state.rowID > 0)
        {
            var allRows = currentRow.transform.parent.GetComponentsInChildren<PlatformsRow>();
            foreach (var row in allRows)
            {
                if (row.ID == state.rowID)
                {
                    currentRow = row;
                    break;
                }
            }
        }
        gameController.mainCamera.enabled = true;
        // A zero saved camera offset means the row's own offset is used.
        if (state.camOffset != Vector3.zero)
        {
            gameController.mainCamera.offset = state.camOffset;
        }
        else
        {
            gameController.mainCamera.offset = currentRow.CameraOffset;
        }
        gameController.mainCamera.transform.position = transform.position + currentRow.CameraOffset;
        SkipDirsLeft = 0;
        isChangingDir = false;
        // ChangeDirection runs last, so the final velocity is state.Direction times Speed.
        ChangeDirection(state.Rotation, state.Direction);

        // Platforms rise at once on the current row and up to nine rows behind it through prevRow.
        var r = currentRow;
        for (int i = 0; i < 10; i++)
        {
            if (r)
            {
                r.StartRisePlatforms(0);
                r = r.prevRow;
            }
            else
                break;
        }

        // Immortality stops a death right after the restore; the timer clears it after one second.
        Immmortal = true;
        StartCoroutine(Timer.Start(1f, false, () => { Immmortal = false; }));
    }

    /// <summary>
    /// Setting a positive value makes the player immortal and runs time at eight times normal.
    /// Setting zero or less changes neither; RestoreGameState resets both.
    /// </summary>
    public int SkipDirections
    {
        get { return SkipDirsLeft; }
        set
        {
            SkipDirsLeft = value;
            if (SkipDirsLeft > 0)
            {
                Immmortal = true;
                Time.timeScale = 8f;
            }
        }
    }

    /// <summary>
    /// Jumps still queued; Jumping and StopFlying use it to chain flights.
    /// </summary>
    [HideInInspector]
    public int JumpsLeft = 0;
    /// <summary>
    /// Number of rows ahead that each jump targets.
    /// </summary>
    [HideInInspector]
    public int JumpLength = 0;

    /// <summary>
    /// Counts the set bits among the lowest CrystalsCountPerLevel bits of CollectedCrystalsPos.
    /// With value 11 (binary 1011) and 3 crystals per level, bits 1, 1 and 0 give 2.
    /// </summary>
    public uint GetCollectedCrystalsCount()
    {
        var totalCoin = GameController.Instance.skinsController.CrystalsCountPerLevel;
        var owned = CollectedCrystalsPos;
        uint cnt = 0;
        for (int i = 0; i < totalCoin; i++)
        {
            if (owned % 2 == 1)
                cnt++;
            owned = owned >> 1;
        }
        return cnt;
    }

    /// <summary>
    /// Launches one queued jump toward the platform JumpLength rows ahead, in the current column.
    /// The count is checked again after a physics step because it may have changed in the meantime.
    /// </summary>
    public IEnumerator Jumping(PlatformsRow startRow = null)
    {
        if (JumpsLeft > 0)
        {
            // The count starts from startRow when one is given, otherwise from currentRow; the
            // nextRow chain must reach JumpLength rows.
            PlatformsRow curRow = startRow?startRow:currentRow;
            PlatformsRow targetRow = curRow;
            for (int i = 0; i < JumpLength; i++)
                targetRow = targetRow.nextRow;

            var destPlatform = targetRow.Platforms[currentCol];
            // CalculateForce works between world positions, and the result is rotated into the
            // player's frame before it is applied.
            var force = transform.rotation * PlatformJumpBonus.CalculateForce(transform.position, destPlatform.transform.position, GravityMultiplier);
            if (!IsFlying)
            {
                yield return new WaitForFixedUpdate();
                if (JumpsLeft > 0)
                {
                    StartFlying(force,curRow.ID, targetRow);
                    --JumpsLeft;
                }
            }
        }
    }
    /// <summary>
    /// -1 means not erasing; from 0 upward it holds the total amount erased.
    /// </summary>
    protected float CurrentEraseingValue = -1;

    /// <summary>
    /// Sinks the player into an eraser platform by amount per call, and kills it once the total
    /// passes PlatformEraser.MaxEraseValue. Three calls of 0.05 give 0.15 and a sink of 0.15.
    /// </summary>
    public void Erase(float amount)
    {
        if (!isAlive) return;
        // The first call moves from -1 to 0 and starts the lava effect.
        if (CurrentEraseingValue < 0)
        {
            CurrentEraseingValue = 0;
            ErasingEffectOn();
        }

        CurrentEraseingValue += amount;


        if (CurrentEraseingValue > PlatformEraser.MaxEraseValue)
        {
            StartCoroutine(Die());
            return;
        }

        // Uses the same flipped-orientation rule as the other moves: the player sinks along its
        // local down axis, or local up when flipped.
        int dowmMod = (transform.rotation.eulerAngles.z == 90 && transform.rotation.eulerAngles.y == 90) ? -1 : 1;
        var destination = transform.rotation * new Vector3(0, dowmMod * amount, 0);
        rg.MovePosition(transform.position - destination);


    }

    /// <summary>
    /// Stops erasing and snaps back to the current column with correctPos set, which restores the
    /// platform height.
    /// </summary>
    public void EndErasing()
    {
        CurrentEraseingValue = -1;

        ErasingEffectOff();
        correctPos = true;
        MoveToCol(currentCol, true, false, false);
    }

    /// <summary>
    /// Starts the optional animation particle system; it is meant to be called from outside, for
    /// example by an animation event.
    /// </summary>
    public void AnimationParticlePlay()
    {
        if (AnimationParcticleSys) AnimationParcticleSys.Play();
    }
		/// <summary>
		/// Hides the player completely and records which parts were active so Show can restore
		/// them. Turning off the collider, animator and this component stops input, physics queries
		/// and updates.
		/// </summary>
		public void Hide()
		{
			wasVisualenabled = Visual.gameObject.activeInHierarchy;
			Visual.gameObject.SetActive(false);
			wasTrailsenabled = TrailsContainer.gameObject.activeInHierarchy;
			TrailsContainer.gameObject.SetActive(false);
			if( playerLight )
			{
				prevPlayerLightState = playerLight.gameObject.activeInHierarchy;
				playerLight.gameObject.SetActive( false );
			}
			if( playerLightSelfIllum )
			{
				prevPlayerLightSelfState = playerLightSelfIllum.gameObject.activeInHierarchy;
				playerLightSelfIllum.gameObject.SetActive( false );
			}
			// The death particles are hidden without recording their state; Show always
			// reactivates them.
			DeathParticleSystem.gameObject.SetActive( false );
			if( LavaParticleSystem )
			{
				prevLavaPSState = LavaParticleSystem.gameObject.activeInHierarchy;
				LavaParticleSystem.gameObject.SetActive( false );
			}
			boxCollider.enabled = false;
			if( anim )
				anim.enabled = false;
			this.enabled = false;
		}
		private bool wasVisualenabled;
		private bool wasTrailsenabled;
		private bool prevPlayerLightState;
		private bool prevPlayerLightSelfState;
		private bool prevLavaPSState;

		/// <summary>
		/// Undoes Hide using the saved states; it expects Hide to have run first, or every saved
		/// flag is false.
		/// </summary>
		public void Show()
		{
			Visual.gameObject.SetActive( wasVisualenabled );
			TrailsContainer.gameObject.SetActive( wasTrailsenabled );
			if( playerLight )
			{
				playerLight.gameObject.SetActive(prevPlayerLightState );
			}
			if( playerLightSelfIllum )
			{
				playerLightSelfIllum.gameObject.SetActive(prevPlayerLightSelfState);
			}
			DeathParticleSystem.gameObject.SetActive( true );
			if( LavaParticleSystem )
			{
				LavaParticleSystem.gameObject.SetActive( prevLavaPSState );
			}
			boxCollider.enabled = true;
			if( anim )
				anim.enabled = true;
			this.enabled = true;
		}
}
