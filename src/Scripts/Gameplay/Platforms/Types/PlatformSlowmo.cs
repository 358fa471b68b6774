/*
 * On player contact, disables its collider and object and asks TimeScaleController to run the game
 * at Timescale for Duration seconds.
 */
using UnityEngine;

public class PlatformSlowmo : PlatformBase
{
    [Space(10)]
    public float Timescale = 0.5f;

    public float Duration = 5.0f;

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
            gameObject.SetActive(false);
            TimeScaleController.Instance.ChangeGameTimescale(Timescale, Duration);
        }
    }
}
