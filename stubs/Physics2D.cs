// Plain stand-in for the engine's 2D physics: bodies under gravity, axis-aligned box colliders that
// stop bodies, trigger and collision messages, Raycast and OverlapCircle, and the project's layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public LayerMask excludeLayers;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal virtual Vector2 extents => new Vector2(0, 0);
        internal Vector2 center => transform.position;
        internal Rigidbody2D body => GetComponent<Rigidbody2D>();
        internal bool live => enabled && gameObject.inScene && gameObject.activeInHierarchy;
    }

    /// <summary>A box of the given size centred on its object.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        /// <summary>
        /// The box spans size around the object's position. This stub ignores the transform's
        /// rotation and scale, unlike Unity's BoxCollider2D, which follows both.
        /// </summary>
        internal override Vector2 extents => size / 2;
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "", "", "", "", "", "", "", "Player", "Ground", "Enemy" };
        int mask;

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { mask = mask };
        public static int GetMask(params string[] layerNames) => layerNames.Sum(n => 1 << NameToLayer(n));
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Colliders() => Engine.objects.SelectMany(o => o.components.OfType<Collider2D>()).Where(c => c.live).ToList();
        static bool OnMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;
        static bool Excludes(Rigidbody2D body, Collider2D other) => body != null && OnMask(other, body.excludeLayers);

        /// <summary>How far two boxes overlap on each axis; zero or less where they are apart.</summary>
        static Vector2 Overlap(Collider2D a, Collider2D b) => new Vector2(
            a.extents.x + b.extents.x - MathF.Abs(a.center.x - b.center.x), a.extents.y + b.extents.y - MathF.Abs(a.center.y - b.center.y));

        /// <summary>Moves the bodies, stops them at solid boxes without a body, then sends the contacts' messages.</summary>
        internal static void Step()
        {
            List<Collider2D> colliders = Colliders();
            foreach (Rigidbody2D body in Engine.objects.Where(o => o.inScene && o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null).ToList())
            {
                body.velocity += gravity * body.gravityScale * Time.fixedDeltaTime;
                body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);
                Collider2D box = body.GetComponent<Collider2D>();
                if (box == null || box.isTrigger) continue;
                // Bodies are pushed out only from solid boxes without a Rigidbody2D. So here two
                // bodies pass through each other, unlike Unity, where dynamic bodies collide.
                foreach (Collider2D solid in colliders.Where(c => !c.isTrigger && c.body == null && !Excludes(body, c)))
                {
                    Vector2 d = box.center - solid.center, overlap = Overlap(box, solid);
                    if (overlap.x <= 0 || overlap.y <= 0) continue;
                    if (overlap.x < overlap.y)
                    {
                        body.transform.position += new Vector3(MathF.Sign(d.x) * overlap.x, 0, 0);
                        body.velocity.x = 0;
                    }
                    else
                    {
                        body.transform.position += new Vector3(0, MathF.Sign(d.y) * overlap.y, 0);
                        body.velocity.y = 0;
                    }
                }
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    float slack = trigger ? 0 : 0.01f;
                    Vector2 overlap = Overlap(a, b);
                    if ((a.body == null && b.body == null) || Excludes(a.body, b) || Excludes(b.body, a)
                        || overlap.x <= -slack || overlap.y <= -slack) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    if (trigger)
                    {
                        Send(a, "OnTriggerEnter2D", b);
                        Send(b, "OnTriggerEnter2D", a);
                    }
                    else
                    {
                        Send(a, "OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject });
                        Send(b, "OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject });
                    }
                }
            }
            // Only trigger pairs get an exit message. This stub sends no OnCollisionExit2D and no
            // Stay messages, unlike Unity, which sends both.
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && (p.Item1.isTrigger || p.Item2.isTrigger)))
            {
                Send(a, "OnTriggerExit2D", b);
                Send(b, "OnTriggerExit2D", a);
            }
            touching = now;
        }

        static void Send(Collider2D to, string message, object argument)
        {
            if (to.live) to.gameObject.SendMessage(message, argument);
        }

        /// <summary>The nearest box on the mask along the ray; a ray that starts inside a box hits it there.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hit = new RaycastHit2D();
            float nearest = distance;
            Vector2 d = direction.normalized;
            foreach (Collider2D c in Colliders().Where(c => OnMask(c, layerMask)))
            {
                float enter = 0, exit = float.MaxValue;
                if (!Slab(origin.x, d.x, c.center.x, c.extents.x, ref enter, ref exit)
                    || !Slab(origin.y, d.y, c.center.y, c.extents.y, ref enter, ref exit) || enter > nearest) continue;
                nearest = enter;
                hit = new RaycastHit2D { collider = c, point = origin + d * enter };
            }
            return hit;
        }

        static bool Slab(float origin, float direction, float center, float extent, ref float enter, ref float exit)
        {
            if (direction == 0) return MathF.Abs(origin - center) <= extent;
            float t1 = (center - extent - origin) / direction, t2 = (center + extent - origin) / direction;
            enter = MathF.Max(enter, MathF.Min(t1, t2));
            exit = MathF.Min(exit, MathF.Max(t1, t2));
            return enter <= exit;
        }

        /// <summary>A box on the mask within radius of point, else null.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => Colliders().FirstOrDefault(c => OnMask(c, layerMask)
            && Vector2.Distance(point, new Vector2(Math.Clamp(point.x, c.center.x - c.extents.x, c.center.x + c.extents.x),
                Math.Clamp(point.y, c.center.y - c.extents.y, c.center.y + c.extents.y))) <= radius);
    }
}
