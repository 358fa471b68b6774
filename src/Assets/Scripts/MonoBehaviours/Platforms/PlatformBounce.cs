using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

/// <summary>
/// Bounce pad that launches the player or a moving platform in an arc toward a landing pad (a
/// PlatformBounce with IsLanding set).
/// </summary>
public class PlatformBounce : PlatformBase
{
    public AudioClip[] JumpSounds;

    public bool IsLanding;
    public bool JustVisual;
    public float Angle = 45f;
    PlatformBase LandingTarget;

    public override void Init()
    {
        base.Init();
        
        if (IsLanding)
        {
            // Landing pads are hidden targets.
            render.enabled = false;
        }
        else
        {
            LandingTarget = null;
        }
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        
        if (IsLanding) return;
        FindLanding();	
    }
    void FindLanding()
    {
        // Landing pads and visual-only pads never search, and a target that has already been found
        // is kept.
        if (JustVisual || IsLanding || LandingTarget != null) return;
        
        //find target at pair platform
        if (IsPaired && pair != null)
            LandingTarget = pair;

        //find target at next row
        if (LandingTarget == null)
        {
            // Walks forward row by row. Only the first PlatformBounce in each row is checked, so a
            // landing pad placed after another bounce pad in the same row is not found.
            PlatformsRow row = parentRow;
            while (row != null)
            {
                var landing = row.GetComponentInChildren<PlatformBounce>();
                if (landing != null && landing.IsLanding)
                {
                    LandingTarget = landing;
                    break;
                }
                row = row.nextRow;
            }
        }
    }
    Vector3 CalculateForce(Vector3 startPos)
    {
        //distance between start position (platform pos)
        //and target (force destination point, LandingTarget var)
        var distance = (startPos - LandingTarget.transform.position).magnitude;
        
        Vector3 gravity = GameController.Instance.deafultGravity;
        // Projectile range R = v²·sin(2θ)/g solved for v. For example, distance 10, g 9.81 and
        // Angle 45 give sin 90 = 1 and v ≈ 9.9. Angle must stay strictly between 0 and 90, or the
        // sine is zero or negative.
        var vel = Mathf.Sqrt(distance * gravity.magnitude/Mathf.Sin(Mathf.Deg2Rad * Angle * 2));
        
        // Tilts the pad's right axis up by Angle around forward, then puts it into world space
        // with the pad's rotation.
        Vector3 force = transform.rotation * Quaternion.AngleAxis(Angle, Vector3.forward) * Vector3.right * vel;
        return force;
    }

    void OnTriggerEnter(Collider coll)
    {
        if (JustVisual) return;
        //Player
        if (coll.tag == Tags.PLAYER && !IsLanding)
        {
            // The search is retried on contact, because no force can be computed without a target.
            if (!LandingTarget)
            {
                FindLanding();
                if (!LandingTarget)
                {
                    Debug.LogError("No landing target");
                    return;
                }
            }
            var player = coll.gameObject.GetComponent<Player>();
            
            player.JumpsLeft = 0; //set to zero, it should has one jump after fly
            player.GravityMultiplier = 1f; //disable falling increase
            player.StartFlying(CalculateForce(player.transform.position), parentRow.ID, LandingTarget.parentRow);
            SfxController.PlaySound(JumpSounds, AudioSrc);
        }
        else
        {
            var movingPlatform = coll.GetComponent<PlatformMovingForward>();
            if (movingPlatform && !IsLanding && movingPlatform.IsMoving)
            {
                if (!LandingTarget)
                {
                    FindLanding();
                }
                if (!LandingTarget)
                {
                    Debug.LogWarning("No landing target");
                    return;
                }
                movingPlatform.StartFlying(CalculateForce(movingPlatform.transform.position), parentRow.ID, LandingTarget.parentRow);
            }
        }
    }
}
