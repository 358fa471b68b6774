// Stand-in for Everyplay (video recording and sharing SDK): keeps the recording state (recording, paused,
// metadata of the video, thumbnails taken) and what it was asked to show; there is no capture, so a
// recorded video holds only its metadata.
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
    public delegate void WasClosedDelegate();
    public delegate void ReadyForRecordingDelegate(bool enabled);

    public static event WasClosedDelegate WasClosed;
    public static event ReadyForRecordingDelegate ReadyForRecording;

    static bool recording;
    static bool paused;
    static Dictionary<string, object> metadata = new Dictionary<string, object>();
    static Texture2D thumbnailTarget;
    static int thumbnailsTaken;
    static int videosRecorded;
    static List<string> shown = new List<string>();

    public static bool IsSupported()
    {
        return true;
    }

    // the device can always record here; no window is closed by a user, so WasClosed and
    // ReadyForRecording are never raised
    public static bool IsReadyForRecording()
    {
        return true;
    }

    public static bool IsRecording()
    {
        return recording;
    }

    public static void StartRecording()
    {
        if (recording)
        {
            return;
        }
        recording = true;
        paused = false;
        metadata.Clear();
        thumbnailsTaken = 0;
        Debug.Log("Everyplay: recording started");
    }

    public static void StopRecording()
    {
        if (!recording)
        {
            return;
        }
        recording = false;
        paused = false;
        videosRecorded++;
        Debug.Log("Everyplay: recording stopped (video " + videosRecorded + ")");
    }

    public static void PauseRecording()
    {
        if (recording)
        {
            paused = true;
        }
    }

    public static void ResumeRecording()
    {
        if (recording)
        {
            paused = false;
        }
    }

    public static void SetMetadata(string key, object val)
    {
        metadata[key] = val;
    }

    public static void SetThumbnailTargetTexture(Texture2D texture)
    {
        thumbnailTarget = texture;
    }

    // a thumbnail of the recording is drawn into the target texture (no pixels here: only counted)
    public static void TakeThumbnail()
    {
        if (recording && thumbnailTarget != null)
        {
            thumbnailsTaken++;
        }
    }

    public static void ShowSharingModal()
    {
        Open("SharingModal");
    }

    public static void Show()
    {
        Open("Everyplay");
    }

    static void Open(string what)
    {
        shown.Add(what);
        Debug.Log("Everyplay: showing " + what);
    }

    // host and tests: what Everyplay holds and was asked to show
    public static IDictionary<string, object> Metadata
    {
        get { return metadata; }
    }

    public static IList<string> Shown
    {
        get { return shown; }
    }

    public static int VideosRecorded
    {
        get { return videosRecorded; }
    }

    public static int ThumbnailsTaken
    {
        get { return thumbnailsTaken; }
    }
}
