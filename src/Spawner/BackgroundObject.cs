using System;
using UnityEngine;

// A decoration beside the track (Theme.backgroundObjects), also the title.
// totalBound: the box around the renderers under visualTransform, centred in world space,
// its extents along visualTransform's own axes (the Spawner turns them with visualTransform.rotation).
public class BackgroundObject : MonoBehaviour
{
    public Transform visualTransform;
    public Bounds totalBound;

    [NonSerialized]
    public PlatformsRow spawnedInRow;
    [NonSerialized]
    public Vector3 Direction;

    void Awake()
    {
        Init();
    }

    public void Init()
    {
        if (!visualTransform)
            visualTransform = transform;

        Vector3 origin = visualTransform.position;
        Quaternion toVisual = Quaternion.Inverse(visualTransform.rotation);
        Bounds local = new Bounds();
        bool first = true;

        foreach (Renderer r in visualTransform.GetComponentsInChildren<Renderer>())
        {
            MeshFilter filter = r.GetComponent<MeshFilter>();
            Vector3[] vertices = (filter && filter.sharedMesh) ? filter.sharedMesh.vertices : null;
            if (vertices == null || vertices.Length == 0)
                vertices = new Vector3[] { Vector3.zero };

            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 p = toVisual * (r.transform.TransformPoint(vertices[i]) - origin);
                if (first)
                {
                    local = new Bounds(p, Vector3.zero);
                    first = false;
                }
                else
                {
                    local.Encapsulate(p);
                }
            }
        }

        totalBound = new Bounds(origin + visualTransform.rotation * local.center, local.size);
    }
}
