// The start (host side): the levels the skins name (Level prefabs under Resources "Levels/", their
// BlockConfigs) and the music they play (Resources "Music/"), as a level designer made them.
//
// A block is drawn as rows, the row nearest the player first, one character per column, column 0 first
// (column 0 is the right side of the track as the player runs; a swipe left goes to the next column up):
//   .  platform            1 2 3  barrier of that height      v  lowered platform (rises to meet the player)
//   r  platform the tutorial player may not move to (RestictPlayerMove)
//   _  gap (death trigger)  p  falling empty part             f  falling floor
//   m  crystal              A  accelerator (+3)               D  brake (accelerator -2)
//   B  bounce pad (throws the player to the next L of its column)  L  landing pad
//   J  jump bonus (3 jumps of 2 rows)                          S  slow motion (x0.5 for 3 s)
//   b  bridge               d  discrete bridge                 P  button (disarms the cell it is paired with)
//   E  lava (eraser)        F  ferry (carries over the gaps after it)
//   H  hammer               M  moving obstacle (across the row)  W  obstacle running at the player
//   K  spikes               w  wave (rises to a barrier and back, with its line of waves)
//   T  teleport (to the next O or C of its column)   O  teleport exit   C  exit that clones the player
//   G  teleport spawning obstacles   V  bonus level teleport   a  arrow
//   X  finish               < >  tutorial hint swipe left / right   (  swipe-left hint on a barred cell
// Blocks follow each other with LevelBlockGap plain rows between them; the first starts at row
// LevelFirstBlockRow (Spawner.Prespawn keeps the first rows free). Every level holds 3 crystals
// (SkinsManager.CrystalsCountPerLevel) and ends with a row of finish cells.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

public partial class World
{
    const int LevelFirstBlockRow = 5;
    const int LevelBlockGap = 2;

    static Level titleLevel;
    static BlockConfig[] endlessBlocks, endlessBeginningBlocks;
    static AudioClip menuMusic;
    static int blockSerial;

    static void BuildMusic()
    {
        menuMusic = Music("menu");
    }

    static void BuildLevels()
    {
        blockSerial = 0;

        // the first screen's track, behind the title (Spawner.FirstScreenLevel)
        titleLevel = NewLevel("Level_Title", "title",
            Block("Title_Decor",
                "...",
                "1..",
                "2.1",
                "..3",
                "3..",
                "...",
                "2.2",
                "..1",
                "1..",
                "..."));

        // ID 0, the first skin: barriers, lowered platforms, accelerator and brake, a wall, gaps, falling parts.
        // Running straight (column 1) the player takes the first crystal, speeds up and slows down, and hits the
        // wall (rows 42-44); the wall's free column is 0 (swipe right), the gaps after it want column 0 then 1.
        BlockConfig cubeStart = Block("Cube_Start",
            "...",
            "...",
            "...",
            "...",
            "1..",
            "1..",
            "...",
            "...",
            ".m.",
            "...",
            "..1",
            "..1");
        BlockConfig cubeLanes = Block("Cube_Lanes",
            "...",
            "1.v",
            "1.v",
            "..v",
            "...",
            "m..",
            "...",
            ".vv",
            ".vv",
            "...");
        BlockConfig cubeSpeed = Block("Cube_Accelerator",
            "...",
            ".A.",
            ".A.",
            "...",
            "...",
            ".D.",
            ".D.",
            "...");
        BlockConfig cubeWall = Block("Cube_Wall",
            "...",
            ".22",
            ".22",
            ".22",
            "...",
            "..m");
        BlockConfig cubeGaps = Block("Cube_Gaps",
            "...",
            "_..",
            "_..",
            "...",
            ".__",
            ".__",
            "...",
            "...");
        BlockConfig cubeFalling = Block("Cube_Falling",
            "...",
            "p.p",
            "p.p",
            "p.p",
            "...",
            "...");
        NewLevel("Level_Cube", "cube", cubeStart, cubeLanes, cubeSpeed, cubeWall, cubeGaps, cubeFalling, Finish("Cube_Finish"));

        // ID 300, the tutorial skin: the hints stop the game until the player swipes the way they show
        Level tutorial = NewLevel("Level_Tutorial", "tutorial",
            Block("Tutorial_SwipeLeft",
                "...",
                "...",
                "...",
                "r..",
                "(<.",
                "r..",
                "r1.",
                "r1.",
                "r1.",
                "..."),
            Block("Tutorial_SwipeRight",
                "...",
                "..>",
                "...",
                "..1",
                "..1",
                "..1",
                "..."),
            Block("Tutorial_Crystals",
                "...",
                ".m.",
                "...",
                "...",
                ".m.",
                "...",
                "...",
                ".m.",
                "..."),
            Finish("Tutorial_Finish"));
        tutorial.IsTutorialLevel = true;

        // ID 1: arrows, the bounce pad over a chasm, bunny jumps over gaps, bridges, a right turn, the
        // collapsing floor, a turn back; the music moves the barriers beside the lane (MusicVisualizer). Column 1 all
        // the way, but for the discrete bridge, which hops to column 2 before the player comes: swipe left onto it.
        Level sunset = NewLevel("Level_Sunset", "sunset",
            Block("Sunset_Arrows",
                "...",
                "aaa",
                "...",
                ".m.",
                "2.2",
                "2.2"),
            Block("Sunset_Bounce",
                ".B.",
                "___",
                "___",
                "___",
                "___",
                ".L.",
                "..."),
            Block("Sunset_Jumps",
                ".J.",
                "___",
                "...",
                "___",
                "...",
                "___",
                "...",
                "...",
                ".m.",
                "..."),
            Block("Sunset_Bridges",
                "...",
                "_b_",
                "_b_",
                "_b_",
                "...",
                "..."),
            Block("Sunset_Steps",
                "...",
                "_d_",
                "_d_",
                "...",
                ".m.",
                "..."),
            Turn("Sunset_TurnRight", Directions.RightHorizontal),
            Block("Sunset_FallingFloor",
                "...",
                "fff",
                "fff",
                "fff",
                "fff",
                "fff",
                "fff",
                "...",
                "..."),
            Turn("Sunset_TurnBack", Directions.ForwardHorizontal),
            Finish("Sunset_Finish"));
        sunset.MenuMusicClipPath = "Music/sunset_menu.mp3";
        Music("sunset_menu");
        MusicVisualizer sunsetBeat = sunset.gameObject.AddComponent<MusicVisualizer>();
        sunsetBeat.BeatPeriod = 0.48f;
        sunsetBeat.BeatHeight = 0.4f;
        sunsetBeat.HeightRandomness = 0.1f;

        // ID 2 (hard): slow motion, spikes, hammers, lava, the ferry, waves, moving obstacles.
        // Column 1 is safe up to the moving obstacle of row 66, which sweeps the whole row; the obstacle of row 64
        // runs at a player in column 2.
        NewLevel("Level_Moon", "moon",
            Block("Moon_Slowmo",
                "...",
                ".S.",
                "...",
                "...",
                "...",
                "..."),
            Block("Moon_Spikes",
                "...",
                "K..",
                "..K",
                "K..",
                "..K",
                "...",
                ".m.",
                "..."),
            Block("Moon_Hammers",
                "...",
                "H..",
                "...",
                "..H",
                "...",
                "..."),
            Block("Moon_Lava",
                "...",
                "EEE",
                "EEE",
                "...",
                "E.E",
                "E.E",
                "E.E",
                "E.E",
                "..."),
            Block("Moon_Ferry",
                ".F.",
                "___",
                "___",
                "___",
                "___",
                "...",
                ".m.",
                "..."),
            Block("Moon_Waves",
                "...",
                "w.w",
                "w.w",
                "w.w",
                "w.w",
                "w.w",
                "w.w",
                "..."),
            Block("Moon_Moving",
                "...",
                "...",
                "..W",
                "...",
                ".M.",
                "...",
                ".m.",
                "..."),
            Finish("Moon_Finish"));

        // ID 3: teleports (plain, clone, obstacle spawner, bonus level), a button, a left turn and back
        BlockConfig rainButton = Block("Rain_Button",
            "...",
            ".P.",
            "...",
            "...",
            ".._",
            "...",
            "...");
        Pair(rainButton, 1, 1, 2, 4);
        NewLevel("Level_Rain", "rain",
            Block("Rain_Teleport",
                "...",
                ".T.",
                "___",
                "___",
                "___",
                "___",
                ".O.",
                ".m.",
                "..."),
            Block("Rain_Clones",
                "...",
                ".T.",
                "___",
                "___",
                ".C.",
                "...",
                ".m.",
                "..."),
            rainButton,
            Block("Rain_Spawner",
                "...",
                "...",
                "...",
                "...",
                "...",
                "...",
                "..G",
                "..."),
            Turn("Rain_TurnLeft", Directions.LeftHorizontal),
            Block("Rain_Bonus",
                "...",
                "..V",
                "...",
                "...",
                "..."),
            Turn("Rain_TurnBack", Directions.ForwardHorizontal),
            Block("Rain_Finish",
                ".m.",
                "...",
                "...",
                "XXX"));

        // ID 4 (extreme): high pillars, gaps in every column, speed and spikes, an obstacle running at the
        // player in column 1, waves, lava
        BlockConfig abyssPillars = Block("Abyss_Pillars",
            "...",
            "3.3",
            "3.3",
            "...",
            ".3.",
            ".3.",
            "...",
            "3.3",
            "...");
        NewLevel("Level_Abyss", "abyss",
            abyssPillars,
            Block("Abyss_Gaps",
                "...",
                "_._",
                "_._",
                ".m.",
                "._.",
                "._.",
                "...",
                "..."),
            Block("Abyss_Speed",
                "...",
                "AAA",
                "AAA",
                "K.K",
                "...",
                "_._",
                "..."),
            Block("Abyss_Charge",
                "...",
                ".W.",
                "...",
                "...",
                "m..",
                "..."),
            Block("Abyss_Waves",
                "...",
                "ww.",
                "ww.",
                "ww.",
                "...",
                "..."),
            Block("Abyss_Lava",
                "...",
                "E.E",
                "E.E",
                "E.E",
                "...",
                "..m",
                "..."),
            Block("Abyss_Finish",
                "...",
                "2.2",
                "...",
                "XXX"));

        // the endless generator's blocks (a skin without a level): barriers with lowered platforms, gaps, falling
        // parts, pillars, and, half as often, the bonus level teleport on the left lane (the Spawner builds the
        // bonus level above the track and its exits)
        BlockConfig endlessBonus = Block("Endless_Bonus",
            "...",
            "..V",
            "...");
        endlessBonus.Probability = 0.5f;
        endlessBlocks = new BlockConfig[] { cubeLanes, cubeGaps, cubeFalling, abyssPillars, endlessBonus };
        endlessBeginningBlocks = new BlockConfig[] { cubeStart };
    }

    static Level NewLevel(string name, string music, params BlockConfig[] blocks)
    {
        GameObject go = Prefab(name);
        Level level = go.AddComponent<Level>();
        level.Blocks = blocks;
        // the row of the finish: the last row of the last block
        int rows = LevelFirstBlockRow - 1 + (blocks.Length - 1) * LevelBlockGap;
        foreach (BlockConfig b in blocks)
        {
            rows += b.GetHeight(1);
        }
        level.Length = rows;
        level.MusicClipPath = "Music/" + music + ".mp3";
        level.MenuMusicClipPath = string.Empty;
        level.ColsCountChangeOffset = -1;
        level.UseCustomTitlePos = false;
        Music(music);
        Host.Register("Levels/" + name, go);
        return level;
    }

    static AudioClip Music(string name)
    {
        AudioClip clip = Host.Sound(name, 150f);
        Host.Register("Music/" + name, clip);
        return clip;
    }

    static BlockConfig Finish(string name)
    {
        return Block(name,
            "...",
            "...",
            "...",
            "XXX");
    }

    // three plain rows, then the track turns (the block's last row carries the direction change)
    static BlockConfig Turn(string name, Directions direction)
    {
        BlockConfig b = Block(name,
            "...",
            "...",
            "...");
        b.blockDirChange.prefab = dirChange;
        b.blockDirChange.DirChangeNewColsCount = 3;
        b.blockDirChange.DirChangerNewDir = direction;
        return b;
    }

    // a block for 3 columns (the 2 and 4 column layouts are off); cells are numbered (column, block * 100 +
    // row) so that pairs never meet a cell of another block
    static BlockConfig Block(string name, params string[] rows)
    {
        BlockConfig config = ScriptableObject.CreateInstance<BlockConfig>();
        config.name = name;
        config.StartScore = 0;
        config.EndScore = 0;
        config.Probability = 1f;
        int serial = ++blockSerial;

        var layout = new BlockPlatformsArray();
        for (int r = 0; r < rows.Length; r++)
        {
            if (rows[r].Length != 3)
            {
                throw new ArgumentException(name + ": row " + r + " is not 3 columns wide");
            }
            var row = new BlockPlatformsRow();
            for (int c = 0; c < rows[r].Length; c++)
            {
                BlockPlatformDescriptor d = Cell(rows[r][c]);
                d.posInBlock = new Vector2(c, serial * 100 + r);
                row.lst.Add(d);
            }
            layout.lst.Add(row);
        }

        config.platforms.Add(Off());
        config.platforms.Add(layout);
        config.platforms.Add(Off());

        // a bounce pad lands on the next landing pad of its column, a teleport leads to the next exit
        for (int r = 0; r < rows.Length; r++)
        {
            for (int c = 0; c < 3; c++)
            {
                char ch = rows[r][c];
                if (ch != 'B' && ch != 'T')
                {
                    continue;
                }
                for (int n = r + 1; n < rows.Length; n++)
                {
                    char to = rows[n][c];
                    if ((ch == 'B' && to == 'L') || (ch == 'T' && (to == 'O' || to == 'C')))
                    {
                        Pair(config, c, r, c, n);
                        break;
                    }
                }
            }
        }
        return config;
    }

    static BlockPlatformsArray Off()
    {
        var off = new BlockPlatformsArray();
        off.isDisabled = true;
        return off;
    }

    static void Pair(BlockConfig config, int fromCol, int fromRow, int toCol, int toRow)
    {
        BlockPlatformsArray layout = config.platforms[1];
        layout.lst[fromRow].lst[fromCol].pairPos = layout.lst[toRow].lst[toCol].posInBlock;
    }

    // one cell of the legend; the values a cell sets are set on every cell of its kind (pooled platforms keep
    // what the last cell gave them)
    static BlockPlatformDescriptor Cell(char c)
    {
        var d = new BlockPlatformDescriptor();
        switch (c)
        {
            case '.':
                break;
            case '1':
            case '2':
            case '3':
                d.BarrierHeight = c - '0';
                break;
            case 'v':
                d.BarrierHeight = -1;
                break;
            case 'r':
                d.RestictPlayerMove = true;
                break;
            case '_':
                d.prefab = empty;
                break;
            case 'p':
                d.prefab = fallingPart;
                d.ActivationDelay = 0.1f;
                break;
            case 'f':
                d.prefab = fallingFloor;
                d.EmptyPlatformAutoLight = false;
                d.ActivationDelay = 0.6f;
                break;
            case 'm':
                d.prefab = coin;
                break;
            case 'A':
                d.prefab = accelerator;
                d.Acceleration = 3f;
                break;
            case 'D':
                d.prefab = accelerator;
                d.Acceleration = -2f;
                break;
            case 'B':
                d.prefab = bounce;
                break;
            case 'L':
                d.prefab = landing;
                break;
            case 'J':
                d.prefab = jumpBonus;
                break;
            case 'b':
                d.prefab = bridge;
                break;
            case 'd':
                d.prefab = bridgeDiscrete;
                break;
            case 'P':
                d.prefab = button;
                break;
            case 'E':
                d.prefab = eraser;
                d.MovingPlatformSpeed = 1f;
                break;
            case 'F':
                d.prefab = ferry;
                break;
            case 'H':
                d.prefab = hammer;
                d.WaveUpPosDuration = 1f;
                d.WaveDownPosDuration = 1f;
                break;
            case 'M':
                d.prefab = moving;
                d.MovingPlatformSpeed = 2f;
                break;
            case 'W':
                d.prefab = movingForward;
                d.MovingPlatformSpeed = 2f;
                break;
            case 'S':
                d.prefab = slowmo;
                d.SlowmoDuration = 3f;
                break;
            case 'K':
                d.prefab = spike;
                d.MovingPlatformSpeed = 20f;
                break;
            case 'T':
                d.prefab = teleportIn;
                break;
            case 'O':
                d.prefab = teleportOut;
                break;
            case 'C':
                d.prefab = teleportClone;
                break;
            case 'G':
                d.prefab = teleportSpawner;
                break;
            case 'V':
                d.prefab = teleportLevel;
                break;
            case 'w':
                d.prefab = wave;
                d.BarrierHeight = 1;
                d.WaveBaseSpeed = 0.15f;
                d.WaveUpPosDuration = 1f;
                d.WaveDownPosDuration = 1f;
                d.WaveDownPosFirstTimeDuration = 1f;
                d.WaveDelay = 0.25f;
                break;
            case 'a':
                d.prefab = arrow;
                break;
            case 'X':
                d.prefab = finish;
                break;
            case '<':
                d.prefab = tutorialLeft;
                break;
            case '(':
                d.prefab = tutorialLeft;
                d.RestictPlayerMove = true;
                break;
            case '>':
                d.prefab = tutorialRight;
                break;
            default:
                throw new ArgumentException("no cell '" + c + "'");
        }
        return d;
    }
}
