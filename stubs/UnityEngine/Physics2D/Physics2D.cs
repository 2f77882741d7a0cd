// Stand-in for Unity's UnityEngine.Physics2D, Collision2D and ContactPoint2D (plain, headless): the fixed physics step, overlap contacts and their messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal) { this.point = point; this.normal = normal; }

        public Vector2 point { get; }
        /// <summary>Points from the other collider toward this one.</summary>
        public Vector2 normal { get; }
    }

    /// <summary>What OnCollision*2D receives: collider is the other one, otherCollider this one.</summary>
    public class Collision2D
    {
        private readonly Rigidbody2D body;

        internal Collision2D(Collider2D collider, Rigidbody2D body, Collider2D otherCollider, ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.body = body;
            this.otherCollider = otherCollider;
            this.contacts = contacts;
        }

        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Rigidbody2D rigidbody => body;
        /// <summary>The other rigidbody's object, or the other collider's when it has none.</summary>
        public GameObject gameObject => Object.Alive(body) ? body.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
        /// <summary>One point (the middle of the overlap); empty in OnCollisionExit2D.</summary>
        public ContactPoint2D[] contacts { get; }
    }

    /// <summary>
    /// Each fixed step (after FixedUpdate): bodies integrate, joints pull their bodies along, then every pair of enabled
    /// colliders on active objects is tested by world box (circle pairs by circle) and raises Enter/Stay/Exit messages on
    /// both sides. Pairs need a Rigidbody2D on at least one side (not the same one); solid pairs also need a dynamic body,
    /// which is pushed out along the axis of least penetration and loses its velocity into the surface (with bounciness).
    /// </summary>
    public static class Physics2D
    {
        private const float Skin = 0.01f;   // colliders this close count as touching, so resting contacts stay
        private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);
        private static readonly HashSet<long> ignored = new HashSet<long>();
        private static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        private sealed class Contact
        {
            public Collider2D a, b;
            public Rigidbody2D ra, rb;
            public bool trigger;
            public Vector2 point, normal;   // normal from b toward a
        }

        public static Vector2 gravity { get; set; } = DefaultGravity;

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { IgnoreCollision(collider1, collider2, true); }

        /// <summary>While ignored the two never touch (a touching pair gets its Exit at the next step).</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (!Object.Alive(collider1)) throw new ArgumentNullException(nameof(collider1));
            if (!Object.Alive(collider2)) throw new ArgumentNullException(nameof(collider2));
            if (ignore) ignored.Add(Key(collider1, collider2));
            else ignored.Remove(Key(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            return Object.Alive(collider1) && Object.Alive(collider2) && ignored.Contains(Key(collider1, collider2));
        }

        private static long Key(Object x, Object y)
        {
            int i = x.GetInstanceID(), j = y.GetInstanceID();
            return i < j ? ((long)i << 32) | (uint)j : ((long)j << 32) | (uint)i;
        }

        /// <summary>b - a in -180..180 degrees.</summary>
        internal static float DeltaAngle(float a, float b)
        {
            float d = (b - a) % 360f;
            return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
        }

        internal static void Clear()
        {
            contacts.Clear();
            ignored.Clear();
            gravity = DefaultGravity;
        }

        // ---- the step ----

        internal static void Step(float dt)
        {
            var bodies = new List<Rigidbody2D>();
            var colliders = new List<Collider2D>();
            var joints = new List<Joint2D>();
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || go.isAsset || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                {
                    if (c.destroyed) continue;
                    if (c is Rigidbody2D rb) bodies.Add(rb);
                    else if (c is Collider2D col && col.enabled) colliders.Add(col);
                    else if (c is Joint2D j && j.enabled) joints.Add(j);
                }
            }
            foreach (var rb in bodies) rb.Integrate(dt);
            foreach (var j in joints) j.Solve(dt);
            Collide(colliders, joints);
        }

        private static void Collide(List<Collider2D> colliders, List<Joint2D> joints)
        {
            var apart = new HashSet<long>();   // bodies joined without enableCollision
            foreach (var j in joints)
                if (!j.enableCollision && Object.Alive(j.connectedBody) && Object.Alive(j.body)) apart.Add(Key(j.body, j.connectedBody));

            int n = colliders.Count;
            var bodyOf = new Rigidbody2D[n];
            var min = new Vector2[n];
            var max = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                bodyOf[i] = colliders[i].attachedRigidbody;
                colliders[i].Shape();
                colliders[i].Extent(out min[i], out max[i]);
            }

            var now = new Dictionary<long, Contact>();
            for (int i = 0; i < n; i++)
                for (int k = i + 1; k < n; k++)
                {
                    Collider2D a = colliders[i], b = colliders[k];
                    Rigidbody2D ra = bodyOf[i], rb = bodyOf[k];
                    if (ReferenceEquals(ra, rb)) continue;   // both static, or one body
                    long key = Key(a, b);
                    if (ignored.Contains(key) || (ra != null && rb != null && apart.Contains(Key(ra, rb)))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !(ra != null && ra.Dynamic) && !(rb != null && rb.Dynamic)) continue;
                    if (!Touch(a, b, min[i], max[i], min[k], max[k], out var normal, out var point, out float depth)) continue;
                    now[key] = new Contact { a = a, b = b, ra = ra, rb = rb, trigger = trigger, normal = normal, point = point };
                    if (trigger || depth <= 0f) continue;
                    Separate(ra, rb, normal, depth, Math.Max(Bounciness(a), Bounciness(b)));
                    for (int m = 0; m < n; m++)
                        if (bodyOf[m] != null && (ReferenceEquals(bodyOf[m], ra) || ReferenceEquals(bodyOf[m], rb)))
                            colliders[m].Extent(out min[m], out max[m]);
                }

            var before = contacts;
            contacts = now;
            foreach (var kv in now)
                Notify(kv.Value, before.TryGetValue(kv.Key, out var old) && old.trigger == kv.Value.trigger ? "Stay" : "Enter");
            foreach (var kv in before)
                if (!now.TryGetValue(kv.Key, out var cur) || cur.trigger != kv.Value.trigger) Notify(kv.Value, "Exit");
        }

        private static float Bounciness(Collider2D c) { return Object.Alive(c.sharedMaterial) ? c.sharedMaterial.bounciness : 0f; }

        /// <summary>Whether the shapes touch (or are within Skin); the normal points from b toward a, depth &gt; 0 is overlap.</summary>
        private static bool Touch(Collider2D a, Collider2D b, Vector2 aMin, Vector2 aMax, Vector2 bMin, Vector2 bMax,
            out Vector2 normal, out Vector2 point, out float depth)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb)
            {
                Vector2 d = ca.WorldCenter - cb.WorldCenter;
                float dist = d.magnitude, rb = cb.WorldRadius;
                depth = ca.WorldRadius + rb - dist;
                normal = dist > 1e-6f ? d / dist : Vector2.up;
                point = cb.WorldCenter + normal * (rb - depth / 2f);
                return depth > -Skin;
            }
            float ox = Math.Min(aMax.x, bMax.x) - Math.Max(aMin.x, bMin.x);
            float oy = Math.Min(aMax.y, bMax.y) - Math.Max(aMin.y, bMin.y);
            point = new Vector2((Math.Max(aMin.x, bMin.x) + Math.Min(aMax.x, bMax.x)) / 2f, (Math.Max(aMin.y, bMin.y) + Math.Min(aMax.y, bMax.y)) / 2f);
            if (ox < oy)
            {
                depth = ox;
                normal = new Vector2(aMin.x + aMax.x >= bMin.x + bMax.x ? 1f : -1f, 0f);
            }
            else
            {
                depth = oy;
                normal = new Vector2(0f, aMin.y + aMax.y >= bMin.y + bMax.y ? 1f : -1f);
            }
            return ox > -Skin && oy > -Skin;
        }

        /// <summary>Pushes the dynamic side(s) apart by depth (shared by inverse mass) and removes the approach speed, bouncing by e.</summary>
        private static void Separate(Rigidbody2D ra, Rigidbody2D rb, Vector2 normal, float depth, float e)
        {
            float ia = ra != null && ra.Dynamic ? 1f / ra.Mass : 0f, ib = rb != null && rb.Dynamic ? 1f / rb.Mass : 0f;
            float sum = ia + ib;
            if (sum <= 0f) return;
            if (ia > 0f) ra.Translate(ra.Constrain(normal * (depth * ia / sum)));
            if (ib > 0f) rb.Translate(rb.Constrain(normal * (-depth * ib / sum)));
            Vector2 va = ra != null ? ra.velocity : Vector2.zero, vb = rb != null ? rb.velocity : Vector2.zero;
            float approach = Vector2.Dot(va - vb, normal);
            if (approach >= 0f) return;
            float j = -(1f + e) * approach / sum;
            if (ia > 0f) ra.velocity = ra.Constrain(va + normal * (j * ia));
            if (ib > 0f) rb.velocity = rb.Constrain(vb - normal * (j * ib));
        }

        // ---- messages ----

        private static readonly ContactPoint2D[] None = new ContactPoint2D[0];

        private static void Notify(Contact c, string phase)
        {
            string message = (c.trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            bool exit = phase == "Exit";
            Deliver(c.a, c.ra, message, c.trigger ? (object)c.b
                : new Collision2D(c.b, c.rb, c.a, exit ? None : new[] { new ContactPoint2D(c.point, c.normal) }));
            Deliver(c.b, c.rb, message, c.trigger ? (object)c.a
                : new Collision2D(c.a, c.ra, c.b, exit ? None : new[] { new ContactPoint2D(c.point, -c.normal) }));
        }

        /// <summary>To every MonoBehaviour (enabled or not, as in Unity) on the collider's object and on its rigidbody's object.</summary>
        private static void Deliver(Collider2D self, Rigidbody2D body, string message, object arg)
        {
            var target = self.gameObject;
            DeliverTo(target, message, arg);
            if (body != null && body.gameObject != target) DeliverTo(body.gameObject, message, arg);
        }

        private static void DeliverTo(GameObject go, string message, object arg)
        {
            if (!Object.Alive(go)) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Send(mb, message, arg);
        }
    }
}
