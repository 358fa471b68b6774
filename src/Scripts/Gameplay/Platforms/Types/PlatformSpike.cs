/*
 * A barrier spike that stays hidden 10 units below its slot until StartRising. It then shows,
 * plays a sound and climbs at Speed units per second until local y reaches 0. There it snaps into
 * place and switches the Animator to Idle, so Speed 20 takes 0.5 s to rise.
 */
using UnityEngine;

public class PlatformSpike : PlatformBase
{
    public float Speed = 1f;
    private Animator anim;
    private bool isRising;
    public AudioClip[] spikeSounds;

    public override void Init()
    {
        ColorSchemaIndex = EnvironmentController.ObstaclesColorShemaIndex;
        base.Init();

        isRising = false;
        IsBarrier = true;

        if (!EnvironmentController.NightMode)
            lightsEnabled = false;

        if (!anim)
            anim = GetComponent<Animator>();

        anim.Play("Stop");
        // The Animator stays off until the rise ends.
        anim.enabled = false;

        Visual.transform.localPosition = Vector3.down * 10f;
        Visual.gameObject.SetActive(false);
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        Visual.gameObject.SetActive(true);
        isRising = true;
        SfxController.PlaySound(spikeSounds, AudioSrc, true, false);
    }

    void Update()
    {
        if (!isRising)
            return;

        Visual.transform.localPosition += Vector3.up * Speed * Time.deltaTime;

        if (Visual.transform.localPosition.y >= 0)
        {
            // Snapping to zero removes the last frame's overshoot.
            Visual.transform.localPosition = Vector3.zero;
            isRising = false;
            anim.enabled = true;
            anim.Play("Idle");
        }
    }
}
