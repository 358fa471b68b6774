/*
 * Runs a timed crusher by toggling the Animator's IsUp flag. The waiting-down phase (isRisingUp)
 * lasts DownDelay and the waiting-up phase (isSmashingDown) lasts UpDelay. StartRising borrows the
 * distance marker of the row platform in the same column, shows it only for the player, and
 * chooses the first phase from StartUp. During the up phase the marker grows toward MaxSize, and
 * Smash drops IsUp and plays a fall sound.
 */
using UnityEngine;

public class PlatformHummer : PlatformBase
{
    public float UpDelay = 1.0f;
    public float DownDelay = 1.0f;
    public bool StartUp = true;
    public AudioClip[] fallSounds;
    private Animator anim;
    private bool isRisingUp;
    private bool isSmashingDown;
    private float timer;
    private DistanceMarker marker;

    private static int IsUpBool = Animator.StringToHash("IsUp");

    public override void Init()
    {
        ColorSchemaIndex = EnvironmentController.ObstaclesColorShemaIndex;
        base.Init();
        isRisingUp = isSmashingDown = false;
        if (!anim)
            anim = GetComponent<Animator>();
        anim.SetBool(IsUpBool, StartUp);
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        // The marker belongs to the row's platform at this column, so parentRow must already be
        // set by base.StartRising.
        marker = parentRow.Platforms[Col].distanceMarker;
        marker.gameObject.SetActive(true);
        marker.OnlyForPlayer = true;
        if (StartUp)
            isSmashingDown = true;
        else
            isRisingUp = true;
        marker.Size = marker.MinSize;
    }

    void Update()
    {
        if (isRisingUp)
        {
            timer += Time.deltaTime;
            // Time past the delay is dropped when timer resets to zero.
            if (timer >= DownDelay)
            {
                Rise();
                timer = 0.0f;
            }
        }
        else if (isSmashingDown)
        {
            timer += Time.deltaTime;
            // The fraction falls from 1 to 0 over UpDelay, so the size moves from MinSize to
            // MaxSize. With UpDelay 1 and timer 0.25 the fraction is 0.75, a quarter of the way
            // from MinSize to MaxSize.
            marker.Size = Mathf.Lerp(marker.MaxSize, marker.MinSize, (UpDelay - timer) / UpDelay);
            if (timer >= UpDelay)
            {
                Smash();
                timer = 0.0f;
            }
        }
    }

    private void Rise()
    {
        marker.Size = marker.MinSize;
        anim.SetBool(IsUpBool, true);
        isSmashingDown = true;
        isRisingUp = false;
    }

    private void Smash()
    {
        anim.SetBool(IsUpBool, false);
        isSmashingDown = false;
        isRisingUp = true;
        SfxController.PlaySound(fallSounds, AudioSrc, true, false);
    }
}
