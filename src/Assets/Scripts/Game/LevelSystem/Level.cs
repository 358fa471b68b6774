/*
 * Holds one level's data: the BlockConfig sequence the Generator uses in order, its music clips
 * and optional title placement. LoadAssets strips the file extension from each music path, loads
 * the clip from Resources, preloads its audio data and picks up the MusicVisualizer. UnloadAssets
 * drops both clips and asks the GameController to clean resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Level : MonoBehaviour
{
    public BlockConfig[] Blocks;
    public int Length;
    [NonSerialized]
    public AudioClip MusicClip;
    [NonSerialized]
    public AudioClip MenuMusicClip;
    public string MusicClipPath;
    public string MenuMusicClipPath;
    [NonSerialized]
    public MusicVisualizer MusicVisualizer;

    public bool IsTutorialLevel;

    public List<GameStateRecord> GameStateRecords = new List<GameStateRecord>();

    [Space(10)]
    public bool UseCustomTitlePos;
    public Vector3 CustomTitlePos;
    public Vector3 CustomTitleRot;

    public void LoadAssets()
    {
        if (MusicClipPath != null && MusicClipPath.Length > 0)
        {
            // The path must contain a dot, since everything from the last dot on is removed before
            // Resources.Load.
            int pos = MusicClipPath.LastIndexOf(@".");
            string audioClipPathWithoutExtension = MusicClipPath.Remove(pos);

            MusicClip = Resources.Load<AudioClip>(audioClipPathWithoutExtension);

            if (MusicClip)
                MusicClip.LoadAudioData();
        }

        if (MenuMusicClipPath != null && MenuMusicClipPath.Length > 0)
        {
            var pos = MenuMusicClipPath.LastIndexOf(@".");
            var path = MenuMusicClipPath.Remove(pos);

            MenuMusicClip = Resources.Load<AudioClip>(path);

            if (MenuMusicClip)
                MenuMusicClip.LoadAudioData();
        }

        MusicVisualizer = GetComponent<MusicVisualizer>();
    }

    public void UnloadAssets()
    {
        // Only runs when a game clip was loaded, and then clears the menu clip as well.
        if (MusicClip)
        {
            MusicClip = null;
            MenuMusicClip = null;
            GameController.Instance.CleanResources();
        }
    }

    public int ColsCountChangeOffset = -1;
}
