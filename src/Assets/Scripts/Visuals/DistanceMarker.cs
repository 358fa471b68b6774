/*
 * Shows a marker whose scale follows its distance to a target Transform, using its own material
 * and size curve when the target has a Player component. Assigning target decides whether a
 * candidate replaces the current one. Update resizes the marker every frame and drops the target
 * once the size falls below MinSize.
 */
using UnityEngine;

public class DistanceMarker : MonoBehaviour
{
    Transform _target;
    Renderer render;
    public Material DefaultMaterial;
    public Material PlayerMaterial;

    public float MinSize;
    public float MaxSize;
    public float MaxDistance;
    public float MinDistance;

    public bool OnlyForPlayer;

    public bool HasTarget
    {
        get
        {
            return _target != null;
        }
    }

    bool isTargetPlayer;

    public Transform target
    {
        get
        {
            return _target;
        }
        set
        {
            // Another non-null value never replaces a player target. A non-player candidate
            // replaces an existing target only if it is no farther away. With OnlyForPlayer, a
            // non-player value hides the marker and is not stored. Assigning null hides the marker
            // and clears the target.
            if (_target == value)
                return;

            if (value != null)
            {
                if (_target != null && isTargetPlayer)
                {
                    return;
                }
                
                isTargetPlayer = value.GetComponent<Player>() != null;

                if (OnlyForPlayer && !isTargetPlayer)
                {
                    gameObject.SetActive(false);
                    return;
                }

                if (_target)
                if (!isTargetPlayer)
                {
                    if ((value.transform.position - transform.position).magnitude > (_target.transform.position - transform.position).magnitude)
                    {
                        return;
                    }
                }

                gameObject.SetActive(true);
                if (!render)
                {
                    render = GetComponent<Renderer>();
                }

                render.material = isTargetPlayer ? PlayerMaterial : DefaultMaterial;
            }
            else
            {
                gameObject.SetActive(false);
                isTargetPlayer = false;
            }
            _target = value;
        }
    }

    void Update()
    {
        if (!_target)
            return;
        
        // Player targets scale as 4 * MinDistance / distance, and other targets as (MinDistance /
        // distance) squared within MaxDistance, otherwise 0. For example, MinDistance 2 at
        // distance 4 gives 2 for a player and 0.25 otherwise. A distance of 0 gives infinity,
        // which clamps to MaxSize.
        float distance = (target.position - transform.position).magnitude;

        float size = 0;

        if (isTargetPlayer)
        {
            size = MinDistance * 4 / distance;
        } else
        if (distance <= MaxDistance)
        {
            size = Mathf.Pow(MinDistance / distance, 2);
        }

        if (size > MaxSize)
        {
            size = MaxSize;
        }
        else
        if (size < MinSize)
        {
            size = MinSize;
            // Falling below MinSize drops the target through the setter, which deactivates the
            // marker.
            target = null;
        }

        Size = size;
    }

    public float Size
    {
        set
        {
            transform.localScale = Vector3.one * value;
        }
    }
}
