/*
 * Pools spawned objects per prefab through a static registry of PrefabPool objects, keyed by
 * prefab instance ID. Spawn lazily creates a prefab's pool on first use, adding a PooledObject to
 * the prefab if needed. Remove returns an object to its pool, or destroys it if it has none.
 * CleanUpPools empties every pool and destroys those not marked to survive. The static calls need
 * an ObjectsPool instance, since _instance supplies the pool template and parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectsPool : MonoBehaviour
{
	/// <summary>
	/// Словарь где key - instance id, value - prefab pool
	/// </summary>
	private static Dictionary<int, PrefabPool> pools = new Dictionary<int, PrefabPool>();
	public PrefabPool poolPrefab;

	private static ObjectsPool _instance;
	
	public int InitialCount;

	public static GameObject Spawn(GameObject prefab, Vector3 pos)
	{
		return Spawn(prefab, pos, Quaternion.identity);
	}

	public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
	{
		PooledObject po = prefab.GetComponent<PooledObject>();
		
		// A pool is also rebuilt when the prefab's link was cleared by CleanUpPools. The pool's
		// InitialCount comes from the prefab when that is positive, otherwise from this component.
		if (po == null || po.Pool == null)
		{
			int key = prefab.GetInstanceID();

			if (po == null)
				po = prefab.AddComponent<PooledObject>();

			PrefabPool pool = Instantiate(_instance.poolPrefab);
			pool.InitialCount = po.PoolInitialCount > 0 ? po.PoolInitialCount : _instance.InitialCount;
            
			pool.prefab = po;
			pool.transform.SetParent(_instance.transform);
			po.Pool = pool;
			
			pools[key] = pool;
		}

		return GetFromPool(po.Pool, pos, rot);
	}

	private static GameObject GetFromPool(PrefabPool pool, Vector3 pos, Quaternion rot)
	{
	    GameObject spawnedObj = pool.GetObjectFromPool();
        spawnedObj.transform.position = pos;
        spawnedObj.transform.rotation = rot;
        return spawnedObj;
	}

	public static void Remove(GameObject obj)
	{
		PooledObject po = obj.GetComponent<PooledObject>();
		
		if (po && po.Pool)
		{
			po.Pool.ReturnToPool(obj);
			return;
		}
		
		// does not belong to a pool, just destroy
		Destroy(obj);
	}

	public static void CleanUpPools()
	{
		var removeList = new List<int>();

		foreach (int key in pools.Keys)
		{
			PrefabPool pool = pools[key];
			pool.CleanUp();

			// Pools are kept unless the prefab opts out; keys are collected and removed after the
			// loop because the dictionary can't change during enumeration.
			if (!pool.prefab.DontDestroyPoolOnCleanup)
			{
				Destroy(pool.gameObject);
				pool.prefab.Pool = null;
				removeList.Add(key);
			}
		}

		foreach (int key in removeList)
			pools.Remove(key);
	}

	private ObjectsPool()
	{
		_instance = this;
	}
}
