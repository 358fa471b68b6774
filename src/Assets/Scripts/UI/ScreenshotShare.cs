using System;
using System.Collections;
using UnityEngine;

// a picture of the screen, handed to the native share sheet
public class ScreenshotShare : MonoBehaviour
{
    public Texture2D screenShot;

    public void Init()
    {
        Unload();
    }

    // the picture is taken at the end of the frame, when the frame is drawn
    public void TakeShot(Action onDone)
    {
        StartCoroutine(Capture(onDone));
    }

    IEnumerator Capture(Action onDone)
    {
        yield return new WaitForEndOfFrame();

        Unload();
        screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenShot.Apply();
        if (onDone != null)
        {
            onDone();
        }
    }

    public void FinishShare()
    {
        if (!screenShot)
        {
            Debug.LogWarning("ScreenshotShare: no picture to share");
            return;
        }
        NativeShare.Share(screenShot);
    }

    public void Unload()
    {
        if (screenShot)
        {
            Destroy(screenShot);
        }
        screenShot = null;
    }
}
