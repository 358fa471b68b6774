/*
 * A trigger volume that turns a living player to the stored Rotation and Direction on entry and
 * re-enables the main camera. It returns itself to the pool when there are no player clones.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerTrigger : MonoBehaviour
{
    public Vector3 Direction;
    public Quaternion Rotation;
    [System.NonSerialized]
    public bool DontChangeDirInLastCol = false;

    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == "Player")
        {
            Player player = coll.GetComponent<Player>();
            // With DontChangeDirInLastCol set, a player in the row's last column is ignored. For
            // example, with ColsCount 5 that is column 4.
            if (player.IsDead || (DontChangeDirInLastCol && player.CurrentCol == player.currentRow.ColsCount - 1))
            {
                return;
            }
            player.ChangeDirection(Rotation, Direction, true);

            GameController.Instance.mainCamera.enabled = true;

            if (GameController.Instance.playerClones.Count == 0)
            {
                ObjectsPool.Remove(gameObject);
            }
        }
    }
}
