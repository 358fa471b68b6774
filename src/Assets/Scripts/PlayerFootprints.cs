/*
 * Leaves footprints on platforms while the player moves. StartMoving spawns one at once and starts
 * a repeating timer that tries again every `delay` seconds, and StopMoving halts that timer. A
 * platform takes a new print only while its `footprint` field is empty.
 */
using UnityEngine;

public class PlayerFootprints : Player
{
    public GameObject footprintPrefab;

    private Coroutine footPrintCoroutine;
    public float delay = 0.2f;

    private bool canSpawnFootprint = false;

    public override void StartMoving()
    {
        base.StartMoving();

        // StartMoving can run while a timer is already going, so the old coroutine is stopped
        // first to keep a single timer.
        if (footPrintCoroutine != null)
        {
            StopCoroutine(footPrintCoroutine);
        }

        canSpawnFootprint = true;

        // Spawning right away means the first print does not wait one `delay`.
        SpawnFootprint();

        footPrintCoroutine = StartCoroutine(Timer.Start(delay, true, SpawnFootprint));
    }

    public override void StopMoving(bool LeaveTrailOn = false)
    {
        base.StopMoving(LeaveTrailOn);

        if (footPrintCoroutine != null)
        {
            StopCoroutine(footPrintCoroutine);
        }

        canSpawnFootprint = false;
    }

    void SpawnFootprint()
    {
        // Each check blocks a spawn: stopped, airborne, falling, no platform, a platform that
        // already has a print, or erasing in progress.
        if (!canSpawnFootprint || IsFlying || isFalling || !lastPlatform || lastPlatform.footprint || CurrentEraseingValue > 0)
        {
            return;
        }

        GameObject footprint = ObjectsPool.Spawn(footprintPrefab, transform.position, lastPlatform.transform.rotation);

        // The scale is reset before parenting. SetParent keeps world scale, so the print stays at
        // unit world size whatever the platform's scale is.
        footprint.transform.localScale = Vector3.one;
        footprint.transform.SetParent(lastPlatform.transform);

        lastPlatform.footprint = footprint.transform;

        Vector3 localPos = footprint.transform.localPosition;
        localPos.y = 0.51f;
        // The z offset gets a random shift in [-0.12, 0.12] in platform space, so prints do not
        // sit on an exact line.
        localPos.z += UnityEngine.Random.Range(-0.12f, 0.12f);
        footprint.transform.localPosition = localPos;
    }
}
