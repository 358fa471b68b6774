/*
 * Makes chained platforms, linked through NextPlatform and PreviousPlatform, rise and fall one
 * after another in a wave. A zero-offset StartRising walks the chain, points every member at one
 * shared start wave and gives each a timer that is WaveDelay later than the one before. Each
 * finished move ends in OnStopRising, which swaps the target between the bottom and the stored
 * height. Unless DontWaitForWholeLine is set, the start wave counts stopped platforms and
 * reschedules the whole line only once all of them have stopped. While a platform waits at the
 * bottom, Update grows its danger marker across the wait.
 */
using UnityEngine;
using System.Collections;

public class PlatformWave : Platform
{
    public bool StartMoveingUp;
    public float DownPosDuration = 1f;
    public float DownPosDurationFirstTime = 1f;
    public float UpPosDuration = 1f;
    [HideInInspector]
    public float ScaleSpeed = 1f;
    public float WaveDelay = 0.25f;
    /// <summary>
    /// Height captured in Init and restored each time the platform reaches the bottom, so its next
    /// move goes back up.
    /// </summary>
    int storedTargetHeightIndex;
    bool isDownWaiting;
    bool isActivated;

    PlatformWave[] Waves;
    private PlatformWave startWave;

    /// <summary>
    /// Only used on the start-wave instance, where it counts the line's platforms that have stopped
    /// since the last reschedule.
    /// </summary>
    private int platformsStoped;
    private float defaultRiseSpeed;

    public bool DangerMarker;
    public bool EnableDangerMarker;
    float markertimer;

    float waitingTime;
    public bool DontWaitForWholeLine;

    Coroutine currentCoroutine;
    int timerRiseOffset;

    public override void Init()
    {
        emissionEnabled = lightsEnabled = EnvironmentController.NightMode;
        if (currentCoroutine != null)
        {
            CoroutineManager.Stop(currentCoroutine);
        }
        // Cleared here; _startRising sets it to true again right before each rise.
        RiseOnStart = false;
        base.Init();
        storedTargetHeightIndex = TargetRiseHeightIndex;
        stopRising = true;
        distanceMarker.gameObject.SetActive(false);
        isDownWaiting = false;
        isActivated = false;
        defaultRiseSpeed = BaseSpeed;
        Waves = null;
        startWave = null;
        platformsStoped = 0;
        markertimer = waitingTime = 0f;
        currentCoroutine = null;
        timerRiseOffset = 0;
    }

    void Update()
    {
        if (EnableDangerMarker && isDownWaiting && distanceMarker && waitingTime > 0f)
        {
            markertimer += Time.deltaTime;
            // Example: with a 2 s wait, after 0.5 s t is 0.25, so the marker is a quarter of
            // MaxSize; once the timer passes the wait it is clamped to MaxSize.
            float t =  markertimer / waitingTime;
            distanceMarker.transform.localScale =  Vector3.one*t* distanceMarker.MaxSize;
            if (distanceMarker.transform.localScale.x > distanceMarker.MaxSize)
                distanceMarker.transform.localScale = Vector3.one * distanceMarker.MaxSize;
        }
    }

    void SetMarkerToInitState()
    {
        // An already visible marker keeps its current scale instead of snapping back to zero.
        if (distanceMarker.gameObject.activeInHierarchy || !EnableDangerMarker)
        {
            return;
        }
        distanceMarker.gameObject.SetActive(true);
        distanceMarker.transform.localScale = Vector3.zero;
    }

    protected override void OnStopRising()
    {
        CurrentHeightIndex = targetIndex;
        prevHeightIndex = targetIndex;
        float stopTimer;
        // Target index 0 means the platform has just reached the bottom; the other branch means it
        // has just reached the top.
        if (targetIndex == 0)
        {
            
            TargetRiseHeightIndex = storedTargetHeightIndex;
            stopTimer = DownPosDuration;
            isDownWaiting = true;
            waitingTime = 0f;
            SetMarkerToInitState();
            IsBarrier = false;


            if (emissionEnabled)
            {
                render.material = baseMaterial;
                isMaterialEmissionEnabled = false;
            }
            platformLight.enabled = false;
            renderMaterial = baseMaterial;
        }
        else
        {
            // The next move from the top goes down.
            TargetRiseHeightIndex = 0;
            stopTimer = UpPosDuration;
            if (StartMoveingUp)
            {
                BaseSpeed = defaultRiseSpeed;
            }
        }
        // startWave is only assigned by the zero-offset StartRising walk, so the counter lives on
        // that shared instance.
        startWave.platformsStoped++;
        if (DontWaitForWholeLine)
        {
            SetTimer(this, stopTimer, -1);
        }
        else if (startWave.platformsStoped == startWave.Waves.Length)
        {
            // The last platform to stop resets the count and reschedules the line in Waves order.
            // Example: UpPosDuration 1, WaveDelay 0.25 and three platforms give delays of 1, 1.25
            // and 1.5 s.
            startWave.platformsStoped = 0;
            for (int i = 0; i < startWave.Waves.Length; i++)
            {
                var p = startWave.Waves[i];
                SetTimer(p, stopTimer + i * WaveDelay, -1);
            }
        }
    }

    /// <summary>
    /// Performs the actual rise. It hides the marker, and the platform becomes a barrier only when
    /// it is heading above the bottom.
    /// </summary>
    void _startRising(int riseOffset = 0)
    {
        
        RiseOnStart = true;
        base.StartRising(riseOffset);
        isDownWaiting = false;
        if(EnableDangerMarker)
        {
            distanceMarker.gameObject.SetActive(false);
        }
        if (targetIndex > 0)
        {
            IsBarrier = true;
        }
    }

    public override void StartRising(int riseOffset = 0)
    {
        _ISRISEN = true;
        enabled = true;
        _collider.enabled = true;
        // Offset 0 activates the whole line; isActivated makes a repeated call on an already
        // activated platform return early.
        if (riseOffset == 0)
        {
            if (isActivated)
            {
                return;
            }
            defaultRiseSpeed = BaseSpeed;

            PlatformWave w = this;
            float t = 0f;
            // When not starting upward, the walk first goes to the far end through NextPlatform
            // and then comes back through PreviousPlatform, with the first timer set to
            // DownPosDurationFirstTime. When starting upward, it goes forward from this platform
            // with a first delay of 0.
            if (!StartMoveingUp)
            {
                while (w.NextPlatform is PlatformWave)
                {
                    w = w.NextPlatform as PlatformWave;
                }
                t = DownPosDurationFirstTime;
            }

            var startWave = w;
            this.platformsStoped = 0;
            var waves = new System.Collections.Generic.List<PlatformWave>(5);
            // The loop stops at the first neighbour that is not a PlatformWave, because the "as"
            // cast gives null. Example: three platforms, DownPosDurationFirstTime 1 and WaveDelay
            // 0.25 give timers of 1, 1.25 and 1.5 s.
            while (w)
            {
                w.startWave = startWave;
                w.isActivated = true;
                w.isDownWaiting = true;
                w.SetMarkerToInitState();
                SetTimer(w, t, -1);
                waves.Add(w);
                if (!StartMoveingUp)
                {
                    w = w.PreviousPlatform as PlatformWave;
                }
                else
                {
                    w = w.NextPlatform as PlatformWave;
                }
                t += WaveDelay;
            }
            // Only the start wave keeps the member list.
            startWave.Waves = waves.ToArray();
        }
        else
        {
            // A nonzero offset is a single platform's rise. When starting upward, BaseSpeed is
            // twenty times the default only for the _startRising call; otherwise the rise waits
            // DownPosDuration and the offset is carried by the timer.
            isDownWaiting = true;
            if (StartMoveingUp)
            {
                BaseSpeed = defaultRiseSpeed * 20;
                _startRising(riseOffset);
                BaseSpeed = defaultRiseSpeed;
            }
            else
            {
                SetMarkerToInitState();
                SetTimer(this, DownPosDuration, riseOffset);
            }
        }
        isActivated = true;
    }

    IEnumerator coroutineCallback(float duration)
    {
        yield return new WaitForSeconds(duration);
        _startRising(timerRiseOffset);
    }

    /// <summary>
    /// Stops any pending timer on the target first, so each platform has at most one pending rise.
    /// It also restarts the marker timer for the new wait and stores the offset that
    /// coroutineCallback passes to _startRising.
    /// </summary>
    static void SetTimer(PlatformWave target, float time, int riseOffset)
    {
        if (target.currentCoroutine != null)
        {
            CoroutineManager.Stop(target.currentCoroutine);
        }
        target.markertimer = 0f;
        target.waitingTime = time;
        target.timerRiseOffset = riseOffset;
        target.currentCoroutine = CoroutineManager.Create(target.coroutineCallback (time));
    }

    public override void Disable()
    {
        base.Disable();

        // Stops any pending timed rise so a disabled platform does not rise later.
        if (currentCoroutine != null)
        {
            CoroutineManager.Stop(currentCoroutine);
        }
    }

}
