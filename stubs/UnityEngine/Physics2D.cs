// Stand-in for the engine's 2D physics: colliders answer as axis-aligned boxes on their object's
// layer; the queries answer from the live, enabled colliders and the layer mask; trigger messages
// each frame. No rigid-body simulation: Rigidbody2D holds what callers set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Answers overlap, raycast and box-cast queries by testing each live collider's axis-aligned
    /// world box, circles included. StepTriggers sends trigger messages by comparing this frame's
    /// overlapping pairs with the last frame's set. Rigidbody2D only stores values and moves its
    /// transform at once; no force or gravity is ever integrated.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;
        public bool usedByEffector;

        /// The world box, corners through the transform (scale, flips and rotation).
        public virtual Bounds bounds => BoxBounds(Vector2.zero);

        protected Bounds BoxBounds(Vector2 size)
        {
            Vector2 h = size / 2f;
            Vector2 min = Vector2.positiveInfinity, max = Vector2.negativeInfinity;
            foreach (Vector2 c in new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(-h.x, h.y), new Vector2(h.x, h.y) })
            {
                Vector2 w = transform.TransformPoint(offset + c);
                min = Vector2.Min(min, w); max = Vector2.Max(max, w);
            }
            return new Bounds((min + max) / 2f, max - min);
        }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal bool Live => !destroyed && enabledField && gameObject.activeInHierarchy;

        public bool OverlapPoint(Vector2 point) => Live && bounds.Contains(point);
        public bool IsTouching(Collider2D other) => Live && other.Live && Physics2D.Overlaps(bounds, other.bounds, true);
        public bool IsTouchingLayers(int layerMask = -1)
            => Live && Physics2D.Colliders(layerMask).Any(c => c != this && Physics2D.Overlaps(bounds, c.bounds, true));
        public Vector2 ClosestPoint(Vector2 position) => bounds.ClosestPoint(position);
        public int OverlapCollider(ContactFilter2D filter, Collider2D[] results)
        {
            int n = 0;
            foreach (Collider2D c in Physics2D.Colliders(filter.useLayerMask ? (int)filter.layerMask : -1))
                if (c != this && n < results.Length && Physics2D.Overlaps(bounds, c.bounds, false)) results[n++] = c;
            return n;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public float edgeRadius;
        public bool autoTiling;
        /// <summary>
        /// Unity grows the box by edgeRadius; here edgeRadius and autoTiling leave the bounds
        /// unchanged.
        /// </summary>
        public override Bounds bounds => BoxBounds(size);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
                return new Bounds(transform.TransformPoint(offset), new Vector3(2 * r, 2 * r, 0));
            }
        }
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f, bounciness;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity, gravityScale = 1f, mass = 1f, drag, angularDrag, rotation;
        public bool isKinematic, simulated = true, freezeRotation, useFullKinematicContacts;
        public RigidbodyType2D bodyType;
        public RigidbodyConstraints2D constraints;
        public RigidbodyInterpolation2D interpolation;
        public CollisionDetectionMode2D collisionDetectionMode;
        /// <summary>
        /// Setting position through a Vector2 sets the transform's z to 0, unlike MovePosition,
        /// which keeps z, and unlike Unity, where the body's 2D position leaves z alone.
        /// </summary>
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector2 p) => transform.position = new Vector3(p.x, p.y, transform.position.z);
        public void MoveRotation(float angle) => transform.eulerAngles = new Vector3(0, 0, angle);
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        /// <summary>
        /// Unity applies forces in the next physics step and not to kinematic or unsimulated
        /// bodies; here velocity changes at once, whatever bodyType, isKinematic, simulated or
        /// constraints say.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += mode == ForceMode2D.Impulse ? force / mass : force * Time.fixedDeltaTime / mass;
        /// <summary>
        /// Sleep and WakeUp do nothing in this stub.
        /// </summary>
        public void Sleep() { }
        public void WakeUp() { }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal, centroid;
        public float distance, fraction;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static readonly List<Collider2D> all = new List<Collider2D>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static IEnumerable<Collider2D> Colliders(int mask)
        {
            foreach (GameObject go in EngineHost.LiveObjects())
            {
                if (!go.activeInHierarchy || (mask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                    if (c is Collider2D col && col.Live && (queriesHitTriggers || !col.isTrigger)) yield return col;
            }
        }

        const float Skin = 1e-4f;
        /// Strict overlap: boxes that only touch along an edge don't overlap unless touchCounts.
        internal static bool Overlaps(Bounds a, Bounds b, bool touchCounts)
        {
            float s = touchCounts ? -Skin : Skin;
            return a.min.x < b.max.x - s && a.max.x > b.min.x + s && a.min.y < b.max.y - s && a.max.y > b.min.y + s;
        }

        static Bounds Area(Vector2 a, Vector2 b) => new Bounds((a + b) / 2f, new Vector3(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y), 0));

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
            => OverlapAreaAll(pointA, pointB, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            Bounds area = Area(pointA, pointB);
            return Colliders(layerMask).Where(c => Overlaps(area, c.bounds, false)).ToArray();
        }
        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Fill(OverlapAreaAll(pointA, pointB, layerMask), results);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Colliders(layerMask).Where(c => ((Vector2)c.bounds.ClosestPoint(point) - point).sqrMagnitude < radius * radius).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Fill(OverlapCircleAll(point, radius, layerMask), results);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
            => Colliders(layerMask).FirstOrDefault(c => c.bounds.Contains(point));
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
            => Colliders(layerMask).Where(c => c.bounds.Contains(point)).ToArray();

        /// <summary>
        /// The angle is ignored, so the box stays axis-aligned, unlike Unity, which rotates it.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => OverlapArea(point - size / 2f, point + size / 2f, layerMask);
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => OverlapAreaAll(point - size / 2f, point + size / 2f, layerMask);

        static int Fill(Collider2D[] found, Collider2D[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        /// <summary>
        /// minDepth is ignored; Unity keeps only colliders at or beyond that Z depth.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth)
            => Raycast(origin, direction, distance, layerMask);
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                if (Cast(c.bounds, origin, dir, distance, out float t, out Vector2 normal))
                {
                    if (t == 0 && !queriesStartInColliders) continue;
                    hits.Add(new RaycastHit2D
                    {
                        collider = c, distance = t, point = origin + dir * t, normal = normal, centroid = origin + dir * t,
                        fraction = float.IsInfinity(distance) || distance == 0 ? 0 : t / distance
                    });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            int n = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, n);
            return n;
        }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => Raycast(start, end - start, (end - start).magnitude, layerMask);
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => RaycastAll(start, end - start, (end - start).magnitude, layerMask);
        /// <summary>
        /// The angle is ignored and fraction is left at 0, unlike Unity, which rotates the box and
        /// fills in fraction.
        /// </summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            RaycastHit2D best = default;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Bounds grown = c.bounds; grown.extents += (Vector3)(size / 2f);
                if (Cast(grown, origin, dir, distance, out float t, out Vector2 normal) && (!best || t < best.distance))
                    best = new RaycastHit2D { collider = c, distance = t, point = origin + dir * t, normal = normal, centroid = origin + dir * t };
            }
            return best;
        }

        /// Slab test of a ray against a box; a start inside answers at distance 0.
        static bool Cast(Bounds b, Vector2 o, Vector2 d, float maxDistance, out float t, out Vector2 normal)
        {
            t = 0; normal = Vector2.zero;
            if (b.Contains(o)) { normal = -d; return true; }
            float tMin = 0, tMax = maxDistance;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = o[axis], da = d[axis], lo = b.min[axis], hi = b.max[axis];
                if (Math.Abs(da) < 1e-9f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                Vector2 n = Vector2.zero; n[axis] = -Math.Sign(da);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; normal = n; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            t = tMin;
            return true;
        }

        /// Sends OnTriggerEnter2D, OnTriggerStay2D and OnTriggerExit2D for pairs where one is a trigger.
        internal static void StepTriggers()
        {
            List<Collider2D> live = Colliders(-1).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    // Unity sends trigger messages only when at least one collider of the pair has
                    // a Rigidbody2D; here two colliders without one also trigger.
                    if (!(a.isTrigger || b.isTrigger) || a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if (Overlaps(a.bounds, b.bounds, false)) now.Add((a, b));
                }
            HashSet<(Collider2D, Collider2D)> before = touching;
            touching = now;
            foreach (var p in before) if (!now.Contains(p)) Message(p, "OnTriggerExit2D");
            foreach (var p in now) Message(p, before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
        }

        static void Message((Collider2D a, Collider2D b) p, string message)
        {
            Deliver(p.a, p.b, message);
            Deliver(p.b, p.a, message);
        }

        static void Deliver(Collider2D to, Collider2D other, string message)
        {
            if (to.destroyed || !to.gameObject.activeInHierarchy || other.destroyed) return;
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody2D rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != to.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject go in targets)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && go.activeInHierarchy) EngineHost.Send(mb, message, new object[] { other });
        }
    }

    [Serializable]
    public struct LayerMask
    {
        // The layers the project's settings name; index is the layer number.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Ground", "Solid", "OneWay", "DeathGround", "IgnoreDefaults", "Interactable", "Destructible",
            "EnemyIgnoreDefaults", "Glowbug", "Enemy", "Platform", "Entities", "Bumper", "Ghost", "PostProcessing",
        };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
