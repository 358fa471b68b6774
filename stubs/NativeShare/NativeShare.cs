// Stand-in for the native share sheet plugin behind ScreenshotShare: keeps the pictures it was handed to share
// and prints a line; no share sheet opens here.
using System.Collections.Generic;
using UnityEngine;

public static class NativeShare
{
    static List<Texture2D> shared = new List<Texture2D>();

    public static void Share(Texture2D image)
    {
        shared.Add(image);
        Debug.Log("Share: " + (image != null ? "image " + image.width + "x" + image.height : "no image"));
    }

    // tests: the pictures handed to the share sheet, oldest first
    public static IList<Texture2D> Shared
    {
        get { return shared; }
    }
}
