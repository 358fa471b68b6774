// The start (host side): the game's first scene, the splash screen -- a camera and the SplashScreen that
// loads the game scene by its name (as registered in the build settings).
using UnityEngine;

public static class SplashScene
{
    /// <summary>
    /// These names must match the names Session registers the scenes under, since the splash loads
    /// the game scene by name.
    /// </summary>
    public const string Name = "Splash";
    public const string GameSceneName = "Game";

    public static void Build()
    {
        GameObject cam = new GameObject("Main Camera");
        // MainCamera is one of the tags ProjectSettings defines.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>().backgroundColor = Color.black;

        var splash = new GameObject("SplashScreen").AddComponent<SplashScreen>();
        splash.sceneToLoad = GameSceneName;
    }
}
