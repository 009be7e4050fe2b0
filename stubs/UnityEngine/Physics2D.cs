// Stand-in for the Unity engine, written for this project: the 2D physics that the scripts ask,
// plainly: box and circle shapes, casts, ray casts, distances and trigger contacts. No simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public struct ColliderDistance2D
    {
        public float distance;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        internal bool Accepts(Collider2D c)
        {
            return (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
        }
    }

    public sealed class Rigidbody2D : Component
    {
        Vector2 bodyPosition;
        bool moved;
        Vector3 syncedTransformPosition = new Vector3(float.NaN, 0, 0);

        public Vector2 position
        {
            get { return bodyPosition; }
            set { bodyPosition = value; moved = true; }
        }

        public float rotation { get; private set; }

        public void SetRotation(Quaternion angle)
        {
            // Only the stored angle changes here, and Sync never applies it to the transform. In
            // Unity, the body's rotation turns the transform.
            rotation = angle.zAngle;
        }

        // A moved transform wins over the body; otherwise a position set on the body moves the transform.
        internal void Sync()
        {
            Vector3 now = transform.position;
            if (now != syncedTransformPosition || !moved)
                bodyPosition = now;
            else
                transform.position = new Vector3(bodyPosition.x, bodyPosition.y, now.z);
            moved = false;
            syncedTransformPosition = transform.position;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 center
        {
            get { return transform.TransformPoint(offset); }
        }

        // Half the size of the axis-aligned box around the shape.
        internal abstract Vector2 extents { get; }

        internal bool live
        {
            get { return !destroyed && !pendingDestroy && enabled && gameObject.activeInHierarchy && !gameObject.pendingDestroy; }
        }

        internal Rigidbody2D attachedBody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                        return body;
                }
                return null;
            }
        }

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results)
        {
            return Cast(direction, contactFilter, results, float.PositiveInfinity);
        }

        /// <summary>Sweeps this collider's shape along direction; hits nearest first, overlaps at 0.</summary>
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            return Sweep(Corners(), direction, contactFilter, results, distance);
        }

        public int Raycast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results)
        {
            return Sweep(new[] { center }, direction, contactFilter, results, float.PositiveInfinity);
        }

        // The shape's corners; a circle stands as its bounding box.
        internal virtual Vector2[] Corners()
        {
            Vector2 c = center, h = extents;
            return new[] { c - h, c + new Vector2(h.x, -h.y), c + h, c + new Vector2(-h.x, h.y) };
        }

        int Sweep(Vector2[] shape, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D other in Physics2D.Colliders())
            {
                if (other == this || !filter.Accepts(other))
                    continue;
                float t = SweepShape(shape, other.Corners(), dir);
                if (t >= 0 && t <= distance)
                    hits.Add(new RaycastHit2D { collider = other, distance = t });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = hits[i];
            return count;
        }

        // Distance along dir at which convex shape a, moving, first meets b (separating axes); 0 if they overlap, -1 never.
        static float SweepShape(Vector2[] a, Vector2[] b, Vector2 dir)
        {
            float enter = 0, exit = float.PositiveInfinity;
            foreach (Vector2[] shape in new[] { a, b })
                for (int i = 0; i < shape.Length; i++)
                {
                    Vector2 edge = shape[(i + 1) % shape.Length] - shape[i];
                    if (edge == Vector2.zero)
                        continue;
                    Vector2 axis = new Vector2(-edge.y, edge.x);
                    float aMin, aMax, bMin, bMax;
                    Project(a, axis, out aMin, out aMax);
                    Project(b, axis, out bMin, out bMax);
                    float speed = Vector2.Dot(dir, axis);
                    if (speed == 0)
                    {
                        if (aMax <= bMin || aMin >= bMax)
                            return -1;
                        continue;
                    }
                    float t1 = (bMin - aMax) / speed, t2 = (bMax - aMin) / speed;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
            return enter < exit ? enter : -1;
        }

        static void Project(Vector2[] shape, Vector2 axis, out float min, out float max)
        {
            min = float.PositiveInfinity;
            max = float.NegativeInfinity;
            foreach (Vector2 p in shape)
            {
                float d = Vector2.Dot(p, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }

        /// <summary>The gap between the shapes, negative when they overlap.</summary>
        public ColliderDistance2D Distance(Collider2D collider)
        {
            var a = this as CircleCollider2D;
            var b = collider as CircleCollider2D;
            float gap;
            if (a != null && b != null)
                gap = Vector2.Distance(center, collider.center) - a.worldRadius - b.worldRadius;
            else if (a != null || b != null)
            {
                CircleCollider2D circle = a ?? b;
                Collider2D box = a != null ? collider : this;
                gap = BoxGap(box, circle.center, Vector2.zero) - circle.worldRadius;
            }
            else
                gap = BoxGap(collider, center, extents);
            return new ColliderDistance2D { distance = gap };
        }

        /// <summary>
        /// Boxes are measured here by their axis-aligned bounds (extents), so a rotated box can
        /// read closer than in Unity, which measures the true shape.
        /// </summary>
        static float BoxGap(Collider2D box, Vector2 c, Vector2 h)
        {
            Vector2 bc = box.center, bh = box.extents;
            float dx = Math.Abs(c.x - bc.x) - bh.x - h.x;
            float dy = Math.Abs(c.y - bc.y) - bh.y - h.y;
            if (dx < 0 && dy < 0)
                return Math.Max(dx, dy);
            return (float)Math.Sqrt(Math.Max(dx, 0) * Math.Max(dx, 0) + Math.Max(dy, 0) * Math.Max(dy, 0));
        }

        public abstract Vector2 ClosestPoint(Vector2 position);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 extents
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float hx = Math.Abs(size.x * scale.x) / 2, hy = Math.Abs(size.y * scale.y) / 2;
                float rad = transform.rotation.zAngle * Mathf.Deg2Rad;
                float c = Math.Abs(Mathf.Cos(rad)), s = Math.Abs(Mathf.Sin(rad));
                return new Vector2(c * hx + s * hy, s * hx + c * hy);
            }
        }

        internal override Vector2[] Corners()
        {
            Vector2 h = size / 2;
            return new Vector2[] { transform.TransformPoint(offset - h), transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
                transform.TransformPoint(offset + h), transform.TransformPoint(offset + new Vector2(-h.x, h.y)) };
        }

        /// <summary>
        /// The point is clamped to the axis-aligned bounds here, so for a rotated box it can lie
        /// off the shape. Unity returns a point on the true rotated outline.
        /// </summary>
        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 c = center, h = extents;
            return new Vector2(Mathf.Clamp(position.x, c.x - h.x, c.x + h.x), Mathf.Clamp(position.y, c.y - h.y, c.y + h.y));
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float worldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            }
        }

        internal override Vector2 extents
        {
            get { return new Vector2(worldRadius, worldRadius); }
        }

        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 d = position - center;
            return d.magnitude <= worldRadius ? position : center + d.normalized * worldRadius;
        }
    }

    public static class Physics2D
    {
        static HashSet<(int, int)> contacts = new HashSet<(int, int)>();

        internal static List<Collider2D> Colliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
                foreach (Component c in go.components)
                    if (c is Collider2D col && col.live)
                        list.Add(col);
            return list;
        }

        internal static void Reset()
        {
            contacts.Clear();
        }

        /// <summary>Syncs bodies, then calls OnTriggerEnter2D on both sides of each new trigger overlap.</summary>
        internal static void Step()
        {
            List<Collider2D> all = Colliders();
            var bodies = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (Collider2D c in all)
            {
                Rigidbody2D body = c.attachedBody;
                if (body != null)
                    bodies[c] = body;
            }
            foreach (Rigidbody2D body in new HashSet<Rigidbody2D>(bodies.Values))
                body.Sync();

            var now = new HashSet<(int, int)>();
            var entered = new List<(Collider2D, Collider2D)>();
            foreach (var pair in bodies)
            {
                Collider2D a = pair.Key;
                foreach (Collider2D b in all)
                {
                    if (a == b || !(a.isTrigger || b.isTrigger))
                        continue;
                    Rigidbody2D otherBody;
                    bool bHasBody = bodies.TryGetValue(b, out otherBody);
                    if (otherBody == pair.Value || (bHasBody && b.GetInstanceID() < a.GetInstanceID()))
                        continue;
                    if (a.Distance(b).distance >= 0)
                        continue;
                    var key = (Math.Min(a.GetInstanceID(), b.GetInstanceID()), Math.Max(a.GetInstanceID(), b.GetInstanceID()));
                    now.Add(key);
                    if (!contacts.Contains(key))
                        entered.Add((a, b));
                }
            }
            contacts = now;
            foreach (var (a, b) in entered)
            {
                if (!a.live || !b.live)
                    continue;
                // Only the enter message is sent. Unity also sends OnTriggerStay2D while the pair
                // overlaps and OnTriggerExit2D when it separates, and neither arrives here.
                a.SendMessage("OnTriggerEnter2D", b);
                b.SendMessage("OnTriggerEnter2D", a);
            }
        }
    }
}
