/*
 * When a Player-tagged collider enters during play, sets the main camera's offset and smoothing,
 * optionally disables it, then passes its own object to ObjectsPool.Remove.
 */
using UnityEngine;

public class CameraTrigger : MonoBehaviour {

    public Vector3 offset;
    public bool DisableFollow = true;

    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == "Player")
        {
            GameController controller = GameController.Instance;
            if (controller.IsGamePaused || controller.IsGameOvered) return;
            if (DisableFollow) controller.mainCamera.enabled = false;
            controller.mainCamera.smooth = true;
            controller.mainCamera.offset = offset;

            ObjectsPool.Remove(gameObject);
        }
    }
}
