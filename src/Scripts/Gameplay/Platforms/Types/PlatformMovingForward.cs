/*
 * An obstacle variant that waits, then drives along its local left axis at Speed; a negative Speed
 * flips both the motion and its visual. StartRising only arms it, and motion begins through
 * ManualSartRising, which a player contact triggers. Hitting an empty platform drops it and hides
 * it a second later after a particle burst. Landing on a regular platform ends any flight, then
 * either stops it or lights distance markers behind it. StartFlying and StopFlying launch it under
 * emulated gravity and snap it back onto the target row.
 */
using UnityEngine;

public class PlatformMovingForward : PlatformMoving
{
    public Collider StartTrigger;
    protected bool IsFlying;
    protected bool EmulateGravity;

    /// <summary>
    /// Persists across Init, so the 180-degree flip for negative Speed happens once.
    /// </summary>
    private bool isRotated;
    private Coroutine stopCoroutine;
    private Coroutine startCoroutine;
    private PlatformsRow targetFlyingRow;

    public override void Init()
    {
        base.Init();

        IsFlying = false;
        EmulateGravity = false;
        StartTrigger.enabled = true;
        Stop();

        render.gameObject.SetActive(true);
        Visual.gameObject.SetActive(true);

        if (!isRotated && Speed < 0)
        {
            isRotated = true;
            Visual.Rotate(Vector3.up * 180f);
        }

        _collider.enabled = true;
        enabled = true;

        // Cancels hide or stop timers left over from an earlier run.
        CoroutineManager.Stop(startCoroutine);
        CoroutineManager.Stop(stopCoroutine);
    }

    void Update()
    {
        // Once visible, arms every PlatformMovingForward under the same row, this one included.
        if (StartRisingOnBecameVisible && render.isVisible)
            foreach (PlatformMovingForward platform in parentRow.GetComponentsInChildren<PlatformMovingForward>())
                platform.StartRising();
    }

    protected override void Move(bool inverse = false)
    {
        // Velocity runs along local left with no bounds checks, because FixedUpdate is overridden
        // too.
        rg.velocity = transform.rotation * Vector3.left * Speed;
        isMoving = true;
    }

    public void ManualSartRising()
    {
        // Repeated player contacts do not restart it.
        if (isMoving)
            return;
        base.StartRising();
        StartTrigger.enabled = false;
        UpdateVisual(colors[0]);
        Move();
        EnableDistanceMarkers();
    }

    public override void StartRising(int riseOffset = 0)
    {
        // Only marks it risen and re-enables the component and collider; no velocity is set here.
        _ISRISEN = true;
        enabled = true;
        _collider.enabled = true;
    }

    protected override void FixedUpdate()
    {
        // Gravity is rotated into the obstacle's frame and applied only while flying.
        if (EmulateGravity)
        {
            rg.AddForce(transform.rotation * GameController.Instance.deafultGravity, ForceMode.Acceleration);
        }
    }

    protected override void handleCollision(GameObject coll)
    {
        if (coll.tag == "Player")
        {
            ManualSartRising();
        }
        else
        {
            PlatformBase pb = coll.GetComponent<PlatformBase>();
            lastHittedPlatform = pb;
            if (pb)
            {
                if (pb is PlatformEmpty)
                {
                    // A downward velocity change of 3 units drops a grounded obstacle off an empty
                    // platform; a flying one gets no push.
                    if (!IsFlying)
                        rg.AddForce(transform.rotation * Vector3.up * -3f, ForceMode.VelocityChange);
                    startCoroutine = CoroutineManager.Create(Timer.Start(1f, false, () =>
                    {
                        Stop();
                        // The timer can fire after the object was disabled; it still stops, but
                        // skips the effects.
                        if (!gameObject.activeInHierarchy)
                            return;

                        var p = GetComponentInChildren<ParticleSystem>();
                        if (p)
                            p.Play();
                        Visual.gameObject.SetActive(false);
                        render.gameObject.SetActive(false);
                    }));
                }
                else if (pb is Platform)
                {
                    StopFlying();
                    // Stops a quarter second later at a barrier, or when the next row is rotated
                    // differently and this row has no empty platforms after it.
                    if (pb.IsBarrier || (pb.parentRow.nextRow && transform.rotation != pb.parentRow.nextRow.transform.rotation && !pb.parentRow.ContainsEmptyPlatformsAfter))
                    {
                        stopCoroutine = CoroutineManager.Create(Timer.Start(.25f, false, Stop));
                    }
                    else
                        EnableDistanceMarkers();
                }
            }
        }
    }

    protected override PlatformBase GetNextMarkerPlatfrotm(PlatformBase prevPlatform)
    {
        // Markers are walked backwards along PreviousPlatform.
        return prevPlatform.PreviousPlatform as Platform;
    }

    public void StartFlying(Vector3 force, int rowID, PlatformsRow targetRow)
    {
        // Only obstacles with zero or negative Speed can fly.
        if (Speed > 0)
            return;

        StopFlying();
        if (IsFlying)
            return;

        EmulateGravity = true;
        IsFlying = true;
        Stop();

        targetFlyingRow = targetRow;

        // VelocityChange adds the force directly as velocity, ignoring mass.
        rg.AddForce(force, ForceMode.VelocityChange);
    }

    public void StopFlying(bool fromDeathTrigger = false)
    {
        if (!IsFlying)
            return;

        EmulateGravity = false;
        IsFlying = false;

        // A death-trigger call only clears the flight state, without resuming motion or snapping.
        if (!fromDeathTrigger)
        {
            //... stop
            Stop();
            Move();
            //... move to flying platform
            PlatformBase p = targetFlyingRow.Platforms[0];
            if (p)
            {
                // The offset sign is -1 only when the rotation's euler z and y are both exactly
                // 90.
                int offsetSign = transform.rotation.eulerAngles.z == 90 && transform.rotation.eulerAngles.y == 90 ? -1 : 1;
                Vector3 offset = transform.rotation * new Vector3(0, offsetSign * .6f, 0);
                Vector3 dest = p.transform.position + offset;
                Vector3 upAxis = transform.rotation * new Vector3(0, 1, 0);
                // The absolute components turn the up direction into a mask, so Vector3.Scale
                // keeps only the part of the move along the obstacle's up axis. With up (0,1,0),
                // only y changes, to the row platform's height plus the offset.
                upAxis.x = Mathf.Abs(upAxis.x);
                upAxis.y = Mathf.Abs(upAxis.y);
                upAxis.z = Mathf.Abs(upAxis.z);
                transform.position += Vector3.Scale(dest - transform.position, upAxis);
            }
        }
    }
}
