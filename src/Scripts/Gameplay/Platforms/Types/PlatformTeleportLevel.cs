/*
 * A teleport that swaps whole level containers (each row's parent object) instead of raising rows.
 * FindExit and the blink are empty, so pairedTp must be assigned from outside. On entry it speeds
 * up the camera and, unless the level container's name contains "Bonus", enables the exit's level
 * and disables this one. On exit, the paired teleport's level is disabled, the row after it is
 * marked destructable, and this level is enabled.
 */
using UnityEngine;

public class PlatformTeleportLevel : PlatformTeleport
{
    public int LevelLength = 20;

    protected override void RisePrevPlatforms()
    {
        Camera.main.GetComponent<CameraFollower>().SpeedUpCamera(0.2f, 2f);
        // Levels whose container name contains "Bonus" skip the swap.
        if (parentRow.transform.parent.name.Contains("Bonus"))
            return;
        pairedTp.parentRow.transform.parent.gameObject.SetActive(true);
        parentRow.transform.parent.gameObject.SetActive(false);
    }

    public override void OnPlayerExited(Player player)
    {
        base.OnPlayerExited(player);

        if (!pairedTp)
            return;

        if (parentRow.transform.parent.name.Contains("Bonus"))
            return;

        GameObject old = pairedTp.parentRow.transform.parent.gameObject;
        PlatformsRow row = pairedTp.parentRow.nextRow;
        row.MarkAsDestructable();
        old.SetActive(false);
        parentRow.transform.parent.gameObject.SetActive(true);
    }

    protected override void FindExit()
    {
    }

    protected override void Update()
    {
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);

        if (!IsExit)
            FindExit();
    }
}
