using UnityEngine;

// the 3D game title in the scene: placed where the player's level wants it, lit at night
public class TitleObject : MonoBehaviour
{
    /// <summary>
    /// Set once, so the layout captured first is kept even after ApplyLevelPos or SwitchVisual have
    /// moved the title.
    /// </summary>
    bool defaultsSaved;
    Vector3 defaultPos;
    Quaternion defaultRot;
    Light[] lights;

    void Awake()
    {
        SaveDefaults();
    }

    /// <summary>
    /// The public methods call this too, because they can run before Awake, for example while the
    /// object is still inactive.
    /// </summary>
    void SaveDefaults()
    {
        if (defaultsSaved)
        {
            return;
        }
        defaultsSaved = true;
        defaultPos = transform.localPosition;
        defaultRot = transform.localRotation;
        // Passing true also collects lights on inactive children, so SwitchVisual reaches them
        // too.
        lights = GetComponentsInChildren<Light>(true);
    }

    public void ApplyLevelPos()
    {
        SaveDefaults();
        Player player = GameController.Instance.player;
        Level level = player ? player.level : null;
        if (level && level.UseCustomTitlePos)
        {
            transform.localPosition = level.CustomTitlePos;
            // The level's rotation is in Euler angles, while the fallback uses the saved
            // quaternion.
            transform.localEulerAngles = level.CustomTitleRot;
        }
        else
        {
            transform.localPosition = defaultPos;
            transform.localRotation = defaultRot;
        }
    }

    // the title's lights shine at night only; the first screen has its own title place (Spawner.FistScreenTitlePos)
    public void SwitchVisual(bool night, bool firstScreen = false)
    {
        SaveDefaults();
        foreach (Light l in lights)
        {
            if (l)
            {
                l.enabled = night;
            }
        }

        if (firstScreen)
        {
            Spawner spawner = GameController.Instance.Spawn;
            // A zero position counts as unset. Only the position changes; the rotation stays.
            if (spawner && spawner.FistScreenTitlePos != Vector3.zero)
            {
                transform.localPosition = spawner.FistScreenTitlePos;
            }
        }
    }
}
