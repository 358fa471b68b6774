using UnityEngine;

// the main camera: keeps the target at offset (times ScaleDist); a disabled follower leaves the camera where it is
public class CameraFollower : MonoBehaviour
{
    public Transform target;
    public Vector3 offset = new Vector3(-16, 21, -20);
    public bool smooth;
    public float ScaleDist = 1f;

    [SerializeField] float smoothTime = 0.4f;

    Vector3 velocity;
    float speedUpSmoothTime;
    float speedUpTimeLeft;

    // follows closer (with the smooth time given) for duration seconds, e.g. to catch up with a teleported player
    public void SpeedUpCamera(float time, float duration)
    {
        speedUpSmoothTime = time;
        speedUpTimeLeft = duration;
    }

    void OnEnable()
    {
        velocity = Vector3.zero;
    }

    void LateUpdate()
    {
        if (!target)
        {
            return;
        }

        Vector3 wanted = target.position + offset * ScaleDist;
        if (!smooth)
        {
            transform.position = wanted;
            return;
        }

        float time = smoothTime;
        if (speedUpTimeLeft > 0f)
        {
            speedUpTimeLeft -= Time.deltaTime;
            time = speedUpSmoothTime;
        }
        transform.position = Vector3.SmoothDamp(transform.position, wanted, ref velocity, time);
    }
}
