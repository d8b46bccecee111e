// Stand-in for the Unity engine (headless): 2D physics. Bodies move by their velocity each fixed step; box and
// circle colliders (offset, scale, rotation about z) are tested for overlap and send OnCollisionEnter2D /
// OnTriggerEnter2D on enter only (no collision response); point, circle and ray queries honour layer masks.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        /// <summary>
        /// Defaults to 0 here, so a new body does not fall; in Unity a new Rigidbody2D has
        /// gravityScale 1.
        /// </summary>
        public float gravityScale { get; set; }
        /// <summary>
        /// Only stored: Step moves every body the same way, so a fast body can pass through a thin
        /// collider between steps, which Continuous prevents in Unity.
        /// </summary>
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        // The body's place is its transform's: reading and writing go straight through.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        // Degrees about z, not wrapped (like Unity's).
        public float rotation
        {
            get => transform.WorldAngle;
            set => transform.WorldAngle = value;
        }

        // ForceMode2D.Force: the force acts over one fixed step.
        public void AddForce(Vector2 force)
        {
            if (mass > 0f) velocity += force / mass * Time.fixedDeltaTime;
        }

        /// <summary>
        /// Sets the rotation at once; in Unity the body turns to the angle during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(float angle) => rotation = angle;

        internal void Step(float dt)
        {
            // Only the y part of Physics2D.gravity is applied, while Unity applies the whole
            // vector.
            if (gravityScale != 0f) velocity += new Vector2(0f, Physics2D.gravity.y * gravityScale * dt);
            if (drag > 0f) velocity *= 1f / (1f + dt * drag);
            position += velocity * dt;
            if (angularVelocity != 0f) rotation += angularVelocity * dt;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        // The body this collider moves with: the first Rigidbody2D on itself or up its parents.
        internal Rigidbody2D Body => GetComponentInParent<Rigidbody2D>();

        internal bool Live => m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy;

        internal Vector2 Center => transform.TransformPoint(offset);

        // Where the collider is now, in world space.
        internal virtual Shape GetShape() => new Shape { Collider = this, Center = Center, Circle = true }.WithBounds();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            return new Shape
            {
                Collider = this, Center = Center, Angle = transform.WorldAngle,
                Half = new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f),
            }.WithBounds();
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            return new Shape { Collider = this, Center = Center, Circle = true, Radius = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)) }
                .WithBounds();
        }
    }

    // A collider's world geometry at one moment: a circle, or a box rotated by Angle degrees about its centre.
    internal struct Shape
    {
        internal Collider2D Collider;
        internal Rigidbody2D Body;
        internal Vector2 Center, Half, Min, Max;
        internal float Angle, Radius;
        internal bool Circle;

        internal Shape WithBounds()
        {
            Vector2 e = new Vector2(Radius, Radius);
            if (!Circle)
            {
                double r = Angle * Math.PI / 180.0, c = Math.Abs(Math.Cos(r)), s = Math.Abs(Math.Sin(r));
                e = new Vector2((float)(Half.x * c + Half.y * s), (float)(Half.x * s + Half.y * c));
            }
            Min = Center - e;
            Max = Center + e;
            return this;
        }

        internal Vector2 ToLocal(Vector2 p) => Physics2D.Rotate(p - Center, -Angle);
        internal Vector2 ToWorld(Vector2 p) => Physics2D.Rotate(p, Angle) + Center;

        internal bool Contains(Vector2 p)
        {
            if (Circle) return (p - Center).sqrMagnitude <= Radius * Radius;
            Vector2 l = ToLocal(p);
            return Math.Abs(l.x) <= Half.x && Math.Abs(l.y) <= Half.y;
        }

        internal Vector2 ClosestPoint(Vector2 p)
        {
            if (Circle)
            {
                Vector2 d = p - Center;
                return d.sqrMagnitude <= Radius * Radius ? p : Center + d.normalized * Radius;
            }
            Vector2 l = ToLocal(p);
            return ToWorld(new Vector2(Mathf.Clamp(l.x, -Half.x, Half.x), Mathf.Clamp(l.y, -Half.y, Half.y)));
        }

        // Distance along a unit ray to the shape's edge, or -1; 0 when the origin is inside.
        internal float RayDistance(Vector2 origin, Vector2 dir)
        {
            if (Circle)
            {
                Vector2 m = origin - Center;
                float b = Vector2.Dot(m, dir), c = m.sqrMagnitude - Radius * Radius;
                if (c <= 0f) return 0f;
                if (b > 0f) return -1f;
                float disc = b * b - c;
                return disc < 0f ? -1f : -b - (float)Math.Sqrt(disc);
            }
            Vector2 o = ToLocal(origin), d = Physics2D.Rotate(dir, -Angle);
            float tMin = 0f, tMax = float.MaxValue;
            for (int axis = 0; axis < 2; axis++)
            {
                float oo = axis == 0 ? o.x : o.y, dd = axis == 0 ? d.x : d.y, hh = axis == 0 ? Half.x : Half.y;
                if (Math.Abs(dd) < 1e-8f)
                {
                    if (Math.Abs(oo) > hh) return -1f;
                    continue;
                }
                float t1 = (-hh - oo) / dd, t2 = (hh - oo) / dd;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return -1f;
            }
            return tMin;
        }

        internal Vector2[] Corners() => new[]
        {
            ToWorld(new Vector2(-Half.x, -Half.y)), ToWorld(new Vector2(Half.x, -Half.y)),
            ToWorld(new Vector2(Half.x, Half.y)), ToWorld(new Vector2(-Half.x, Half.y)),
        };
    }

    public struct ContactPoint2D
    {
        internal Vector2 m_point;
        public Vector2 point => m_point;
    }

    public class Collision2D
    {
        internal Collider2D m_collider;
        internal ContactPoint2D m_contact;

        // The other collider of the contact.
        public Collider2D collider => m_collider;
        /// <summary>
        /// Always 1 here, with the single point built in Simulate; Unity reports every contact
        /// point of the contact, often two where box edges meet.
        /// </summary>
        public int contactCount => 1;

        public ContactPoint2D GetContact(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException(nameof(index));
            return m_contact;
        }
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_collider;
        internal float m_distance;
        internal Vector2 m_point;

        public Collider2D collider => m_collider;
        public float distance => m_distance;
        public Vector2 point => m_point;
    }

    public static class Physics2D
    {
        public const int AllLayers = -1;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        // Pairs of colliders (by instance id, smaller first) that overlapped at the end of the last step.
        private static HashSet<(int, int)> s_overlaps = new HashSet<(int, int)>();

        /// <summary>
        /// The default mask here is AllLayers, so the Ignore Raycast layer is included; Unity's
        /// default, DefaultRaycastLayers, leaves it out.
        /// </summary>
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results) => OverlapPointNonAlloc(point, results, AllLayers);

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask)
        {
            int n = 0;
            foreach (Shape s in Shapes(layerMask))
            {
                if (n >= results.Length) break;
                if (s.Contains(point)) results[n++] = s.Collider;
            }
            return n;
        }

        /// <summary>
        /// AllLayers by default here, unlike Unity's DefaultRaycastLayers, which leaves out the
        /// Ignore Raycast layer.
        /// </summary>
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results) =>
            OverlapCircleNonAlloc(point, radius, results, AllLayers);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            int n = 0;
            foreach (Shape s in Shapes(layerMask))
            {
                if (n >= results.Length) break;
                if ((s.ClosestPoint(point) - point).sqrMagnitude <= radius * radius) results[n++] = s.Collider;
            }
            return n;
        }

        // Hits sorted by distance; a collider that holds the origin is hit at distance 0 (queriesStartInColliders).
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity,
            int layerMask = AllLayers)
        {
            // The default mask in the signature is AllLayers, so colliders on the Ignore Raycast
            // layer are hit as well; Unity's default, DefaultRaycastLayers, skips them.
            if (direction.sqrMagnitude < 1e-12f) return 0;
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Shape s in Shapes(layerMask))
            {
                float t = s.RayDistance(origin, dir);
                if (t >= 0f && t <= distance)
                    hits.Add(new RaycastHit2D { m_collider = s.Collider, m_distance = t, m_point = origin + dir * t });
            }
            hits.Sort((a, b) => a.m_distance.CompareTo(b.m_distance));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // Called by the player loop after the FixedUpdate messages of each fixed step.
        internal static void Simulate(float dt)
        {
            foreach (Component c in Engine.ActiveComponents())
                if (c is Rigidbody2D body && body.m_gameObject.activeInHierarchy) body.Step(dt);

            var shapes = new List<Shape>(Shapes(AllLayers));
            for (int i = 0; i < shapes.Count; i++)
            {
                Shape s = shapes[i];
                s.Body = s.Collider.Body;
                shapes[i] = s;
            }

            // Sweep along x: once b starts right of a's end, no later shape can touch a.
            shapes.Sort((p, q) => p.Min.x.CompareTo(q.Min.x));
            var now = new HashSet<(int, int)>();
            var entered = new List<(Shape, Shape)>();
            for (int i = 0; i < shapes.Count; i++)
            {
                Shape a = shapes[i];
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    Shape b = shapes[j];
                    if (b.Min.x > a.Max.x) break;
                    if (a.Body == null && b.Body == null) continue;
                    if (a.Body != null && ReferenceEquals(a.Body, b.Body)) continue;
                    if (a.Max.y < b.Min.y || b.Max.y < a.Min.y) continue;
                    if (!Overlap(a, b)) continue;
                    int ia = a.Collider.m_instanceId, ib = b.Collider.m_instanceId;
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    now.Add(key);
                    if (!s_overlaps.Contains(key)) entered.Add((a, b));
                }
            }
            s_overlaps = now;

            foreach ((Shape sa, Shape sb) in entered)
            {
                Collider2D a = sa.Collider, b = sb.Collider;
                // An earlier message may have switched one of them off (a projectile back in its pool).
                if (!a.Live || !b.Live) continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter2D", b);
                    if (b.Live) Send(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    var contact = new ContactPoint2D { m_point = (sa.ClosestPoint(sb.Center) + sb.ClosestPoint(sa.Center)) / 2f };
                    Send(a, "OnCollisionEnter2D", new Collision2D { m_collider = b, m_contact = contact });
                    if (b.Live) Send(b, "OnCollisionEnter2D", new Collision2D { m_collider = a, m_contact = contact });
                }
            }
        }

        // Called by Player.Reset.
        internal static void ResetState() => s_overlaps = new HashSet<(int, int)>();

        // To the collider's GameObject, and to its body's GameObject if that is another one.
        private static void Send(Collider2D self, string message, object arg)
        {
            GameObject go = self.m_gameObject;
            Engine.SendMessage(go, message, arg);
            Rigidbody2D body = self.Body;
            if (body != null && body.m_gameObject != go) Engine.SendMessage(body.m_gameObject, message, arg);
        }

        private static IEnumerable<Shape> Shapes(int layerMask)
        {
            foreach (Component c in Engine.ActiveComponents())
                if (c is Collider2D col && col.Live && (layerMask & (1 << col.m_gameObject.layer)) != 0) yield return col.GetShape();
        }

        internal static Vector2 Rotate(Vector2 v, float degrees)
        {
            if (degrees == 0f) return v;
            double r = degrees * Math.PI / 180.0, c = Math.Cos(r), s = Math.Sin(r);
            return new Vector2((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c));
        }

        private static bool Overlap(Shape a, Shape b)
        {
            if (a.Circle && b.Circle)
            {
                float r = a.Radius + b.Radius;
                return (a.Center - b.Center).sqrMagnitude <= r * r;
            }
            if (a.Circle || b.Circle)
            {
                Shape circle = a.Circle ? a : b, box = a.Circle ? b : a;
                return (box.ClosestPoint(circle.Center) - circle.Center).sqrMagnitude <= circle.Radius * circle.Radius;
            }
            // Separating axes: the two axes of each box.
            Vector2[] ca = a.Corners(), cb = b.Corners();
            foreach (Vector2[] box in new[] { ca, cb })
            {
                for (int k = 0; k < 2; k++)
                {
                    Vector2 axis = box[k + 1] - box[k];
                    if (axis.sqrMagnitude < 1e-12f) axis = k == 0 ? Vector2.right : Vector2.up;
                    Project(ca, axis, out float minA, out float maxA);
                    Project(cb, axis, out float minB, out float maxB);
                    if (maxA < minB || maxB < minA) return false;
                }
            }
            return true;
        }

        private static void Project(Vector2[] corners, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 p in corners)
            {
                float d = Vector2.Dot(p, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }
    }
}
