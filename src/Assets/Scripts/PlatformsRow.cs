/*
 * Holds one spawned row of platforms, linked to the rows before and after it and reused through
 * pooling. AddPlatform parents children to the row and records those that have a PlatformBase.
 * handleCollision starts rising on up to eleven earlier rows and on this row, marks an older row
 * for destruction and disables platforms five rows back. Destruction goes through
 * MarkAsDestructable, either queued on the spawner or done at once by DestroyRow, which marks the
 * previous row, spawns a new row and returns children to their pools. ResetToInitialState clears
 * everything so a pooled row can be filled again.
 */
using UnityEngine;
using System;

public class PlatformsRow : MonoBehaviour, IPooledObject
{
    public string rowCodes;
    public string debugInfo;
    public Spawner spawn;
    public Vector3 Direction;
    public PlatformsRow prevRow;
    public PlatformsRow nextRow;
    public PlatformsRow RowToDestroy;
    public PlatformsRow LeftRow;
    public PlatformsRow RightRow;
    public Vector3 CameraOffset;
    public bool canStartRisePlatforms = true;
    public int ChageRowCol;
    public bool NoTiledMove;
    public PlatformsRow rowToStartRising;
    /// <summary>
    /// Count of filled slots in Platforms, which is also the next free index.
    /// </summary>
    int _colsCount;
    public PlatformBase[] Platforms; 
    public bool ContainsEmptyPlatformsAfter;

    [NonSerialized]
    BoxCollider _collider;
    public BoxCollider collide
    {
        get {
            // Looked up on first use and then cached.
            if (_collider == null)
            {
               _collider = GetComponent<BoxCollider>();
            }
            return _collider;
        }
    }
   
    public int ColsCount
    {
        get { 
            return _colsCount;
        }
    }

    public int ID;
    bool isMarkedAsDestructable;
    bool isDestroyed;

    public void ResetToInitialState()
    {
        ID = -1;
        isMarkedAsDestructable = false;
        isDestroyed = false;
        rowCodes = debugInfo = String.Empty;
        Direction = Vector3.right;
        NoTiledMove = false;
        canStartRisePlatforms = true;
        prevRow = nextRow = RowToDestroy = rowToStartRising = null;
        LeftRow = RightRow = null;
        ChageRowCol = 0;
        _colsCount = 0;
        collide.enabled = true;
        // The array keeps its length; only the slots are cleared.
        for (int i = 0; i < Platforms.Length; i++)
        {
            Platforms[i] = null;
        }
        ContainsEmptyPlatformsAfter = false;
        // Removing the row from the queue means a stale entry cannot destroy the row after it is
        // reused.
        GameController.Instance.Spawn.DestroyQueue.Remove(this);

    }

    public void MarkAsDestructable(bool destroyPrevRow = true, bool destroyImmidiatly = false)
    {
        // Runs once per use of the row; only ResetToInitialState clears the flag.
        if (isMarkedAsDestructable)
        {
            return;
        }
        isMarkedAsDestructable = true;
        if (destroyImmidiatly)
        {
            DestroyRow(destroyPrevRow);
        }
        else
        {
            spawn.DestroyQueue.Add(this);
        }
    }

    public void DestroyRow(bool destroyPrevRow = true)
    {
        if (isDestroyed)
        {
            return;
        }
        isDestroyed = true;
        // The previous row is marked with the default arguments, so it is queued rather than
        // destroyed at once, and each row cascades to the one before it.
        if (prevRow && destroyPrevRow)
        {
            prevRow.MarkAsDestructable();
        }

        // The link is cut only when the next row directly follows this one by ID.
        if (nextRow && nextRow.ID == ID + 1)
        {
            nextRow.prevRow = null;
        }


        if (destroyPrevRow)
        {
            spawn.SpawnRow(false, false);
        }

        var pooledObjects = GetComponentsInChildren<PooledObject>(true);
        bool rowReturnedToPool = false;
        foreach (var pooledObject in pooledObjects)
        {
            var go = pooledObject.gameObject;
            if (pooledObject.Pool == null)
            {
                Destroy(go);
            }
            else
            {
                // Records whether the row object itself went back to a pool.
                if (go.GetInstanceID() == gameObject.GetInstanceID())
                {
                    rowReturnedToPool = true;
                }
                pooledObject.Pool.ReturnToPool(go);
            }

        }

        // Children still parented to the row after the pool pass are destroyed.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        if (!rowReturnedToPool)
        {
            Debug.Log("no pool row", gameObject);
        }
    }

    public void AddPlatform(GameObject child)
    {
        // On the first add, the array is sized to MaxColsInARow, so at most that many platforms
        // fit.
        if (Platforms == null || Platforms.Length == 0)
        {
            _colsCount = 0;
            Platforms = new PlatformBase[spawn.MaxColsInARow];
        }
        child.transform.SetParent(transform, true);
        var p = child.GetComponent<PlatformBase>();
        // Children without a PlatformBase are parented but not counted.
        if (p != null)
        {
            Platforms[_colsCount] = p;
            _colsCount++;
        }
    }

    public void handleCollision(GameObject coll)
    {
        var row = prevRow;
        // i runs from 0 through 10, so up to eleven earlier rows are asked to start rising.
        for (int i = 0; i <= 10; i++)
        {
            if (row)
            {
                row.StartRisePlatforms() ;
                row = row.prevRow;
            }
            else
                break;
        }



        StartRisePlatforms();

        //Delete platforms
        if (RowToDestroy != null && RowToDestroy.ID < ID)
        {
            RowToDestroy.MarkAsDestructable();
        }
        RowToDestroy = null;

        //disable platforms of an older row
        var r = prevRow;

        // Steps back four more rows past prevRow, so r ends up as the fifth row back; if the chain
        // is shorter, nothing is disabled.
        for (int i = 0; i < 4; i++)
        {
            if (!r)
                break;
            r = r.prevRow;
        }
        if (r)
        {

            for (int z = 0; z < r.Platforms.Length; z++)
            {
                // Ferry platforms stay enabled.
                if (r.Platforms[z] && !(r.Platforms[z] is PlatformFerry))
                {
                    if (GameController.Instance.Spawn.dev_disablecolliders && r.Platforms[z].PlatfromCollider)
                        r.Platforms[z].PlatfromCollider.enabled = false;


                    r.Platforms[z].Disable();
                }
            }
        }

    }

    public void StartRisePlatforms(int offset = 0)
    {
        // Each row triggers only once, and the platforms that rise belong to rowToStartRising,
        // which can be a different row.
        if (!canStartRisePlatforms || rowToStartRising == null)
            return;
        rowToStartRising.RisePlatforms(offset);
        canStartRisePlatforms = false;
    }
    public void RisePlatforms(int offset = 0)
    {

        // Finds only active PlatformBase children, since inactive ones are not included here.
        var ps = GetComponentsInChildren<PlatformBase>();
        foreach (var p in ps)
            p.StartRising(offset);

    }
}
