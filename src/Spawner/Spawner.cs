/*
 * Builds the playfield as a chain of platform rows, one SpawnRow call per row. It works out each
 * row's position from the direction changer, asks the active generator for the row's layout, and
 * places plain platforms, block platforms, barriers, teleports, coins, death triggers and
 * background props. Prespawn resets all shared spawn state, then calls SpawnRow many times and
 * opens up barriers and blocks after a few rows. SpawnBonusLevel and SpawnSecondSide save that
 * state, spawn extra rows into BonusContainer with BonusGenerator, and restore it. Update removes
 * queued rows, at most two per frame. Each direction's bounds are kept so that background props
 * stay clear of the track.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Spawner : MonoBehaviour {

    /// <summary>
    /// Awake overwrites this with GameController.Instance, so a value set in the inspector is
    /// replaced.
    /// </summary>
    public GameController gameContoller;

    /// <summary>
    /// Used as the active generator in endless mode. Prespawn and the bonus spawners switch to
    /// LevelsGenerator whenever CurrentLevel is set.
    /// </summary>
    public Generator Generator;
    /// <summary>
    /// Drives rows spawned by SpawnBonusLevel and SpawnSecondSide. Its column count and change
    /// distance are rewritten before each use.
    /// </summary>
    public Generator BonusGenerator;
    public Generator LevelsGenerator;
    /// <summary>
    /// The generator SpawnRow reads layouts from; it is swapped temporarily while bonus or
    /// second-side rows are spawned.
    /// </summary>
    Generator generator;
    /// <summary>
    /// Owns the current direction, rotation, change distance and second-side settings. SpawnRow
    /// both reads and mutates its state.
    /// </summary>
    public DirectionChanger dirChanger;

    [HideInInspector]
    public Platform platformPrefab;
    public Platform platformPrefabDay;
    public Platform platformPrefabNight;
    /// <summary>
    /// Spawned by SpawnDeathTrigger, both for the closing row of a bonus section and after the
    /// column count shrinks.
    /// </summary>
    public GameObject deathTtriggerPrefab;
    public GameObject rowPrefab;
    public GameObject coinPrefab;
    public GameObject MovingPlatformPrefab;
    public GameObject MovingForwardPlatformPrefab;
    public GameObject TeleportPlatformPrefabIN;
    public GameObject TeleportPlatformPrefabOUT;
    public GameObject TeleportCrossDirPlatformPrefabOUT;
    public GameObject BouncePlatformPrefab;
    public GameObject BounceVisualPlatformPrefab;
    public GameObject BounceLandingPlatformPrefab;
    public GameObject EmptyPlatformPrefab;
    public GameObject FallingPlatformPrefab;
    public GameObject ArrowPlatformPrefab;

    // used to store prefab with specified filling
    public PlatformTeleport BonusTpInPrefab;
    public PlatformTeleport BonusTpOutPrefab;

    /// <summary>
    /// Snapshot of ColsInARow taken in Awake. Prespawn restores ColsInARow from it, so column
    /// changes made during a run are undone on restart.
    /// </summary>
    int InitialColsInARow;

    /// <summary>
    /// Current number of platforms per row. ChangeColsCount replaces it when a pending newColsCount
    /// is applied.
    /// </summary>
    public int ColsInARow = 3;
    public int MaxColsInARow = 5;
    /// <summary>
    /// Chance, from 0 to 1, that GetNewColsCount moves the column count by one at a direction
    /// change.
    /// </summary>
    public float ColsCountChangeProbability = 1f;
    /// <summary>
    /// When the rows container has more children than this, the child this many places from the end
    /// gets rowToStartRising set to the newest row. Prespawn also raises the first rows of this
    /// count.
    /// </summary>
    public int BarrierRiseDistance = 5;

    public float CoinProbability = 0.10f;
    public int CoinMinDistance = 5;
    /// <summary>
    /// Counts consecutive rows spawned without a coin. Prespawn resets it.
    /// </summary>
    int NoCoinsDistance;

    /// <summary>
    /// Paired block platforms still waiting for their partner. A later cell whose posInBlock equals
    /// pairPosInBlock is assigned as the pair, and the entry is then removed.
    /// </summary>
    List<PlatformBase> alonePairedPlatforms = new List<PlatformBase>();
    /// <summary>
    /// Buttons whose action platforms have not all been spawned yet. Each matching cell is moved
    /// from ActionPlatformsPos into ActionPlatforms.
    /// </summary>
    List<PlatformButton> alonePairedPlatformsMulti = new List<PlatformButton>();

    /// <summary>
    /// How many rows behind the newest row the row marked for destruction trails.
    /// </summary>
    public int RowsDestroyDist = 40;
    public int PrespawnRowsCount = 90;
    [NonSerialized]
    public int SpawnedRowsInADirection;
    public GameObject Container;
    public GameObject BonusContainer;
    /// <summary>
    /// Parent for rows currently being spawned: the rows container normally, BonusContainer during
    /// bonus or second-side spawning.
    /// </summary>
    Transform container;

    /// <summary>
    /// Tail of the row linked list. While it is null, SpawnRow places the next row at rowPos
    /// without advancing.
    /// </summary>
    PlatformsRow lastSpawnedRow;
    [NonSerialized]
    public float platformWidth;
    [NonSerialized]
    public float platformHeight;
    [NonSerialized]
    public float platformsDistance;

    /// <summary>
    /// Positive values count how many more rows lower their last column, by that many steps.
    /// Negative values count extra platforms still to add beyond the last column. Zero means
    /// neither.
    /// </summary>
    int loweredLastCols = 0;
    bool noColsCountChange;

    /// <summary>
    /// Local offset of column 0, so that the row is centred on rowPos. For example, with 3 columns
    /// and a spacing of 1 it is -1, which puts the platforms at -1, 0 and 1.
    /// </summary>
    float firstPlatformOffset;
    public float platformsGap = 0;

    /// <summary>
    /// Colour schema indices that may be picked. Prespawn fills it from the player's allowed
    /// indices, or else with every schema index.
    /// </summary>
    int[] AllowedColorSchemas;
    [HideInInspector]
    public int currentPlatformColorShemaIndex;
    int NoColorSchemaChangesInARow;

    /// <summary>
    /// Previous platform in the chain of lowered or extra last-column platforms. Each new one is
    /// set as its platformToStartRising.
    /// </summary>
    Platform lastLoweredPlatform;

    /// <summary>
    /// Oldest row that is not yet scheduled. It advances one row at a time once rowToDestroyCounter
    /// passes RowsDestroyDist.
    /// </summary>
    PlatformsRow rowToDestroy;
    int rowToDestroyCounter;

    /// <summary>
    /// Next ID to hand to a row. Bonus and second-side spawning shift it by 1000 and restore it
    /// afterwards.
    /// </summary>
    int lastRowID;
    /// <summary>
    /// Background props are not placed before a row with at least this ID.
    /// </summary>
    int nextBgSpawnRowID;
    /// <summary>
    /// Reads container, which stays unset until Prespawn assigns it.
    /// </summary>
    public GameObject CurrnetContainer
    {
        get { return container.gameObject; }
    }

    Theme curTheme;

    /// <summary>
    /// World position of the next row. After each row it snaps to that row's actual transform
    /// position.
    /// </summary>
    Vector3 rowPos;
    /// <summary>
    /// Cleared at the end of every SpawnRow, so callers that want a barrier-free row must set it
    /// again before each call.
    /// </summary>
    bool noBarriers;
    /// <summary>
    /// Copied to every barrier platform. Prespawn keeps it true for the first 18 rows only.
    /// </summary>
    bool riseOnStart;
    bool noBlocks;
    public bool DisableBackground;

    /// <summary>
    /// Entry teleport still waiting for its exit. It is set when a level teleport starts a bonus
    /// section, or on its last row, and cleared when the exit is spawned or the direction changes.
    /// </summary>
    PlatformTeleport lastBonusTpIn;
    /// <summary>
    /// Pending cross-direction entry teleport. Its exit is spawned in bonusTpCol.
    /// </summary>
    PlatformTeleport lastCrossDirTp;
    /// <summary>
    /// Column that receives a teleport in the next row, or -1 for none. Once used, it is reset to
    /// -1.
    /// </summary>
    int bonusTpCol;

    /// <summary>
    /// Column count picked by GetNewColsCount and waiting to be applied by ChangeColsCount.
    /// </summary>
    public int newColsCount;

    /// <summary>
    /// SpawnBackgroundObject rejects any prop whose bounds intersect this object's totalBound.
    /// </summary>
    public BackgroundObject Title;

    public bool dev_disablecolliders = true;
    /// <summary>
    /// When true and a level is set, Update stops draining DestroyQueue, the background cap is
    /// ignored, and Prespawn spawns the level length plus 15 rows.
    /// </summary>
    public bool SpawnWholeLevel;
    [Space(10)]
    public int SkipToLevelDirection;
    public bool PauseEditorAfterRestore = true;
    public bool IsRecordingLevelInfo;


    [NonSerialized]
    public Level CurrentLevel;
    /// <summary>
    /// -1 means rows spawn without limit. A finish platform sets it to 20, and each following row
    /// counts it down. At 0, SpawnRow returns before creating a row.
    /// </summary>
    int spawnAfterFinishRowsCounter;

    /// <summary>
    /// Rows waiting for DestroyRow. Update removes them from the front, two per frame.
    /// </summary>
    public List<PlatformsRow> DestroyQueue = new List<PlatformsRow>(30);

    /// <summary>
    /// Union of the bounds of all rows spawned in the current direction. A zero size means empty,
    /// and the next row's bounds are taken as the start.
    /// </summary>
    Bounds dirBounds;
    /// <summary>
    /// Bounds of finished directions. Intersection checks only look at the newest three.
    /// </summary>
    List<Bounds> prevDirBounds = new List<Bounds>(20);
    public Transform BackgroundsContainer;

    /// <summary>
    /// Bounds of placed background props. New props are tested against the last five.
    /// </summary>
    List<Bounds> lastBgBounds = new List<Bounds>();

    /// <summary>
    /// Latch: while it is true, GetNewColsCount keeps its earlier choice. ChangeColsCount clears
    /// it.
    /// </summary>
    bool IsNewColsAviable;

    /// <summary>
    /// spawnBonusIn asks for the return teleport column on a bonus section's last row.
    /// spawnBonusExit asks for the exit teleport column on its first row.
    /// </summary>
    bool spawnBonusIn, spawnBonusExit;
    /// <summary>
    /// While set, each column of the row gets a death trigger instead of a platform.
    /// </summary>
    bool spawnDeathTriggers;

    List<BackgroundObject> lastSpawnedBackgrounds = new List<BackgroundObject>(10);

    /// <summary>
    /// Set when the column count shrinks. The next row gets one death trigger past its last column.
    /// </summary>
    bool deathTriggerSpawnPending;

    /// <summary>
    /// True when b intersects the current direction's bounds. Unless lastDirBound is set, it also
    /// checks up to three earlier direction bounds, newest first, and draws the hit one in green in
    /// the editor.
    /// </summary>
    public bool CheckLevelBoundsIntersect(Bounds b, bool lastDirBound = false)
    {
        if (b.Intersects(dirBounds))
        {
            return true;
        }
        else
        {
            if (lastDirBound)
            {
                return false;
            }
            // Limits the backward scan to the last three entries; for example, with 5 entries it
            // checks indices 4, 3 and 2.
            int startCheckIndex = prevDirBounds.Count - 3;
            if (startCheckIndex < 0)
            {
                startCheckIndex = 0;
            }
            for (int i = prevDirBounds.Count - 1; i >= startCheckIndex; i--)
            {
                if (b.Intersects(prevDirBounds[i]))
                {
                    DrawBounds(prevDirBounds[i], Color.green);
                    return true;
                }
            }
        }
        return false;
    }
	
	/// <summary>
	/// Falls back to scene objects found by name, and creates empty ones if none exist.
	/// </summary>
	void Awake()
	{
		gameContoller = GameController.Instance;
		InitialColsInARow = ColsInARow;
        if (Container == null)
        {
            Container = GameObject.Find("RowsContainer");
            
            if (Container == null)
            {
                Container = new GameObject("RowsContainer");
            }
        }
        if (BonusContainer == null)
        {
            BonusContainer = GameObject.Find("BonusContainer");

            if (BonusContainer == null)
            {
                BonusContainer = new GameObject("BonusContainer");
            }
        }        
    }

    /// <summary>
    /// Spacing is depth plus gap; for example, a depth of 1 and a gap of 0.1 give 1.1 between
    /// columns and rows.
    /// </summary>
    private void Start()
    {
        platformWidth = platformPrefab.transform.localScale.z;
        platformHeight = platformPrefab.transform.localScale.y;

        platformsDistance = platformWidth + platformsGap;

        currentPlatformColorShemaIndex = Randomizer.Range(0, gameContoller.skinsController.ColorSchemas.Length);
    }

    /// <summary>
    /// Spreads row teardown over frames. Removing from the front each time keeps the loop on index
    /// 0.
    /// </summary>
    void Update()
    {
        if (SpawnWholeLevel && CurrentLevel)
        {
            return;
        }

        for (int i = 0, n = Mathf.Min(DestroyQueue.Count, 2); i < n; i++)
        {
            PlatformsRow row = DestroyQueue[0];
            row.DestroyRow(true);
            DestroyQueue.RemoveAt(0);
        }

    }
	
	/// <summary>
	/// Red is the default colour for finished direction bounds.
	/// </summary>
	void DrawBounds(Bounds b)
    {
        DrawBounds(b, Color.red);
    }

    /// <summary>
    /// Draws the 12 box edges for 120 seconds, in the editor only.
    /// </summary>
    void DrawBounds(Bounds b, Color color)
    {
        if (!Application.isEditor)
        {
            return;
        }
        Vector3 Center = b.center;
        Vector3 Extents = b.extents;

        Vector3 LTB   = new Vector3(Center.x - Extents.x, Center.y + Extents.y, Center.z - Extents.z);
        Vector3 RTB   = new Vector3(Center.x + Extents.x, Center.y + Extents.y, Center.z - Extents.z);
        Vector3 LBB   = new Vector3(Center.x - Extents.x, Center.y - Extents.y, Center.z - Extents.z);
        Vector3 RBB   = new Vector3(Center.x + Extents.x, Center.y - Extents.y, Center.z - Extents.z);
        Vector3 LTF   = new Vector3(Center.x - Extents.x, Center.y + Extents.y, Center.z + Extents.z);
        Vector3 RTF   = new Vector3(Center.x + Extents.x, Center.y + Extents.y, Center.z + Extents.z);
        Vector3 LBF   = new Vector3(Center.x - Extents.x, Center.y - Extents.y, Center.z + Extents.z);
        Vector3 RBF   = new Vector3(Center.x + Extents.x, Center.y - Extents.y, Center.z + Extents.z);
        float time = 120;

        Debug.DrawLine(LTB, RTB, color, time);
        Debug.DrawLine(RTB, RBB, color, time);
        Debug.DrawLine(RBB, LBB, color, time);
        Debug.DrawLine(LBB, LTB, color, time);

        Debug.DrawLine(LTF, RTF, color, time);
        Debug.DrawLine(RTF, RBF, color, time);
        Debug.DrawLine(RBF, LBF, color, time);
        Debug.DrawLine(LBF, LTF, color, time);

        Debug.DrawLine(LTB, LTF, color, time);
        Debug.DrawLine(RTB, RTF, color, time);
        Debug.DrawLine(RBB, RBF, color, time);
        Debug.DrawLine(LBB, LBF, color, time);
    }

    /// <summary>
    /// Runs at most once per pending change, because of the latch. With probability
    /// ColsCountChangeProbability, it moves the count up by one if a coin flip allows and the
    /// maximum isn't reached, and down by one otherwise. For example, 3 columns with a maximum of 5
    /// become 4 or 2, and 5 columns can only go to 4. A result below 2 is lifted by 2, so 2
    /// dropping to 1 becomes 3.
    /// </summary>
    void GetNewColsCount()
    {
        if (IsNewColsAviable)
        {
            return;
        }

        IsNewColsAviable = true;

        newColsCount = ColsInARow;

        if (Randomizer.value <= ColsCountChangeProbability)
        {
            if (Randomizer.value <= 0.5f && newColsCount < MaxColsInARow)
            {
                newColsCount = newColsCount + 1;
            }
            else
            {
                newColsCount = newColsCount - 1;
            }
            if (newColsCount < 2)
            {
                newColsCount = newColsCount + 2;
            }
            else if (ColsInARow > MaxColsInARow)
            {
                newColsCount -= 2;
            }
        }
    }

    /// <summary>
    /// The threshold is 0, so every call picks a new schema from AllowedColorSchemas. If it equals
    /// the old one and there is a choice, it steps to the next allowed entry, wrapping to 0 after
    /// the last, and clamps that into the skin controller's range.
    /// </summary>
    void ChangeColorSchema()
    {
        int changeThreshold = 0;
        if (NoColorSchemaChangesInARow >= changeThreshold)
        {
            int oldColorShemaIndex = currentPlatformColorShemaIndex;

            int i = Randomizer.Range(0, AllowedColorSchemas.Length);
            currentPlatformColorShemaIndex = AllowedColorSchemas[i];
            
            if (AllowedColorSchemas.Length > 1 && currentPlatformColorShemaIndex == oldColorShemaIndex)
            {
                i++;
                if (i == AllowedColorSchemas.Length)
                {
                    i = 0;
                }
                currentPlatformColorShemaIndex = AllowedColorSchemas[i];
                currentPlatformColorShemaIndex = Mathf.Clamp(currentPlatformColorShemaIndex, 0, gameContoller.skinsController.ColorSchemas.Length - 1);
            }

            NoColorSchemaChangesInARow = 0;
        }
        else
        {
            NoColorSchemaChangesInARow++;
        }
    }

    /// <summary>
    /// Applies newColsCount, recentres column 0, and returns -1 when the row shrinks or +1
    /// otherwise. SpawnRow uses the sign to shift rowPos by half a spacing.
    /// </summary>
    int ChangeColsCount()
    {
        int oldColsInARow = ColsInARow;
        ColsInARow = newColsCount;
        // With a second side, the generator lays out one column fewer. SpawnRow shifts its column
        // index by one to match.
        generator.ColsInARow = ColsInARow;
        if (dirChanger.HasSecondSide)
        {
            generator.ColsInARow -= 1;
        }
        firstPlatformOffset = -platformsDistance * (newColsCount - 1) / 2f;

        lastLoweredPlatform = null;

        // In endless mode the row after a column change is barrier-free. In level mode barriers
        // are allowed.
        noBarriers = CurrentLevel == null;
        int SizeChange = 1;

        if (oldColsInARow > ColsInARow)
        {                        // NOTE lowering cols if smaller
            SizeChange = -1;
            deathTriggerSpawnPending = true;
            // On shrink, a negative count of extra platforms is queued, capped at 15 or the change
            // distance minus 1; with a distance of 10 that gives -9. A death trigger is also
            // queued for the next row.
            loweredLastCols = -Mathf.Min(15, dirChanger.directionChangeDistance - 1);
        }
        else
        {
            // On growth, the last column of the next rows is lowered, starting at the same cap;
            // with a distance of 10 the first row lowers 9 steps.
            loweredLastCols = Mathf.Min(15, dirChanger.directionChangeDistance - 1);
        }

        IsNewColsAviable = false;
        return SizeChange;
    }

    /// <summary>
    /// Spawns at lastSpawnedRow's rotation and parents to it, so a row must already exist.
    /// </summary>
    private PlatformEmpty SpawnDeathTrigger(Vector3 pos)
    {
        PlatformEmpty deathTrigger = ObjectsPool.Spawn(deathTtriggerPrefab, pos, lastSpawnedRow.transform.rotation).GetComponent<PlatformEmpty>();
        deathTrigger.transform.SetParent(lastSpawnedRow.transform);
        deathTrigger.AutoSetupLines = false;
        deathTrigger.Init();
        return deathTrigger;
    }

    /// <summary>
    /// Called from SetCustomProperties while the outer SpawnRow is still looping over columns. It
    /// saves row-chain and destroy-tracking state, spawns the upper section 5 units above along the
    /// direction rotation into BonusContainer, and restores that state so the outer row continues
    /// unchanged.
    /// </summary>
    public void SpawnBonusLevel()
    {
        int lastID = lastRowID;
        int lastSpawnedRowsInADirection = SpawnedRowsInADirection;

        // saving old state
        PlatformsRow oldLastSpawnedRow = this.lastSpawnedRow;
        PlatformsRow oldRowToDestroy = rowToDestroy;
        int oldRowToDestroyCounter = rowToDestroyCounter;

        Vector3 rowPosition = rowPos;
        int oldLoweredCols = loweredLastCols;
        bool oldDisableBackground = DisableBackground;
        bool oldNoBlocks = noBlocks;

        // setting new state
        DisableBackground = true;
        loweredLastCols = 0;
        rowToDestroyCounter = 0;
        rowToDestroy = null;

        SpawnedRowsInADirection = 0;

        // Shifted IDs keep the bonus rows apart from the main track's numbering; the saved ID is
        // restored at the end.
        lastRowID += 1000;
        rowPos += dirChanger.DirRotation * new Vector3(0, 5f, 0);

        // lastBonusTpIn was just set to the triggering level teleport, whose LevelLength sets the
        // section length.
        int LevelLenght = (lastBonusTpIn as PlatformTeleportLevel).LevelLength;
        BonusGenerator.ColsInARow = ColsInARow;
        BonusGenerator.ClearCurrentBarriers();
        BonusGenerator.directionChangeDistance = LevelLenght;
        generator = BonusGenerator;
        noBarriers = true;
        noBlocks = false;

        container = BonusContainer.transform;

        spawnBonusExit = true;

        // Barriers are allowed only in the middle of the section. For example, with 3 columns,
        // zones of 2 and 2, and a length of 20, rows 5 to 14 can have barriers.
        for (int i = 0; i < LevelLenght; i++)
        {
            if (i >= ColsInARow + generator.NoBarriersZoneAfterDirectionChange && i < LevelLenght - (ColsInARow + generator.NoBarriersZoneBeforeDirectionChange))
            {
                noBarriers = false;
            }
            else
            {
                noBarriers = true;
            }

            // The last row gets the return teleport; SpawnRow picks its column.
            if (i == LevelLenght - 1)
            {
                spawnBonusIn = true;
            }

            SpawnRow(true);
        }
        // A closing row of death triggers sits past the section's end.
        spawnDeathTriggers = true;
        SpawnRow(true);
        spawnDeathTriggers = false;

        // restoring old states
        generator = CurrentLevel ? LevelsGenerator : Generator;
        container = Container.transform;
        DisableBackground = oldDisableBackground;
        rowPos = rowPosition;

        SpawnedRowsInADirection = lastSpawnedRowsInADirection;
        lastRowID = lastID;
        lastSpawnedRow = oldLastSpawnedRow;
        rowToDestroy = oldRowToDestroy;
        rowToDestroyCounter = oldRowToDestroyCounter;
        loweredLastCols = oldLoweredCols;
        noBlocks = oldNoBlocks;
    }

    /// <summary>
    /// Called from SpawnRow at the column-change row. It builds a parallel track beside the main
    /// one, using the same save, spawn and restore pattern as the bonus level. Afterwards
    /// SecondSideSpawnded makes each later main row link sideways to a second-side row.
    /// </summary>
    public void SpawnSecondSide()
    {
        int lastID = lastRowID;
        int lastSpawnedRowsInADirection = SpawnedRowsInADirection;

        // saving old state
        PlatformsRow oldLastSpawnedRow = this.lastSpawnedRow;
        PlatformsRow oldRowToDestroy = rowToDestroy;
        int oldRowToDestroyCounter = rowToDestroyCounter;

        Vector3 rowPosition = rowPos;
        int oldLoweredCols = loweredLastCols;
        bool oldDisableBackground = DisableBackground;
        bool oldNoBlocks = noBlocks;

        // setting new state
        DisableBackground = true;
        loweredLastCols = 0;
        rowToDestroyCounter = 0;
        rowToDestroy = null;

        SpawnedRowsInADirection = 0;


        lastRowID += 1000;
        // rowPos moves by the direction changer's offset for the second side.
        rowPos += dirChanger.SecondSideRotation * dirChanger.SecondSideOffset;

        // Leaves room for both column counts, both barrier-free zones and 3 rows. For example, a
        // distance of 40 with 3 columns and zones of 2 and 2 gives 40 - 10 - 3 = 27 rows.
        SecondSideLength = dirChanger.directionChangeDistance - (ColsInARow * 2 + generator.NoBarriersZoneAfterDirectionChange + generator.NoBarriersZoneBeforeDirectionChange) - 3;
        // The side track is one column narrower than the main track.
        BonusGenerator.ColsInARow = ColsInARow - 1;
        BonusGenerator.ClearCurrentBarriers();
        BonusGenerator.directionChangeDistance = SecondSideLength;
        generator = BonusGenerator;
        noBarriers = true;
        noBlocks = false;

        container = BonusContainer.transform;

        spawnBonusExit = true;

        for (int i = 0; i < SecondSideLength; i++)
        {
            if (i >= ColsInARow + generator.NoBarriersZoneAfterDirectionChange && i < SecondSideLength - (ColsInARow + generator.NoBarriersZoneBeforeDirectionChange))
            {
                noBarriers = false;
            }
            else
            {
                noBarriers = true;
            }

            SpawnRow(false, true);
            // The first side row is kept as a cursor for sideways linking. Its prevRow link to the
            // main chain is cut.
            if (i == 0)
            {
                FirstSecondSideRow = lastSpawnedRow;
                FirstSecondSideRow.prevRow = null;
            }
        }
        spawnDeathTriggers = true;
        SpawnRow(false, true);
        spawnDeathTriggers = false;

        // restoring old states
        generator = CurrentLevel ? LevelsGenerator : Generator;
        container = Container.transform;
        DisableBackground = oldDisableBackground;
        rowPos = rowPosition;

        SpawnedRowsInADirection = lastSpawnedRowsInADirection;
        lastRowID = lastID;
        lastSpawnedRow = oldLastSpawnedRow;
        rowToDestroy = oldRowToDestroy;
        rowToDestroyCounter = oldRowToDestroyCounter;
        loweredLastCols = oldLoweredCols;
        noBlocks = oldNoBlocks;

        // Makes the bonus container active.
        BonusContainer.gameObject.SetActive(true);

        SecondSideSpawnded = true;
    }

    /// <summary>
    /// Second-side rows still to be linked sideways. It decreases by one for each main row after
    /// the side is spawned.
    /// </summary>
    int SecondSideLength;
    PlatformsRow FirstSecondSideRow;
    bool SecondSideSpawnded;
    /// <summary>
    /// Pending direction-change platform. The next direction change uses its column count and
    /// direction.
    /// </summary>
    PlatformDirChange lastDirChangePlatform;
    [NonSerialized]
    public int ColsCountChangeOffset;
    /// <summary>
    /// Each coin in a level gets the bit 2 raised to this counter as its levelPos.
    /// </summary>
    uint coinsInLevelCounter;

    /// <summary>
    /// Spawns one row. On the main track, direction and column changes happen first. Then the row
    /// is created, linked, and given its destroy, rise and side-row references, and the generator
    /// advances. Each column is filled from the layout and the row rotation is applied last.
    /// IsUpperLevel and IsSecondSide mark bonus and side rows, which skip the direction logic.
    /// </summary>
    public void SpawnRow(bool IsUpperLevel = false, bool IsSecondSide = false)
    {
        // Marks the rows close to a direction change; the row's NoTiledMove takes this value.
        bool isLastRow = false;
        bool spawnCross = false;
        if (lastSpawnedRow)
        {
            bool ShouldMove = true;
            if (!IsUpperLevel && !IsSecondSide)
            {
                // A change distance of 0 or less disables automatic direction changes.
                if (SpawnedRowsInADirection >= dirChanger.directionChangeDistance && dirChanger.directionChangeDistance > 0)
                {
                    GetNewColsCount();
                    // check if we should use a static direction platform
                    if (lastDirChangePlatform)
                    {
                        dirChanger.directionChangeDistance = 1000000;

                        if (lastDirChangePlatform.NewColsCount > 0 && lastDirChangePlatform.NewColsCount <= MaxColsInARow)
                        {
                            newColsCount = lastDirChangePlatform.NewColsCount;
                        }
                        else
                        {
                            Debug.LogError(lastDirChangePlatform.NewColsCount);
                        }

                        dirChanger.SetNewDirection(ColsInARow, lastDirChangePlatform.NewDirection);
                        lastDirChangePlatform = null;
                    }

                    // The order matters: the second side is planned for the new column count,
                    // GetNewDirection moves rowPos into the new direction, then the counter resets
                    // and the direction is set.
                    dirChanger.GenereteSecondSide(newColsCount);

                    dirChanger.GetNewDirection(ref rowPos);
                    SpawnedRowsInADirection = 0;
                    dirChanger.SetNewDirection(newColsCount);

                    // The finished direction's bounds are archived and reset to empty.
                    prevDirBounds.Add(dirBounds);
                    DrawBounds(dirBounds);
                    dirBounds = new Bounds();
                    // rowPos has already been placed by GetNewDirection, so the usual one-step
                    // advance is skipped.
                    ShouldMove = false;
                    lastBonusTpIn = null;

                    SecondSideSpawnded = false;

                    // For an incline, one platform in each of the last ColsInARow rows tells the
                    // player to turn. Going back one row per column gives a diagonal; for example,
                    // turning left with 3 columns marks column 0 of the newest row, column 1 of
                    // the row before, and column 2 of the one before that.
                    if (dirChanger.IsCurDirIncline)
                    {
                       PlatformsRow row = lastSpawnedRow;

                        for (int i = 0; i < ColsInARow; i++)
                        {
                            if (row)
                            {
                                int j = dirChanger.IsLeft ? (0 + i) : (ColsInARow - 1 - i);
                                PlatformBase platform = row.Platforms[j];
                                platform.TriggerPlayerChangeDir = true;
                                platform.PlayerChangeDir = dirChanger.Direction;
                                platform.PlayerChangeRot = dirChanger.DirRotation;

                                row = row.prevRow;
                            }
                            else if (SkipToLevelDirection == 0)
                            {
                                Debug.LogError("fix it", lastSpawnedRow);
                            }
                        }
                    }

                    // used if direction changed and we pass cross direction
                    if (this.lastCrossDirTp != null && this.bonusTpCol >= 0)
                    {
                        spawnCross = true;
                    }
                }

                // The pending column change is applied at the offset row into the new direction.
                // rowPos shifts by half a spacing per column of change; for example, a shrink with
                // a spacing of 1 moves it -0.5 along the row's forward axis.
                if (SpawnedRowsInADirection == ColsCountChangeOffset && !this.noColsCountChange)
                {
                    if (newColsCount != ColsInARow)
                    {
                        generator.DirectionChanged();
                        int colsChange = ChangeColsCount();
                        rowPos += (IsSecondSide ? dirChanger.SecondSideRotation : dirChanger.DirRotation) * Vector3.forward * (platformsDistance / 2f * colsChange);                        
                    }
                    // The second side is spawned here, after the column change, because its length
                    // and width use the updated ColsInARow.
                    if (dirChanger.HasSecondSide)
                    {
                        SpawnSecondSide();
                        dirChanger.HasSecondSide = false;
                    }
                }

                // control cross direction transitions
                if (!generator.CanBeBarrieresGeneratedAfter())
                {
                    this.noBarriers = true;
                }                
                else if (!this.generator.CanBeBarrieresGeneratedBefore(1))
                {
                    this.noBarriers = true;
                    // spawn tp one row before dir change
                    if (this.lastBonusTpIn != null)
                    {
                        this.bonusTpCol = Randomizer.Range(0, ColsInARow);
                    }
                }

                // For example, with a distance of 30 and 3 columns, rows counted 28 and 29 are
                // last rows.
                if (SpawnedRowsInADirection > dirChanger.directionChangeDistance - ColsInARow)
                {
                    isLastRow = true;
                }
            }
            else if (this.spawnBonusIn)
            {
                this.bonusTpCol = Randomizer.Range(0, ColsInARow);
                this.spawnBonusIn = false;
            }

            if (ShouldMove)
            {
                rowPos += dirChanger.Direction * platformsDistance;
            }
        }

        // On the first bonus row, with a pending entry teleport, a column is picked for its exit
        // on the upper level.
        if (IsUpperLevel && spawnBonusExit && lastBonusTpIn != null)
        {
            this.bonusTpCol = Randomizer.Range(0, ColsInARow);
            this.spawnBonusExit = false;
        }

        // When side rows are about to be assigned, three ranks of falling platforms are placed
        // beside the previous row, ColsCount platforms per rank, at 1, 2 and 3 spacings to its
        // right. Fall delays are 0.2, 0.1 and 0 seconds, so the outer rank falls first. For
        // example, 3 columns give 9 platforms.
        if (lastSpawnedRow && dirChanger.SideRowsAssignType != AssignSideRowsType.None && dirChanger.SideRowsAssignCount == dirChanger.SideRowsAssignLeft)
        {
            int iter = 0;
            int height = 3;
            // The position of column 0 of the previous row, in world space.
            Vector3 center = lastSpawnedRow.transform.position + lastSpawnedRow.transform.rotation * Vector3.forward * (-platformsDistance * (lastSpawnedRow.ColsCount - 1) / 2f);
            for (int i = 0; i < lastSpawnedRow.ColsCount * height; i++)
            {
                if (i % lastSpawnedRow.ColsCount == 0)
                {
                    iter++;
                }
                Vector3 pos = center + (lastSpawnedRow.transform.rotation * (Vector3.forward * (i % lastSpawnedRow.ColsCount) + Vector3.right * iter) * platformsDistance);
                PlatformEmpty emptyPlatform = ObjectsPool.Spawn(FallingPlatformPrefab, pos, lastSpawnedRow.transform.rotation).GetComponent<PlatformEmpty>();
                emptyPlatform.transform.SetParent(lastSpawnedRow.transform);
                emptyPlatform.AutoSetupLines = false;
                emptyPlatform.FallDelay = 0.1f * (height - iter);
                emptyPlatform.Init();
            }
            lastSpawnedRow.ContainsEmptyPlatformsAfter = true;
        }
        
        // Runs after the falling-platform step, so that step still happens on the call that
        // returns here.
        if (spawnAfterFinishRowsCounter == 0)
        {
            return;
        }
        else if (spawnAfterFinishRowsCounter > 0)
        {
            spawnAfterFinishRowsCounter--;
                 }

        // Rows form a doubly linked list through prevRow and nextRow.
        PlatformsRow lastRow = this.lastSpawnedRow;
        this.lastSpawnedRow = ObjectsPool.Spawn(rowPrefab, rowPos).GetComponent<PlatformsRow>();
        lastSpawnedRow.prevRow = lastRow;
        if (lastRow)
        {
            lastRow.nextRow = lastSpawnedRow;
        }

        this.lastSpawnedRow.transform.SetParent(container);
        lastSpawnedRow.spawn = this;
        lastSpawnedRow.Direction = this.dirChanger.Direction;

        BoxCollider collider = this.lastSpawnedRow.collide;
        // The trigger collider's depth is set to the column count.
        collider.size = new Vector3(this.lastSpawnedRow.collide.size.x, this.lastSpawnedRow.collide.size.y, this.ColsInARow);

        lastSpawnedRow.NoTiledMove = isLastRow;
        lastSpawnedRow.ID = lastRowID++;
        lastSpawnedRow.CameraOffset = this.dirChanger.CameraOffset;


        // Rows are padded 1.5 times and made 10 times taller, then rotated, before being merged
        // into the direction bounds.
        Vector3 srowBoundSize = this.lastSpawnedRow.collide.size * 1.5f;
        srowBoundSize.y *= 10f;
        Bounds bound = new Bounds(this.lastSpawnedRow.transform.position, dirChanger.DirRotation * srowBoundSize);

        if (this.dirBounds.size == Vector3.zero)
        {
            this.dirBounds = bound;
        }
        else
        {
            this.dirBounds.Encapsulate(bound);
        }

        // Only the current direction's bounds are checked here, so props that the new row reaches
        // are removed.
        checkLastBackgrounds(true);

        // Destroy rows
        if (rowToDestroy == null)
        {
            rowToDestroy = lastSpawnedRow;
        }
        else if (rowToDestroyCounter > RowsDestroyDist)
        {
            rowToDestroy = rowToDestroy.nextRow;
        }

        if (rowToDestroyCounter++ >= RowsDestroyDist)
        {
            lastSpawnedRow.RowToDestroy = rowToDestroy;
        }

        // The newest row is already a child here. With a distance of 5 and 10 children, child 5
        // starts rising when child 9 spawns.
        if (container.childCount > BarrierRiseDistance)
        {
            container.GetChild(container.childCount - BarrierRiseDistance).GetComponent<PlatformsRow>().rowToStartRising = lastSpawnedRow;
        }

        // assign side rows 
        if (dirChanger.SideRowsAssignType == AssignSideRowsType.OnlyFirst && dirChanger.SideRowsAssignLeft > 0)
        {
            for (int i = 2; i < dirChanger.SideRowsAssignCount + 2; i++)
            {
                PlatformsRow sideRow = container.GetChild(container.childCount - i - dirChanger.DangerOffset).GetComponent<PlatformsRow>();
                if (dirChanger.SideRowsAssignSideLeft)
                {
                    sideRow.LeftRow = lastSpawnedRow;
                    sideRow.ChageRowCol = i - 2;
                }
                else
                {
                    sideRow.RightRow = lastSpawnedRow;
                    sideRow.ChageRowCol = dirChanger.SideRowsAssignCount - i + 1;
                }
            }
            dirChanger.SideRowsAssignLeft = 0;
        }
        else if (dirChanger.SideRowsAssignType == AssignSideRowsType.N && dirChanger.SideRowsAssignLeft > 0)
        {
            PlatformsRow sideRow = container.GetChild(container.childCount - dirChanger.SideRowsAssignCount - 1 - dirChanger.DangerOffset).GetComponent<PlatformsRow>();
            if (dirChanger.SideRowsAssignSideLeft)
            {
                sideRow.LeftRow = lastSpawnedRow;
                sideRow.ChageRowCol = 0;
            }
            else
            {
                sideRow.RightRow = lastSpawnedRow;
                sideRow.ChageRowCol = sideRow.ColsCount - 1;
            }
            dirChanger.SideRowsAssignLeft--;
        }

        // Each main row is linked sideways to the next second-side row through the outer columns.
        // On the left, main column 0 links to the side's last column; on the right, it is the
        // mirror.
        if (SecondSideSpawnded && SecondSideLength > 0 && FirstSecondSideRow)
        {
            if (dirChanger.SecondSideLeft)
            {
                lastSpawnedRow.LeftRow = FirstSecondSideRow;
                lastSpawnedRow.ChageRowCol = 0;

                FirstSecondSideRow.RightRow = lastSpawnedRow;
                FirstSecondSideRow.ChageRowCol = ColsInARow - 1;
            }
            else
            {
                lastSpawnedRow.RightRow = FirstSecondSideRow;
                lastSpawnedRow.ChageRowCol = ColsInARow - 1;

                FirstSecondSideRow.LeftRow = lastSpawnedRow;
                FirstSecondSideRow.ChageRowCol = 0;
            }
            FirstSecondSideRow = FirstSecondSideRow.nextRow;
            SecondSideLength--;
        }

        // Last-column lowering stays off while a second side sits on the left.
        if (SecondSideSpawnded && dirChanger.SecondSideLeft)
        {
            loweredLastCols = 0;
        }

        // Barriers control
        if (!noBarriers)
        {
            generator.BarriersGenerate(noBlocks);
        }
        else
        {
            generator.ClearCurrentBarriers();
        }

        // Spawn platforms
        Vector3 spawnPos = this.rowPos + Vector3.forward * this.firstPlatformOffset;

        GameObject spawnedCoin = null;

        for (int j = 0; j < ColsInARow; j++)
        {
            // When the generator has one column fewer, generator columns are shifted by one and
            // column 0 becomes a plain platform. For example, with 4 columns, j 1 to 3 read
            // generator columns 0 to 2.
            int genJ = j;

            if ((IsSecondSide && dirChanger.SecondSideLeft) || (SecondSideSpawnded && !dirChanger.SecondSideLeft))
            {
                genJ--;
            }

            int spawnIndex;
            if (genJ < 0)
            {
                spawnIndex = 0;
            }
            else
            {
                spawnIndex = generator.lastRows[0][genJ];
            }
            Vector3 platformSpawnPos = spawnPos;
            bool spawnPlatform = true, requirePlatformGeneration = true;
            int barrierHeight = 0;
            PlatformBase spawnedBlockPlatform = null;

            // A death-trigger row places triggers and no platforms.
            if (this.spawnDeathTriggers)
            {
                this.SpawnDeathTrigger(spawnPos);
                spawnPlatform = false;
            }
            else if (this.bonusTpCol == j)
            {
                // The exit of a cross-direction teleport is linked from its entry and clears the
                // pending state.
                if (spawnCross)
                {
                    PlatformTeleport tp = ObjectsPool.Spawn(TeleportCrossDirPlatformPrefabOUT,
                        platformSpawnPos + this.TeleportCrossDirPlatformPrefabOUT.GetComponent<PlatformTeleport>().spawnOffest).GetComponent<PlatformTeleport>();
                    tp.Col = j;
                    tp.transform.SetParent(this.lastSpawnedRow.transform);
                    tp.Init();
                    this.bonusTpCol = -1;
                    this.lastCrossDirTp.pairedTp = tp;
                    spawnCross = false;
                    this.lastCrossDirTp = null;
                }
                else if (IsUpperLevel || this.lastBonusTpIn != null)
                {
                    // Bonus teleports appear only in endless mode. On the main track the exit and
                    // entry are linked both ways. On the upper level, a teleport spawned with no
                    // pending entry becomes the new pending entry for the return trip.
                    if (CurrentLevel == null)
                    {
                        PlatformTeleport tposPrefab = this.lastBonusTpIn != null ? BonusTpOutPrefab : BonusTpInPrefab;

                        PlatformTeleport tp = ObjectsPool.Spawn(tposPrefab.gameObject,
                            platformSpawnPos + BonusTpOutPrefab.spawnOffest).GetComponent<PlatformTeleport>();
                        tp.Col = j;
                        tp.transform.SetParent(this.lastSpawnedRow.transform);
                        tp.Init();
                        this.bonusTpCol = -1;
                        if (this.lastBonusTpIn)
                        {
                            this.lastBonusTpIn.pairedTp = tp;
                            if (!IsUpperLevel)
                            {
                                tp.pairedTp = this.lastBonusTpIn;
                            }
                            this.lastBonusTpIn = null;
                        }
                        else if (IsUpperLevel)
                        {
                            this.lastBonusTpIn = tp;
                        }
                    }
                }
            }

            BlockPlatformDescriptor blockCell = null;
            // A block cell holds a prefab, a barrier height and per-type settings, read by
            // generator column genJ.
            if (!noBlocks && generator.CurrentBlockPlatformRow != null && spawnIndex == Generator.PLATFORM_BLOCK_INDEX)
            {
                if (genJ >= generator.CurrentBlockPlatformRow.Count)
                {
                    Debug.LogError(j + " " + generator.CurrentBlockPlatformRow.Count);
                }
                blockCell = generator.CurrentBlockPlatformRow[genJ];
                barrierHeight = blockCell.BarrierHeight;

                if (blockCell.prefab != null)
                {
                    // Spawn platform
                    spawnedBlockPlatform = ObjectsPool.Spawn(blockCell.prefab.gameObject,
                        platformSpawnPos + blockCell.prefab.spawnOffest).GetComponent<PlatformBase>();
                    spawnedBlockPlatform.Col = j;
                    spawnedBlockPlatform.RestictPlayerMove = blockCell.RestictPlayerMove;
                    // Records whether coins may go on the plain platform under a block.
                    requirePlatformGeneration = spawnedBlockPlatform.CanCoinBeSpawnedOn;

                    // Find pair
                    for (int k = 0; k < this.alonePairedPlatforms.Count; k++)
                    {
                        if (this.alonePairedPlatforms[k].pairPosInBlock == blockCell.posInBlock)
                        {
                            this.alonePairedPlatforms[k].pair = spawnedBlockPlatform;
                            this.alonePairedPlatforms.RemoveAt(k);
                            break;
                        }
                    }

                    spawnedBlockPlatform.transform.SetParent(this.lastSpawnedRow.transform);

                    // A pair position with x below 0 means this platform has no partner to wait
                    // for.
                    if (spawnedBlockPlatform.IsPaired && blockCell.pairPos.x >= 0)
                    {
                        spawnedBlockPlatform.pairPosInBlock = blockCell.pairPos;
                        this.alonePairedPlatforms.Add(spawnedBlockPlatform);
                    }

                    // When the block needs no plain platform under it, the block itself is added
                    // to the row as the platform.
                    spawnPlatform = spawnedBlockPlatform.NeedsSimplePlatform;
                    if (!spawnPlatform)
                    {
                        lastSpawnedRow.AddPlatform(spawnedBlockPlatform.gameObject);
                    }

                    // Can replace spawnedBlockPlatform, and can start a bonus level spawn.
                    SetCustomProperties(ref spawnedBlockPlatform, blockCell, platformSpawnPos, barrierHeight, j);

                    spawnedBlockPlatform.Init();

                    // A coin comes either from the block itself or from a crystal placed on it.
                    // Each gets the next power of two as levelPos; for example, the third coin in
                    // a level gets 4.
                    Coin maybeCoin = spawnedBlockPlatform.GetComponent<Coin>();
                    if (!maybeCoin && blockCell.SpawnCrystal)
                    {
                        maybeCoin = ObjectsPool.Spawn(
                            coinPrefab,
                            spawnedBlockPlatform.transform.position + coinPrefab.GetComponent<PlatformBase>().spawnOffest)
                            .GetComponent<Coin>();
                        maybeCoin.transform.SetParent(spawnedBlockPlatform.transform, true);
                    }

                    if (maybeCoin)
                    {
                        spawnedCoin = maybeCoin.gameObject;
                        maybeCoin.Init();
                        maybeCoin.levelPos = (uint)Mathf.Pow(2, coinsInLevelCounter++);
                    }
                }
                // The last row of a block can carry an inactive direction-change platform. The
                // change distance is set so the next SpawnRow call fires the change; for example,
                // a count of 12 sets the distance to 13, which the counter reaches at the end of
                // this row.
                if (generator.IsLastBlockRow)
                {
                    if (generator.CurrentBlockConfig.blockDirChange.prefab != null)
                    {
                        lastDirChangePlatform = ObjectsPool.Spawn(generator.CurrentBlockConfig.blockDirChange.prefab.gameObject, Vector3.zero).GetComponent<PlatformDirChange>();
                        lastDirChangePlatform.gameObject.SetActive(false);
                        lastDirChangePlatform.transform.SetParent(lastSpawnedRow.transform);
                        lastDirChangePlatform.NewColsCount = generator.CurrentBlockConfig.blockDirChange.DirChangeNewColsCount;
                        lastDirChangePlatform.NewDirection = generator.CurrentBlockConfig.blockDirChange.DirChangerNewDir;

                        dirChanger.directionChangeDistance = SpawnedRowsInADirection + 1;
                    } 
                }
           }

            Platform simplePlatform = null;
            if (spawnPlatform)
            {
                // Spawn simple platform
                simplePlatform = ObjectsPool.Spawn(platformPrefab.gameObject, platformSpawnPos).GetComponent<Platform>();
                lastSpawnedRow.AddPlatform(simplePlatform.gameObject);
                simplePlatform.Col = j;
                simplePlatform.colors = gameContoller.skinsController
                    .ColorSchemas[currentPlatformColorShemaIndex].colors;

                if (blockCell != null)
                {
                    simplePlatform.RestictPlayerMove = blockCell.RestictPlayerMove;
                }

                // setup visuals
                if (spawnedBlockPlatform != null && barrierHeight > 0 && !(spawnedBlockPlatform is PlatformBounce))
                {
                    spawnedBlockPlatform.transform.SetParent(simplePlatform.transform);
                    simplePlatform.DisableMusicVisualizer = true;
                }

                // Layout codes carry barrier heights. Codes 1 to 99 are the height itself, and
                // codes 510 to 599 are the height plus 510. For example, 3 and 512 give heights 3
                // and 2, and 510 gives 0.
                if (barrierHeight == 0 && !this.noBarriers && spawnIndex > 0)
                {
                    if (spawnIndex < 100 || (spawnIndex >= 510 && spawnIndex < 600))
                    {
                        barrierHeight = spawnIndex >= 510 ? spawnIndex - 510 : spawnIndex;
                    }
                }

                // setup barier
                if (barrierHeight != 0)
                {
                    simplePlatform.TargetRiseHeightIndex = barrierHeight > 0 ? barrierHeight : 0;
                    // setup lowered
                    if (barrierHeight < 0)
                    {
                        simplePlatform.CurrentHeightIndex = barrierHeight * 10;
                        simplePlatform.IsBarrier = false;

                        simplePlatform.transform.position += new Vector3(0, simplePlatform.RiseHeightStep * simplePlatform.CurrentHeightIndex, 0);
                    }
                    else
                    {
                        simplePlatform.IsBarrier = true;
                    }
                    simplePlatform.RiseOnStart = riseOnStart;
                    simplePlatform.CanCoinBeSpawnedOn = false;
                }
                else
                {
                    simplePlatform.CanCoinBeSpawnedOn = requirePlatformGeneration;
                }

                // spawn platform part
                GameObject platformPart = SpawnBlockPart(spawnIndex, spawnPos, simplePlatform);
                if (platformPart != null)
                {
                    // parenting
                    platformPart.transform.SetParent(this.lastSpawnedRow.transform);

                    PlatformBase platformPartBase = platformPart.GetComponent<PlatformBase>();
                    if (platformPartBase)
                    {
                        platformPartBase.Init();
                    }
                }

                // set properties
                if (spawnIndex != 0 && spawnIndex != 510)
                {
                    simplePlatform.CanCoinBeSpawnedOn = false;
                    requirePlatformGeneration = false;
                }
            }

            // add platforms for multi platform
            if (blockCell != null)
            {
                for (int i = 0; i < this.alonePairedPlatformsMulti.Count; i++)
                {
                    for (int k = 0; k < this.alonePairedPlatformsMulti[i].ActionPlatformsPos.Count; k++)
                    {
                        if (this.alonePairedPlatformsMulti[i].ActionPlatformsPos[k] == blockCell.posInBlock)
                        {
                            this.alonePairedPlatformsMulti[i].ActionPlatforms.Add(spawnedBlockPlatform ? spawnedBlockPlatform : simplePlatform);
                            this.alonePairedPlatformsMulti[i].ActionPlatformsPos.RemoveAt(k);
                            break;
                        }
                        if (this.alonePairedPlatformsMulti[i].ActionPlatformsPos.Count == 0)
                        {
                            this.alonePairedPlatformsMulti.RemoveAt(i);
                        }
                    }
                }
            }

            // end platform custom properties
            if (j == ColsInARow - 1)
            {
                // Each row lowers its last platform by one step less than the row before, chained
                // so they rise in order. For example, a start of 9 gives 9, 8, … 1 steps down.
                if (loweredLastCols > 0)
                {
                    bool anyBlocks = generator.lastRows[0][genJ] > 99 || generator.lastRows[0][genJ] == Generator.PLATFORM_BLOCK_INDEX;
                    if (anyBlocks)
                    {
                        loweredLastCols = 0;
                    }
                    else if (simplePlatform != null)
                    {
                        simplePlatform.CurrentHeightIndex = -loweredLastCols;
                        if (lastLoweredPlatform)
                        {
                            lastLoweredPlatform.platformToStartRising = simplePlatform;
                        }                        
                        simplePlatform.CanCoinBeSpawnedOn = false;
                        lastLoweredPlatform = simplePlatform;
                        simplePlatform.transform.position += new Vector3(0, -simplePlatform.RiseHeightStep * loweredLastCols, 0);
                        loweredLastCols--;
                    }
                }
                else if (loweredLastCols < 0)
                {
                    Vector3 pos = platformSpawnPos + Vector3.forward * (platformWidth + platformsGap);
                    Platform newPlatform = ObjectsPool.Spawn(platformPrefab.gameObject, pos).GetComponent<Platform>();
                    newPlatform.TargetRiseHeightIndex = loweredLastCols;
                    newPlatform.CurrentHeightIndex = 0;
                    newPlatform.transform.SetParent(this.lastSpawnedRow.transform);
                    newPlatform.colors = gameContoller.skinsController.ColorSchemas[currentPlatformColorShemaIndex].colors;
                    loweredLastCols++;

                    if (lastLoweredPlatform)
                    {
                        lastLoweredPlatform.platformToStartRising = newPlatform;
                    }                    
                    lastLoweredPlatform = newPlatform;
                    newPlatform.Init();
                }
            }

            // Init runs only after every property on the platform is set.
            if (simplePlatform)
            {
                simplePlatform.Init();
            }
            spawnPos += Vector3.forward * this.platformsDistance;
        }

        // control coins distance
        if (spawnedCoin == null)
        {
            this.NoCoinsDistance++;
        }
        else
        {
            spawnedCoin.GetComponent<Coin>().Init();
        }

        // append death trigger to the row if popoer
        if (deathTriggerSpawnPending)
        {
            Vector3 pos = rowPos + lastSpawnedRow.transform.rotation * new Vector3(0f, 0f, platformWidth * (ColsInARow + 1) / 2f);
            PlatformEmpty deathTrigger = SpawnDeathTrigger(pos);
            deathTriggerSpawnPending = false;

            // NOTE controls platform triggers
            bool dontCheckDir = dirChanger.Direction == Vector3.up && CurrentLevel != null && CurrentLevel.ColsCountChangeOffset == 0;
            deathTrigger.DontCheckDirection = dontCheckDir;
            if (dirChanger.LastSpawnedPlayerTrigger)
            {
                dirChanger.LastSpawnedPlayerTrigger.DontChangeDirInLastCol = dontCheckDir;
            }
        }

        // Rotating the row last also turns the children it already holds.
        lastSpawnedRow.transform.rotation = IsSecondSide ? dirChanger.SecondSideRotation : dirChanger.DirRotation;

        SpawnedRowsInADirection++;

        if (this.dirChanger.lastSpawnedLamp != null)
        {
            this.dirChanger.lastSpawnedLamp.transform.SetParent(this.lastSpawnedRow.transform);
            this.dirChanger.lastSpawnedLamp = null;
        }

        // Background props are only considered on barrier rows.
        if (!noBarriers)
        {
            SpawnBackgroundObject();
        }

        noBarriers = false;

        // Snapping to the row's actual position makes it the base for the next step.
        rowPos =lastSpawnedRow.transform.position;
    }
        /// <summary>
        /// Applies a block cell's per-type settings to the spawned block platform. A zero or unset
        /// value keeps the prefab's default. Because the platform is passed by ref, a bridge is
        /// replaced by an empty platform in the row's slot j, while the bridge itself stays in the
        /// row. Level and cross-direction teleports also update the shared teleport state here.
        /// </summary>
        private void SetCustomProperties(ref PlatformBase spawnedBlockPlatform, BlockPlatformDescriptor blockCell, Vector3 spawnPos, int blockBarrierHeight, int j)
    {
        if (spawnedBlockPlatform.AllowTurningUp)
        {
            spawnedBlockPlatform.TurnUp = blockCell.TurnUp;
            if (blockCell.TurnUpSpeed != 0)
            {
                spawnedBlockPlatform.TurnUpSpeed = blockCell.TurnUpSpeed;
            }
            if (blockCell.TurnUpVector != Vector3.zero)
            {
                spawnedBlockPlatform.TurnUpVector = blockCell.TurnUpVector;
            }
        }

        // replace bridge with empty, as it is only graphic
        PlatformBridge bridge = spawnedBlockPlatform as PlatformBridge;
        if (bridge)
        {
            spawnedBlockPlatform.transform.SetParent(lastSpawnedRow.transform);
            bridge.Init();
            spawnedBlockPlatform = ObjectsPool.Spawn(EmptyPlatformPrefab.gameObject, spawnPos + blockCell.prefab.spawnOffest).GetComponent<PlatformBase>();
            spawnedBlockPlatform.transform.SetParent(lastSpawnedRow.transform);
            lastSpawnedRow.Platforms[j] = spawnedBlockPlatform;
            spawnedBlockPlatform.Col = j;
            ((spawnedBlockPlatform as PlatformEmpty)).AutoSetupLights = blockCell.EmptyPlatformAutoLight;
        }

        PlatformBridgeDiscrete bridgeDiscrete = spawnedBlockPlatform as PlatformBridgeDiscrete;
        if (bridgeDiscrete)
        {
            spawnedBlockPlatform.transform.SetParent(lastSpawnedRow.transform);
            bridgeDiscrete.Init();
            spawnedBlockPlatform = ObjectsPool.Spawn(EmptyPlatformPrefab.gameObject, spawnPos + blockCell.prefab.spawnOffest).GetComponent<PlatformBase>();
            spawnedBlockPlatform.transform.SetParent(lastSpawnedRow.transform);
            lastSpawnedRow.Platforms[j] = spawnedBlockPlatform;
            spawnedBlockPlatform.Col = j;
            ((spawnedBlockPlatform as PlatformEmpty)).AutoSetupLights = blockCell.EmptyPlatformAutoLight;
        }

        PlatformDirChange dc = spawnedBlockPlatform as PlatformDirChange;
        if (dc)
        {
            lastDirChangePlatform = dc;
            lastDirChangePlatform.NewColsCount = blockCell.DirChangeNewColsCount;
            lastDirChangePlatform.NewDirection = blockCell.DirChangerNewDir;
            // The same trick as for block-end direction changes: the next row triggers the change.
            dirChanger.directionChangeDistance = SpawnedRowsInADirection + 1;
        }

        PlatformMoving platMoving = spawnedBlockPlatform as PlatformMoving;
        if (platMoving && blockCell.MovingPlatformSpeed != 0)
        {
            platMoving.Speed = blockCell.MovingPlatformSpeed;
        }

        PlatformAccelerator platAccelerator = spawnedBlockPlatform as PlatformAccelerator;
        if (platAccelerator && blockCell.Acceleration != 0)
        {
            platAccelerator.Acceleration = blockCell.Acceleration;
        }

        PlatformEraser platEraser = spawnedBlockPlatform as PlatformEraser;
        if (platEraser && blockCell.MovingPlatformSpeed != 0)
        {
            platEraser.EraseingSpeed = blockCell.MovingPlatformSpeed;
        }

        PlatformSlowmo platSlowmo = spawnedBlockPlatform as PlatformSlowmo;
        if (platSlowmo && blockCell.SlowmoDuration != 0)
        {
            platSlowmo.Duration = blockCell.SlowmoDuration;
        }

        PlatformSpike platSpike = spawnedBlockPlatform as PlatformSpike;
        if (platSpike && blockCell.MovingPlatformSpeed != 0)
        {
            platSpike.Speed = blockCell.MovingPlatformSpeed;
        }

        PlatformFinish platFinish = spawnedBlockPlatform as PlatformFinish;
        // Only the first finish platform starts the 20-row countdown, since later ones find the
        // counter already set.
        if (platFinish && spawnAfterFinishRowsCounter == -1)
        {
            spawnAfterFinishRowsCounter = 20;
        }

        PlatformWave platWave = spawnedBlockPlatform as PlatformWave;
        if (platWave)
        {
            platWave.TargetRiseHeightIndex = blockBarrierHeight;
            platWave.colors = gameContoller.skinsController.ColorSchemas[currentPlatformColorShemaIndex].colors;
            if (blockCell.WaveBaseSpeed != 0)
            {
                platWave.BaseSpeed = blockCell.WaveBaseSpeed;
            }
            if (blockCell.WaveUpPosDuration > 0)
            {
                platWave.UpPosDuration = blockCell.WaveUpPosDuration;
            }
            if (blockCell.WaveDownPosDuration > 0)
            {
                platWave.DownPosDuration = blockCell.WaveDownPosDuration;
            }
            if (blockCell.WaveDownPosFirstTimeDuration > 0)
            {
                platWave.DownPosDurationFirstTime = blockCell.WaveDownPosFirstTimeDuration;
            }
            if (blockCell.WaveDelay > 0)
            {
                platWave.WaveDelay = blockCell.WaveDelay;
            }
        }

        PlatformHummer platHummer = spawnedBlockPlatform as PlatformHummer;
        if (platHummer)
        {
            if (blockCell.WaveUpPosDuration > 0)
            {
                platHummer.UpDelay = blockCell.WaveUpPosDuration;
            }
            if (blockCell.WaveDownPosDuration > 0)
            {
                platHummer.DownDelay = blockCell.WaveDownPosDuration;
            }
        }

        PlatformButton platButton = spawnedBlockPlatform as PlatformButton;
        if (platButton && blockCell.pairPos.x >= 0)
        {
            platButton.ActionPlatformsPos.Add(blockCell.pairPos);
            alonePairedPlatformsMulti.Add(platButton);
        }

        PlatformTeleportLevel tpLevel = spawnedBlockPlatform as PlatformTeleportLevel;
        // An entry level teleport spawns the whole bonus section immediately, nested inside this
        // row's spawn.
        if (tpLevel && !tpLevel.IsExit)
        {
            // metadata to control spawning after tp
            this.lastBonusTpIn = tpLevel;
            SpawnBonusLevel();
        }

        PlatformTeleport tpCrossDir = spawnedBlockPlatform as PlatformTeleport;
        if (tpCrossDir && tpCrossDir.IsCrossDirection)
        {
            // A cross-direction entry stores itself and the exit column from the cell. A
            // cross-direction exit is linked to the pending entry.
            if (!tpCrossDir.IsExit)
            {
                lastCrossDirTp = tpCrossDir;
                this.bonusTpCol = blockCell.CrossDirTpExitCol;
            }
            else
            {
                lastCrossDirTp.pairedTp = tpCrossDir;
                lastCrossDirTp = null;
            }
        }

        PlatformEmpty platformEmpty = spawnedBlockPlatform as PlatformEmpty;
        if (platformEmpty)
        {
            // Empty platforms use colour 1 of the current schema for their lines.
            platformEmpty.LineColor = this.gameContoller.skinsController.ColorSchemas[currentPlatformColorShemaIndex].colors[1];
            platformEmpty.lightsEnabled = blockCell.LightEnabled;
            platformEmpty.AutoSetupLights = blockCell.EmptyPlatformAutoLight;

            if (blockCell.ActivationDelay != 0)
                platformEmpty.FallDelay = blockCell.ActivationDelay;
        }
    }
    
    /// <summary>
    /// Places at most one background prop per call. It is skipped for the first 15 rows of a
    /// direction and for the direction's last row, and before the next allowed row ID. A candidate
    /// is dropped if it intersects the track, the title, or any of the last five props. The next ID
    /// is set only when a prop is placed, so a rejected candidate is tried again on later rows.
    /// </summary>
    private void SpawnBackgroundObject()
    {
        if (DisableBackground ||
            SpawnedRowsInADirection <= 15 ||
            SpawnedRowsInADirection > dirChanger.directionChangeDistance - 1)
        {
            return;
        }

        if (!curTheme || 
            curTheme.backgroundObjects == null || 
            curTheme.backgroundObjects.Length == 0 || 
            lastSpawnedRow.ID < nextBgSpawnRowID)
        {
            return;
        }

        // The offset comes from the theme and is rotated into the row's frame.
        Vector3 bgOffset = this.lastSpawnedRow.transform.rotation * curTheme.GetBgObjectPosOffset(dirChanger.Direction, dirChanger.DirRotationEuler);
        Vector3 bgPos = this.lastSpawnedRow.transform.position + bgOffset;
        Bounds bgBound = new Bounds();
        {
            GameObject background = curTheme.GetBackground();
            BackgroundObject bgo = background.GetComponentsInChildren<BackgroundObject>(true)[0];
            if (bgo)
            {
                bgBound = bgo.totalBound;
                bgBound.center += bgPos;

                // Only the last five placed bounds are compared against the candidate.
                int startCheckIndex = lastBgBounds.Count - 5;
                if (startCheckIndex < 0)
                {
                    startCheckIndex = 0;
                }

                if (CheckLevelBoundsIntersect(bgBound))
                {
                    return;
                }

                if (Title.totalBound.Intersects(bgBound))
                {
                    return;
                }

                for (int i = lastBgBounds.Count - 1; i >= startCheckIndex; i--)
                {
                    if (lastBgBounds[i].Intersects(bgBound))
                    {
                        return;
                    }
                }

                lastBgBounds.Add(bgBound);
            }

            // The gap is drawn from the theme's range and doubled for a vertical direction. For
            // example, a range of 10 to 20 going up gives 20 to 38 rows.
            nextBgSpawnRowID = lastRowID + Randomizer.Range(curTheme.bgObjectDistanceMin, curTheme.bgObjectDistanceMax) * (dirChanger.Direction == Vector3.up ? 2 : 1);
            
            BackgroundObject bg = ObjectsPool.Spawn(background, bgPos, Quaternion.identity).GetComponentInChildren<BackgroundObject>();

            bg.transform.SetParent(BackgroundsContainer, true);
            bg.gameObject.SetActive(true);
            bg.spawnedInRow = lastSpawnedRow;

            bg.Direction = lastSpawnedRow.Direction;
            bg.Init();

            // Rotating the extents can give negative components. Taking the absolute values keeps
            // the stored bound a valid box.
            bgBound.extents = bg.visualTransform.rotation * bg.totalBound.extents;
            bgBound.extents = new Vector3(Mathf.Abs(bgBound.extents.x), Mathf.Abs(bgBound.extents.y), Mathf.Abs(bgBound.extents.z));
            bg.totalBound = bgBound;

            lastSpawnedBackgrounds.Add(bg);

            checkLastBackgrounds();

            // Beyond the theme's maximum, the oldest prop goes back to the pool. The cap is not
            // applied when the whole level is spawned.
            if (!SpawnWholeLevel && lastSpawnedBackgrounds.Count > curTheme.bgObjectsMaxCount)
            {
                ObjectsPool.Remove(lastSpawnedBackgrounds[0].gameObject);
                lastSpawnedBackgrounds.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Checks the five newest props from the end. Entries already destroyed are dropped, and props
    /// that intersect the track are returned to the pool. Iterating backwards keeps removals from
    /// skipping entries.
    /// </summary>
    void checkLastBackgrounds(bool lastDirBound = false)
    {
        int startCheckIndex = lastSpawnedBackgrounds.Count - 5;
        if (startCheckIndex < 0)
        {
            startCheckIndex = 0;
        }
        for (int i = lastSpawnedBackgrounds.Count - 1; i >= startCheckIndex; i--)
        {
            if (!lastSpawnedBackgrounds[i])
            {
                lastSpawnedBackgrounds.RemoveAt(i);
                continue;
            }
            if (CheckLevelBoundsIntersect(lastSpawnedBackgrounds[i].totalBound, lastDirBound))
            {
                ObjectsPool.Remove(lastSpawnedBackgrounds[i].gameObject);
                lastSpawnedBackgrounds.Remove(lastSpawnedBackgrounds[i]);
            }
        }
    }

    /// <summary>
    /// Maps codes of 100 and above to extra objects: 201 and 301 moving platforms, 101 a coin, 401
    /// and 402 teleport entry and exit, 501 a bounce platform, 502 a bounce visual and 503 a bounce
    /// landing. Codes 501 and 502 hide the plain platform. Codes 510 to 599 also put a coin 1.51
    /// units above the platform. Codes with no case return null.
    /// </summary>
    GameObject SpawnBlockPart(int blockIndex, Vector3 pos, Platform spawned)
    {
        if (blockIndex < 100)
        {
            return null;
        }
        GameObject blockObject = null;
        switch (blockIndex)
        {
            case 201:
                pos += new Vector3(0, 0.6f, 0);
                blockObject = ObjectsPool.Spawn(this.MovingPlatformPrefab, pos);
                break;
            case 301:
                pos += new Vector3(0, 0.6f, 0);
                blockObject = ObjectsPool.Spawn(this.MovingForwardPlatformPrefab, pos);
                break;
            case 101:
                pos += new Vector3(0, 0.21f, 0);
                blockObject = ObjectsPool.Spawn(coinPrefab, pos);
                blockObject.GetComponent<Coin>().Init();
                break;
            case 401:
            case 402:
                pos += new Vector3(0, 0.21f, 0);
                GameObject tpPrefab = blockIndex == 402 ? TeleportPlatformPrefabOUT : TeleportPlatformPrefabIN;
                blockObject = ObjectsPool.Spawn(tpPrefab, pos);
                PlatformTeleport tp = blockObject.GetComponent<PlatformTeleport>();
                tp.IsExit = blockIndex == 402 ? true : false;
                tp.Col = spawned.Col;
                break;
            case 501:
                pos += new Vector3(0, -0.2f, 0);
                blockObject = ObjectsPool.Spawn(BouncePlatformPrefab, pos);
                PlatformBounce platformBounce = blockObject.GetComponent<PlatformBounce>();
                platformBounce.IsLanding = blockIndex == 503;
                platformBounce.Col = spawned.Col;
                (spawned).gameObject.SetActive(false);
                break;
            case 502:
                blockObject = ObjectsPool.Spawn(BounceVisualPlatformPrefab, pos);
                (spawned).gameObject.SetActive(false);
                break;
            case 503:
                pos += new Vector3(0, 0.21f, 0);
                blockObject = ObjectsPool.Spawn(BounceLandingPlatformPrefab, pos);
                PlatformBounce platformBounce2 = blockObject.GetComponent<PlatformBounce>();
                platformBounce2.IsLanding = blockIndex == 503;
                platformBounce2.Col = spawned.Col;
                break;
        }

        if (blockIndex >= 510 && blockIndex < 600)
        {
            GameObject coin = ObjectsPool.Spawn(this.coinPrefab, spawned.transform.position);
            coin.transform.SetParent(spawned.transform);
            coin.transform.localPosition += new Vector3(0, 1.51f, 0);
            coin.GetComponent<Coin>().Init();
        }

        return blockObject;
    }

    /// <summary>
    /// Resets all spawn state for a new run, picks the level and colour schema, and prespawns rows.
    /// Barriers, column changes and blocks are enabled only after the opening rows.
    /// </summary>
    public void Prespawn(bool InitialSpawn = false)
    {
        DestroyQueue.Clear();
        dirBounds = new Bounds();
        prevDirBounds.Clear();

        // NOTE level setup
        if (InitialSpawn)
        {
            // The first screen uses its own level and colour schema, and a larger title.
            CurrentLevel = FirstScreenLevel;
            CurrentLevel.LoadAssets();
            gameContoller.Title.transform.localScale = 1.3f * Vector3.one;
            // Tall screens shrink the title further; for example, 1920 by 1080 gives 1.78, which
            // passes the test.
            if ((float)Screen.height / Screen.width >= 1.7f)
            {
                gameContoller.Title.transform.localScale *= 0.82f;
            }

            // adjust colorshemad                        
            currentPlatformColorShemaIndex = FistScreenColorSchema;            
        }
        else
        {
            if (CurrentLevel == FirstScreenLevel)
            {
                CurrentLevel.UnloadAssets();
            }
            CurrentLevel = gameContoller.player.level;
            gameContoller.Title.transform.localScale = Vector3.one;

            if (gameContoller.player.AllowedColorIndices != null && gameContoller.player.AllowedColorIndices.Length > 0)
            {
                AllowedColorSchemas = gameContoller.player.AllowedColorIndices;
            }
            else
            {
                int schemasCount = gameContoller.skinsController.ColorSchemas.Length;
                AllowedColorSchemas = new int[schemasCount];
                for (int i = 0; i < schemasCount; i++)
                {
                    AllowedColorSchemas[i] = i;
                }
            }
            
            currentPlatformColorShemaIndex = AllowedColorSchemas[Randomizer.Range(0, AllowedColorSchemas.Length)];
        }

        // Setup spawn
        alonePairedPlatforms.Clear();
        alonePairedPlatformsMulti.Clear();
        lastSpawnedBackgrounds.Clear();
        NoColorSchemaChangesInARow = 0;
        lastSpawnedRow = null;
        SpawnedRowsInADirection = 0;
        loweredLastCols = 0;
        lastBgBounds.Clear();
        dirChanger.Init();
        deathTriggerSpawnPending = false;
        spawnAfterFinishRowsCounter = -1;

        // NOTE setup columns count
        ColsInARow = InitialColsInARow;

        NoCoinsDistance = 0;
        rowToDestroyCounter = 0;
        rowToDestroy = null;

        firstPlatformOffset = -platformsDistance * (ColsInARow - 1) / 2f;
        noColsCountChange = true;

        riseOnStart = true;

        container = Container.transform;

        //Generator
        generator = CurrentLevel ? LevelsGenerator : Generator;
        generator.ColsInARow = ColsInARow;
        generator.directionChangeDistance = this.dirChanger.directionChangeDistance;
        generator.Init();
        BonusGenerator.Init();

        curTheme = gameContoller.envController.theme;

        lastRowID = 0;

        if (curTheme)
        {
            nextBgSpawnRowID = Randomizer.Range(curTheme.bgObjectDistanceMin, curTheme.bgObjectDistanceMax);
        }

        this.noBlocks = true;
        this.noBarriers = true;

        bonusTpCol = -1;
        lastCrossDirTp = lastBonusTpIn = null;

        // setup start position and firt row
        rowPos = Vector3.left * 4 * platformsDistance;

        IsNewColsAviable = false;
        this.GetNewColsCount();

        // The first direction and its second side are planned before any row is spawned.
        dirChanger.SetNewDirection(ColsInARow);
        this.dirChanger.GenereteSecondSide(this.newColsCount);
        FirstSecondSideRow = null;
        SecondSideSpawnded = false;
        lastDirChangePlatform = null;
        coinsInLevelCounter = 0;
        ColsCountChangeOffset = 4;
        if (CurrentLevel && CurrentLevel.ColsCountChangeOffset >= 0)
        {
            this.ColsCountChangeOffset = CurrentLevel.ColsCountChangeOffset;
        }

        int prespawnRowsCount = PrespawnRowsCount;
        if (this.SpawnWholeLevel)
        {
            prespawnRowsCount = CurrentLevel.Length + 15;
        }
        else if (curTheme && curTheme.OverrideSpawnRowsCount > 0)
        {
            prespawnRowsCount = curTheme.OverrideSpawnRowsCount;
        }

        bool tmpEn = this.generator.EnabledStandartGeneration;

        // Colours the prefab's base material, white or colour 0 of the chosen schema.
        if (!platformPrefab.startColorWhite)
            platformPrefab.baseMaterial.color = this.gameContoller.skinsController.ColorSchemas[this.currentPlatformColorShemaIndex].colors[0];
        else
            platformPrefab.baseMaterial.color = Color.white;

        // Barriers are held back for the first rows: columns + 6 in endless mode, or the column
        // count in a level. A value of -1 on the first screen allows them from the second row.
        // Because each flag is set after SpawnRow, it governs the next row; with 3 columns in
        // endless mode, row index 11 is the first that may get barriers.
        int disableGenerationLimit = ColsInARow + 6 - (CurrentLevel ? 6 : 0);

        if (InitialSpawn)
        {
            disableGenerationLimit = -1;
            this.DisableBackground = true;
        }

        for (int i = 0; i < prespawnRowsCount; i++)
        {
            SpawnRow();
            if (i > disableGenerationLimit)
            {
                this.noBarriers = false;
                this.noColsCountChange = false;
                if (CurrentLevel)
                {
                    noBlocks = false;
                }
            }
            else
            {
                this.noBarriers = true;
            }

            // The first BarrierRiseDistance rows, or every row on the first screen, are raised at
            // once.
            if (i < this.BarrierRiseDistance || InitialSpawn)
            {
                lastSpawnedRow.RisePlatforms(0);
            }

            // From row 18 on, blocks are allowed and barriers stop rising on start.
            if (i > 17)
            {
                this.noBlocks = false;
                this.riseOnStart = false;
            }
        }
        // Restores the generator's standard-generation flag saved before the loop.
        this.generator.EnabledStandartGeneration = tmpEn;
        if (InitialSpawn)
        {
            this.DisableBackground = false;
        }
    }

    bool savedGeneratorStandartGenValue;

    /// <summary>
    /// Level used for the first-screen prespawn. Prespawn unloads its assets when the next run
    /// starts.
    /// </summary>
    public Level FirstScreenLevel;
    public Vector3 FistScreenTitlePos;
    /// <summary>
    /// Colour schema index forced for the first-screen prespawn.
    /// </summary>
    public int FistScreenColorSchema;
    Vector3 TitleDefaultPos;
}
