/*
 * Builds a ribbon mesh behind a moving object each frame. LateUpdate records the object's position
 * as a new section once it has moved far enough, drops sections older than the trail lifetime, and
 * rebuilds vertices, colors, UVs and triangles from what remains. Sections are kept newest first,
 * so index 0 is the head and the end of the list is the oldest point. CustomTrailVolume reuses the
 * same section list and lifetime rules but writes four vertices per section into the same mesh,
 * which Start fetches from the MeshFilter.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomTrail : MonoBehaviour
{
    /// <summary>
    /// Half the ribbon's thickness on each side of the path, e.g. heightStart 2 gives 1; recomputed
    /// each frame only while IsSizeChanges is set.
    /// </summary>
    protected float halfHeight;
    /// <summary>
    /// When set, new sections spread along world up instead of DirectionVector rotated by the
    /// object's transform.
    /// </summary>
    public bool alwaysUp;

    public bool IsSizeChanges;
    public float heightStart = 2f;

    public Vector3 DirectionVector;
    /// <summary>
    /// Lifetime of a section in seconds, which also scales the fade; locals named time in
    /// LateUpdate hide this field, so it is read there as this.time.
    /// </summary>
    public float time = 2f;
    /// <summary>
    /// Distance the object must move from the newest section before another is added; compared
    /// squared to avoid a square root.
    /// </summary>
    public float minDistance = 0.1f;
    public Color startColor = Color.white;
    public Color endColor = new Color(1, 1, 1, 0);
    /// <summary>
    /// Newest first: LateUpdate inserts at index 0 and trims from the end.
    /// </summary>
    protected List<TronTrailSection> sections = new List<TronTrailSection>();

    /// <summary>
    /// Seconds between swaps of the V coordinate; zero or less disables flipping.
    /// </summary>
    public float FlipTime;
    protected float FlipTimer = 0f;
    protected bool isFlipped = false;

    protected Mesh mesh;
    protected Vector3[] vertices;
    protected Color[] colors;
    protected Vector2[] uv;
    protected int[] triangles;

    protected void Start()
    {
        sections.Capacity = 50;
        FlipTimer = 0f;
        isFlipped = false;

        mesh = GetComponent<MeshFilter>().mesh;
        if (mesh)
        {
            mesh.MarkDynamic();
        }
        halfHeight = heightStart / 2;
    }

    public void Reset()
    {
        FlipTimer = 0f;
        isFlipped = false;

        sections.Clear();

        // The null check lets Reset run before Start has fetched the mesh.
        if (mesh != null)
        {
            mesh.Clear();
        }
    }

    private void LateUpdate()
    {
        Vector3 point = transform.position;
        float time = Time.time;

        // Oldest sections sit at the end, so trimming stops at the first one still within its
        // lifetime.
        while (sections.Count > 0 && time > sections[sections.Count - 1].time + this.time)
        {
            sections.RemoveAt(sections.Count - 1);
        }

        // A new head is added only past minDistance from the current head; with 0.1 the squared
        // distance must exceed 0.01.
        if (sections.Count == 0 || (sections[0].point - point).sqrMagnitude > minDistance * minDistance)
        {
            TronTrailSection section = new TronTrailSection();
            section.point = point;

            if (alwaysUp)
                section.upDir = Vector3.up;
            else
                section.upDir = transform.TransformDirection(DirectionVector);

            section.time = time;
            sections.Insert(0, section);
        }

        // Cleared before the early return so a trail with fewer than two sections shows nothing
        // instead of last frame's geometry.
        mesh.Clear();

        if (sections.Count < 2) return;

        int length = sections.Count * 2;
        // Arrays are reallocated only when the section count changes: two vertices per section and
        // two triangles per gap.
        if (vertices == null || vertices.Length != length)
        {
            vertices = new Vector3[length];
            colors = new Color[length];
            uv = new Vector2[length];
            triangles = new int[(sections.Count - 1) * 2 * 3];
        }


        if (IsSizeChanges)
        {
            halfHeight = heightStart / 2;
        } 

        // Sections are stored in world space but the mesh is drawn with this transform, so points
        // are converted to local space.
        Matrix4x4 localSpaceTransform = transform.worldToLocalMatrix;
        for (int i = 0; i < sections.Count; i++)
        {
            TronTrailSection section = sections[i];

            float dist = 0;
            if (i != 0)
                dist = Mathf.Clamp01((Time.time - section.time) / (this.time));

            Vector3 a = section.upDir;
            vertices[i * 2 + 0] = localSpaceTransform.MultiplyPoint(section.point - a * halfHeight);
            vertices[i * 2 + 1] = localSpaceTransform.MultiplyPoint(section.point + a * halfHeight);
            uv[i * 2 + 0] = new Vector2(dist, isFlipped ? 1 : 0);
            uv[i * 2 + 1] = new Vector2(dist, isFlipped ? 0 : 1);
            Color color = Color.Lerp(startColor, endColor, dist);
            colors[i * 2 + 0] = color;
            colors[i * 2 + 1] = color;
        }

        // Each quad joins sections i and i+1; three sections give six vertices and twelve indices,
        // and i = 0 yields 0,1,2 and 2,1,3.
        for (int i = 0; i < triangles.Length / 6; i++)
        {
            triangles[i * 6 + 0] = i * 2 + 0;
            triangles[i * 6 + 1] = i * 2 + 1;
            triangles[i * 6 + 2] = i * 2 + 2;
            triangles[i * 6 + 3] = i * 2 + 2;
            triangles[i * 6 + 4] = i * 2 + 1;
            triangles[i * 6 + 5] = i * 2 + 3;
        }

        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.uv = uv;
        mesh.triangles = triangles;

        // The flip toggles after the mesh is written, so swapped V coordinates show from the next
        // frame.
        if (FlipTime > 0f)
        {
            FlipTimer += Time.deltaTime;
            if (FlipTimer > FlipTime)
            {
                FlipTimer = 0f;
                isFlipped = !isFlipped;
            }
        }
    }
}

/// <summary>
/// Variant with four vertices per section: a pair across the spread direction and a copy offset
/// along Right, joined by two strips of quads.
/// </summary>
public class CustomTrailVolume : CustomTrail
{
    protected float halfHeightVol;
    protected float halfWidth;

    public float Width = 1f;
    public float Height = 1f;

    /// <summary>
    /// Sizes are read once here; later Width or Height changes apply only while IsSizeChanges is
    /// set.
    /// </summary>
    private void Awake()
    {
        halfHeightVol = Height / 2;
        halfWidth = Width / 2;
    }

    private void LateUpdate()
    {
        Vector3 point = transform.position;
        float time = Time.time;

        while (sections.Count > 0 && time > sections[sections.Count - 1].time + this.time)
        {
            sections.RemoveAt(sections.Count - 1);
        }

        if (sections.Count == 0 || (sections[0].point - point).sqrMagnitude > minDistance * minDistance)
        {
            TronTrailSection section = new TronTrailSection();
            section.point = point;

            if (alwaysUp)
                section.upDir = Vector3.up;
            else
                section.upDir = transform.TransformDirection(DirectionVector);

            section.time = time;
            sections.Insert(0, section);
        }

        mesh.Clear();

        if (sections.Count < 2) return;

        if (IsSizeChanges)
        {
            halfHeightVol = Height / 2;
            halfWidth = Width / 2;
        }

        // Four vertices per section and four triangles per gap, so n sections need 12(n-1)
        // indices.
        int length = sections.Count * 4;
        if (vertices == null || vertices.Length != length)
        {
            vertices = new Vector3[length];
            colors = new Color[length];
            uv = new Vector2[length];
            triangles = new int[(sections.Count - 1) * 4 * 3];
        }

        Matrix4x4 localSpaceTransform = transform.worldToLocalMatrix;
        for (int i = 0; i < sections.Count; i++)
        {
            TronTrailSection section = sections[i];

            float dist = 0;
            if (i != 0)
                dist = Mathf.Clamp01((Time.time - section.time) / (this.time));


            Vector3 UpDir = section.upDir;
            Vector3 Right = transform.rotation * Quaternion.AngleAxis(-90, Vector3.right) * UpDir;
            Right = transform.rotation*Vector3.up;
            

            // Vertices 0 and 1 span the spread direction by halfWidth; 2 and 3 repeat them shifted
            // by halfHeightVol along Right.
            vertices[i * 4 + 0] = localSpaceTransform.MultiplyPoint(section.point - UpDir * halfWidth);
            vertices[i * 4 + 1] = localSpaceTransform.MultiplyPoint(section.point + UpDir * halfWidth);
            vertices[i * 4 + 2] = localSpaceTransform.MultiplyPoint(section.point + (-UpDir * halfWidth + Right * halfHeightVol));
            vertices[i * 4 + 3] = localSpaceTransform.MultiplyPoint(section.point + (UpDir * halfWidth + Right * halfHeightVol));

            uv[i * 4 + 0] = new Vector2(dist, 0);
            uv[i * 4 + 1] = new Vector2(dist, 1);
            uv[i * 4 + 2] = new Vector2(dist, 1);
            uv[i * 4 + 3] = new Vector2(dist, 0);


            Color color = Color.Lerp(startColor, endColor, dist);
            colors[i * 4 + 0] = color;
            colors[i * 4 + 1] = color;
            colors[i * 4 + 2] = color;
            colors[i * 4 + 3] = color;
        }

        // Indices i*4+4 and i*4+5 belong to the next section; i = 0 gives 0,1,4 / 4,1,5 and 0,2,4
        // / 5,1,3.
        for (int i = 0; i < triangles.Length / 12; i++)
        {
            triangles[i * 12 + 0] = i * 4 + 0;
            triangles[i * 12 + 1] = i * 4 + 1;
            triangles[i * 12 + 2] = i * 4 + 4;
            triangles[i * 12 + 3] = i * 4 + 4;
            triangles[i * 12 + 4] = i * 4 + 1;
            triangles[i * 12 + 5] = i * 4 + 5;

            triangles[i * 12 + 6] = i * 4 + 0;
            triangles[i * 12 + 7] = i * 4 + 2;
            triangles[i * 12 + 8] = i * 4 + 4;
            triangles[i * 12 + 9] = i * 4 + 5;
            triangles[i * 12 + 10] = i * 4 + 1;
            triangles[i * 12 + 11] = i * 4 + 3;
        }

        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }
}
