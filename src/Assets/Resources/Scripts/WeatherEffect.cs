using UnityEngine;

// a weather effect (rain, snow...) of a skin: its particle systems run with the game, its sound follows the sound
// setting; it hangs on the player or on the camera (AssignToCamera) at the offset its prefab has
public class WeatherEffect : MonoBehaviour
{
	public bool AssignToCamera;

	ParticleSystem[] particles;
	AudioSource[] sounds;
	Vector3 startLocalPosition;
	Quaternion startRotation;
	bool isMuted;
	bool isRunning;

	void Awake()
	{
		Collect();
	}

	void Collect()
	{
		if (particles != null)
		{
			return;
		}
		particles = GetComponentsInChildren<ParticleSystem>(true);
		sounds = GetComponentsInChildren<AudioSource>(true);
		startLocalPosition = transform.localPosition;
		startRotation = transform.rotation;
	}

	public void Mute(bool mute)
	{
		Collect();
		isMuted = mute;
		UpdateSounds();
	}

	// back to the start: at its offset from what carries it, particles cleared and falling again
	public void Reset()
	{
		Collect();
		transform.localPosition = startLocalPosition;
		transform.rotation = startRotation;
		foreach (ParticleSystem ps in particles)
		{
			ps.Stop();
			ps.Clear();
		}
		Run(true);
	}

	// the weather keeps its own world direction when the player turns
	public void OnPlayerChangedDirection()
	{
		Collect();
		transform.rotation = startRotation;
	}

	public void OnPlayerStops()
	{
		Run(false);
	}

	public void OnGameStarts()
	{
		Run(true);
	}

	public void OnPlayerStartMoving()
	{
		Run(true);
	}

	void Run(bool run)
	{
		Collect();
		isRunning = run;
		foreach (ParticleSystem ps in particles)
		{
			if (run && !ps.isPlaying)
			{
				ps.Play();
			}
			else if (!run)
			{
				ps.Stop();
			}
		}
		UpdateSounds();
	}

	void UpdateSounds()
	{
		foreach (AudioSource s in sounds)
		{
			s.mute = isMuted;
			if (isRunning && !s.isPlaying && s.clip)
			{
				s.loop = true;
				s.Play();
			}
			else if (!isRunning && s.isPlaying)
			{
				s.Stop();
			}
		}
	}
}
