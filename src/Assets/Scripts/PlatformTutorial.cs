/*
 * Shows a tutorial when the player enters this platform's trigger, if tutorials are allowed: it
 * records the tutorial type, asks the UI to show it (optionally pausing), and can give control
 * back to the player.
 */
using UnityEngine;

public class PlatformTutorial : PlatformBase {
    /// <summary>
    /// Shared by every instance, so it always holds the type from the most recent trigger.
    /// </summary>
    public static TutorialType currentActiveTutorial;
    public TutorialType type;
    public bool EnableControl;
    public bool PauseGame = true;

    public override void Init() {
        base.Init();
    }

    private void OnTriggerEnter(Collider coll) {
        if (!GameController.Instance.CanTutorialBeShown) return;
        if(coll.tag=="Player")
        {
            currentActiveTutorial = type;

            UIController.Instance.ShowTutorial(type,PauseGame);
            if (EnableControl)
            GameController.Instance.player.DisableControl = false;
        }
    }
}
