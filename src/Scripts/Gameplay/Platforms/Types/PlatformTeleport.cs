/*
 * Moves a player, or a PlatformMovingForward obstacle when TeleportObstacles is set, from an entry
 * teleport to its paired exit. The exit comes from the base pair link or from a forward scan of
 * rows. For a player, rows up to the exit are raised, the position, row and column or direction
 * are switched, and the exit plays its effects. The player stays immortal until it enters the
 * exit's trigger, which clears the flags. The platform colour blinks between startColor and
 * darkColor every blinkTime seconds.
 */
using UnityEngine;

public class PlatformTeleport : PlatformBase
{
    public bool IsExit;
    public PlatformTeleport pairedTp;
    public bool TeleportObstacles;
    public Color darkColor;
    public float blinkTime;
    public ParticleSystem ps;
    public bool IsCrossDirection;
    public AudioClip outSoundClip;

    protected Color startColor;
    protected float time;
    private bool colorDirection = true;

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        pairedTp = null;
    }

    public override void Init()
    {
        base.Init();

        if (IsExit)
            transform.Rotate(new Vector3(0, 180, 0));
        startColor = render.sharedMaterial.color;
    }

    protected virtual void Update()
    {
        // With blinkTime 0.5 and time 0.25 the fraction is 0.5. On the reverse half it becomes 1
        // minus that, fading back toward startColor.
        float coef = time / blinkTime;
        if (!colorDirection)
            coef = 1f - coef;

        // After a full blinkTime, the fraction is clamped, time restarts and the direction flips.
        if (time > blinkTime)
        {
            if (coef > 1)
                coef = 1;
            else if (coef < 0)
                coef = 0;

            time = 0;
            colorDirection = !colorDirection;
        }

        
        Color clr = Color.Lerp(startColor, darkColor, coef);
        for (int i = 0; i < renderMaterials.Length; i++)
            renderMaterials[i].color = clr;
        time += Time.deltaTime;
    }

    protected virtual void FindExit()
    {
        // An entry with a pair link uses it as its exit when it is a PlatformTeleport.
        if (!IsExit && pair != null)
            pairedTp = pair as PlatformTeleport;

        if (pairedTp == null)
        {
            // Otherwise, scans this row and each next row, checking only the first
            // PlatformTeleport child of each; the first exit found wins.
            for (PlatformsRow row = parentRow; row != null; row = row.nextRow)
            {
                PlatformTeleport teleport = row.GetComponentInChildren<PlatformTeleport>();
                if (teleport != null && teleport.IsExit)
                {
                    pairedTp = teleport;
                    break;
                }
            }
        }
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        UpdateVisual(startColor);

        if (!IsExit)
            FindExit();
    }

    protected virtual void RisePrevPlatforms()
    {
        // Raises every row from this one up to, but not including, the exit's row.
        for (var row = parentRow; row != null && row != pairedTp.parentRow; row = row.nextRow)
            row.StartRisePlatforms();
    }

    public virtual void OnPlayerExited(Player player)
    {
        ps.Play();
        if (outSoundClip)
            SfxController.PlaySound(outSoundClip, AudioSrc, true, false);
    }

    void OnTriggerEnter(Collider coll)
    {
        Player ply = coll.gameObject.GetComponent<Player>();
        PlatformMoving obstacle = null;

        if (!ply && TeleportObstacles)
            obstacle = coll.gameObject.GetComponent<PlatformMovingForward>();

        if (ply || obstacle)
        {
            // An exit does no teleporting; it only ends the state a player got on entry.
            if (IsExit)
            {
                if (ply)
                {
                    if (IsCrossDirection)
                    {
                        // For cross-direction exits, the camera, the player's row and the column
                        // are set from the exit side.
                        GameController.Instance.mainCamera.enabled = true;
                        GameController.Instance.mainCamera.offset = parentRow.CameraOffset;
                        ply.currentRow = parentRow;
                        ply.MoveToCol(Col, true, false, false);
                    }

                    ply.Immmortal = false;
                    ply.IsTeleporting = false;
                }
                return;
            }

            ps.Play();
            // Exit lookup is retried here; without an exit it logs an error and does nothing more.
            if (!pairedTp)
            {
                FindExit();
                if (!pairedTp)
                {
                    Debug.LogError("no exit", gameObject);
                    return;
                }
            }


            if (ply)
            {
                RisePrevPlatforms();
                ply.StopFlying();
                ply.transform.position = pairedTp.transform.position;
                ply.currentRow = pairedTp.parentRow;
                // The same direction keeps the player moving in the exit's column; cross-direction
                // turns it to the exit row's rotation and direction instead.
                if (!IsCrossDirection)
                    ply.MoveToCol(pairedTp.Col, true, false, false);
                else
                    ply.ChangeDirection(pairedTp.parentRow.transform.rotation, pairedTp.parentRow.Direction);
                pairedTp.OnPlayerExited(ply);

                ply.Immmortal = true;
                ply.IsTeleporting = true;
            }
            else
            {
                // Obstacles move to the exit but keep their own local height.
                Vector3 old = obstacle.transform.localPosition;
                obstacle.transform.position = pairedTp.transform.position;
                Vector3 n = obstacle.transform.localPosition;
                n.y = old.y;
                obstacle.transform.localPosition = n;
            }
        }
    }
}
