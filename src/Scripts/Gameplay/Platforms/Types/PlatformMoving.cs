/*
 * An obstacle that shuttles across its row. StartRising mirrors the first platform's local z to
 * get the opposite bound, picks an initial direction and sets the Rigidbody velocity. FixedUpdate
 * reverses the motion whenever local z leaves that range. Each Move and each hit lights distance
 * markers on up to five platforms from lastHittedPlatform, pointing them at this obstacle. Init
 * marks it a barrier, applies the obstacle colour scheme and theme flags, and turns lights off
 * outside night mode.
 */
using UnityEngine;

public class PlatformMoving : PlatformBase
{
    public bool RotateObstacle;
    [SerializeField]
    private PlatformMovingDir StartMovingDir;

    protected Vector3 fromPos;
    protected Vector3 toPos;
    public float Speed;

    protected bool isMoving;
    protected Vector3 currentDir;
    protected PlatformBase lastHittedPlatform;

    public bool IsMoving { get { return isMoving; } }

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        Stop();
        lastHittedPlatform = null;
    }

    public override void Init()
    {
        ColorSchemaIndex = EnvironmentController.ObstaclesColorShemaIndex;
        keepDefaultColors = GameController.Instance.envController.theme && GameController.Instance.envController.theme.KeepObstacleDefaultColors;
        RotateObstacle = GameController.Instance.envController.theme && GameController.Instance.envController.theme.rotateObstacle;
        base.Init();
        IsBarrier = true;

        if (!EnvironmentController.NightMode)
            lightsEnabled = false;

        Stop();
    }

    protected override void FixedUpdate()
    {
        if (!isMoving)
            return;

        // With the first platform at local z -2 the range is -2..2: past 2 it heads back, and
        // below -2 it heads forward. Move is reapplied every physics step while outside the range.
        if (transform.localPosition.z > toPos.z)
            Move(true);

        if (transform.localPosition.z < fromPos.z)
            Move(false);
    }

    private void Rotate(bool inverse = false)
    {
        if (RotateObstacle && Visual)
            Visual.transform.localRotation = Quaternion.Euler(0, inverse ? 270 : 90, 0);
    }

    protected virtual void Move(bool inverse = false)
    {
        isMoving = true;
        currentDir = inverse ? Vector3.back : Vector3.forward;
        // Direction is taken in the row's frame, so a rotated row moves the obstacle along its own
        // axis.
        rg.velocity = parentRow.transform.rotation * currentDir * Speed;
        Rotate(inverse);
        EnableDistanceMarkers();
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        // An obstacle that is already moving keeps its bounds and direction.
        if (isMoving)
            return;

        if (parentRow != null)
        {
            fromPos = parentRow.Platforms[0].transform.localPosition;
            toPos = fromPos;
            // toPos is fromPos with z negated, so the path is symmetric about the row's local
            // origin.
            toPos.z = -toPos.z;
        }

        UpdateVisual(colors[0]);

        bool inverse = false;
        switch (StartMovingDir)
        {
            // Rnd picks either direction with even odds.
            case PlatformMovingDir.Rnd: inverse = Randomizer.value < 0.5f; break;
            case PlatformMovingDir.Left: inverse = false; break;
            case PlatformMovingDir.Right: inverse = true; break;
        }
        Move(inverse);
    }

    protected void Stop()
    {
        rg.velocity = Vector3.zero;
        isMoving = false;
    }

    protected virtual void handleCollision(GameObject coll)
    {
        lastHittedPlatform = coll.GetComponent<PlatformBase>();
        EnableDistanceMarkers();
    }

    protected void EnableDistanceMarkers()
    {
        // There is nothing to mark until the obstacle moves and has touched a platform.
        if (!isMoving || !lastHittedPlatform)
            return;

        PlatformBase mp = lastHittedPlatform;
        for (int i = 0; i < 5; i++)
        {
            // The walk ends at a null or barrier platform and checks at most five platforms.
            if (mp == null || mp.IsBarrier)
                break;

            // Empty platforms and platforms in rows facing another direction get no marker.
            if (mp.distanceMarker && !(mp is PlatformEmpty) && mp.parentRow.Direction == parentRow.Direction)
            {
                mp.distanceMarker.gameObject.SetActive(true);
                mp.distanceMarker.target = transform;
            }
            mp = GetNextMarkerPlatfrotm(mp);
        }
    }

    protected virtual PlatformBase GetNextMarkerPlatfrotm(PlatformBase prevPlatform)
    {
        // Moving forward walks left, otherwise right. The as-cast yields null for neighbours that
        // are not Platform, which ends the walk.
        if (currentDir == Vector3.forward)
            return prevPlatform.LeftPlatform as Platform;
        else
            return prevPlatform.RightPlatform as Platform;
    }

    void OnCollisionEnter(Collision coll)
    {
        handleCollision(coll.gameObject);
    }

    void OnTriggerEnter(Collider coll)
    {
        handleCollision(coll.gameObject);
    }

    protected override GameObject GetThemeVisual()
    {
        if (GameController.Instance.envController.theme)
            return GameController.Instance.envController.theme.ObstacleVisual;
        return null;
    }

    private enum PlatformMovingDir
    {
        Rnd = 0,
        Left = 1,
        Right = 2,
    }
}
