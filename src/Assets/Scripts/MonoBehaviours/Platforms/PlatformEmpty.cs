/*
 * The ordinary floor platform. It draws optional left and right edge lines and a night-mode light,
 * and can fall away after rising. Update runs AutoSetup once a next platform exists; AutoSetup
 * picks which edge lines to show, so two neighbouring empty platforms do not both draw a shared
 * edge, picks which odd columns get lights, and disables the component if the platform has not
 * risen. A rise at RisingDistanceOffset schedules the falling part with a slight random delay when
 * Falling is set. Deactivate forces that fall. ResetToInitialState returns the visual, the falling
 * part and the flags to their start values.
 */
using System;
using UnityEngine;
using Utils;
// наследование позволит задать собственное поведение платформам

public class PlatformEmpty : PlatformBase
{
    [Space(10)]
    public bool LeftLineEnabled;
    public bool RightLineEnabled;
    public Renderer LeftLine;
    public Renderer RightLine;
    public Color LineColor;
    public bool Falling;
    public bool AutoSetupLines;
    public bool AutoSetupLights;
    public float FallDelay;
    protected PlatformEmptyFallingPart fallingPart;
    public AudioClip[] FallingSounds;
    [NonSerialized]
    public bool DontCheckDirection;

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        AutoSetupLines = true;
        RightLineEnabled = LeftLineEnabled = false;
        LeftLine.enabled = false;
        RightLine.enabled = false;
        if (Visual)
        {
            Visual.transform.localPosition = Vector3.zero;
            Visual.SetActive(true);
            if (!fallingPart)
                fallingPart = Visual.GetComponent<PlatformEmptyFallingPart>();
        }
        if (fallingPart)
        {
            fallingPart.Reset();
        }

        // A fall scheduled before the reset is cancelled so it cannot drop the platform
        // afterwards.
        if (fallingCoroutine != null)
            CoroutineManager.Stop(fallingCoroutine);
        enabled = true;
    }
    #region BASE Functions

    public override void Init()
    {
        ApplyTheme();
        if (transform.parent != null)
        {
            parentRow = transform.parent.GetComponent<PlatformsRow>();
        }
        // Outside night mode lights are always off; in night mode the current lightsEnabled value
        // is kept until AutoSetup decides.
        if (!EnvironmentController.NightMode)
            lightsEnabled = false;
        isAutosetuped = false;
        UpdateVisual(LineColor);
        debug_prev = PreviousPlatform;
        debug_next = NextPlatform;
        debug_left = LeftPlatform;
        debug_rigt = RightPlatform;
    }

    protected override void UpdateVisual(Color clr, bool forceNoEmission = false)
    {
        if (LeftLineEnabled)
        {
            LeftLine.enabled = true;
            // Writing sharedMaterial changes the colour for every renderer that uses that
            // material, not only this line.
            LeftLine.sharedMaterial.color = clr;
        }
        else
        {
            LeftLine.enabled = false;
        }
        if (RightLineEnabled)
        {
            RightLine.enabled = true;
            RightLine.sharedMaterial.color = clr;
        }
        else
        {
            RightLine.enabled = false;
        }
        if (lightsEnabled)
        {
            platformLight.enabled = true;
        platformLight.color = LineColor;
        }
        else
        {
            platformLight.enabled = false;
        }
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);
        // Only a rise at RisingDistanceOffset on an active platform schedules a fall and disables
        // Update; other offsets just run the base rise.
        if (riseOffset != RisingDistanceOffset || !IsActive)
        {
            return;
        }

        if (Falling)
        {
            // The delay is FallDelay plus up to 0.07 s of jitter. The callback runs later, so it
            // first checks that the object is still active in the hierarchy.
            fallingCoroutine = CoroutineManager.Create(Timer.Start(FallDelay + UnityEngine.Random.Range(0f, 0.07f), false, () =>
            {
                if (!this.gameObject.activeInHierarchy)
                    return;
                if (fallingPart)
                    fallingPart.IsFalling = true;
                SfxController.PlaySound(FallingSounds, AudioSrc);
            }));
        }
        // Disabling the component stops Update, so AutoSetup no longer runs.
        enabled = false;
    }
    Coroutine fallingCoroutine;
    protected bool isAutosetuped;
    public void AutoSetup()
    {
        // This waits until NextPlatform is set, then runs only once until Init clears
        // isAutosetuped.
        if (isAutosetuped || NextPlatform == null)
            return;
        isAutosetuped = true;

        if (AutoSetupLines)
        {
            RightLineEnabled = LeftLineEnabled = false;
            //set left/right lines visible
            if (RightPlatform && RightPlatform is PlatformEmpty)
            {
                if (!(RightPlatform as PlatformEmpty).LeftLineEnabled)
                    RightLineEnabled = true;
            }
            else
                RightLineEnabled = true;
            if (LeftPlatform && LeftPlatform is PlatformEmpty)
            {
                if (!(LeftPlatform as PlatformEmpty).RightLineEnabled)
                    LeftLineEnabled = true;
            }
            else
                LeftLineEnabled = true;
        }

        if (AutoSetupLights && EnvironmentController.NightMode)
        {
            lightsEnabled = false;
            // Only odd columns can be lit. One is lit when its previous platform is not a
            // PlatformEmpty or is unlit, so a lit previous PlatformEmpty keeps this one dark.
            if (Col % 2 == 1)
            {
                if (!(PreviousPlatform is PlatformEmpty) || !PreviousPlatform.lightsEnabled ||
                    (NextPlatform is PlatformEmpty && !NextPlatform.lightsEnabled && !PreviousPlatform.lightsEnabled))
                    lightsEnabled = true;
            }
        }
        UpdateVisual(LineColor);
        // A platform that has not risen yet stops running Update after setup.
        if (!_ISRISEN)
        {
            enabled = false;
        }
    }
    protected virtual void Update()
    {
        AutoSetup();
    }
    #endregion
    /// <summary>
    /// This only clears IsActive, leaving the platform waiting for a later Activate.
    /// </summary>
    public override void InitInactive()
    {
        IsActive = false;
    }
    public override void Activate()
    {
        IsActive = true;
        StartRising();
    }

    /// <summary>
    /// Falling is set and StartRising runs while IsActive is still true, so a fall can be
    /// scheduled. Only then is the platform marked inactive.
    /// </summary>
    public override void Deactivate()
    {
        Falling = true;
        StartRising();
        IsActive = false;
    }
}
