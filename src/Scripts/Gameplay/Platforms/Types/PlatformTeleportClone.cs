/*
 * An exit teleport that clones the player the first time one comes out. It spawns CloneCount
 * inactive copies at the same pose, copies level, direction and flags into them, and registers
 * them in GameController.playerClones. A repeating timer every CloneDelay then activates and
 * starts one clone per tick. isUsed blocks further cloning until Init.
 */
using UnityEngine;

public class PlatformTeleportClone : PlatformTeleport
{
    public float CloneDelay = 0.2f;
    public int CloneCount = 2;
    private bool isUsed;
    private int clonedCopies;

    public override void Init()
    {
        base.Init();
        isUsed = false;
        clonedCopies = 0;
        // Cancels any clone release still in progress.
        StopAllCoroutines();
    }

    public override void OnPlayerExited(Player player)
    {
        base.OnPlayerExited(player);

        if (isUsed)
            return;
        isUsed = true;

        Vector3 pos = player.transform.position;
        Quaternion rot = player.transform.rotation;
        Player[] clones = new Player[CloneCount];

        for (int i = 0; i < CloneCount; i++)
        {
            GameObject go = Instantiate(player.gameObject, pos, rot);
            Player clone = go.GetComponent<Player>();
            clone.level = player.level;
            // Reset runs first, then direction, column and flags are copied from the original.
            clone.Reset();
            clone.MovingDirection = player.MovingDirection;
            clone.MoveToCol(Col, true, false, true);
            clone.DirChanged = player.DirChanged;
            clone.IsClone = true;
            clone.name = clone.name + " " + i;

            GameController.Instance.playerClones.Add(clone);
            clone.gameObject.SetActive(false);

            clones[i] = clone;
        }

        clonedCopies = 0;

        Debug.LogWarning("USE COROUTINE MANAGER");
        StartCoroutine(Timer.Start(CloneDelay, true, () =>
        {
            // clonedCopies indexes the next clone to release. After the last one, all coroutines
            // on this component stop, which ends the timer.
            clones[clonedCopies].gameObject.SetActive(true);
            clones[clonedCopies].StartMoving();
            clonedCopies++;
            if (clonedCopies == CloneCount)
                StopAllCoroutines();
        }));
    }
}
