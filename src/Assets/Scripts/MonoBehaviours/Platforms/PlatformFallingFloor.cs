/*
 * An empty platform that collapses as part of a connected patch. The first player contact on an
 * untouched plate gathers every PlatformFallingFloor reachable through next, previous, left and
 * right links and sorts them by row ID. Each plate then gets a fall delay that grows with its
 * position in that list, plus random jitter. Each plate's Update turns and scales its falling
 * part's marker toward the target pose over its delay, and drops the falling part when the delay
 * ends. Init restores the marker pose captured on the first Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Transform = UnityEngine.Transform;
using Vector3 = UnityEngine.Vector3;

public class PlatformFallingFloor : PlatformEmpty
{
    bool IsTouched;

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
    }

    public override void Init()
    {
        base.Init();
        AutoSetupLights = false;
        IsTouched = false;
        IsActive = false;
        floor.Clear();
        // -Vector3.one marks the first Init. That call captures the marker's scale and rotation
        // and builds a target rotation with y set to 90; later Inits restore the captured pose.
        if (_startMarkerScale.x < 0)
        {
            _startMarkerScale = fallingPart.Marker.localScale;
            _startMarkerRot = fallingPart.Marker.localRotation;
            var eulers = _startMarkerRot.eulerAngles;
            eulers.y = 90;
            _targetMarkerRot = Quaternion.Euler(eulers);
        }
        else
        {
            fallingPart.Marker.localScale = _startMarkerScale;
            fallingPart.Marker.localRotation = _startMarkerRot;
        }
        delay = timer = 0f;
        IsFalling = false;
    }

    Vector3 _startMarkerScale = -Vector3.one;
    Vector3 _targetMarkerScale = new Vector3(1.5f, 1.5f, 1f);
    Quaternion _startMarkerRot;
    Quaternion _targetMarkerRot;
    float timer;
    float delay;


    protected override void Update()
    {
        base.Update();
        // A positive delay means a fall is pending, and result runs from 0 to 1. Example: with
        // delay 0.5 and timer 0.25, the marker is halfway to its target. Setting delay to 0 ends
        // the animation.
        if (IsTouched && delay > 0f)
        {
            timer += Time.deltaTime;
            float result = timer / delay;
            fallingPart.Marker.localScale = Vector3.Lerp(_startMarkerScale, _targetMarkerScale, result);
            fallingPart.Marker.localRotation = Quaternion.Lerp(_startMarkerRot, _targetMarkerRot, result);
            if (timer >= delay)
            {
                IsFalling = true;
                fallingPart.IsFalling = true;
                IsActive = true;
                delay = 0f;
            }
        }
    }
    
    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == Tags.PLAYER)
        {
            if (IsTouched) return;
            // The patch is gathered once. FindNeighbours marks every plate in it as touched, so
            // later contacts on any of them return early.
            if (floor.Count == 0)
            {
                FindNeighbours(floor, this);
                floor.Sort((a,b) => a.parentRow.ID.CompareTo(b.parentRow.ID));
            }
            for (int i = 0; i < floor.Count; i++)
            {
                PlatformFallingFloor plate = floor[i];
                // The delay grows with the plate's index in the sorted list, not with its row ID.
                // Example: FallDelay 1 at index 3 gives 1 + 3 × 0.04 = 1.12 s, plus up to 0.02 s.
                plate.delay = FallDelay + i * FallingRowOffestDelay +
                              UnityEngine.Random.Range(0f, RandomDelay);
                plate.timer = 0f;
            }
        }
    }

    public List<PlatformFallingFloor> floor = new List<PlatformFallingFloor>();
	public float FallingRowOffestDelay = 0.04f;
	public float RandomDelay = 0.02f;
   

    [NonSerialized]
    public bool IsFalling;
    
    /// <summary>
    /// This is a depth-first flood fill. IsTouched serves as the visited mark, which ends cycles,
    /// and a neighbour that is not a PlatformFallingFloor casts to null and ends that branch.
    /// </summary>
    void FindNeighbours(List<PlatformFallingFloor> list, PlatformFallingFloor item = null)
    {
        if (item == null || item.IsTouched)
        {
            return;
        }
        item.IsTouched = true;
        list.Add(item);
        item.FindNeighbours(list, item.NextPlatform as PlatformFallingFloor);
        item.FindNeighbours(list, item.PreviousPlatform as  PlatformFallingFloor);
        item.FindNeighbours(list, item.LeftPlatform as PlatformFallingFloor);
        item.FindNeighbours(list, item.RightPlatform as PlatformFallingFloor);

    }
    
}
