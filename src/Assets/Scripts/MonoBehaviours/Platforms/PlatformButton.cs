/*
 * A pressure button. On first player contact it lowers its visual by 0.3 units and activates or
 * deactivates each platform in ActionPlatforms, according to Action. For an Activate button,
 * StartRising first puts those platforms into their inactive state so the press can bring them up
 * later. Init restores the visual's unpressed position once a press has recorded it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

public class PlatformButton : PlatformBase
{
    public enum ButtonAction
    {
        Activate,
        Deactivate
    }
    public ButtonAction Action;

    private bool isPushed;
    public List<PlatformBase> ActionPlatforms = new List<PlatformBase>(1);
    [NonSerialized]
    public List<Vector2> ActionPlatformsPos = new List<Vector2>(1);
    
    /// <summary>
    /// -Vector3.one means no press has recorded the unpressed position yet, so Init leaves the
    /// visual where it is.
    /// </summary>
    Vector3 VisualUnpressedPos = -Vector3.one;

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
    }

    public override void Init()
    {
        if (VisualUnpressedPos != -Vector3.one)
        {
            Visual.transform.localPosition =  VisualUnpressedPos;
        }
        base.Init();
        isPushed = false;
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        if (Action == ButtonAction.Activate)
        {
            foreach (var platform in ActionPlatforms)
            {
                platform.InitInactive();
            }
        }
    }

    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == Tags.PLAYER)
        {
            // isPushed makes the button fire only once until Init clears it.
            if (isPushed) return;
            OnClick();
        }
    }

	public virtual void OnClick()
    {
        isPushed = true;
        // Stored before the visual is lowered so Init can put it back.
        VisualUnpressedPos = Visual.transform.localPosition;

        Visual.transform.localPosition += new Vector3(0, -0.3f);
        bool activate = Action == ButtonAction.Activate;
        foreach (var platform in ActionPlatforms)
        {
            if (activate)
            {
                platform.Activate();
            }
            else
            {
                platform.Deactivate();
            }
        }
    }
}
