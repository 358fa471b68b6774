/*
 * Holds the pool settings of one prefab and a link to the PrefabPool that owns its instances.
 * IPooledObject lets a component reset its own state each time the pool hands an instance out.
 */
using UnityEngine;

public interface IPooledObject
{
    void ResetToInitialState();
}

public class PooledObject : MonoBehaviour
{
    [SerializeField]
    private int _poolInitialCount = 1;
    [SerializeField]
    private bool _poolDisable = false;
    [SerializeField]
    private bool _dontDestroyPoolOnCleanup = false;

    [HideInInspector]
    [SerializeField]
    private PrefabPool _pool;
    public int PoolInitialCount { get { return _poolInitialCount; } }
    public bool PoolDisable { get { return _poolDisable; } }
    public bool DontDestroyPoolOnCleanup { get { return _dontDestroyPoolOnCleanup; } }
    public PrefabPool Pool { get { return _pool; } set { _pool = value; } }
}
