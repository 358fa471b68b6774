/*
 * Plays sound effects and music through a static instance, with sound and music switches read from
 * PlayerPrefs in Awake (both default to on). PlaySound falls back to SoundPlayer when no source is
 * given, and turning SoundOn off both blocks new effects and stops those playing. ChangeMusicTrack
 * picks a forced, level or menu clip and chooses which MusicVisualizer Update drives each frame.
 * MuteSound and UnmuteSound are meant to be called as a pair, because the switch value is saved in
 * between.
 */
using System;
using UnityEngine;

public class SfxController : MonoBehaviour
{
	public static SfxController _instance;

	public AudioSource SoundPlayer;
	public AudioSource AudioSrcAccelerator;
	public AudioClip ButtonClickClip;

	[Space(10)]
	public AudioClip DeathSound;
	public AudioClip StartSound;
	public AudioClip[] PlayerMoveSounds;
	public AudioClip AccelSound;
	public AudioClip DeaccSound;
	public AudioClip FinishSound;

	[Space(10)]
	public MusicVisualizer gloabalMusicVisualizer;
	/// <summary>
	/// Points at either gloabalMusicVisualizer or the current level's own visualizer, as chosen by
	/// ChangeMusicTrack.
	/// </summary>
	MusicVisualizer currentMusicVisualizer;
	public AudioSource MusicPlayer;
	public AudioClip[] MusicClips;
	public string[] MusicClipsNames;

	public AudioClip MenuMusicClip;
	public AudioClip ForceMusicClip;

	/// <summary>
	/// Holds the SoundOn value that MuteSound replaced, so UnmuteSound can restore the player's
	/// setting.
	/// </summary>
	private bool premuteSoundValue = false;

	public static SfxController Instance { 
		get { return _instance; }
	}

	public SfxController() {
		_instance = this;
	}

	private bool _soundOn = true;
	public bool SoundOn {
		set {
			_soundOn = value;
			// Reads GameController.Instance.envController, so GameController must already exist
			// when Awake first assigns this property.
			if (GameController.Instance.envController.CurrentWeatherEffect) {
				GameController.Instance.envController.CurrentWeatherEffect.Mute(!_soundOn);
			}
			if( !_soundOn ) {
				StopSound();
				StopSound(AudioSrcAccelerator);
			}
		}
		get { return _soundOn; }
	}
	private bool _MusicOn = true;
	public bool MusicOn {
		set {
			_MusicOn = value;
			// Music is muted, not stopped, so turning it back on resumes the track where it was.
			MusicPlayer.mute = !_MusicOn;
		}

		get { return _MusicOn; }
	}

	void Update() {
		if (currentMusicVisualizer && currentMusicVisualizer.enabled) {
			currentMusicVisualizer.Update ();
		}
	}

	public static void PlaySound(AudioClip[] clips, AudioSource audioSrc = null, bool interrupt = true, bool loop = false){
		if( !Instance.SoundOn || clips == null || clips.Length == 0){
			return;
		}
		
		// The upper bound of the int Random.Range is exclusive, so 3 clips give an index from 0 to
		// 2.
		AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
		PlaySound(clip, audioSrc, interrupt, loop );
	}

	public static void PlaySound(AudioClip clip, AudioSource audioSrc = null, bool interrupt = true, bool loop = false){
		if( !Instance.SoundOn || clip == null ){
			return;
		}
		
		bool playOneShot = false;
		// With no source given, a non-looping clip plays as a one-shot on SoundPlayer, while a
		// looping clip is assigned to SoundPlayer as its clip.
		if( audioSrc == null ){
			playOneShot = !loop;
			audioSrc = _instance.SoundPlayer;
		}

		if( audioSrc.isPlaying ){
			if( interrupt ){
				audioSrc.Stop();
			} else {
				return;
			}
		}

		if (playOneShot){
			audioSrc.PlayOneShot(clip);
		} else {
			audioSrc.clip = clip;
			audioSrc.loop = loop;
			audioSrc.Play();
		}
	}

	public static void StopSound(AudioSource audioSrc = null) {
		if( audioSrc == null ) {
			audioSrc = _instance.SoundPlayer;
		}
		audioSrc.Stop();
		// Clears loop so a later Play on the same source does not repeat.
		audioSrc.loop = false;
	}

	void Awake() {
		SoundOn = System.Convert.ToBoolean(PlayerPrefs.GetInt("settings_sound", 1));
		MusicOn = System.Convert.ToBoolean(PlayerPrefs.GetInt("settings_music", 1));
	}

	public void ChangeMusicTrack(bool ingame, bool interrupt = true) {
		if (!interrupt && MusicPlayer.isPlaying) {
			return;
		}

		AudioClip newClip = null;
		bool forcePlay = true;
		if (ingame) {
			gloabalMusicVisualizer.gameObject.SetActive(true);
			currentMusicVisualizer = gloabalMusicVisualizer;
			// A forced clip overrides the level music and keeps the global visualizer active.
			if (ForceMusicClip) {
				MusicPlayer.clip = ForceMusicClip;
			} else {
				Level level = GameController.Instance.Spawn.CurrentLevel;
				if (level) {
					newClip = level.MusicClip;
				}
				// The level's visualizer replaces the global one only if the level has both a clip
				// and an enabled visualizer; with no level, newClip stays null and the right side
				// is never evaluated.
				if (newClip && level.MusicVisualizer && level.MusicVisualizer.enabled) {
					level.MusicVisualizer.Init ();
					gloabalMusicVisualizer.gameObject.SetActive(false);
					currentMusicVisualizer = level.MusicVisualizer;
				}
				MusicPlayer.clip = newClip;
			}
		} else {
			AudioClip menuClip = MenuMusicClip;
			if (GameController.Instance.Spawn.CurrentLevel && GameController.Instance.Spawn.CurrentLevel.MenuMusicClip) {
				menuClip = GameController.Instance.Spawn.CurrentLevel.MenuMusicClip;
			}
			// If the menu clip is already loaded, it is not restarted, so menu music carries on
			// across screens.
			if (menuClip != MusicPlayer.clip) {
				MusicPlayer.clip = menuClip;
			} else {
				forcePlay = false;
			}
		}

		// With music off, the clip is still assigned but not played, so turning music on later has
		// a track ready.
		if (forcePlay && MusicOn) {
			MusicPlayer.Play ();
		}
	}

	public void StopMusic() {
		MusicPlayer.Stop ();
		MusicPlayer.clip = null;
	}
	
	public void MuteMusic() {
		MusicPlayer.mute = true;
	}

	public void UnmuteMusic() {
		// Restores the mute state from the MusicOn setting instead of always unmuting.
		MusicPlayer.mute = !MusicOn;
	}

	public void MuteSound() {
		premuteSoundValue = SoundOn;
		SoundOn = false;
	}
	
	public void UnmuteSound() {
		SoundOn = premuteSoundValue;
	}

	public void Pause() {
		AudioListener.pause = true;
	}
	
	public void Unpause() {
		AudioListener.pause = false;
	}

	public void PlayButtonClick()
	{
		if (SoundOn) {
			SoundPlayer.PlayOneShot (ButtonClickClip);
		}
	}
}
