// Plain stand-in for the Unity engine, written from what src/ calls: bodies that move by their
// velocity, box colliders, enter messages for new overlaps and overlap queries. There is no
// collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        /// <summary>
        /// Step never reads gravityScale, so dynamic bodies in this stub do not fall. Unity pulls
        /// them by gravity times this scale.
        /// </summary>
        public float gravityScale = 1f;
        public float linearDamping;
        public float angularDamping;
        public bool freezeRotation;
        public RigidbodyInterpolation2D interpolation;
        public Vector2 linearVelocity;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// This stub sets the position at once. Unity's MovePosition moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector2 p) => position = p;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        public override Bounds bounds => Bounds.Of(transform, size, offset);
    }

    public sealed class Collision2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(layer1, layer2));
            else ignored.Remove(Key(layer1, layer2));
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignored.Contains(Key(layer1, layer2));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = ~0) =>
            Live(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                var nearest = new Vector2(
                    Mathf.Clamp(point.x, b.center.x - b.size.x / 2f, b.center.x + b.size.x / 2f),
                    Mathf.Clamp(point.y, b.center.y - b.size.y / 2f, b.center.y + b.size.y / 2f));
                return (nearest - point).sqrMagnitude <= radius * radius;
            }).ToArray();

        /// <summary>The box is axis-aligned; the angle is not used.</summary>
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = ~0)
        {
            var box = new Bounds(point, size);
            int n = 0;
            foreach (Collider2D c in Live(layerMask))
            {
                if (n < results.Length && c.bounds.Overlaps(box)) results[n++] = c;
            }
            return n;
        }

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }

        /// <summary>
        /// Moves the bodies by their velocity, then sends the enter message to both sides of each
        /// pair that overlaps now and did not at the step before.
        /// </summary>
        internal static void Step()
        {
            foreach (Rigidbody2D rb in Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
            {
                if (rb.bodyType != RigidbodyType2D.Static) rb.position += rb.linearVelocity * Time.deltaTime;
            }

            // Each collider's body and box, worked out once for the step.
            var all = Live(~0).Select(c => (collider: c, body: c.GetComponentInParent<Rigidbody2D>(), box: c.bounds)).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    var (a, b) = (all[i], all[j]);
                    if (!(a.body is null) && ReferenceEquals(a.body, b.body)) continue;
                    if (GetIgnoreLayerCollision(a.collider.gameObject.layer, b.collider.gameObject.layer) || !a.box.Overlaps(b.box)) continue;
                    // Pairs are recorded here however many bodies they have, so two colliders with
                    // no Rigidbody2D still get enter messages. Unity sends none for such a pair.
                    now.Add((a.collider, b.collider));
                }
            }

            List<(Collider2D, Collider2D)> entered = now.Where(p => !touching.Contains(p)).ToList();
            touching = now;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                bool trigger = a.isTrigger || b.isTrigger;
                Send(a, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger ? b : new Collision2D { collider = b });
                Send(b, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger ? a : new Collision2D { collider = a });
            }
        }

        private static (int, int) Key(int a, int b) => a < b ? (a, b) : (b, a);

        private static IEnumerable<Collider2D> Live(int layerMask) =>
            Host.objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled);

        private static void Send(Collider2D to, string message, object arg)
        {
            foreach (MonoBehaviour m in to.gameObject.components.OfType<MonoBehaviour>().ToList()) Host.Call(m, message, arg);
        }
    }
}
