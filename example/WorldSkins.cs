// The start (host side): the skins (Player prefabs under Resources "Skins/"), the themes they name
// (Resources "Themes/") with their background objects, sky and obstacle look, and the rain weather.
//
//   ID   prefab        label   rating   rarity     environment  colour corr.  level           theme
//   0    PlayerCube    Cube    Easy     Common     Default      None          Level_Cube      -
//   300  PlayerTutor   Tutor   Easy     Common     Day          None          Level_Tutorial  City
//   1    PlayerSunset  Sunset  Normal   Rare       Sunset       Custom        Level_Sunset    City
//   2    PlayerMoon    Moon    Hard     Epic       Moon         BW            Level_Moon      Space
//   3    PlayerRain    Rain    Normal   Rare       Day + rain   Sepia         Level_Rain      -
//   4    PlayerAbyss   Abyss   Extreme  Legendary  Underwater   None          Level_Abyss     Space
//   5    PlayerComet   Comet   Hard     Epic       Day          None          - (endless)     City
using UnityEngine;
using UnityStandIn;

public partial class World
{
    // [0] is the first skin (GameController.InitialSkinID); the scene's player is made from it
    static Player[] skinPrefabs;
    static WeatherEffect rainEffect;

    static void BuildThemes()
    {
        // a city by day: lamps at the turns, houses beside the track, a moving sky picture
        GameObject city = Prefab("City");
        ThemePlane plane = city.AddComponent<ThemePlane>();
        plane.Lamp = Lamp("CityLamp", new Color(1f, 0.8f, 0.5f));
        plane.DisableLamp = false;
        plane.SkyTexture = new Texture2D(512, 512);
        plane.SkySpeed = new Vector2(0.01f, 0f);
        plane.SkyScale = new Vector3(32f, 43f, 1f);
        plane.SkyStopOnPlayerStand = false;
        plane.UseSkyColor = true;
        plane.SkyColor = new Color(0.75f, 0.85f, 1f);
        plane.backgroundObjects = new GameObject[]
        {
            Background("HouseLow", new Vector3(3f, 4f, 3f), Mat("House", new Color(0.9f, 0.8f, 0.7f))),
            Background("HouseHigh", new Vector3(3f, 10f, 3f), Mat("Tower", new Color(0.7f, 0.75f, 0.85f))),
        };
        plane.bgObjectDistanceMin = 8;
        plane.bgObjectDistanceMax = 16;
        plane.bgObjectsMaxCount = 6;
        Host.Register("Themes/City", city);

        // space: no lamps, a star sky of its own that stops when the player stands, UFOs as obstacles, planets
        GameObject space = Prefab("Space");
        ThemeSpace sp = space.AddComponent<ThemeSpace>();
        sp.DisableLamp = true;
        sp.SkyPrefab = SpaceSky();
        sp.SkySpeed = new Vector2(0.002f, 0.001f);
        sp.SkyStopOnPlayerStand = true;
        sp.DisableDayShadows = true;
        sp.ObstacleVisual = Ufo();
        sp.KeepObstacleDefaultColors = true;
        sp.rotateObstacle = true;
        sp.backgroundObjects = new GameObject[]
        {
            Background("Planet", new Vector3(6f, 6f, 6f), Mat("Planet", new Color(0.8f, 0.4f, 0.3f), "Legacy Shaders/Self-Illumin/Diffuse")),
            Background("Asteroid", new Vector3(2f, 1.5f, 2.5f), Mat("Asteroid", new Color(0.4f, 0.4f, 0.45f))),
        };
        sp.bgObjectDistanceMin = 12;
        sp.bgObjectDistanceMax = 24;
        sp.bgObjectsMaxCount = 4;
        Host.Register("Themes/Space", space);

        // rain over the camera (EnvironmentController lights a rainy day with RainSun: the name starts with "Rain")
        GameObject rain = Prefab("Rain");
        rainEffect = rain.AddComponent<WeatherEffect>();
        rainEffect.AssignToCamera = true;
        Particles(rain, "Drops", true).transform.localPosition = new Vector3(0, 10, 10);
        AudioSource rainSound = rain.AddComponent<AudioSource>();
        rainSound.clip = Host.Sound("rain_loop", 10f);
        rainSound.loop = true;
    }

    static void BuildSkins()
    {
        Player cube = NewSkin<Player>(0, "PlayerCube", "Cube", SkinRating.Easy, SkinRarity.Common, EnvironmentType.Default,
            "Level_Cube", null, Mat("Cube", new Color(0.2f, 0.9f, 1f), "Legacy Shaders/Self-Illumin/Diffuse"));
        cube.SortingOrder = 0;

        Player tutor = NewSkin<Player>(300, "PlayerTutor", "Tutor", SkinRating.Easy, SkinRarity.Common, EnvironmentType.Day,
            "Level_Tutorial", "City", Mat("Tutor", new Color(1f, 0.85f, 0.2f)));
        tutor.SortingOrder = 1;

        Player sunset = NewSkin<Player>(1, "PlayerSunset", "Sunset", SkinRating.Normal, SkinRarity.Rare, EnvironmentType.Sunset,
            "Level_Sunset", "City", Mat("Sunset", new Color(1f, 0.45f, 0.2f)));
        sunset.SortingOrder = 2;
        sunset.ColorCorrection = ColorCorrectionType.Custom;
        sunset.ColorCorrectionColor = new Color(1f, 0.85f, 0.7f);
        sunset.HasTurnAnimation = true;
        SetSerialized(sunset, "ColorSchemasIndices", "1");
        // a ribbon behind the player (CustomTrail builds its mesh)
        GameObject ribbon = Node("Ribbon", sunset.TrailsContainer.gameObject, Vector3.zero);
        Shape(ribbon, Mat("Ribbon", new Color(1f, 0.6f, 0.3f, 0.6f), "Unlit/Transparent"));
        CustomTrail trail = ribbon.AddComponent<CustomTrail>();
        trail.time = 0.5f;
        trail.heightStart = 0.4f;
        trail.alwaysUp = true;
        trail.DirectionVector = Vector3.up;

        Player moon = NewSkin<Player>(2, "PlayerMoon", "Moon", SkinRating.Hard, SkinRarity.Epic, EnvironmentType.Moon,
            "Level_Moon", "Space", Mat("Moon", new Color(0.85f, 0.85f, 0.95f), "Legacy Shaders/Self-Illumin/Diffuse"));
        moon.SortingOrder = 3;
        moon.ColorCorrection = ColorCorrectionType.BW;
        moon.HasFlightAnimation = true;
        SetSerialized(moon, "ColorSchemasIndices", "0,2");

        PlayerFootprints rain = (PlayerFootprints)NewSkin<PlayerFootprints>(3, "PlayerRain", "Rain", SkinRating.Normal, SkinRarity.Rare,
            EnvironmentType.Day, "Level_Rain", null, Mat("Rain", new Color(0.3f, 0.5f, 0.9f)));
        rain.SortingOrder = 4;
        rain.ColorCorrection = ColorCorrectionType.Sepia;
        rain.WeatherEffectPrefab = rainEffect;
        rain.footprintPrefab = footprint;
        rain.delay = 0.2f;

        Player abyss = NewSkin<Player>(4, "PlayerAbyss", "Abyss", SkinRating.Extreme, SkinRarity.Legendary, EnvironmentType.Underwater,
            "Level_Abyss", "Space", Mat("Abyss", new Color(0.1f, 0.9f, 0.6f), "Legacy Shaders/Self-Illumin/Diffuse"));
        abyss.SortingOrder = 5;
        abyss.CameraBackground = new Color(0.02f, 0.1f, 0.2f);
        abyss.EnableDayLights = true;

        // no level: the endless track of the Spawner's Generator
        Player comet = NewSkin<Player>(5, "PlayerComet", "Comet", SkinRating.Hard, SkinRarity.Epic, EnvironmentType.Day,
            null, "City", Mat("Comet", new Color(0.95f, 0.3f, 0.6f)));
        comet.SortingOrder = 6;

        skinPrefabs = new Player[] { cube, tutor, sunset, moon, rain, abyss, comet };
    }

    // a skin: the Player with its body, collider, sound and animator; "Visual" (the look), "Trails",
    // the death and lava particles and the player's light
    static Player NewSkin<T>(int id, string name, string label, SkinRating rating, SkinRarity rarity, EnvironmentType env,
        string level, string theme, Material body) where T : Player
    {
        GameObject go = Prefab(name);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Players");
        T p = go.AddComponent<T>();
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = false;
        rb.freezeRotation = true;
        rb.mass = 1f;
        // reaches down to the platform's top (the player's centre is 0.6 above the platform's)
        Box(go, Vector3.zero, new Vector3(0.6f, 1.2f, 0.6f), true);
        AudioSource audio = go.AddComponent<AudioSource>();
        Animated(go,
            Host.Clip("Idle", 1f, true),
            Host.Clip("Run", 0.5f, true),
            Host.Clip("TurnLeft", 0.3f, false),
            Host.Clip("TurnRight", 0.3f, false),
            Host.Clip("Fly", 1f, true));

        GameObject visual = Node("Visual", go, Vector3.zero);
        visual.transform.localScale = new Vector3(0.6f, 0.8f, 0.6f);
        Shape(visual, body);

        GameObject trails = Node("Trails", go, new Vector3(-0.3f, -0.3f, 0));
        TrailRenderer streak = Node("Trail", trails, Vector3.zero).AddComponent<TrailRenderer>();
        streak.sharedMaterial = Mat(label + "Trail", new Color(body.color.r, body.color.g, body.color.b, 0.5f), "Unlit/Transparent");
        Particles(trails, "Sparks", false);

        ParticleSystem death = Particles(go, "DeathParticles", false);
        Light light = PointLight(go, "PlayerLight", new Vector3(0, 1.5f, 0), body.color, 2f, 4f);
        ParticleSystem lava = Particles(go, "LavaEffect", false);
        lava.transform.localPosition = new Vector3(0, -0.4f, 0);

        p.ID = id;
        p.Label = label;
        p.Rating = rating;
        p.Rarity = rarity;
        p.env = env;
        p.ColorCorrection = ColorCorrectionType.None;
        p.CameraBackground = Color.black;
        p.LevelPath = level == null ? string.Empty : "Levels/" + level;
        p.ThemePath = theme == null ? string.Empty : "Themes/" + theme;
        p.PurchaseIds = new SkinPurchaseIDs();
        p.PurchaseIds.AndroidPurchaseID = "skin_" + label.ToLower();
        p.PurchaseIds.IOSPurchaseID = "skin_" + label.ToLower();
        p.AchievementIds = new GamecenterIDs();
        p.AchievementIds.AndroidId = "achievement_skin_" + label.ToLower();
        p.IsUnlocked = false;
        p.CollectedCrystalsPos = 0;
        p.CollectedCrystalsMax = 0;
        p.DropWeight = 1;
        p.Speed = 5f;
        p.SwipeLen = 0.03f;
        p.FlightAnimationSpeed = 1f;
        p.DisableParticleTrailAtStart = true;
        p.MoveSounds = new AudioClip[0];
        p.audioSrc = audio;
        p.DeathParticleSystem = death;
        p.LavaParticleSystem = lava;
        p.playerLight = light;
        p.TrailsContainer = trails.transform;
        Host.Register("Skins/" + name, go);
        return p;
    }

    // a background object: its bounds (BackgroundObject.totalBound, in the prefab's space) around its look
    static GameObject Background(string name, Vector3 size, Material look)
    {
        GameObject go = Prefab(name);
        GameObject visual = Node("Visual", go, new Vector3(0, size.y / 2f - 2f, 0));
        visual.transform.localScale = size;
        Shape(visual, look);
        var bg = go.AddComponent<BackgroundObject>();
        bg.visualTransform = visual.transform;
        bg.totalBound = new Bounds(visual.transform.localPosition, size);
        return go;
    }

    static GameObject Lamp(string name, Color color)
    {
        GameObject go = Prefab(name);
        GameObject post = Node("Post", go, new Vector3(0, 3, 0));
        post.transform.localScale = new Vector3(0.15f, 6f, 0.15f);
        Shape(post, matLamp);
        PointLight(go, "Light", new Vector3(0, 6.3f, 0), color, 2.5f, 15f);
        return go;
    }

    static GameObject SpaceSky()
    {
        GameObject go = Prefab("SpaceSky");
        GameObject stars = Node("Stars", go, new Vector3(0, 0, 90));
        stars.transform.localScale = new Vector3(40f, 50f, 1f);
        Shape(stars, Mat("Stars", Color.white, "Unlit/Texture"));
        stars.AddComponent<SkyMover>().speed = new Vector2(0.002f, 0.001f);
        GameObject dust = Node("Nebula", go, new Vector3(0, 0, 85));
        dust.transform.localScale = new Vector3(40f, 50f, 1f);
        Shape(dust, Mat("Nebula", new Color(0.5f, 0.3f, 0.8f, 0.3f), "Unlit/Transparent"));
        dust.AddComponent<SkyMover>().speed = new Vector2(0.004f, 0f);
        return go;
    }

    static GameObject Ufo()
    {
        GameObject go = Prefab("UfoVisual");
        go.transform.localScale = new Vector3(0.9f, 0.4f, 0.9f);
        Shape(go, Mat("Ufo", new Color(0.6f, 1f, 0.6f), "Legacy Shaders/Self-Illumin/Diffuse"));
        return go;
    }
}
