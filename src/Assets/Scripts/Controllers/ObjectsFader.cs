/*
 * Each LateUpdate casts a ray from the camera to the target and rebuilds the set of renderers in
 * the way. A renderer seen for the first time gets an entry in faded that keeps its materials and
 * their alphas at that moment. Each entry's amount then moves toward 1 while it blocks the view
 * and toward 0 once it is clear, and Apply writes the alpha. An entry is dropped when it is clear
 * and back at 0, and OnDisable restores every entry at once.
 */
using System.Collections.Generic;
using UnityEngine;

// fades (material colour alpha) whatever stands on the line from the camera to the target, and restores it
// when it no longer does
public class ObjectsFader : MonoBehaviour
{
    public Transform target;

    [SerializeField] float fadedAlpha = 0.3f;
    [SerializeField] float fadeTime = 0.25f;

    /// <summary>
    /// amount runs from 0 (own alpha) to 1 (alpha times fadedAlpha); alphas holds each material's
    /// alpha when first found, or 1 for a missing material.
    /// </summary>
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

        // Unscaled time keeps the fade speed the same under slow motion; e.g. fadeTime 0.25 and a
        // 0.02 s frame give 0.08, so a full fade takes about 13 frames; a fadeTime of 0 or less
        // fades at once.
        float step = fadeTime > 0f ? Time.unscaledDeltaTime / fadeTime : 1f;
        // The loop runs backwards so RemoveAt does not skip the next entry.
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
        // E.g. fadedAlpha 0.3 and amount 0.5 give a factor of 0.65, so a material of alpha 0.8
        // shows 0.52.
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

    // the solid colliders on the line from the camera to the target, the target's own parts aside
    void FindObjectsBetween(Vector3 from, Vector3 to)
    {
        foreach (RaycastHit hit in Physics.RaycastAll(from, to - from, (to - from).magnitude))
        {
            if (!hit.collider.isTrigger && !IsTargetPart(hit.collider.transform))
            {
                foreach (Renderer r in hit.collider.GetComponentsInChildren<Renderer>())
                {
                    between.Add(r);
                }
            }
        }
    }

    /// <summary>
    /// A hit on the target or any of its children is not counted as in the way.
    /// </summary>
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
}
