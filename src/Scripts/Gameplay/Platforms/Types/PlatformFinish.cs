/*
 * Completes the level through GameController when any collider with a Player component enters.
 */
using UnityEngine;

public class PlatformFinish : PlatformBase
{
    void OnTriggerEnter(Collider other)
    {
        var player = other.GetComponent<Player>();
        if (player)
            GameController.Instance.LevelComplete();
    }
}
