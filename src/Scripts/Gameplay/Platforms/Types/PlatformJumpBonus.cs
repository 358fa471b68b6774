/*
 * A one-shot pickup that gives the player a series of jumps. On contact it hides itself and writes
 * JumpsCount, JumpLength and GravityMultiplier into the Player. It starts the Jumping coroutine
 * only when no jumps were left. CalculateForce returns the launch velocity for a jump of a given
 * distance at the shared Angle.
 */
using UnityEngine;

public class PlatformJumpBonus : PlatformBase
{
    public static float Angle = 80.0f;
    public int JumpsCount = 10;
    public int JumpLength = 2;
    public float GravityMultiplier = 1.0f;

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        if (Visual)
            Visual.gameObject.SetActive(true);
    }

    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == "Player")
        {
            _collider.enabled = false;
            Visual.gameObject.SetActive(false);
            platformLight.enabled = false;

            Player ply = coll.GetComponent<Player>();
            // A player already jumping only gets its counters refilled, so a second Jumping
            // coroutine is not started alongside the first.
            bool wasJumping = ply.JumpsLeft > 0;
            ply.JumpsLeft = JumpsCount;
            ply.JumpLength = JumpLength;
            ply.GravityMultiplier = GravityMultiplier;

            if (!wasJumping)
                ply.StartCoroutine(ply.Jumping(parentRow));
        }
    }

    public static Vector3 CalculateForce(Vector3 startPos, Vector3 destPos, float speedMultiplier = 1.0f)
    {
        float distance = (startPos - destPos).magnitude;
        Vector3 g = GameController.Instance.deafultGravity * speedMultiplier;
        // Projectile range R = v²·sin(2θ)/g solved for v. With distance 2, |g| 9.81 and Angle 80
        // (sin 160° ≈ 0.342), the speed is about sqrt(57.4) ≈ 7.6. speedMultiplier scales g and so
        // raises the speed by its square root.
        float magnitude = Mathf.Sqrt(distance * g.magnitude / Mathf.Sin(2 * Angle * Mathf.Deg2Rad));
        // The velocity points Angle degrees up from +x, turned about the world z axis.
        return Quaternion.AngleAxis(Angle, Vector3.forward) * Vector3.right * magnitude;
    }
}
