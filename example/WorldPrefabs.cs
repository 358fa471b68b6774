// The start (host side): the track prefabs -- rows, platforms of every kind, triggers, lamps, the pool --
// as the editor's prefabs hold them. A floor cell is a root of platform size (PlatformScale) with its
// script, collider and tag, its look on the child "Visual"; a thing on a platform (pickup, obstacle,
// teleport...) is a root of scale 1 lifted by spawnOffest, with NeedsSimplePlatform (a platform under it).
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

public partial class World
{
    // a platform is 1 x 0.2 x 1 (Spawner: platformWidth = localScale.z, platformHeight = localScale.y); its
    // centre is the row's height, its top at +0.1, the player's centre at +0.6 (Player.initialYPos)
    static readonly Vector3 PlatformScale = new Vector3(1f, 0.2f, 1f);
    // a floor cell's collider, a little inside the cell so that neighbours do not touch
    static readonly Vector3 FloorCollider = new Vector3(0.98f, 1f, 0.98f);
    // a gap's death trigger (local to PlatformScale): the middle of the cell, 0.4 high around the surface
    static readonly Vector3 GapTrigger = new Vector3(0.5f, 2f, 0.8f);

    static Material matPlatformDay, matPlatformNight, matEmission, matFade, matLine, matMarker, matMarkerPlayer;
    static Material matObstacle, matCoin, matLava, matAccel, matArrowDay, matArrowNight, matSpeedDay, matSpeedNight;
    static Material matBounce, matLanding, matJump, matBridge, matButton, matFerry, matSlowmo, matTeleport;
    static Material matWave, matDecal, matFinish, matTutorial, matFallingPart, matFootprint, matLamp;

    static AudioClip riseSound, fallSound, jumpSound, spikeSound, hammerSound, teleportSound, ferrySound;

    static Platform platformDay, platformNight;
    static PlatformEmpty empty, deathTrigger, fallingPart;
    static PlatformFallingFloor fallingFloor;
    static Coin coin;
    static PlatformAccelerator accelerator;
    static PlatformBounce bounce, bounceVisual, landing;
    static PlatformJumpBonus jumpBonus;
    static PlatformBridge bridge;
    static PlatformBridgeDiscrete bridgeDiscrete;
    static PlatformButton button;
    static PlatformEraser eraser;
    static PlatformFerry ferry;
    static PlatformHummer hammer;
    static PlatformMoving moving;
    static PlatformMovingForward movingForward;
    static PlatformSlowmo slowmo;
    static PlatformSpike spike;
    static PlatformTeleport teleportIn, teleportOut, teleportCrossOut, bonusIn, bonusOut;
    static PlatformTeleportClone teleportClone;
    static PlatformTeleportSpawner teleportSpawner;
    static PlatformTeleportLevel teleportLevel;
    static PlatformWave wave;
    static PlatformArrow arrow;
    static PlatformDirChange dirChange;
    static PlatformFinish finish;
    static PlatformTutorial tutorialLeft, tutorialRight;
    static GameObject rowPrefab, lamp, playerTrigger, cameraTrigger, footprint;
    static PrefabPool prefabPool;

    static void BuildMaterials()
    {
        matPlatformDay = Mat("PlatformDay", new Color(0.85f, 0.85f, 0.9f));
        matPlatformNight = Mat("PlatformNight", new Color(0.1f, 0.1f, 0.15f));
        matEmission = Mat("PlatformEmission", Color.white, "Legacy Shaders/Self-Illumin/Diffuse");
        matFade = Mat("PlatformFade", new Color(1f, 1f, 1f, 0.5f), "Legacy Shaders/Transparent/Diffuse");
        matLine = Mat("EmptyLine", new Color(0.2f, 0.6f, 1f), "Unlit/Color");
        matMarker = Mat("DistanceMarker", new Color(1f, 0.3f, 0.3f, 0.8f), "Unlit/Transparent");
        matMarkerPlayer = Mat("DistanceMarkerPlayer", new Color(0.3f, 1f, 0.5f, 0.8f), "Unlit/Transparent");
        matObstacle = Mat("Obstacle", new Color(1f, 0.2f, 0.3f));
        matCoin = Mat("Crystal", new Color(0.3f, 0.9f, 1f), "Legacy Shaders/Self-Illumin/Diffuse");
        matLava = Mat("Lava", new Color(1f, 0.35f, 0.05f), "Unlit/Texture");
        matAccel = Mat("Accelerator", new Color(0.2f, 0.2f, 0.25f));
        matArrowDay = Mat("AcceleratorArrowDay", new Color(1f, 0.8f, 0.1f));
        matArrowNight = Mat("AcceleratorArrowNight", new Color(1f, 0.9f, 0.3f), "Legacy Shaders/Self-Illumin/Diffuse");
        matSpeedDay = Mat("AcceleratorSpeedDay", new Color(0.9f, 0.5f, 0.1f));
        matSpeedNight = Mat("AcceleratorSpeedNight", new Color(1f, 0.6f, 0.2f), "Legacy Shaders/Self-Illumin/Diffuse");
        matBounce = Mat("Bounce", new Color(0.3f, 1f, 0.4f));
        matLanding = Mat("BounceLanding", new Color(0.3f, 1f, 0.4f, 0.5f), "Unlit/Transparent");
        matJump = Mat("JumpBonus", new Color(0.6f, 1f, 0.2f), "Legacy Shaders/Self-Illumin/Diffuse");
        matBridge = Mat("Bridge", new Color(0.6f, 0.45f, 0.3f));
        matButton = Mat("Button", new Color(1f, 0.85f, 0.1f));
        matFerry = Mat("Ferry", new Color(0.9f, 0.9f, 1f));
        matSlowmo = Mat("SlowMotion", new Color(0.5f, 0.4f, 1f), "Legacy Shaders/Self-Illumin/Diffuse");
        matTeleport = Mat("Teleport", new Color(0.7f, 0.3f, 1f), "Legacy Shaders/Self-Illumin/Diffuse");
        matWave = Mat("Wave", new Color(0.1f, 0.1f, 0.15f));
        matDecal = Mat("Decal", new Color(1f, 1f, 1f, 0.7f), "Unlit/Transparent");
        matFinish = Mat("Finish", Color.white);
        matTutorial = Mat("Tutorial", new Color(1f, 1f, 1f, 0.4f), "Unlit/Transparent");
        matFallingPart = Mat("FallingPart", new Color(0.5f, 0.5f, 0.55f));
        matFootprint = Mat("Footprint", new Color(0f, 0f, 0f, 0.4f), "Unlit/Transparent");
        matLamp = Mat("LampPost", new Color(0.3f, 0.3f, 0.3f));

        riseSound = Host.Sound("platform_rise", 0.3f);
        fallSound = Host.Sound("platform_fall", 0.5f);
        jumpSound = Host.Sound("bounce", 0.4f);
        spikeSound = Host.Sound("spikes", 0.3f);
        hammerSound = Host.Sound("hammer", 0.4f);
        teleportSound = Host.Sound("teleport", 0.5f);
        ferrySound = Host.Sound("ferry", 0.6f);
    }

    static void BuildTrackPrefabs()
    {
        platformDay = SimplePlatform("PlatformDay", matPlatformDay, false);
        platformNight = SimplePlatform("PlatformNight", matPlatformNight, true);

        // gaps: the Spawner's gap cell (bridges), its side death triggers and the falling side rows
        empty = Gap<PlatformEmpty>("EmptyPlatform", false);
        deathTrigger = Gap<PlatformEmpty>("DeathTrigger", false);
        fallingPart = Gap<PlatformEmpty>("FallingPlatform", true);
        fallingPart.FallDelay = 0.1f;
        fallingFloor = Gap<PlatformFallingFloor>("FallingFloor", true);
        fallingFloor.Falling = false;
        fallingFloor.FallDelay = 0.6f;
        fallingFloor.FallingRowOffestDelay = 0.04f;
        fallingFloor.RandomDelay = 0.02f;

        // a crystal ("Money": SkinsManager counts the cells whose prefab name has it)
        coin = Thing<Coin>("Money", "Coin", matCoin, new Vector3(0.3f, 0.45f, 0.3f), new Vector3(0.5f, 0.5f, 0.5f), true, new Vector3(0, 0.4f, 0));
        coin.transform.Find("Visual").gameObject.tag = "Coin";
        coin.CanCoinBeSpawnedOn = false;
        coin.keepDefaultColors = true;

        accelerator = Cell<PlatformAccelerator>("Accelerator", "Platform", matAccel, FloorCollider, false);
        GameObject accelVisual = accelerator.transform.Find("Visual").gameObject;
        accelerator.rnd1 = Flat(accelVisual, "Arrow1", new Vector3(-0.2f, 0.55f, 0), new Vector3(0.25f, 0.1f, 0.6f), matArrowDay);
        accelerator.rnd2 = Flat(accelVisual, "Arrow2", new Vector3(0.2f, 0.55f, 0), new Vector3(0.25f, 0.1f, 0.6f), matSpeedDay);
        accelerator.mat1_day = matArrowDay;
        accelerator.mat1_night = matArrowNight;
        accelerator.mat2_day = matSpeedDay;
        accelerator.mat2_night = matSpeedNight;
        accelerator.platformLight = PointLight(accelerator.gameObject, "Light", new Vector3(0, 2.5f, 0), new Color(1f, 0.8f, 0.2f), 1.5f, 2.5f);
        accelerator.Acceleration = 3f;

        // bounce pad (a floor cell) and the landing pad it throws the player to (paired in the block)
        bounce = Cell<PlatformBounce>("Bounce", "Platform", matBounce, FloorCollider, false);
        bounce.IsPaired = true;
        bounce.Angle = 45f;
        bounce.JumpSounds = new AudioClip[] { jumpSound };
        bounce.AudioSrc = bounce.gameObject.AddComponent<AudioSource>();
        bounceVisual = Cell<PlatformBounce>("BounceVisual", "Platform", matBounce, FloorCollider, false);
        bounceVisual.JustVisual = true;
        landing = Thing<PlatformBounce>("BounceLanding", "Untagged", matLanding, new Vector3(0.8f, 0.02f, 0.8f), new Vector3(0.6f, 0.2f, 0.6f), true, new Vector3(0, 0.21f, 0));
        landing.IsLanding = true;

        jumpBonus = Thing<PlatformJumpBonus>("JumpBonus", "Untagged", matJump, new Vector3(0.35f, 0.35f, 0.35f), new Vector3(0.5f, 0.5f, 0.5f), true, new Vector3(0, 0.6f, 0));
        jumpBonus.platformLight = PointLight(jumpBonus.gameObject, "Light", Vector3.zero, new Color(0.6f, 1f, 0.2f), 1.5f, 2f);
        jumpBonus.JumpsCount = 3;
        jumpBonus.JumpLength = 2;
        jumpBonus.GravityMultiplier = 1f;

        // bridges: a floor cell that moves across its row over the gaps beside it
        bridge = Cell<PlatformBridge>("Bridge", "Platform", matBridge, new Vector3(0.9f, 1f, 0.9f), false);
        Body(bridge.gameObject, 100000);
        bridge.Speed = 2f;
        bridge.StartInverse = false;
        bridgeDiscrete = Cell<PlatformBridgeDiscrete>("BridgeDiscrete", "Platform", matBridge, new Vector3(0.9f, 1f, 0.9f), false);
        Body(bridgeDiscrete.gameObject, 100000);
        bridgeDiscrete.Speed = 3f;
        bridgeDiscrete.WaitingDuration = 1f;
        bridgeDiscrete.OffsetTime = 0.3f;

        // a button: deactivates (disarms) the platform it is paired with in the block
        button = Thing<PlatformButton>("Button", "Untagged", matButton, new Vector3(0.6f, 0.1f, 0.6f), new Vector3(0.6f, 0.3f, 0.6f), true, new Vector3(0, 0.15f, 0));
        button.IsPaired = true;
        button.Action = PlatformButton.ButtonAction.Deactivate;

        // lava: sinks the player while he runs on it (PlatformEraser.MaxEraseValue)
        eraser = Cell<PlatformEraser>("Lava", "Platform", matLava, FloorCollider, false);
        eraser.platformLight = PointLight(eraser.gameObject, "Light", new Vector3(0, 2.5f, 0), new Color(1f, 0.4f, 0.1f), 2f, 2.5f);
        eraser.EraseingSpeed = 1f;
        eraser.TileSpeed = new Vector2(0.1f, 0.3f);

        // ferry: carries the player over the gaps that follow it in its column
        ferry = Cell<PlatformFerry>("Ferry", "Platform", matFerry, new Vector3(0.9f, 1f, 0.9f), false);
        Body(ferry.gameObject, 100000);
        ferry.platformLight = PointLight(ferry.gameObject, "Light", new Vector3(0, 2.5f, 0), Color.white, 1.5f, 2.5f);
        ferry.BlinkSpeed = 1f;
        ferry.StartSound = ferrySound;
        ferry.AudioSrc = ferry.gameObject.AddComponent<AudioSource>();

        // obstacles: barriers standing on a platform (IsBarrier), coloured by the environment's obstacle schema
        hammer = Thing<PlatformHummer>("Hammer", "Platform", matObstacle, new Vector3(0.8f, 1.2f, 0.8f), new Vector3(0.8f, 1.2f, 0.8f), false, new Vector3(0, 0.6f, 0));
        hammer.IsBarrier = true;
        hammer.ColorSchemas = ObstacleSchemas();
        Animated(hammer.gameObject, Host.Clip("HammerUp", 0.3f, false), Host.Clip("HammerDown", 0.15f, false));
        hammer.UpDelay = 1f;
        hammer.DownDelay = 1f;
        hammer.StartUp = true;
        hammer.fallSounds = new AudioClip[] { hammerSound };
        hammer.AudioSrc = hammer.gameObject.AddComponent<AudioSource>();

        moving = Thing<PlatformMoving>("MovingObstacle", "Platform", matObstacle, new Vector3(0.8f, 0.8f, 0.8f), new Vector3(0.8f, 1.2f, 0.8f), false, new Vector3(0, 0.6f, 0));
        Body(moving.gameObject, 100000);
        moving.ColorSchemas = ObstacleSchemas();
        moving.platformLight = PointLight(moving.gameObject, "Light", new Vector3(0, 1.5f, 0), new Color(1f, 0.2f, 0.3f), 1.5f, 2.5f);
        moving.Speed = 2f;
        // PlatformMovingDir.Left: starts towards the left side (+z) of the row
        SetSerialized(moving, "StartMovingDir", 1);

        movingForward = Thing<PlatformMovingForward>("MovingForwardObstacle", "Platform", matObstacle, new Vector3(0.8f, 0.8f, 0.8f), new Vector3(0.8f, 1.2f, 0.8f), false, new Vector3(0, 0.6f, 0));
        Body(movingForward.gameObject, 100000);
        movingForward.ColorSchemas = ObstacleSchemas();
        movingForward.platformLight = PointLight(movingForward.gameObject, "Light", new Vector3(0, 1.5f, 0), new Color(1f, 0.2f, 0.3f), 1.5f, 2.5f);
        movingForward.Speed = 2f;
        // it starts running at the player when he enters this trigger, 5 rows in front of it, above the floor
        movingForward.StartTrigger = Box(Node("StartTrigger", movingForward.gameObject, Vector3.zero), new Vector3(-2.5f, 0.3f, 0), new Vector3(5f, 0.6f, 0.9f), true);
        Particles(movingForward.gameObject, "Explosion", false);

        slowmo = Thing<PlatformSlowmo>("SlowMotion", "Untagged", matSlowmo, new Vector3(0.35f, 0.35f, 0.35f), new Vector3(0.5f, 0.5f, 0.5f), true, new Vector3(0, 0.6f, 0));
        slowmo.Timescale = 0.5f;
        slowmo.Duration = 3f;

        spike = Thing<PlatformSpike>("Spikes", "Platform", matObstacle, new Vector3(0.8f, 0.6f, 0.8f), new Vector3(0.8f, 0.6f, 0.8f), false, new Vector3(0, 0.3f, 0));
        spike.ColorSchemas = ObstacleSchemas();
        spike.platformLight = PointLight(spike.gameObject, "Light", new Vector3(0, 1.5f, 0), new Color(1f, 0.2f, 0.3f), 1.5f, 2.5f);
        Animated(spike.gameObject, Host.Clip("Stop", 0.1f, false), Host.Clip("Idle", 1f, true));
        spike.Speed = 20f;
        spike.spikeSounds = new AudioClip[] { spikeSound };
        spike.AudioSrc = spike.gameObject.AddComponent<AudioSource>();

        // teleports: an entrance (paired with its exit in the block), exits, the clone exit, the obstacle
        // spawner, the bonus level entrance, and the Spawner's own cross-direction and bonus exits
        teleportIn = Teleport<PlatformTeleport>("TeleportIn", false);
        teleportIn.IsPaired = true;
        teleportOut = Teleport<PlatformTeleport>("TeleportOut", true);
        teleportCrossOut = Teleport<PlatformTeleport>("TeleportCrossDirOut", true);
        teleportCrossOut.IsCrossDirection = true;
        teleportClone = Teleport<PlatformTeleportClone>("TeleportClone", true);
        teleportClone.CloneCount = 2;
        teleportClone.CloneDelay = 0.2f;
        teleportSpawner = Teleport<PlatformTeleportSpawner>("TeleportSpawner", true);
        teleportSpawner.movingPrefab = movingForward;
        teleportSpawner.InitialInterval = 0.5f;
        teleportSpawner.Interval = 1.5f;
        teleportSpawner.Count = 3;
        teleportLevel = Teleport<PlatformTeleportLevel>("TeleportBonusLevel", false);
        teleportLevel.LevelLength = 20;
        bonusIn = Teleport<PlatformTeleportLevel>("BonusTeleportIn", false);
        ((PlatformTeleportLevel)bonusIn).LevelLength = 20;
        bonusOut = Teleport<PlatformTeleportLevel>("BonusTeleportOut", true);

        // a wave: a floor cell rising to a barrier and back, in a line with the waves before and after it
        wave = Cell<PlatformWave>("Wave", "Platform", matWave, FloorCollider, false);
        Body(wave.gameObject, 100000);
        wave.platformLight = PointLight(wave.gameObject, "Light", new Vector3(0, 2.5f, 0), Color.white, 1.5f, 2.5f);
        wave.distanceMarker = Marker(wave.gameObject);
        wave.FadedMat = matFade;
        wave.AudioSrc = wave.gameObject.AddComponent<AudioSource>();
        wave.RiseHeightStep = 0.5f;
        wave.BaseSpeed = 0.15f;
        wave.IgnoreSpeedMultiplication = true;
        wave.DownPosDuration = 1f;
        wave.DownPosDurationFirstTime = 1f;
        wave.UpPosDuration = 1f;
        wave.WaveDelay = 0.25f;
        wave.EnableDangerMarker = true;

        arrow = Thing<PlatformArrow>("Arrow", "Untagged", matDecal, new Vector3(0.5f, 0.05f, 0.5f), new Vector3(0.5f, 0.1f, 0.5f), true, new Vector3(0, 0.11f, 0));
        arrow.StartOffset = 10f;
        arrow.Speed = 20f;

        dirChange = Thing<PlatformDirChange>("DirectionChange", "Untagged", matDecal, new Vector3(0.3f, 0.02f, 0.3f), new Vector3(0.3f, 0.1f, 0.3f), true, new Vector3(0, 0.11f, 0));

        finish = Cell<PlatformFinish>("Finish", "Platform", matFinish, FloorCollider, false);
        finish.keepDefaultColors = true;

        tutorialLeft = Thing<PlatformTutorial>("TutorialSwipeLeft", "Untagged", matTutorial, new Vector3(0.9f, 0.02f, 0.9f), new Vector3(0.9f, 0.4f, 0.9f), true, new Vector3(0, 0.21f, 0));
        tutorialLeft.type = TutorialType.SwipeLeft;
        tutorialLeft.EnableControl = false;
        tutorialLeft.PauseGame = true;
        tutorialRight = Thing<PlatformTutorial>("TutorialSwipeRight", "Untagged", matTutorial, new Vector3(0.9f, 0.02f, 0.9f), new Vector3(0.9f, 0.4f, 0.9f), true, new Vector3(0, 0.21f, 0));
        tutorialRight.type = TutorialType.SwipeRight;
        tutorialRight.EnableControl = true;
        tutorialRight.PauseGame = true;

        // a row: what the player's raycast on "Rows" finds under him (the Spawner sizes it to the columns)
        rowPrefab = Prefab("Row");
        rowPrefab.layer = LayerMask.NameToLayer("Rows");
        Box(rowPrefab, new Vector3(0, -0.5f, 0), new Vector3(1f, 0.2f, 3f), true);
        var row = rowPrefab.AddComponent<PlatformsRow>();
        row.Platforms = new PlatformBase[0];
        row.Direction = Vector3.right;

        prefabPool = Prefab("PrefabPool").AddComponent<PrefabPool>();
        prefabPool.InitialCount = 1;

        lamp = Prefab("Lamp");
        GameObject post = Node("Post", lamp, new Vector3(0, 3, 0));
        post.transform.localScale = new Vector3(0.2f, 6f, 0.2f);
        Shape(post, matLamp);
        PointLight(lamp, "Light", new Vector3(0, 6.5f, 0), new Color(1f, 0.85f, 0.6f), 2f, 15f);

        playerTrigger = Prefab("PlayerTrigger");
        playerTrigger.tag = "PlayerTrigger";
        Box(playerTrigger, Vector3.one, true);
        playerTrigger.AddComponent<PlayerTrigger>();

        cameraTrigger = Prefab("CameraTrigger");
        cameraTrigger.tag = "CameraTrigger";
        Box(cameraTrigger, Vector3.one, true);
        cameraTrigger.AddComponent<CameraTrigger>();

        // a footprint: its renderer on a child (PlatformBase leaves the colours of a footprint's children alone)
        footprint = Prefab("Footprint");
        GameObject print = Node("Print", footprint, Vector3.zero);
        print.transform.localScale = new Vector3(0.25f, 0.01f, 0.15f);
        Shape(print, matFootprint);
    }

    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        serialized.Add(go);
        return go;
    }

    // a simple platform: rises to a barrier (Rigidbody moved by velocity), lit at night, music-driven look
    static Platform SimplePlatform(string name, Material look, bool night)
    {
        Platform p = Cell<Platform>(name, "Platform", look, FloorCollider, false);
        GameObject go = p.gameObject;
        Body(go, 100000);
        p.AudioSrc = go.AddComponent<AudioSource>();
        p.RisedSounds = new AudioClip[] { riseSound };
        p.FadedMat = matFade;
        p.RiseHeightStep = 0.5f;
        p.BaseSpeed = 0.15f;
        p.musicVisualizer = go.transform.Find("Visual").gameObject.AddComponent<MusicPlatformMover>();
        p.platformLight = PointLight(go, "Light", new Vector3(0, 2.5f, 0), Color.white, 1.5f, 2.5f);
        p.distanceMarker = Marker(go);
        p.BaseLightIntencity = 2.4f;
        p.MaxLightIntencity = night ? 2.25f : 10f;
        p.lightsEnabled = night;
        p.emissionEnabled = night;
        return p;
    }

    // a floor cell of the track
    static T Cell<T>(string name, string tag, Material look, Vector3 colliderSize, bool trigger) where T : PlatformBase
    {
        GameObject go = Prefab(name);
        go.tag = tag;
        go.layer = LayerMask.NameToLayer("Ground");
        go.transform.localScale = PlatformScale;
        Box(go, colliderSize, trigger);
        T p = go.AddComponent<T>();
        p.ColorSchemas = new ColorSchema[0];
        p.baseMaterial = look;
        p.emissionMaterial = matEmission;
        p.NeedsSimplePlatform = false;
        Shape(Node("Visual", go, Vector3.zero), look);
        return p;
    }

    // a thing standing on a platform
    // (drawnBySelf: by its own object rather than a scaled Visual child, so that it hears when it comes into view)
    static T Thing<T>(string name, string tag, Material look, Vector3 visualScale, Vector3 colliderSize, bool trigger, Vector3 spawnOffset, bool drawnBySelf = false) where T : PlatformBase
    {
        GameObject go = Prefab(name);
        go.tag = tag;
        go.layer = LayerMask.NameToLayer("Ground");
        Box(go, colliderSize, trigger);
        T p = go.AddComponent<T>();
        p.ColorSchemas = new ColorSchema[0];
        p.baseMaterial = look;
        p.emissionMaterial = matEmission;
        p.NeedsSimplePlatform = true;
        p.spawnOffest = spawnOffset;
        if (drawnBySelf)
        {
            Shape(go, look);
            return p;
        }
        GameObject visual = Node("Visual", go, Vector3.zero);
        visual.transform.localScale = visualScale;
        Shape(visual, look);
        return p;
    }

    // a gap: a death trigger with the side lines drawn along it; a falling one looks like a platform that falls
    static T Gap<T>(string name, bool falling) where T : PlatformEmpty
    {
        GameObject go = Prefab(name);
        go.tag = "DeathTrigger";
        go.layer = LayerMask.NameToLayer("Ground");
        go.transform.localScale = PlatformScale;
        Box(go, GapTrigger, true);
        T p = go.AddComponent<T>();
        p.ColorSchemas = new ColorSchema[0];
        p.baseMaterial = matPlatformNight;
        p.emissionMaterial = matEmission;
        p.NeedsSimplePlatform = false;
        GameObject visual = Node("Visual", go, Vector3.zero);
        if (falling)
        {
            Shape(visual, matFallingPart);
            var part = visual.AddComponent<PlatformEmptyFallingPart>();
            part.FadedMat = matFade;
            part.FadeSpeed = 1.5f;
            part.Speed = 6f;
            part.Reverse = false;
            GameObject marker = Node("Marker", visual, new Vector3(0, 0.6f, 0));
            marker.transform.localScale = new Vector3(0.6f, 0.1f, 0.6f);
            Shape(marker, matDecal);
            part.Marker = marker.transform;
        }
        p.LeftLine = Flat(go, "LeftLine", new Vector3(0, 0.5f, 0.47f), new Vector3(1f, 0.2f, 0.06f), matLine);
        p.RightLine = Flat(go, "RightLine", new Vector3(0, 0.5f, -0.47f), new Vector3(1f, 0.2f, 0.06f), matLine);
        p.platformLight = PointLight(go, "Light", new Vector3(0, 2.5f, 0), matLine.color, 1f, 2f);
        p.LineColor = matLine.color;
        p.AudioSrc = go.AddComponent<AudioSource>();
        p.FallingSounds = new AudioClip[] { fallSound };
        p.Falling = falling;
        p.AutoSetupLines = true;
        p.AutoSetupLights = true;
        return p;
    }

    static T Teleport<T>(string name, bool exit) where T : PlatformTeleport
    {
        // PlatformBase.OnBecameVisible turns its collider on: an exit shown with its container (the bonus level, the
        // track on the way back) catches the player placed on it
        T tp = Thing<T>(name, "Untagged", matTeleport, Vector3.one, new Vector3(0.8f, 0.4f, 0.8f), true, new Vector3(0, 0.21f, 0), true);
        tp.IsExit = exit;
        tp.darkColor = new Color(0.2f, 0.05f, 0.3f);
        tp.blinkTime = 0.5f;
        tp.ps = Particles(tp.gameObject, "Flash", false);
        tp.outSoundClip = teleportSound;
        tp.AudioSrc = tp.gameObject.AddComponent<AudioSource>();
        return tp;
    }

    static MeshRenderer Flat(GameObject parent, string name, Vector3 localPosition, Vector3 scale, Material look)
    {
        GameObject go = Node(name, parent, localPosition);
        go.transform.localScale = scale;
        return Shape(go, look);
    }

    // the marker drawn on a platform where something will land or pass (hidden until used)
    static DistanceMarker Marker(GameObject parent)
    {
        GameObject go = Node("DistanceMarker", parent, new Vector3(0, 0.6f, 0));
        Shape(go, matMarker);
        var m = go.AddComponent<DistanceMarker>();
        m.DefaultMaterial = matMarker;
        m.PlayerMaterial = matMarkerPlayer;
        m.MinSize = 0.1f;
        m.MaxSize = 0.9f;
        m.MaxDistance = 6f;
        m.MinDistance = 1f;
        go.SetActive(false);
        return m;
    }
}
