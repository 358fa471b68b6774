using System;
using System.IO;
using UnityStandIn;

// boots the example's scene -- the program as the game joins it -- in a temp save folder
static class Boot
{
    public static Session Fresh()
    {
        // Each fresh session gets its own new folder, so nothing saved by another test is read.
        var dir = Path.Combine(Path.GetTempPath(), "runner-tests", Guid.NewGuid().ToString("N"));
        return new Session(dir, true);
    }

    // the next start of the game on the same device
    public static Session Again(Session before)
    {
        before.Quit();
        // The same save folder again, so what the earlier session saved is loaded on this start.
        return new Session(before.SaveFolder, false);
    }

    // from the first screen through the claw machine to the first skin (the tutorial skin), ready to play
    public static Session WithFirstSkin()
    {
        var s = Fresh();
        s.Do("click btn_first_play");
        s.Do("wait 4");
        return s;
    }

    // the developer panel, whose button the start (a release build) leaves hidden: shown by the test's own call
    public static void DevPanel(Session s)
    {
        foreach (var go in Host.SceneObjects()) if (go.name == "btn_dev") go.SetActive(true);
        s.Do("click btn_dev");
    }
}
