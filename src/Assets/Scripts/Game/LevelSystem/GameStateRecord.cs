using System;
using UnityEngine;

// a saved moment of a run on a level (Level.GameStateRecords), restored by Player.RestoreGameState
[Serializable]
public class GameStateRecord
{
    public int Index;
    public float PlayerSpeed;
    public float MusicPlaytime;
    public int PlayerColPos;
    public Vector3 Position;
    public Quaternion Rotation = Quaternion.identity;
    public Vector3 PlayerVelocity;
    public int rowID;
    public Vector3 camOffset;
    public Vector3 Direction = Vector3.right;
}
