// The start (host side): what the screen shows of the world, as text -- the command `show world`:
// light and sky, weather, colour correction, the title, the objects beside the track, music and trails.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityStandIn;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds a three-line text picture of the running world from GameController.Instance, its
/// EnvironmentController and player, and one pass over the active scene objects. The first line
/// covers light, sky, weather and colour correction. The second counts what stands beside the
/// track. The third covers music, music platforms, trails, footprints and distance markers. Every
/// number goes through F.
/// </summary>
public static class WorldView
{
    public static string Describe()
    {
        var game = GameController.Instance;
        // Without a game controller the answer is this one line, and no other field is read.
        if (game == null) return "world: -\n";
        EnvironmentController env = game.envController;
        Player p = game.player;
        var lights = new List<string>();
        // Each of the five suns that is active in the hierarchy is listed, so several active suns
        // show joined with "+".
        foreach (Light l in new[] { env.Sun, env.SunsetSun, env.MoonSun, env.RainSun, env.UnderwaterSun })
        {
            if (l.gameObject.activeInHierarchy) lights.Add(l.name);
        }
        string sky = "none";
        if (env.Sky && env.Sky.activeInHierarchy)
        {
            sky = env.Sky.name + (env.SkyMover.enabled ? " moving" : " still") + ", offset "
                + F(env.SkyMover.GetComponent<Renderer>().material.mainTextureOffset.x);
        }
        string weather = "none";
        if (env.CurrentWeatherEffect)
        {
            // Only the first particle system is checked, and inactive children count too; the
            // weather reads "falling" only if that system plays and is active.
            var rain = env.CurrentWeatherEffect.GetComponentInChildren<ParticleSystem>(true);
            weather = env.CurrentWeatherEffect.name + (rain && rain.isPlaying && rain.gameObject.activeInHierarchy ? " falling" : " stopped");
        }
        var correction = new List<string>();
        if (env.myColorCor.enabled) correction.Add("colour");
        if (env.myGreyscale.enabled) correction.Add("grey");
        if (env.mySepia.enabled) correction.Add("sepia");
        var titleLight = game.Title.GetComponentInChildren<Light>(true);

        // The sorted dictionary keeps the listed objects in name order.
        var things = new SortedDictionary<string, int>();
        int raised = 0, footprints = 0, markers = 0;
        float beat = 0;
        foreach (GameObject go in Host.SceneObjects())
        {
            if (!go.activeInHierarchy) continue;
            var bg = go.GetComponent<BackgroundObject>();
            // Removing the clone suffix groups every instance of one prefab under its prefab name.
            string name = go.name.Replace("(Clone)", "");
            // This counts background objects other than the spawner's title, and lamps that have a
            // "Light" child; for example, two active HouseLow(Clone) objects give "HouseLow x2".
            if ((bg != null && bg != game.Spawn.Title) || (name.EndsWith("Lamp") && go.transform.Find("Light")))
            {
                things[name] = things.ContainsKey(name) ? things[name] + 1 : 1;
            }
            var mover = go.GetComponent<MusicPlatformMover>();
            if (mover != null && mover.enabled)
            {
                raised++;
                // The beat height is the highest local y of an enabled music platform and starts
                // at 0, so platforms below zero still show 0.
                beat = Mathf.Max(beat, go.transform.localPosition.y);
            }
            if (name == "Footprint") footprints++;
            if (go.GetComponent<DistanceMarker>() != null) markers++;
        }
        var beside = new List<string>();
        foreach (var t in things) beside.Add(t.Key + " x" + t.Value);

        AudioSource music = SfxController.Instance.MusicPlayer;
        var sb = new StringBuilder();
        sb.AppendLine("world: " + (EnvironmentController.NightMode ? "night" : "day") + ", light " + (lights.Count > 0 ? string.Join("+", lights) : "none")
            + ", ambient " + F(RenderSettings.ambientIntensity) + ", sky " + sky + ", weather " + weather
            + ", correction " + (correction.Count > 0 ? string.Join("+", correction) : "none")
            + ", title light " + (titleLight && titleLight.enabled ? "on" : "off")
            + ", graphics " + (game.LowGraphicsQuality ? "low" : "high") + " (player light " + p.playerLight.renderMode + ")");
        sb.AppendLine("beside the track: " + (beside.Count > 0 ? string.Join(", ", beside) : "nothing"));
        sb.AppendLine("music: " + (music.clip && music.isPlaying ? music.clip.name + " at " + F(music.time) + " s" : "none")
            + ", beat " + F(MusicVisualizer.MusicVisualValue) + ", music platforms " + raised + " (up to " + F(beat) + ")"
            + ", trails " + (p.TrailsContainer && p.TrailsContainer.gameObject.activeInHierarchy ? "on" : "off")
            + ", footprints " + footprints + ", distance markers " + markers);
        return sb.ToString();
    }

    /// <summary>
    /// Formats with invariant culture and up to three decimals, for example 0.12345 gives "0.123"
    /// and 2 gives "2".
    /// </summary>
    static string F(float v)
    {
        return v.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
