/*
 * An entry teleport that emits pooled PlatformMovingForward obstacles. StartRising waits
 * InitialInterval, spawns one, then repeats every Interval until Count are out. Each obstacle is
 * parented to this row, offset, given movingSpeed when nonzero, initialised and armed. Init turns
 * the teleport 180 degrees when the resulting speed is positive.
 */
using UnityEngine;

public class PlatformTeleportSpawner : PlatformTeleport
{
    [Space(10)]
    public PlatformMovingForward movingPrefab;
    [HideInInspector]
    public float movingSpeed;
    public float InitialInterval;
    public float Interval = 1.0f;
    public int Count = 3;

    private int counter;
    private Coroutine spawnCoroutine;

    public override void ResetToInitialState()
    {
        base.ResetToInitialState();
        if(spawnCoroutine != null)
            StopCoroutine(spawnCoroutine);
    }

    public override void Init()
    {
        base.Init();
        // Reads as movingSpeed > 0 || (movingSpeed == 0 && prefab Speed > 0), so the prefab's
        // speed decides only when no override is set.
        if (movingSpeed > 0 || movingSpeed == 0 && movingPrefab.Speed > 0)
            transform.Rotate(new Vector3(0, 180, 0));
    }

    public override void StartRising(int riseOffset = 0)
    {
        base.StartRising(riseOffset);

        counter = 0;
        
        Debug.LogWarning("USE COROUTINE MANAGER");
        spawnCoroutine =  StartCoroutine(Timer.Start(InitialInterval, false, () => {
            Spawn();
            // After the first spawn, the repeating coroutine replaces the initial one in
            // spawnCoroutine.
            spawnCoroutine = StartCoroutine(Timer.Start(Interval, true, Spawn));
        }));
    }

    void Spawn()
    {
        // Checked before spawning: with Count 3, the first three calls spawn and the fourth stops
        // the repeating coroutine.
        if(spawnCoroutine != null && counter >= Count)
        {
            StopCoroutine(spawnCoroutine);
            return;
        }

        PlatformMoving obstacle = ObjectsPool.Spawn(movingPrefab.gameObject, transform.position).GetComponent<PlatformMoving>();
        if (movingSpeed != 0)
            obstacle.Speed = movingSpeed;
        obstacle.transform.SetParent(parentRow.transform);
        // The offset is applied in row-local space after parenting, and the rotation is reset to
        // the row's.
        obstacle.transform.localPosition += obstacle.spawnOffest;
        obstacle.transform.localRotation = Quaternion.identity;
        obstacle.Init();
        // For a PlatformMovingForward this only arms the obstacle; it moves once a player touches
        // it.
        obstacle.StartRising();
        ps.Play();

        if (outSoundClip)
            SfxController.PlaySound(outSoundClip, AudioSrc, true, false);

        counter++;
    }
}
