/*
 * Keeps inactive instances of one prefab under its own transform and hands them out on request.
 * Init runs lazily on the first ReturnToPool or GetObjectFromPool: it resets the container
 * transform and pre-creates InitialCount instances. CleanUp clears the list and destroys the
 * children, so the next call initialises again. When the prefab's PoolDisable is set, nothing is
 * kept: returned objects are destroyed and each request creates a fresh instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabPool : MonoBehaviour
{
    public bool _Debug = false;
    public int InitialCount = 1;
    public PooledObject prefab;
    [System.NonSerialized]
    private Transform container;
    [System.NonSerialized]
    private bool initialized;
    [System.NonSerialized]
    private List<GameObject> Pool = new List<GameObject>(5);

    public void ReturnToPool(GameObject obj)
    {
        Init();
        if (!prefab.PoolDisable)
        {
            // A returned object gets the prefab's scale and rotation back, so the next user starts
            // from prefab values.
            obj.transform.SetParent(container);
            obj.transform.localScale = prefab.transform.localScale;
            obj.transform.rotation = prefab.transform.rotation;
            obj.gameObject.SetActive(false);
            Pool.Add(obj);
        }
        else
        {
            Destroy(obj);
        }

        if (_Debug)
        {
            Debug.Log("return to pool " + obj.name, obj.gameObject);
        }
    }

    public GameObject GetObjectFromPool()
    {
        Init();
        if (Pool.Count == 0 || prefab.PoolDisable)
        {
            // Under PoolDisable the one new instance is taken straight back out below, so the list
            // stays empty.
            AddToPool(1);
        }

        // The first entry is handed out and removed from the list.
        var instance = Pool[0];
        Pool.Remove(instance);

        var pooled = instance.GetComponent<IPooledObject>();
        // The object is activated before ResetToInitialState, so the reset runs on an active
        // object.
        instance.SetActive(true);
        if (pooled != null)
        {
            pooled.ResetToInitialState();
        }

        if (_Debug)
        {
            Debug.Log("get from pool " + instance.name, instance.gameObject);
        }

        return instance;
    }

    private void AddToPool(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            GameObject obj = Instantiate(prefab.gameObject, Vector3.zero, Quaternion.identity);
            obj.transform.SetParent(container);
            obj.gameObject.SetActive(false);
            if (_Debug)
            {
                Debug.Log("Adding to pool " + obj.name, obj.gameObject);
            }
            Pool.Add(obj);
        }
    }

    void Init()
    {
        if (initialized)
        {
            return;
        }

        if (_Debug)
        {
            Debug.Log("Pool " + prefab.gameObject.name + " init", gameObject);
        }

        // The pool's own transform is the container, placed at the origin with identity rotation
        // and unit scale.
        container = transform;
        container.transform.position = Vector3.zero;
        container.transform.rotation = Quaternion.identity;
        container.transform.localScale = Vector3.one;
        if (prefab)
        {
            name = "Pool " + prefab.name;
        }

        if (!prefab.PoolDisable)
        {
            AddToPool(InitialCount);
        }

        initialized = true;
    }

    public void CleanUp()
    {
        // Clearing this flag makes the next request run Init again, which refills the pool.
        initialized = false;
        Pool.Clear();
        if (container)
        {
            for (int i = 0; i < container.childCount; i++)
            {
                // Destroy is deferred until the end of the frame, so childCount does not drop
                // while this loop runs.
                Destroy(container.GetChild(i).gameObject);
            }
        }
    }
}
