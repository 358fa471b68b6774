/*
 * Plans and applies changes of travel direction for the platform rows a Spawner builds.
 * SetNewDirection reads the committed direction and rotation and picks the next turn, either at
 * random or forced. It stores that turn, with its position, trigger and camera offsets, in
 * underscore-prefixed pending fields. GenereteSecondSide may then add a parallel second side to
 * the same pending plan. GetNewDirection advances the caller's position, spawns the player
 * trigger, the camera trigger and a lamp, and copies the pending values into their public
 * counterparts. IsNewDirAviable marks a plan that is still waiting to be applied, and Init resets
 * all of this state.
 */
using System;
using UnityEngine;

public class DirectionChanger : MonoBehaviour
{
    /// <summary>
    /// Sentinel distance that Init writes into directionChangeDistance while a level is loaded.
    /// Init also compares against it, so the stashed normal distance is never overwritten by the
    /// sentinel itself.
    /// </summary>
    public const int MaxDirCangeDist = 1000000;
    /// <summary>
    /// Supplies the platform width, height and gap used for every offset, and the column count used
    /// to size the triggers.
    /// </summary>
    public Spawner spawner;
    public int directionChangeDistance;
    /// <summary>
    /// Shift added into the dangerous-turn offsets posOffset3 and posOffset4 in SetNewDirection.
    /// Each unit moves them by one platform width plus gap.
    /// </summary>
    public int DangerOffset;
    [NonSerialized]
    public Vector3 Direction;
    [NonSerialized]
    public Vector3 DirRotationEuler;
    [NonSerialized]
    public Quaternion DirRotation;

    /// <summary>
    /// Rotation passed from SpawnPlayerChangeDirectionTrigger to SpawnCameraTrigger, so the
    /// player-trigger step has to run first.
    /// </summary>
    Vector3 triggerRotation;
    bool enableLamps;

    public GameObject lampPrefab;
    public GameObject triggerPrefab, cameraTriggerPrefab;

    /// <summary>
    /// Set by SetNewDirection and cleared by GetNewDirection. While it is set, unforced
    /// SetNewDirection calls return without rolling a new turn.
    /// </summary>
    [NonSerialized]
    public bool IsNewDirAviable;
    [NonSerialized]
    public GameObject lastSpawnedLamp;
    [NonSerialized]
    public AssignSideRowsType SideRowsAssignType;
    [NonSerialized]
    public int SideRowsAssignCount;
    [NonSerialized]
    public int SideRowsAssignLeft;
    [NonSerialized]
    public bool SideRowsAssignSideLeft;

    [NonSerialized]
    public Vector3 CameraOffset;
    [NonSerialized]
    public bool IsLeft;

    /// <summary>
    /// The underscore fields are the pending plan. SetNewDirection and GenereteSecondSide write
    /// them, and GetNewDirection copies each one into the public field of the same name. Readers of
    /// the public fields therefore see a turn only after it has been applied.
    /// </summary>
    private Vector3 _CameraOffset;

    private bool _SideRowsAssignSideLeft;
    private int _SideRowsAssignCount;
    private int _SideRowsAssignLeft;
    private AssignSideRowsType _SideRowsAssignType;

    private Quaternion _DirRotation;
    private Vector3 _DirRotationEuler;
    private Vector3 _Direction;
    /// <summary>
    /// posOffset and triggerOffset are stored already rotated into the pending direction's frame,
    /// while cameraTriggerOffset is stored unrotated.
    /// </summary>
    private Vector3 posOffset, triggerOffset, cameraTriggerOffset;
    /// <summary>
    /// These flags are set for each pending plan. noTriggers suppresses both triggers.
    /// inclineTrigger makes the player-trigger step spawn nothing and only blend the rotation.
    /// diableCameraFollow is handed to the camera trigger.
    /// </summary>
    private bool noTriggers, inclineTrigger, diableCameraFollow;

    private bool _IsLeft;

    private bool _HasSecondSide;
    [NonSerialized]
    public bool HasSecondSide;
    private Quaternion _SecondSideRotation;
    [NonSerialized]
    public Quaternion SecondSideRotation;
    [NonSerialized]
    public Vector3 SecondSideOffset;
    private Vector3 _SecondSideOffset;
    [NonSerialized]
    public bool SecondSideLeft;
    private bool _SecondSideLeft;

    /// <summary>
    /// Range for the random length of the camera offset; GetCameraOffset supplies only its
    /// direction.
    /// </summary>
    public float MinCamDist = 35;
    public float MaxCamDist = 40;
    /// <summary>
    /// Chance that SetNewDirection may pick a dangerous turn. It only applies when both the
    /// spawner's column count and the requested one are below 4.
    /// </summary>
    public float DangerChangeChance = 1;

    /// <summary>
    /// Reads the pending plan, so it describes the turn between SetNewDirection and
    /// GetNewDirection. Dangerous turns are the ones that assign side rows and spawn no triggers.
    /// </summary>
    public bool IsNextDirDangerous
    {
        get
        {
            return _SideRowsAssignType != AssignSideRowsType.None;
        }
    }

    public bool IsNextDirIncline
    {
        get
        {
            return inclineTrigger;
        }
    }

    /// <summary>
    /// Previous plan's inclineTrigger, copied at the start of SetNewDirection before that flag is
    /// cleared.
    /// </summary>
    bool isCurDirIncline;

    public bool IsCurDirIncline
    {
        get
        {
            return isCurDirIncline;
        }
    }

    /// <summary>
    /// Last pick for each orientation branch of SetNewDirection, indexed by the slot each branch
    /// passes to getRandomIndex. A value of -1 means nothing has been picked yet.
    /// </summary>
    int[] lastRandomed;

    GameObject curLampPrefab;

    /// <summary>
    /// Resets the committed and pending direction to travel along +X with no rotation. It also
    /// clears the repeat history and the side-row and second-side state, and picks the lamp
    /// settings again from night mode and the current theme.
    /// </summary>
    public void Init()
    {
        IsNewDirAviable = false;
        SideRowsAssignType = _SideRowsAssignType = AssignSideRowsType.None;
        SideRowsAssignCount = _SideRowsAssignCount = 0;
        Direction = _Direction = Vector3.right;
        DirRotationEuler = _DirRotationEuler = Vector3.zero;
        DirRotation = _DirRotation = Quaternion.identity;
        HasSecondSide = _HasSecondSide = false;
        SecondSideRotation = _SecondSideRotation = Quaternion.identity;

        if (lastRandomed == null)
        {
            lastRandomed = new int[10];
        }

        for (int a = 0; a < lastRandomed.Length; a++)
        {
            lastRandomed[a] = -1;
        }

        // Lamps follow night mode unless the theme disables them. A theme lamp prefab takes the
        // place of lampPrefab.
        enableLamps = EnvironmentController.NightMode;

        Theme t = GameController.Instance.envController.theme;

        if (t)
        {
            if (t.Lamp)
            {
                curLampPrefab = t.Lamp;
            }
            else
            {
                curLampPrefab = lampPrefab;
            }
            if (t.DisableLamp)
            {
                enableLamps = false;
            }
        }
        else
        {
            curLampPrefab = lampPrefab;
        }

        isCurDirIncline = false;

        // While a level is loaded, the direction-change distance is pushed to the sentinel and
        // second sides are turned off. Example: a distance of 60 is stashed as 60 and replaced by
        // 1000000, and a later Init with no level loaded restores 60. A stash of 0, meaning
        // nothing was ever stashed, leaves the distance as it is.
        if (GameController.Instance.Spawn.CurrentLevel)
        {
            if (directionChangeDistance != MaxDirCangeDist)
                _tmpDirChangeDistance = directionChangeDistance;

            directionChangeDistance = MaxDirCangeDist;
            CanSpawnSecondSide = false;
        }
        else
        {
            if (_tmpDirChangeDistance > 0)
                directionChangeDistance = _tmpDirChangeDistance;

            CanSpawnSecondSide = true;
        }

    }

    int _tmpDirChangeDistance;
    /// <summary>
    /// Written only by Init, and checked by GenereteSecondSide.
    /// </summary>
    bool CanSpawnSecondSide;

    /// <summary>
    /// Rolls an index below max. If the roll equals the last one stored in the given slot, it steps
    /// to the next index and wraps to 0. Example: with max 3, a last value of 2 and a roll of 2,
    /// the step gives 3, which wraps to 0. With max 1 the step wraps straight back to 0, so the
    /// same value repeats.
    /// </summary>
    int getRandomIndex(int max, int prevValueIndex)
    {
        int res = Randomizer.Range(0, max);

        if (res == lastRandomed[prevValueIndex])
        {
            res += 1;
            if (res >= max)
                res = 0;
        }

        lastRandomed[prevValueIndex] = res;

        return res;
    }

    /// <summary>
    /// Chance, per GenereteSecondSide call, that a second side is added; it is compared against
    /// Randomizer.value.
    /// </summary>
    public float SecondSideProb;

    /// <summary>
    /// GetNewDirection calls this before it commits, so DirRotation and DirRotationEuler still hold
    /// the outgoing orientation while _DirRotation holds the incoming one.
    /// </summary>
    void SpawnPlayerChangeDirectionTrigger(Vector3 pos, Vector3 rot, bool noIncline)
    {
        triggerRotation = DirRotationEuler;

        // With the incline flag set, no player trigger is spawned. The camera trigger gets the
        // rotation halfway between the outgoing and incoming orientations, and
        // LastSpawnedPlayerTrigger keeps its earlier value.
        if (noIncline)
        {
            Quaternion lerped = Quaternion.Lerp(DirRotation, _DirRotation, 0.5f);

            triggerRotation = lerped.eulerAngles;

            return;
        }

        // The trigger is laid along the outgoing rows but carries the incoming direction and
        // rotation for the player. Its Z scale grows with the column count so it spans the row;
        // for example, 3 columns give 5.1.
        PlayerTrigger playerTrigger = ObjectsPool.Spawn(triggerPrefab, pos, DirRotation).GetComponent<PlayerTrigger>();

        playerTrigger.transform.localScale = new Vector3(0.6f, 1f, spawner.ColsInARow * 1.7f);
        playerTrigger.Direction = _Direction;
        playerTrigger.Rotation = Quaternion.Euler(rot);
        playerTrigger.DontChangeDirInLastCol = false;

        LastSpawnedPlayerTrigger = playerTrigger;
    }

    /// <summary>
    /// GetNewDirection sets this to null when the applied plan has no triggers.
    /// </summary>
    public PlayerTrigger LastSpawnedPlayerTrigger;

    public bool DisableBackDirections;

    void SpawnCameraTrigger(Vector3 pos, Vector3 offset, bool diableFollow = true)
    {
        // Uses the rotation left by the player-trigger step. The Z scale is 1.5 per column, so 3
        // columns give 4.5.
        CameraTrigger ct = ObjectsPool.Spawn(cameraTriggerPrefab, pos, Quaternion.Euler(triggerRotation)).GetComponent<CameraTrigger>();
        ct.transform.localScale = new Vector3(0.3f, 1.3f, spawner.ColsInARow * 1.5f);
        ct.offset = offset;
        ct.DisableFollow = diableFollow;
    }

    void SpawnLamp(Vector3 pos)
    {
        // When lamps are off or no prefab is available, nothing spawns and lastSpawnedLamp keeps
        // the previous lamp.
        if (!enableLamps || !curLampPrefab) { return; }

        lastSpawnedLamp = ObjectsPool.Spawn(curLampPrefab, pos);
    }

    /// <summary>
    /// Looks up a camera offset for the pending direction and rotation; the table holds the eight
    /// orientation pairs SetNewDirection assigns. Only the direction of the result matters, because
    /// the caller normalizes it. For example, (-16, 21, -20) has a length of about 33.1 and is
    /// rescaled.
    /// </summary>
    Vector3 GetCameraOffset()
    {
        if (_Direction == Vector3.right)
        {
            if (_DirRotationEuler == new Vector3(0, 0, 0))
            {                                                           
                return new Vector3(-16, 21, -20);
            }
            if (_DirRotationEuler == new Vector3(-90, 0, 0))
            {
                return new Vector3(-15f, 20, -20);
            }
        }
        if (_Direction == Vector3.back)
        {
            if (_DirRotationEuler == new Vector3(-90, 90, 0))
            {
                return new Vector3(-15f, 18, -20);
            }
            if (_DirRotationEuler == new Vector3(0, 90, 0))
            {
                return new Vector3(-15f, 17, -20);
            }
        }
        if (_Direction == Vector3.forward)
        {
            if (_DirRotationEuler == new Vector3(0, -90, 0))
            {
                return new Vector3(-25, 25, -20);
            }
            if (_DirRotationEuler == new Vector3(90, -90, 0))
            {
                return new Vector3(-25, 25, -20);
            }
        }
        if (_Direction == Vector3.up)
        {
            if (_DirRotationEuler == new Vector3(0, -90, 90))
            {
                return new Vector3(-20, 26, -20);
            }
            if (_DirRotationEuler == new Vector3(0, 0, 90))
            {
                return new Vector3(-19.5f, 26, -20);
            }
        }

        // Any other pair logs an error and returns Vector3.one, which normalizes to an equal-axis
        // diagonal.
        Debug.LogError("no camera offset found " + _Direction + " " + _DirRotationEuler);
        return Vector3.one;
    }

    /// <summary>
    /// Applies the pending plan at pos. It advances the caller's position by the pending offset,
    /// spawns the triggers and a lamp, and then commits the pending values. SetNewDirection, and
    /// optionally GenereteSecondSide, must run first. Calling it again without a new plan adds the
    /// same offset again.
    /// </summary>
    public void GetNewDirection(ref Vector3 pos)
    {
        pos += posOffset;

        // Both triggers are placed relative to tPos. The camera trigger also adds
        // cameraTriggerOffset, which is not rotated.
        Vector3 tPos = pos + triggerOffset;

        if (!noTriggers)
        {
            SpawnPlayerChangeDirectionTrigger(tPos, _DirRotationEuler, inclineTrigger);
        }
        else
        {
            LastSpawnedPlayerTrigger = null;
        }

        // The commit comes after the player trigger, so that step still sees the outgoing
        // rotation. It comes before the camera trigger, which receives the new CameraOffset.
        Direction = _Direction;
        DirRotation = _DirRotation;
        DirRotationEuler = _DirRotationEuler;
        SideRowsAssignCount = _SideRowsAssignCount;
        SideRowsAssignLeft = _SideRowsAssignLeft;
        SideRowsAssignSideLeft = _SideRowsAssignSideLeft;
        SideRowsAssignType = _SideRowsAssignType;
        CameraOffset = _CameraOffset;

        if (!noTriggers)
            SpawnCameraTrigger(tPos + cameraTriggerOffset, CameraOffset, diableCameraFollow);

        // The lamp offset is fixed in world axes and does not turn with the direction.
        SpawnLamp(pos + new Vector3(10, -11, 10));

        // Clearing the flag lets the next unforced SetNewDirection plan a new turn.
        IsNewDirAviable = false;

        HasSecondSide = _HasSecondSide;
        SecondSideRotation = _SecondSideRotation;
        SecondSideOffset = _SecondSideOffset;
        SecondSideLeft = _SecondSideLeft;

        IsLeft = _IsLeft;
    }

    /// <summary>
    /// Plans the next turn from the committed orientation. Each orientation branch rolls among its
    /// turns, and the highest indices are the dangerous ones that spawn no triggers and assign side
    /// rows. Without dangerChange those indices are cut from the roll range. A forceDir sets rndDir
    /// to -1, so only the forceDir tests can match and the first listed match wins. A forced turn
    /// ignores the danger limits and DisableBackDirections.
    /// </summary>
    public void SetNewDirection(int ColsInARow, Directions forceDir = Directions.None)
    {
        // A plan that has not been applied is kept unless a forced direction replaces it.
        if (IsNewDirAviable && forceDir == Directions.None)
            return;

        IsNewDirAviable = true;

        _SideRowsAssignType = AssignSideRowsType.None;
        _SideRowsAssignCount = _SideRowsAssignLeft = 0;
        _SideRowsAssignSideLeft = false;

        int rndDir;

        float platformWidth = spawner.platformWidth;
        float platformHeight = spawner.platformHeight;
        float platformsGap = spawner.platformsGap;
        float platFullWidth = platformWidth + platformsGap;
        // Example with 3 columns, platformWidth 2 and platformsGap 0.5: platFullWidth is 2.5 and
        // mid is 1. The default posOffset before rotation is then (5, 0, 2.5), and its mirror
        // posOffset1 is (5, 0, -2.5).
        float mid = (ColsInARow - 1) / 2f;
        float halfPlatformHeight = platformHeight / 2 + platformsGap;

        posOffset = new Vector3(platFullWidth * (mid + 1), 0, platFullWidth * (mid));
        Vector3 posOffset1 = posOffset;
        posOffset1.z = -posOffset1.z;
        // posOffset2 steps across an edge between faces: half of width plus height plus gap
        // forward, and the same amount down. _posOffset2 goes up by that amount instead.
        Vector3 posOffset2 = new Vector3((platformWidth + platformHeight + platformsGap) / 2, -((platformWidth + platformHeight + platformsGap) / 2), 0);
        Vector3 _posOffset2 = posOffset2;
        _posOffset2.y = -_posOffset2.y;

        // Continuing the example with DangerOffset 0, the X part is -(3 - 1) * 2.5 = -5, which
        // shifts back by two platform widths.
        Vector3 posOffset3 = new Vector3(-(ColsInARow - (1 - DangerOffset)) * platFullWidth, -platFullWidth * (mid + 1) + halfPlatformHeight, platFullWidth * (mid + 1) - halfPlatformHeight);
        Vector3 _posOffset3 = posOffset3;
        _posOffset3.z = -_posOffset3.z;

        Vector3 posOffset4 = new Vector3(platformHeight * 2, -platFullWidth * (mid + 1) + halfPlatformHeight, platFullWidth * (mid + DangerOffset));
        Vector3 _posOffset4 = posOffset4;
        _posOffset4.z = -_posOffset4.z;

        // triggerOffset pulls the trigger back toward the row centre and above the platform.
        // triggerOffset3 replaces it for the turns that use posOffset2, and triggerOffset4 for
        // those that use _posOffset2.
        triggerOffset = new Vector3(-platFullWidth * (mid + 0.35f) + 0.3f, platformHeight + 0.6f, 0);
        Vector3 triggerOffset3 = new Vector3(-platformHeight / 2 - 0.12f, platformHeight, 0);
        Vector3 triggerOffset4 = new Vector3(-platformWidth + 0.12f, platformHeight * 2 + 0.2f, 0);

        cameraTriggerOffset = Vector3.zero;
        Vector3 rrot = Vector3.zero;

        // Captured before the reset below, because the previous plan's incline flag describes the
        // direction now being travelled.
        isCurDirIncline = inclineTrigger;

        inclineTrigger = false;
        diableCameraFollow = false;
        noTriggers = false;
        _IsLeft = false;

        // A dangerous turn also requires both the spawner's column count and the requested one to
        // be below 4.
        bool dangerChange = Randomizer.value < DangerChangeChance && spawner.ColsInARow < 4 && ColsInARow < 4;

        // The branches test the committed Direction and DirRotationEuler, which this method never
        // writes, so the separate if statements below cannot cascade. An orientation with no
        // matching branch leaves the pending direction as it was.
        if (Direction == Vector3.right)
        {
            if (DirRotationEuler == new Vector3(-90, 0, 0))
            {
                // Uses slot 0. Without dangerChange only the two trigger turns, 0 and 1, can be
                // rolled, and DisableBackDirections always chooses the turn up.
                rndDir = getRandomIndex(4 - (dangerChange? 0 : 2), 0);

                if (DisableBackDirections)
                    rndDir = 0;

                if (forceDir != Directions.None)
                {
                    rndDir = -1;
                }

                if (rndDir == 0 || forceDir == Directions.UpLeft)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, -90, 90);
                    inclineTrigger = true;
                    diableCameraFollow = false;
                    _IsLeft = true;
                }
                else if (rndDir == 1 || forceDir == Directions.RightVertical)
                {
                    _Direction = Vector3.back;
                    rrot = new Vector3(-90, 90, 0);
                    posOffset = posOffset2;
                    triggerOffset = triggerOffset3;
                    diableCameraFollow = false;
                }
                else if (rndDir == 2 || forceDir == Directions.RightHorizontal)
                {
                    _Direction = Vector3.back;
                    rrot = new Vector3(0, 90, 0);
                    posOffset = _posOffset4;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.OnlyFirst;
                    _SideRowsAssignSideLeft = false;
                }
                else if (rndDir == 3 || forceDir == Directions.ForwardHorizontal)
                {
                    _Direction = Vector3.right;
                    rrot = new Vector3(0, 0, 0);
                    posOffset = _posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = false;
                }
            }
            else
            {
                // Covers every rotation of +X travel other than (-90, 0, 0). Without dangerChange
                // the roll is 0 to 2. With DisableBackDirections, a roll of 2 (the back turn) is
                // rerolled to 0 or 1 directly through Randomizer, so it is not recorded in the
                // repeat history.
                rndDir = getRandomIndex(5 - (dangerChange? 0 : 2), 1);

                if (DisableBackDirections && rndDir == 2)
                    rndDir = Randomizer.Range(0, 2);

                if (forceDir != Directions.None)
                {
                    rndDir = -1;
                }

                // Benchmark mode runs after the forced -1, so it picks turn 0 here even when
                // forceDir is given.
                if (spawner.Generator.BecnchmarkMode)
                    rndDir = 0;

                if (rndDir == 0 || forceDir == Directions.UpForward)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, 0, 90);
                    posOffset = posOffset2;
                    triggerOffset = triggerOffset3;
                    cameraTriggerOffset = new Vector3(-4.8f, 0, 0);
                    diableCameraFollow = false;
                }
                else if (rndDir == 1 || forceDir == Directions.LeftHorizontal)
                {
                    _Direction = Vector3.forward;
                    rrot = new Vector3(0, -90, 0);
                    cameraTriggerOffset = new Vector3(-4.8f, 0, 0);
                    inclineTrigger = true;
                    diableCameraFollow = true;
                    _IsLeft = true;
                }
                else if (rndDir == 2 || forceDir == Directions.RightHorizontal)
                {
                    _Direction = Vector3.back;
                    rrot = new Vector3(0, 90, 0);
                    posOffset = posOffset1;
                    inclineTrigger = true;
                    diableCameraFollow = false;
                }
                else if (rndDir == 3 || forceDir == Directions.ForwardVertical)
                {
                    _Direction = Vector3.right;
                    rrot = new Vector3(-90, 0, 0);
                    posOffset = posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = true;
                }
                else if (rndDir == 4 || forceDir == Directions.UpLeft)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, -90, 90);
                    posOffset = posOffset4;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.OnlyFirst;

                    _SideRowsAssignSideLeft = true;
                }
            }
        } else
            if (Direction == Vector3.back)
        {
            if (DirRotationEuler == new Vector3(0, 90, 0))
            {
                // Without dangerChange the range is 1 and getRandomIndex always yields 0, so this
                // orientation then always turns to +X.
                rndDir = getRandomIndex(3 - (dangerChange? 0 : 2), 6);

                if (forceDir != Directions.None)
                    rndDir = -1;

                if (rndDir == 0 || forceDir == Directions.ForwardHorizontal)
                {
                    _Direction = Vector3.right;
                    rrot = new Vector3(0, 0, 0);
                    inclineTrigger = true;
                    diableCameraFollow = false;
                    _IsLeft = true;
                }
                else if (rndDir == 1 || forceDir == Directions.RightVertical)
                {
                    _Direction = Vector3.back;
                    rrot = new Vector3(-90, 90, 0);
                    posOffset = posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = true;
                }
                else if (rndDir == 2 || forceDir == Directions.UpForward)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, 0, 90);
                    posOffset = posOffset4;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.OnlyFirst;
                    _SideRowsAssignSideLeft = true;
                }
            }
            if (DirRotationEuler == new Vector3(-90, 90, 0))
            {

                // Only the single dangerous turn, index 2, is dropped here, which leaves two
                // trigger turns.
                rndDir = getRandomIndex(3 - (dangerChange? 0 : 1), 2);

                if (forceDir != Directions.None)
                    rndDir = -1;

                if (rndDir == 0 || forceDir == Directions.UpForward)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, 0, 90);
                    cameraTriggerOffset = new Vector3(0, 0, 0.8f);
                    inclineTrigger = true;
                    diableCameraFollow = false;
                    _IsLeft = true;
                }
                else if (rndDir == 1 || forceDir == Directions.ForwardVertical)
                {
                    _Direction = Vector3.right;
                    rrot = new Vector3(-90, 0, 0);
                    posOffset = _posOffset2;
                    triggerOffset = triggerOffset4;
                    diableCameraFollow = false;
                }

                else if (rndDir == 2 || forceDir == Directions.RightHorizontal)
                {
                    _Direction = Vector3.back;
                    rrot = new Vector3(0, 90, 0);
                    posOffset = _posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = false;
                }
            }
        }
        if (Direction == Vector3.forward)
        {
            if (DirRotationEuler == new Vector3(0, -90, 0))
            {
                rndDir = getRandomIndex(4 - (dangerChange? 0 : 2), 3);

                if (forceDir != Directions.None)
                    rndDir = -1;

                if (rndDir == 0 || forceDir == Directions.UpLeft)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, -90, 90);
                    posOffset = posOffset2;
                    triggerOffset = triggerOffset3;
                    inclineTrigger = false;
                    diableCameraFollow = false;
                }
                else if (rndDir == 1 || forceDir == Directions.ForwardHorizontal)
                {
                    _Direction = Vector3.right;
                    rrot = new Vector3(0, 0, 0);
                    posOffset = posOffset1;
                    inclineTrigger = true;
                    diableCameraFollow = false;
                }
                else if (rndDir == 2 || forceDir == Directions.LeftVertical)
                {
                    _Direction = Vector3.forward;
                    rrot = new Vector3(90, -90, 0);
                    posOffset = _posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = false;
                }
                else if (rndDir == 3 || forceDir == Directions.UpForward)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, 0, 90);
                    posOffset = _posOffset4;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.OnlyFirst;
                    _SideRowsAssignSideLeft = false;
                }
            }
            if (DirRotationEuler == new Vector3(90, -90, 0))
            {
                // Without dangerChange only index 0 remains, the turn up.
                rndDir = getRandomIndex(2 - (dangerChange ? 0 : 1), 7);

                if (forceDir != Directions.None)
                    rndDir = -1;

                if (rndDir == 0 || forceDir == Directions.UpForward)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, 0, 90);
                    cameraTriggerOffset = new Vector3(0, 0, -0.8f);
                    posOffset = posOffset1;
                    inclineTrigger = true;
                    diableCameraFollow = false;
                }
                else if (rndDir == 1 || forceDir == Directions.LeftHorizontal)
                {
                    _Direction = Vector3.forward;
                    rrot = new Vector3(0, -90, 0);
                    posOffset = posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = true;
                }
            }
        }
        if (Direction == Vector3.up)
        {
            if (DirRotationEuler == new Vector3(0, 0, 90))
            {
                // Without dangerChange the roll is 0 or 1, so the back turn at index 2 can only be
                // rolled with dangerChange. Benchmark mode runs before the forced -1 here, so a
                // forceDir still wins.
                rndDir = getRandomIndex(4 - (dangerChange? 0 : 2), 4);

                if (spawner.Generator.BecnchmarkMode)
                    rndDir = 0;

                if (DisableBackDirections && rndDir == 2)
                    rndDir = Randomizer.Range(0, 2);

                if (forceDir != Directions.None)
                    rndDir = -1;

                if (rndDir == 0 || forceDir == Directions.ForwardHorizontal)
                {
                    _Direction = Vector3.right;
                    rrot = new Vector3(0, 0, 0);
                    posOffset = _posOffset2;
                    triggerOffset = triggerOffset4;
                    cameraTriggerOffset = new Vector3(0, -3, 0);
                    inclineTrigger = false;
                    diableCameraFollow = true;
                }
                else if (rndDir == 1 || forceDir == Directions.LeftVertical)
                {
                    _Direction = Vector3.forward;
                    rrot = new Vector3(90, -90, 0);
                    cameraTriggerOffset = new Vector3(0, -3, 0);
                    inclineTrigger = true;
                    diableCameraFollow = true;
                    _IsLeft = true;
                }
                else if (rndDir == 2 || forceDir == Directions.RightVertical)
                {
                    _Direction = Vector3.back;
                    rrot = new Vector3(-90, 90, 0);
                    posOffset = posOffset1;
                    cameraTriggerOffset = new Vector3(0, -3, 0);
                    inclineTrigger = true;
                    diableCameraFollow = true;
                }
                else if (rndDir == 3 || forceDir == Directions.UpLeft)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, -90, 90);
                    posOffset = posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = true;
                }
                else if (rndDir == 4 || forceDir == Directions.RightVertical)
                {
                    Debug.LogWarning("DISABLED");
                    _Direction = Vector3.right;
                    rrot = new Vector3(-90, 0, 0);
                    posOffset = _posOffset4;
                    posOffset.y = -posOffset.y;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.OnlyFirst;

                    _SideRowsAssignSideLeft = false;
                }
            }
            if (DirRotationEuler == new Vector3(0, -90, 90))
            {
                rndDir = getRandomIndex(4 - (dangerChange? 0 : 2), 5);

                if (forceDir != Directions.None)
                    rndDir = -1;

                if (rndDir == 0 || forceDir == Directions.LeftHorizontal)
                {
                    _Direction = Vector3.forward;
                    rrot = new Vector3(0, -90, 0);
                    posOffset = _posOffset2;
                    triggerOffset = triggerOffset4;
                    cameraTriggerOffset = new Vector3(0, -3, 0);
                    diableCameraFollow = true;
                }
                else if (rndDir == 1 || forceDir == Directions.ForwardVertical)
                {
                    _Direction = Vector3.right;
                    rrot = new Vector3(-90, 0, 0);
                    posOffset = posOffset1;
                    inclineTrigger = true;
                    diableCameraFollow = false;
                }
                else if (rndDir == 2 || forceDir == Directions.UpForward)
                {
                    _Direction = Vector3.up;
                    rrot = new Vector3(0, 0, 90);
                    posOffset = _posOffset3;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.N;
                    _SideRowsAssignSideLeft = false;
                }
                else if (rndDir == 3 || forceDir == Directions.RightVertical)
                {
                    _Direction = Vector3.back;
                    rrot = new Vector3(-90, 90, 0);
                    posOffset = _posOffset4;
                    noTriggers = true;
                    _SideRowsAssignType = AssignSideRowsType.OnlyFirst;
                    _SideRowsAssignSideLeft = false;
                }
            }
        }

        // A dangerous turn assigns side rows across the full column count, and SideRowsAssignLeft
        // starts at the same value.
        if (_SideRowsAssignType != AssignSideRowsType.None)
        {
            _SideRowsAssignCount = _SideRowsAssignLeft = ColsInARow;
        }

        // The offsets were built in the unrotated frame and are turned into the pending
        // direction's frame here. cameraTriggerOffset is left as it is.
        Quaternion rot = Quaternion.Euler(rrot);
        posOffset = rot * posOffset;
        triggerOffset = rot * triggerOffset;
        _DirRotationEuler = rrot;

        _DirRotation = Quaternion.Euler(rrot);

        Vector3 camOffset = GetCameraOffset();

        // For example, a table entry of length 33.1 becomes a vector in the same direction with a
        // random length between MinCamDist and MaxCamDist (35 and 40 by default).
        camOffset = camOffset.normalized * Randomizer.Range(MinCamDist, MaxCamDist);

        _CameraOffset = camOffset;
    }

    /// <summary>
    /// Optionally adds a second side to the pending plan: the same travel direction on the paired
    /// rotation, with flat and vertical swapped, and a side flag and offset chosen for each case.
    /// It reads the pending _Direction and _DirRotationEuler, so it belongs after SetNewDirection
    /// and before GetNewDirection, which commits the result.
    /// </summary>
    public void GenereteSecondSide(int colsInARow)
    {
        _HasSecondSide = false;

        // A second side needs second sides to be allowed (no level loaded at Init), more than two
        // columns, a pending direction other than +Y, and a successful roll against
        // SecondSideProb.
        if (CanSpawnSecondSide && colsInARow > 2)
        if (_Direction != Vector3.up && Randomizer.value < SecondSideProb)
        {
            _HasSecondSide = true;

            Vector3 rrot = Vector3.zero;

            float platformWidth = spawner.platformWidth;
            float platformHeight = spawner.platformHeight;
            float platformsGap = spawner.platformsGap;
            float platFullWidth = platformWidth + platformsGap;
            float mid = (colsInARow - 1) / 2f;

            float halfPlatformHeight = platformHeight / 2 + platformsGap;

            // Like posOffset3 in SetNewDirection but with no forward shift, and it is not rotated
            // here. Example: 3 columns, width 2, height 1 and gap 0.5 give halfPlatformHeight 1,
            // so the offset is (0, -4, 4) and its mirror is (0, -4, -4).
            Vector3 posOffset3 = new Vector3(0, -platFullWidth * (mid + 1) + halfPlatformHeight, platFullWidth * (mid + 1) - halfPlatformHeight);
            Vector3 _posOffset3 = posOffset3;
            _posOffset3.z = -_posOffset3.z;

            if (_Direction == Vector3.right)
            {
                if (_DirRotationEuler == new Vector3(0, 0, 0))
                {
                    rrot = new Vector3(-90, 0, 0);
                    _SecondSideLeft = true;
                }
                else if (_DirRotationEuler == new Vector3(-90, 0, 0))
                {
                    rrot = new Vector3(0, 0, 0);
                    posOffset3 = _posOffset3;
                    _SecondSideLeft = false;
                }
            } else
            if (_Direction == Vector3.back)
            {
                if (_DirRotationEuler == new Vector3(-90, 90, 0))
                {
                    rrot = new Vector3(0, 90, 0);
                    posOffset3 = _posOffset3;
                    _SecondSideLeft = false;
                }
                else if (_DirRotationEuler == new Vector3(0, 90, 0))
                {
                    rrot = new Vector3(-90, 90, 0);
                    _SecondSideLeft = true;
                }
            } else
            if (_Direction == Vector3.forward)
            {
                if (_DirRotationEuler == new Vector3(0, -90, 0))
                {
                    rrot = new Vector3(90, -90, 0);
                    posOffset3 = _posOffset3;
                    _SecondSideLeft = false;
                }
                else if (_DirRotationEuler == new Vector3(90, -90, 0))
                {
                    rrot = new Vector3(0, -90, 0);
                    _SecondSideLeft = true;
                }
            }

            _SecondSideOffset = posOffset3;
            _SecondSideRotation = Quaternion.Euler(rrot);
        }
    }
}
