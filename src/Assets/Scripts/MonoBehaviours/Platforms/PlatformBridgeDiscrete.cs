/*
 * A bridge that hops between the columns of its row in discrete steps. Update counts a waiting
 * timer and, once WaitingDuration is reached, picks the neighbouring column in the current sign
 * direction, bouncing back at either edge. Move then aims the rigidbody at that column's platform.
 * When the bridge reaches the target, it is snapped onto it and the column it left is reactivated;
 * the target column's platform was deactivated when the hop began. Rising starts from the last
 * consecutive bridge row and travels backward with OffsetTime delays. A player touching a bridge
 * makes this row's and the following rows' bridges stop after one more hop.
 */
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

public class PlatformBridgeDiscrete : PlatformBase
{
    public float Speed;
    public bool StartInverse;
	public float WaitingDuration;
	public float OffsetTime;

    Vector3 fromPos;
    Vector3 toPos;
    Vector3 currentDir;
    bool isActive;
    bool isMoving;
    float waitingTimer;
    int sign;
    bool isRised;
    
    int PrevCol;

    Player player;

    bool pendingStop;

    #region BASE Functions

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        StopAllCoroutines();
        Stop();
        
        player = null;
        sign = 1;
        waitingTimer = 0f;
        isActive = false;
        pendingStop = false;
    }

    private void Update()
    {
        if (StartRisingOnBecameVisible && render.isVisible)
        {
            StartRising();
        }

        if (!isActive)
        {
            return;
        }

        waitingTimer += Time.deltaTime;

        // Move resets the timer at the start of each hop, so WaitingDuration includes travel time.
        // Edge bounce example with ColsCount 3: at Col 2 with sign 1, nextCol 3 becomes 1 and sign
        // flips to -1. At Col 0 with sign -1, nextCol -1 becomes 1 and sign flips back to 1.
        if (waitingTimer >= WaitingDuration)
        {
            var nextCol = Col + sign;
            if (nextCol == parentRow.ColsCount)
            {
                nextCol = parentRow.ColsCount - 2;
                sign = -sign;
            }
            else if (nextCol < 0)
            {
                nextCol = 1;
                sign = -sign;
            }
            Move(nextCol);
        }

        if (isMoving)
        {
            // The hop ends once the z offset from the target has the same sign as sign, or its
            // size is under 0.1. The bridge is then placed exactly on the target column's
            // platform, and the column it left is activated again.
            float localPosZDiff = transform.localPosition.z - toPos.z;
            if (Mathf.Sign(localPosZDiff)  == sign || Mathf.Abs(localPosZDiff) < 0.1f)
            {
                //stop moving
                Stop();
                transform.position = parentRow.Platforms[Col].transform.position;
                parentRow.Platforms[PrevCol].Activate();
            }
        }
    }

    public override void Init()
    {
        base.Init();
        Stop();
        sign = StartInverse ? -1 : 1;
        isRised = false;
        isMoving = false;
        // Starting the timer at WaitingDuration makes the first Update after activation hop at
        // once.
        waitingTimer = WaitingDuration;
    }

    /// <summary>
    /// PrevCol keeps the column being left so it can be reactivated on arrival. Col is retargeted
    /// before the destination platform is deactivated, and auto-set-up if it is empty. A riding
    /// player is moved to the new column without animation. The velocity points straight at the
    /// target's world position.
    /// </summary>
    void Move(int newCol)
    {
        isMoving = true;

        PrevCol = Col;
        toPos = parentRow.Platforms[newCol].transform.localPosition;
        Col = newCol;
        parentRow.Platforms[Col].Deactivate();
        var empty = parentRow.Platforms[Col] as PlatformEmpty;
        if (empty != null) empty.AutoSetup();
        if (player)
        {
            player.MoveToCol(Col, doanim: false);
        }
        rg.velocity = (parentRow.Platforms[newCol].transform.position -
                             transform.position).normalized * Speed;

        waitingTimer = 0f;
    }

    /// <summary>
    /// A call with riseOffset 0 walks forward through consecutive rows that contain bridges and
    /// starts the last of them with -1. A nonzero call activates this bridge and, after OffsetTime,
    /// starts the previous row's bridges the same way, so activation moves backward one row per
    /// OffsetTime. isActive blocks any repeat, and isRised blocks a repeated 0-offset walk.
    /// </summary>
    public override void StartRising(int riseOffset = 0)
    {
        if (isActive)
        {
            return;
        }
        
        base.StartRising(riseOffset);
        if (riseOffset == 0)
        {
            if (isRised) return;
            var lastRow = parentRow;
            while (lastRow.nextRow && lastRow.nextRow.GetComponentInChildren<PlatformBridgeDiscrete>())
            { lastRow = lastRow.nextRow; }

            PlatformBridgeDiscrete[] bridges = lastRow.GetComponentsInChildren<PlatformBridgeDiscrete>();
            for (int i = 0; i < bridges.Length; i++)
            {
                bridges[i].StartRising(-1);
            }
        }
        else
        {
            isActive = true;
            if (parentRow.prevRow)
            {
                PlatformBridgeDiscrete[] prevBridges = parentRow.prevRow.GetComponentsInChildren<PlatformBridgeDiscrete>();
                if (prevBridges.Length > 0)
                {
                    Debug.LogWarning("USE COROUTINE MANAGER");
                    StartCoroutine(Timer.Start(OffsetTime, false, () =>
                    {
                        for (int i = 0; i < prevBridges.Length; i++)
                        {
                            prevBridges[i].StartRising(-1);
                        }

                    }));
                }
            }
        }
        isRised = true;
    }
    void Stop()
    {
        rg.velocity = Vector3.zero;
        isMoving = false;
        // With a pending stop, the end of a hop becomes a full halt: the bridge goes inactive and
        // Update stops hopping it.
        if (pendingStop)
        {
            isActive = false;
            waitingTimer = 0f;
        }
    }

    #endregion

    /// <summary>
    /// The player is remembered so Move can carry them. Then this row's bridges and those of each
    /// following row are told to stop, until a row without bridges or the end of the chain is
    /// reached.
    /// </summary>
    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == Tags.PLAYER)
        {
            player = coll.GetComponent<Player>();
            StopMoving();
            var row = parentRow;
            PlatformBridgeDiscrete[] bridges;
            do
            {
                bridges = row.GetComponentsInChildren<PlatformBridgeDiscrete>();
                for (int i = 0; i < bridges.Length; i++)
                {
                    bridges[i].StopMoving();
                }

                row = row.nextRow;
            } while (row && bridges.Length > 0);
        }
    }
    void OnTriggerExit(Collider coll)
    {
        if (coll.tag == Tags.PLAYER)
        {
            player = null;
        }
    }
    /// <summary>
    /// This only defers the stop to Stop. Clearing the timer also delays the next hop, so an idle
    /// bridge still makes one more hop before it deactivates.
    /// </summary>
    public void StopMoving()
    {
        pendingStop = true;
        waitingTimer = 0f;
    }
}
