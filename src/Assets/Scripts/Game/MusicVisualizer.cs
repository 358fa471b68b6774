using UnityEngine;

// turns the playing music into the height the music platforms (MusicPlatformMover) follow: a kick on each beat
// of the track's tempo (BeatPeriod), timed by the music player's playing time, that decays until the next one
public class MusicVisualizer : MonoBehaviour
{
	public static float MusicVisualValue;
	public static float RandomHeight;
	public static int VisibleMusicPlatformsCount;

	public float BeatPeriod = 0.5f;
	public float BeatHeight = 0.5f;
	public float HeightRandomness;

	int updatedFrame = -1;

	public void Init()
	{
		updatedFrame = -1;
		MusicVisualValue = 0f;
		RandomHeight = HeightRandomness;
	}

	// called by Unity on the scene's visualizer and by SfxController on the level's one: once a frame is enough
	public void Update()
	{
		if (updatedFrame == Time.frameCount)
		{
			return;
		}
		updatedFrame = Time.frameCount;
		RandomHeight = HeightRandomness;

		if (VisibleMusicPlatformsCount <= 0)
		{
			return;
		}

		AudioSource music = SfxController.Instance ? SfxController.Instance.MusicPlayer : null;
		if (!music || !music.isPlaying || BeatPeriod <= 0f)
		{
			MusicVisualValue = 0f;
			return;
		}

		// a kick on every beat that decays until the next one
		float phase = Mathf.Repeat(music.time, BeatPeriod) / BeatPeriod;
		float pulse = 1f - phase;
		MusicVisualValue = BeatHeight * pulse * pulse;
	}
}
