/*
 * Carries the player across a run of empty platforms. Once the player is inside its trigger and
 * within 0.65 units of its centre, it deactivates the PlatformEmpty chain ahead, aims at the last
 * empty in that chain and copies the player's Rigidbody velocity. Update drives a colour blink
 * between the player's light colour and white and, while moving, checks for arrival. Leaving the
 * trigger mid-ride reactivates the empties and stops the ferry. isUsed limits it to one trip until
 * Init runs again.
 */
using UnityEngine;

public class PlatformFerry : PlatformBase
{
    private bool isMoving;
    private bool isUsed;
    public float BlinkSpeed = 1f;
    private Color clr = Color.white;
    private Player player;
    public AudioClip StartSound;
    /// <summary>
    /// Blink phase in the range 0 to 1, with sign as its direction, so with BlinkSpeed 1 a full
    /// clr-white-clr cycle takes two seconds.
    /// </summary>
    private float t;
    private int sign = 1;
    /// <summary>
    /// Distance to targetPos on the previous moving frame, used to detect that the ferry has passed
    /// the target.
    /// </summary>
    private float prevMag;
    private Vector3 targetPos;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        Stop();
        player = null;
    }

    public override void Init()
    {
        // The blink starts from the player's light colour only while that light is on.
        if (GameController.Instance.player.playerLight.enabled)
            clr = GameController.Instance.player.playerLight.color;
        else
            clr = Color.white;

        base.Init();

        isUsed = false;
        t = 0f;
        sign = 1;
        // A huge starting distance, so the first comparison in Update cannot read as moving away.
        prevMag = 99999f;
        targetPos = Vector3.zero;
    }

    private void ActivateEmpties(bool deactivate = true)
    {
        // Walks NextPlatform while each one is a PlatformEmpty; a null or non-empty platform ends
        // the walk, so targetPos lands on the last empty of the run.
        for (PlatformBase p = NextPlatform; p is PlatformEmpty; p = p.NextPlatform)
        {
            PlatformEmpty pEmpty = p as PlatformEmpty;
            if (deactivate)
            {
                pEmpty.Deactivate();
                targetPos = p.transform.position;
                prevMag = 9999f;
            }
            else
                pEmpty.Activate();
            // AutoSetup runs for both deactivation and reactivation.
            pEmpty.AutoSetup();
        }
    }

    void Update()
    {
        t += sign * BlinkSpeed * Time.deltaTime;
        if (t > 1f)
        {
            t = 1f;
            sign = -1;
        }
        else if (t < 0f)
        {
            t = 0f;
            sign = 1;
        }

        renderMaterial.color = Color.Lerp(clr, Color.white, t);

        // The ride starts only once per Init, only while idle, and only when the player stored by
        // OnTriggerEnter is closer than 0.65 units.
        if (player != null && !isUsed && !isMoving && (player.transform.position - transform.position).magnitude < 0.65f)
        {
            ActivateEmpties();
            SfxController.PlaySound(StartSound, AudioSrc, true, false);
            Move(true);
            isUsed = true;
        }

        if (isMoving)
        {
            float mag = (transform.position - targetPos).magnitude;
            // Stops and snaps to the target when within 0.05 units, or when the distance grows
            // more than 0.05 over the last frame, meaning it went past. Otherwise, at each blink
            // extreme (t exactly 0 or 1 after clamping), it re-copies the player's velocity.
            if (mag < 0.05f || mag > prevMag + 0.05f)
            {
                Stop();
                transform.position = targetPos;
            }
            else if (t == 0f || t == 1f)
                Move();
            prevMag = mag;
        }
    }

    private void Move(bool init = false)
    {
        isMoving = true;
        // Needs a non-null player; the ferry simply matches whatever velocity the player's
        // Rigidbody has at this moment.
        rg.velocity = player.GetComponent<Rigidbody>().velocity;
        if (init)
            prevMag = 9999f;
    }

    private void Stop()
    {
        // Stop also runs from ResetToInitialState, so the Rigidbody is fetched here if rg is still
        // unset.
        if (!rg)
            rg = GetComponent<Rigidbody>();

        rg.velocity = Vector3.zero;

        isMoving = false;
    }

    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == "Player")
        {
            player = coll.GetComponent<Player>();
            player.Accelerate(0f);
        }
    }

    void OnTriggerExit(Collider coll)
    {
        if (coll.tag == "Player")
        {
            // Leaving while still moving restores the empties that the ride deactivated.
            if (isMoving)
                ActivateEmpties(false);
            Stop();
            player = null;
        }
    }

    protected override void UpdateVisual(bool forceNoEmission = false)
    {
        if (platformLight != null)
            platformLight.enabled = lightsEnabled;

        // Always shows clr and ignores forceNoEmission; only the shader follows emissionEnabled.
        renderMaterial.color = clr;
        renderMaterial.shader = emissionEnabled ? emissionMaterial.shader : baseMaterial.shader;
        renderMaterial.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
    }
}
