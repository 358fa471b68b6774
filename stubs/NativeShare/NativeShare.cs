// Stand-in for the native share sheet plugin behind ScreenshotShare: keeps what it was handed to share
// (a picture, with subject and text) and prints a line; no share sheet opens here.
using System.Collections.Generic;
using UnityEngine;

public class SharedItem
{
    public Texture2D Image;
    public string Subject;
    public string Text;
}

public static class NativeShare
{
    static List<SharedItem> shared = new List<SharedItem>();

    public static void Share(Texture2D image, string subject, string text)
    {
        var item = new SharedItem();
        item.Image = image;
        item.Subject = subject;
        item.Text = text;
        shared.Add(item);
        Debug.Log("Share: " + (image != null ? "image " + image.width + "x" + image.height : "no image") + " | " + subject + " | " + text);
    }

    // tests: what was handed to the share sheet, oldest first
    public static IList<SharedItem> Shared
    {
        get { return shared; }
    }
}
