using System.Collections.Generic;
using UnityEngine;

// fades (material colour alpha) whatever stands on the line from the camera to the target, and restores it
// when it no longer does
public class ObjectsFader : MonoBehaviour
{
    public Transform target;

    [SerializeField] float fadedAlpha = 0.3f;
    [SerializeField] float fadeTime = 0.25f;
    [SerializeField] int maxObjectsBetween = 8;

    class FadedRenderer
    {
        public Renderer renderer;
        public Material[] materials;
        public float[] alphas;
        public float amount;
    }

    List<FadedRenderer> faded = new List<FadedRenderer>();
    HashSet<Renderer> between = new HashSet<Renderer>();
    Camera cam;

    void OnEnable()
    {
        cam = GetComponent<Camera>();
    }

    void OnDisable()
    {
        foreach (FadedRenderer f in faded)
        {
            f.amount = 0f;
            Apply(f);
        }
        faded.Clear();
    }

    void LateUpdate()
    {
        if (!cam)
        {
            cam = Camera.main;
        }
        between.Clear();
        if (target && cam)
        {
            FindObjectsBetween(cam.transform.position, target.position);
        }

        foreach (Renderer r in between)
        {
            if (Find(r) == null)
            {
                FadedRenderer f = new FadedRenderer();
                f.renderer = r;
                f.materials = r.materials;
                f.alphas = new float[f.materials.Length];
                for (int i = 0; i < f.materials.Length; i++)
                {
                    f.alphas[i] = f.materials[i] ? f.materials[i].color.a : 1f;
                }
                faded.Add(f);
            }
        }

        float step = fadeTime > 0f ? Time.unscaledDeltaTime / fadeTime : 1f;
        for (int i = faded.Count - 1; i >= 0; i--)
        {
            FadedRenderer f = faded[i];
            bool isBetween = f.renderer && f.renderer.gameObject.activeInHierarchy && between.Contains(f.renderer);
            // a pooled (inactive) or destroyed object gets its colours back at once
            f.amount = f.renderer && f.renderer.gameObject.activeInHierarchy ? Mathf.Clamp01(f.amount + (isBetween ? step : -step)) : 0f;
            Apply(f);
            if (!isBetween && f.amount <= 0f)
            {
                faded.RemoveAt(i);
            }
        }
    }

    void Apply(FadedRenderer f)
    {
        float factor = Mathf.Lerp(1f, fadedAlpha, f.amount);
        for (int i = 0; i < f.materials.Length; i++)
        {
            if (f.materials[i])
            {
                Color c = f.materials[i].color;
                c.a = f.alphas[i] * factor;
                f.materials[i].color = c;
            }
        }
    }

    FadedRenderer Find(Renderer r)
    {
        foreach (FadedRenderer f in faded)
        {
            if (f.renderer == r)
            {
                return f;
            }
        }
        return null;
    }

    // walks the line collider by collider until it reaches the target
    void FindObjectsBetween(Vector3 from, Vector3 to)
    {
        Vector3 dir = to - from;
        float distance = dir.magnitude;
        if (distance < 0.01f)
        {
            return;
        }
        dir = dir / distance;

        float travelled = 0f;
        for (int i = 0; i < maxObjectsBetween && travelled < distance; i++)
        {
            RaycastHit hit;
            Vector3 origin = from + dir * travelled;
            if (!Physics.Raycast(origin, dir, out hit, distance - travelled, ~0))
            {
                return;
            }
            if (IsTargetPart(hit.collider.transform))
            {
                return;
            }
            if (!hit.collider.isTrigger)
            {
                foreach (Renderer r in hit.collider.GetComponentsInChildren<Renderer>())
                {
                    between.Add(r);
                }
            }
            travelled += hit.distance + ThicknessAlong(hit.collider, hit.point, dir) + 0.01f;
        }
    }

    bool IsTargetPart(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            if (t == target)
            {
                return true;
            }
        }
        return false;
    }

    // how far the line goes inside the collider's world box from the point where it entered
    static float ThicknessAlong(Collider col, Vector3 point, Vector3 dir)
    {
        BoxCollider box = col as BoxCollider;
        if (!box)
        {
            return 0f;
        }

        Vector3 half = box.size * 0.5f;
        Vector3 min = box.transform.TransformPoint(box.center - half);
        Vector3 max = min;
        for (int i = 1; i < 8; i++)
        {
            Vector3 corner = box.center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
            Vector3 p = box.transform.TransformPoint(corner);
            min = Vector3.Min(min, p);
            max = Vector3.Max(max, p);
        }

        float exit = float.MaxValue;
        for (int axis = 0; axis < 3; axis++)
        {
            if (Mathf.Abs(dir[axis]) < 1e-6f)
            {
                continue;
            }
            float t = ((dir[axis] > 0f ? max[axis] : min[axis]) - point[axis]) / dir[axis];
            exit = Mathf.Min(exit, t);
        }
        return exit == float.MaxValue ? 0f : Mathf.Max(0f, exit);
    }
}
