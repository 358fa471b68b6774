// Stand-in for the native share sheet plugin behind ScreenshotShare: keeps what it was handed to share
// (a picture or a file, with subject and text) and prints a line; no share sheet opens here.
using System.Collections.Generic;
using UnityEngine;

public class SharedItem
{
    public Texture2D Image;
    public string FilePath;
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
        Add(item, image != null ? "image " + image.width + "x" + image.height : "no image");
    }

    public static void Share(string filePath, string subject, string text)
    {
        var item = new SharedItem();
        item.FilePath = filePath;
        item.Subject = subject;
        item.Text = text;
        Add(item, "file " + filePath);
    }

    static void Add(SharedItem item, string what)
    {
        shared.Add(item);
        Debug.Log("Share: " + what + " | " + item.Subject + " | " + item.Text);
    }

    // tests: what was handed to the share sheet, oldest first
    public static IList<SharedItem> Shared
    {
        get { return shared; }
    }
}
