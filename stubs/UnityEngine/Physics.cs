// Stand-in for Unity (UnityEngine): physics -- BoxCollider, Rigidbody (velocity, gravity, forces,
// MovePosition), Physics.Raycast/RaycastAll against box colliders (by layer mask), and trigger enter/stay/exit and
// collision enter messages between overlapping colliders (no collision response). Layers and masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity physics by stepping rigidbodies with simple Euler integration, then matching
    /// colliders' axis-aligned world bounds through a hashed grid to raise trigger and collision
    /// messages; raycasts test the same bounds.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct LayerMask
    {
        internal static string[] names = new string[32];

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box becomes the axis-aligned box around its eight transformed corners, so a rotated
        /// collider overlaps and is hit over a wider region than in Unity, which tests the oriented
        /// box itself.
        /// </summary>
        internal override Bounds WorldBounds()
        {
            var t = transform;
            var half = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                b.Encapsulate(t.TransformPoint(corner));
            }
            return b;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;

        [NonSerialized] Vector3 pendingAcceleration;
        [NonSerialized] Vector3? pendingPosition;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / mass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        public void MovePosition(Vector3 position)
        {
            pendingPosition = position;
        }

        internal void Step(float dt)
        {
            if (pendingPosition.HasValue)
            {
                transform.position = pendingPosition.Value;
                pendingPosition = null;
            }
            if (!isKinematic)
            {
                if (useGravity) velocity += Physics.gravity * dt;
                velocity += pendingAcceleration * dt;
                transform.position += velocity * dt;
            }
            pendingAcceleration = Vector3.zero;
        }
    }

    public class Collision
    {
        internal Collider other;

        public GameObject gameObject
        {
            get { return other.gameObject; }
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        static Dictionary<long, bool> touching = new Dictionary<long, bool>();

        static bool Usable(Collider c)
        {
            return c.enabled && !c.destroyed && c.gameObject.inScene && c.gameObject.activeInHierarchy;
        }

        static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (var c in Engine.colliders)
            {
                if (Usable(c)) list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// Nothing here separates overlapping colliders, so bodies pass through each other, unlike
        /// Unity, which resolves the contact and changes their motion.
        /// </summary>
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var rb in Engine.bodies.ToArray())
            {
                if (!rb.destroyed && rb.gameObject.activeInHierarchy) rb.Step(dt);
            }
            Contacts();
        }

        const float Cell = 2f;

        static long CellKey(int x, int y, int z)
        {
            return ((long)(x & 0x1FFFFF) << 42) | ((long)(y & 0x1FFFFF) << 21) | (long)(z & 0x1FFFFF);
        }

        // the pairs of overlapping colliders where one side has a rigidbody, found through a grid of cells
        static void Contacts()
        {
            var all = Colliders();
            var bounds = new Bounds[all.Count];
            var bodies = new Rigidbody[all.Count];
            var grid = new Dictionary<long, List<int>>();
            for (int i = 0; i < all.Count; i++)
            {
                bounds[i] = all[i].WorldBounds();
                bodies[i] = all[i].attachedRigidbody;
                Vector3 min = bounds[i].min, max = bounds[i].max;
                for (int x = (int)Math.Floor(min.x / Cell); x <= (int)Math.Floor(max.x / Cell); x++)
                    for (int y = (int)Math.Floor(min.y / Cell); y <= (int)Math.Floor(max.y / Cell); y++)
                        for (int z = (int)Math.Floor(min.z / Cell); z <= (int)Math.Floor(max.z / Cell); z++)
                        {
                            List<int> cell;
                            long key = CellKey(x, y, z);
                            if (!grid.TryGetValue(key, out cell)) grid[key] = cell = new List<int>();
                            cell.Add(i);
                        }
            }
            var now = new Dictionary<long, bool>();
            var events = new List<KeyValuePair<string, Collider[]>>();
            var seen = new HashSet<int>();
            for (int i = 0; i < all.Count; i++)
            {
                if (bodies[i] == null) continue;
                seen.Clear();
                Vector3 min = bounds[i].min, max = bounds[i].max;
                for (int x = (int)Math.Floor(min.x / Cell); x <= (int)Math.Floor(max.x / Cell); x++)
                    for (int y = (int)Math.Floor(min.y / Cell); y <= (int)Math.Floor(max.y / Cell); y++)
                        for (int z = (int)Math.Floor(min.z / Cell); z <= (int)Math.Floor(max.z / Cell); z++)
                        {
                            List<int> cell;
                            if (!grid.TryGetValue(CellKey(x, y, z), out cell)) continue;
                            foreach (int j in cell)
                            {
                                if (!seen.Add(j)) continue;
                                if (i == j || (bodies[j] != null && j < i) || bodies[i] == bodies[j]) continue;
                                if (!bounds[i].Intersects(bounds[j])) continue;
                                bool trigger = all[i].isTrigger || all[j].isTrigger;
                                if (!trigger && bodies[i].isKinematic && (bodies[j] == null || bodies[j].isKinematic)) continue;
                                long key = Key(all[i], all[j]);
                                now[key] = trigger;
                                bool was = touching.ContainsKey(key);
                                // For solid contacts this stub raises only OnCollisionEnter and
                                // sends no OnCollisionStay or OnCollisionExit, unlike Unity, which
                                // sends both.
                                if (trigger)
                                    events.Add(new KeyValuePair<string, Collider[]>(was ? "OnTriggerStay" : "OnTriggerEnter", new[] { all[i], all[j] }));
                                else if (!was)
                                    events.Add(new KeyValuePair<string, Collider[]>("OnCollisionEnter", new[] { all[i], all[j] }));
                            }
                        }
            }
            var byKey = new Dictionary<long, Collider[]>();
            foreach (var old in touching)
            {
                if (!now.ContainsKey(old.Key) && old.Value && pairs.ContainsKey(old.Key))
                {
                    var p = pairs[old.Key];
                    if (Usable(p[0]) && Usable(p[1]))
                        events.Add(new KeyValuePair<string, Collider[]>("OnTriggerExit", p));
                }
            }
            foreach (var e in events)
            {
                if (e.Key != "OnTriggerExit") byKey[Key(e.Value[0], e.Value[1])] = e.Value;
            }
            touching = now;
            pairs = byKey;
            foreach (var e in events)
            {
                Deliver(e.Key, e.Value[0], e.Value[1]);
                Deliver(e.Key, e.Value[1], e.Value[0]);
            }
        }

        static Dictionary<long, Collider[]> pairs = new Dictionary<long, Collider[]>();

        static long Key(Collider a, Collider b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
        }

        static void Deliver(string message, Collider self, Collider other)
        {
            if (self.destroyed || other.destroyed) return;
            object arg = message == "OnCollisionEnter" ? (object)new Collision { other = other } : other;
            Engine.SendMessage(self.gameObject, message, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendMessage(rb.gameObject, message, arg);
        }

        /// <summary>
        /// A ray that starts inside a box hits it at distance 0 here, in Raycast and RaycastAll
        /// alike, whereas Unity's raycasts do not report colliders that contain the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            foreach (var c in Colliders())
            {
                float d;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && RayBox(origin, direction.normalized, c.WorldBounds(), out d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo.collider = c;
                }
            }
            return hitInfo.collider != null;
        }

        // every collider the ray passes through within maxDistance, on any layer
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders())
            {
                float d;
                if (RayBox(origin, direction.normalized, c.WorldBounds(), out d) && d <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = c });
                }
            }
            return hits.ToArray();
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float dist)
        {
            float tmin = 0, tmax = float.MaxValue;
            Vector3 min = b.min, max = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float mn = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float mx = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < mn || oa > mx) { dist = 0; return false; }
                    continue;
                }
                float t1 = (mn - oa) / da, t2 = (mx - oa) / da;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) { dist = 0; return false; }
            }
            dist = tmin;
            return true;
        }
    }
}
