/*
 * Moves the object vertically around its start position to follow
 * MusicVisualizer.MusicVisualValue, adding random jitter up to RandomHeight, and eases toward the
 * target every frame. It also keeps the shared count of visible music platforms.
 */
using UnityEngine;

public class MusicPlatformMover : MonoBehaviour 
{
	Vector3 targetPos, startPosition, vel;

	public float SmoothTime = 0.08f;

	Renderer rnd;

	float prev;

	void Start()
	{
		startPosition = transform.localPosition;
	}

	void Update()
	{
		// The target is recomputed only when the value changes, so the jitter is rolled once per
		// change rather than every frame.
		if (MusicVisualizer.MusicVisualValue != prev)
		{
			prev = MusicVisualizer.MusicVisualValue;

			targetPos = startPosition;
			targetPos.y = startPosition.y + prev;
			float randomHeight = MusicVisualizer.RandomHeight;
			if (randomHeight != 0f)
			{
				targetPos.y += Random.Range(-randomHeight, randomHeight);
			}
		}

		transform.localPosition = Vector3.SmoothDamp(transform.localPosition, targetPos, ref vel, SmoothTime);
	}

    bool isVisible;

	/// <summary>
	/// isVisible keeps each platform counted once, so OnEnable can call this safely. A disabled
	/// mover is not counted.
	/// </summary>
	void OnBecameVisible()
	{
        if (isVisible)
            return;

        if (enabled)
        {
            MusicVisualizer.VisibleMusicPlatformsCount++;
            isVisible = true;
        }
	}

	void OnBecameInvisible()
	{
        if (isVisible)
        {
            MusicVisualizer.VisibleMusicPlatformsCount--;
            if (MusicVisualizer.VisibleMusicPlatformsCount < 0)
            {
                MusicVisualizer.VisibleMusicPlatformsCount = 0;
            }

            isVisible = false;
        }
	}

	void OnDisable()
	{
		OnBecameInvisible();
	}

	/// <summary>
	/// Counts a platform whose renderer is already on screen when it is enabled.
	/// </summary>
	void OnEnable()
	{
		if (!rnd)
			rnd = GetComponent<Renderer>();

		if (rnd && rnd.isVisible)
		{
			OnBecameVisible();
		}
	}
}
