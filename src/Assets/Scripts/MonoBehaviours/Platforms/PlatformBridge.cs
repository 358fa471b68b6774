/*
 * A bridge platform that, once risen, slides back and forth along its row by setting its rigidbody
 * velocity. StartRising records the span from the parent row's first platform to the mirror of
 * that platform's z, starts the bridges of the next row as well, and sets the bridge moving.
 * FixedUpdate then reverses direction whenever the bridge passes either end. While the bridge
 * overlaps a death-trigger collider that carries a PlatformEmpty, that platform is deactivated,
 * and it is reactivated on exit.
 */
using UnityEngine;

public class PlatformBridge : PlatformBase
{
    public float Speed;
    public bool StartInverse;

    Vector3 fromPos;
    Vector3 toPos;
    Vector3 currentDir;
    bool isMoving;

    #region BASE Functions

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        Stop();
    }

    private void Update()
    {
        if (StartRisingOnBecameVisible && render.isVisible)
        {
            StartRising();
        }
    }
    /// <summary>
    /// Only z is compared. Past toPos.z the bridge is sent back, and below fromPos.z it is sent
    /// forward; between the two ends the velocity is left as it is. Example: if fromPos.z is -3,
    /// toPos.z is 3, so the bridge runs between -3 and 3 in row-local space.
    /// </summary>
    protected override void FixedUpdate()
    {
        if (!isMoving)
        {
            return;
        }
        //ignore Y axis position
        if (transform.localPosition.z > toPos.z)
        {
            Move(true);
        }
        if (transform.localPosition.z < fromPos.z)
        {
            Move();
        }
    }

    void Move(bool inverse = false)
    {
        currentDir = inverse ? Vector3.back : Vector3.forward;
        // The local direction is rotated by the parent row's rotation, so the motion follows the
        // row's orientation instead of world z.
        rg.velocity = parentRow.transform.rotation * currentDir * Speed;
    }
    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        
        // A bridge that is already moving returns here without recomputing its span or starting
        // the next row again.
        if (isMoving) return;
        if (parentRow != null)
        {
            fromPos = parentRow.Platforms[0].transform.localPosition;
            toPos = fromPos;
            toPos.z = -toPos.z;
        }

        // Each bridge in the next row is started too, and each of those starts its own next row.
        // One rise therefore spreads row after row.
        PlatformBridge[] nextBridges = parentRow.nextRow ? parentRow.nextRow.GetComponentsInChildren<PlatformBridge>() : new PlatformBridge[0];
        foreach (PlatformBridge bridge in nextBridges)
        {
            bridge.StartRising(0);
        }

        isMoving = true;
        Move(StartInverse);
    }
    void Stop()
    {
        // The rigidbody is fetched here when it has not been assigned yet.
        if (!rg)
            rg = GetComponent<Rigidbody>();
        rg.velocity = Vector3.zero;
        isMoving = false;
    }

    #endregion

    void OnTriggerEnter(Collider coll)
    {
        // A PlatformEmpty under the bridge is deactivated while the two overlap.
        if (coll.tag == Tags.DEATH_TRIGGER)
        {
            PlatformEmpty platform = coll.GetComponent<PlatformEmpty>();
            if (platform)
            {
                platform.Deactivate();
            }
        }
    }
    void OnTriggerExit(Collider coll)
    {
        if (coll.tag == Tags.DEATH_TRIGGER)
        {
            PlatformEmpty platform = coll.GetComponent<PlatformEmpty>();
            if (platform)
            {
                platform.Activate();
            }
        }
    }
}
