using System;
using System.Collections.Generic;
using UnityEngine;

// a designed block of platform rows; one layout per track width (platforms[cols - 2]: 2, 3, 4 columns)
public class BlockConfig : ScriptableObject
{
    public List<BlockPlatformsArray> platforms = new List<BlockPlatformsArray>();
    public int StartScore;
    // 0 or less: no end
    public int EndScore;
    public float Probability = 1f;
    // spawned (inactive) in the block's last row when its prefab is set: the turn that follows the block
    public BlockPlatformDescriptor blockDirChange = new BlockPlatformDescriptor();

    public BlockPlatformsArray this[int colsIdx]
    {
        get { return platforms[colsIdx]; }
    }

    public int GetHeight(int colsIdx)
    {
        return platforms[colsIdx].lst.Count;
    }
}

[Serializable]
public class BlockPlatformsArray
{
    public bool isDisabled;
    public List<BlockPlatformsRow> lst = new List<BlockPlatformsRow>();

    public BlockPlatformsRow this[int row]
    {
        get { return lst[row]; }
    }
}

[Serializable]
public class BlockPlatformsRow
{
    public List<BlockPlatformDescriptor> lst = new List<BlockPlatformDescriptor>();

    public int Count
    {
        get { return lst.Count; }
    }

    public BlockPlatformDescriptor this[int col]
    {
        get { return lst[col]; }
    }
}

// one cell of a block; zero values keep the prefab's own settings
[Serializable]
public class BlockPlatformDescriptor
{
    // null: a simple platform
    public PlatformBase prefab;
    // > 0 barrier height, < 0 lowered platform
    public int BarrierHeight;
    public bool RestictPlayerMove;
    public bool SpawnCrystal;
    public Vector2 posInBlock;
    // the cell of this platform's pair (e.g. a button's target); x < 0: none
    public Vector2 pairPos = new Vector2(-1, -1);

    public bool TurnUp;
    public float TurnUpSpeed;
    public Vector3 TurnUpVector;

    public int DirChangeNewColsCount;
    public Directions DirChangerNewDir;

    public float MovingPlatformSpeed;
    public float Acceleration;
    public float SlowmoDuration;

    public float WaveBaseSpeed;
    public float WaveUpPosDuration;
    public float WaveDownPosDuration;
    public float WaveDownPosFirstTimeDuration;
    public float WaveDelay;

    public int CrossDirTpExitCol;

    public bool LightEnabled = true;
    public bool EmptyPlatformAutoLight = true;
    public float ActivationDelay;
}
