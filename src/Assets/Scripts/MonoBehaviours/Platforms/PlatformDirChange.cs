/*
 * A platform holding a new direction and column count. Init only finds the parent PlatformsRow and
 * does not call base Init, and UpdateVisual is overridden to do nothing.
 */
using System;
using UnityEngine;
using Utils;

public class PlatformDirChange : PlatformBase
{
    [NonSerialized]
    public Directions NewDirection;
    [NonSerialized]
    public int NewColsCount;
        
    public override void Init()
    {
        if (transform.parent != null)
        {
            parentRow = transform.parent.GetComponent<PlatformsRow>();
        }
    }
    protected override void UpdateVisual(Color clr, bool forceNoEmission = false)
    {
    }
}
