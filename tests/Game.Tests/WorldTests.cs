using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class WorldTests
{
    // the objects beside the track: name -> offset from the row they were placed at
    static List<KeyValuePair<string, Vector3>> Backgrounds()
    {
        var list = new List<KeyValuePair<string, Vector3>>();
        var container = GameController.Instance.Spawn.BackgroundsContainer;
        for (int i = 0; i < container.childCount; i++)
        {
            var t = container.GetChild(i);
            var bg = t.GetComponent<BackgroundObject>();
            // Only active children are counted; inactive ones are not shown beside the track.
            if (t.gameObject.activeSelf)
            {
                // "(Clone)" is stripped so names match the prefab names, and the offset is taken
                // from the object's own row.
                list.Add(new KeyValuePair<string, Vector3>(t.name.Replace("(Clone)", ""), t.position - bg.spawnedInRow.transform.position));
            }
        }
        return list;
    }

    [Fact]
    public void EachMainSkinSwitchesItsEnvironment()
    {
        var s = Boot.WithFirstSkin();
        var game = GameController.Instance;
        var env = game.envController;
        var titleLight = game.Title.GetComponentInChildren<Light>(true);

        // the tutorial skin: a day in the city -- the sun, the city's sky picture, houses beside the track
        Assert.False(EnvironmentController.NightMode);
        Assert.True(env.Sun.gameObject.activeSelf);
        Assert.False(env.MoonSun.gameObject.activeSelf);
        Assert.Equal(env.AmbienColorDay, RenderSettings.ambientSkyColor);
        Assert.True(env.Sky.activeSelf);
        // The cast throws unless the tutorial skin's theme is a ThemePlane.
        Assert.Same(((ThemePlane)env.theme).SkyTexture, env.SkyMover.GetComponent<Renderer>().material.mainTexture);
        Assert.False(titleLight.enabled);
        // houses stand beside the track (ThemePlane), planets float far below it (ThemeSpace)
        Assert.Contains(Backgrounds(), b => b.Key == "HouseLow");
        // No house stands between -4 and 6 on z from its row, so the track stays clear.
        Assert.All(Backgrounds(), b => Assert.True(b.Value.z <= -4f || b.Value.z >= 6f, b.Key + " at " + b.Value));
        Assert.Null(env.CurrentWeatherEffect);

        // the moon: night, its own light, the space sky standing still while the player stands, greyscale,
        // the title lit, planets instead of houses
        game.ChangeSkin(2);
        // The environment switch takes effect after a short wait.
        s.Do("wait 0.5");
        Assert.True(EnvironmentController.NightMode);
        Assert.True(env.MoonSun.gameObject.activeSelf);
        Assert.False(env.Sun.gameObject.activeSelf);
        Assert.Equal(env.AmbienColorNight, RenderSettings.ambientSkyColor);
        Assert.Equal("SpaceSky(Clone)", env.Sky.name);
        // The sky does not scroll while the player stands.
        Assert.False(env.SkyMover.enabled);
        Assert.True(env.myGreyscale.enabled);
        Assert.True(titleLight.enabled);
        Assert.NotEmpty(Backgrounds());
        // Every background is a planet or an asteroid at least 13 units below its row.
        Assert.All(Backgrounds(), b => Assert.True((b.Key == "Planet" || b.Key == "Asteroid") && b.Value.y <= -13f, b.Key + " at " + b.Value));

        // rain: a rainy day (RainSun), the rain over the camera, sepia and its obstacle colours, no theme
        game.ChangeSkin(3);
        s.Do("wait 0.5");
        Assert.False(EnvironmentController.NightMode);
        Assert.True(env.RainSun.gameObject.activeSelf);
        Assert.False(env.Sun.gameObject.activeSelf);
        Assert.False(env.Sky.activeSelf);
        Assert.Equal("Rain(Clone)", env.CurrentWeatherEffect.name);
        // The rain is parented to the camera, so it follows the view.
        Assert.Same(Camera.main.transform, env.CurrentWeatherEffect.transform.parent);
        Assert.True(env.mySepia.enabled);
        Assert.False(env.myGreyscale.enabled);
        Assert.Equal(2, EnvironmentController.ObstaclesColorShemaIndex);
        // Without a theme, no objects are placed beside the track.
        Assert.Empty(Backgrounds());
    }

    [Fact]
    public void SpaceSkyScrollsOnlyWhileThePlayerRuns()
    {
        var s = Boot.WithFirstSkin();
        var game = GameController.Instance;
        game.ChangeSkin(4);
        s.Do("wait 0.5");
        SkyMover[] movers = game.envController.Sky.GetComponentsInChildren<SkyMover>();
        Material stars = movers[0].GetComponent<Renderer>().material;
        // The space sky has two movers; only the first one's material is sampled.
        Assert.Equal(2, movers.Length);
        Assert.All(movers, m => Assert.False(m.enabled));

        s.Do("click btn_newskin_play_first");
        s.Do("wait 0.3");
        Assert.All(movers, m => Assert.True(m.enabled));
        Vector2 running = stars.mainTextureOffset;
        s.Do("wait 0.2");
        // The texture offset grows on x while the player runs.
        Assert.True(stars.mainTextureOffset.x > running.x);

        // the pillar in the middle column stops him: the sky stands still again
        s.Do("wait 1");
        Assert.True(game.player.IsDead);
        // Once the player is dead, every mover is disabled again.
        Assert.All(movers, m => Assert.False(m.enabled));
    }

    [Fact]
    public void RainFallsWhileThePlayerRunsLeavesFootprintsAndStopsWhenHeDies()
    {
        var s = Boot.WithFirstSkin();
        var game = GameController.Instance;
        game.ChangeSkin(3);
        s.Do("click btn_newskin_play_first");
        s.Do("wait 1");
        WeatherEffect rain = game.envController.CurrentWeatherEffect;
        ParticleSystem drops = rain.GetComponentInChildren<ParticleSystem>();
        AudioSource sound = rain.GetComponent<AudioSource>();
        Assert.True(drops.isPlaying);
        Assert.True(sound.isPlaying);
        // Footprints are placed as children of the platforms.
        Assert.Contains(Host.SceneObjects(), o => o.name == "Footprint(Clone)" && o.activeInHierarchy && o.transform.parent.GetComponent<Platform>() != null);

        // into the gaps of the left column
        s.Do("swipe left");
        s.Do("wait 1.5");
        Assert.True(game.player.IsDead);
        Assert.False(drops.isPlaying);
        Assert.False(sound.isPlaying);
    }

    [Fact]
    public void SunsetMusicMovesTheBarriersBesideTheLaneAndTheJumpShowsWhereHeLands()
    {
        var s = Boot.WithFirstSkin();
        var game = GameController.Instance;
        game.ChangeSkin(1);
        s.Do("click btn_newskin_play_first");
        s.Do("wait 1");
        AudioSource music = SfxController.Instance.MusicPlayer;
        Assert.Same(game.player.level.MusicClip, music.clip);
        // The level's music starts with the run: more than 0.9 s has played after a one-second
        // wait.
        Assert.True(music.time > 0.9f);

        // the risen barriers' visuals follow the beat of the level's visualizer
        var movers = Host.SceneObjects().Select(o => o.GetComponent<MusicPlatformMover>()).Where(m => m != null && m.enabled).ToList();
        Assert.NotEmpty(movers);
        float low = float.MaxValue, high = float.MinValue;
        // Thirty samples about a frame apart (0.0167 s each, near 60 fps) cover half a second.
        for (int i = 0; i < 30; i++)
        {
            s.Do("wait 0.0167");
            low = Mathf.Min(low, movers[0].transform.localPosition.y);
            high = Mathf.Max(high, movers[0].transform.localPosition.y);
        }
        Assert.True(high - low > 0.1f, "the music platform moved " + (high - low));

        // the ribbon trails behind him; bounced over the chasm, a marker shows where he lands
        CustomTrail ribbon = game.player.GetComponentInChildren<CustomTrail>();
        // More than two vertices means the trail mesh has grown since the start.
        Assert.True(ribbon.GetComponent<MeshFilter>().mesh.vertices.Length > 2);
        s.Do("wait 0.6");
        // A height above 1 means he is in the air over the chasm.
        Assert.True(game.player.transform.position.y > 1f);
        Assert.Contains(Host.SceneObjects(), o => o.activeInHierarchy && o.GetComponent<DistanceMarker>() != null
            && o.GetComponent<DistanceMarker>().target == game.player.transform);
    }

    [Fact]
    public void HighGraphicsGiveFullQualityByDayOnly()
    {
        var s = Boot.Again(Boot.WithFirstSkin());
        s.Do("wait 0.5");
        var game = GameController.Instance;
        // a first start saved high graphics: this device is taken for a high quality one
        Assert.False(game.LowGraphicsQuality);
        // By day the quality level is 1 with per-pixel player light.
        Assert.Equal(1, Host.QualityLevel);
        Assert.Equal(LightRenderMode.ForcePixel, game.player.playerLight.renderMode);

        game.ChangeSkin(2);
        // At night the quality level drops to 0, but the player's light stays per pixel.
        Assert.Equal(0, Host.QualityLevel);
        Assert.Equal(LightRenderMode.ForcePixel, game.player.playerLight.renderMode);
    }

    [Fact]
    public void SplashLoadsTheGameSceneAndAnExpiredSkinGetsItsColdBootTime()
    {
        var first = Boot.WithFirstSkin();
        // the skin's time ran out while the game was closed
        PlayerPrefs.SetString("SkinExpireTime", GameSession.NowTime().AddHours(-1).ToString());
        first.Quit();

        var s = new Session(first.SaveFolder, false, true);
        Assert.True(Time.realtimeSinceStartup >= 1f, "the splash is shown its minimum time");
        Assert.DoesNotContain(Host.SceneObjects(), o => o.GetComponent<SplashScreen>() != null);
        Assert.Same(s.Game, GameController.Instance);
        // After a cold start with the time already up, the skin gets 5 to 10 seconds instead of
        // showing times up.
        Assert.InRange(GameSession.TimeLeft.TotalSeconds, 5, 10);
        s.Do("wait 0.5");
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Contains("btn_play", s.Block());
        Assert.DoesNotContain("lbl_timesup", s.Block());
    }
}
