// Stand-in for UnityEngine's 2D physics (Physics2D, colliders, Rigidbody2D, layers): axis-aligned boxes moved and
// pushed apart in plain C#, no real engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A set of layers as bits. Layers are known by name: "Default" is 0 and "Ignore Raycast" 2; any other name gets
    /// the next free index from 8 on when it is first used (32 layers at most). The table is kept across resets.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "Ignore Raycast", 2 },
        };
        private static int _nextLayer = 8;

        private int _mask;

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static implicit operator LayerMask(int mask) => new LayerMask { _mask = mask };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        /// <summary>The layer's index, given on first use; -1 for an empty name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            if (_layers.TryGetValue(layerName, out int layer)) return layer;
            if (_nextLayer > 31) throw new InvalidOperationException("No free layer left for \"" + layerName + "\" (32 at most).");
            _layers[layerName] = _nextLayer;
            return _nextLayer++;
        }
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezeAll = FreezePositionX | FreezePositionY | FreezeRotation,
    }

    /// <summary>
    /// A 2D collider: an axis-aligned box in world space (rotation is ignored). Prefabs may set _isTrigger,
    /// _usedByEffector and _offset.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        private bool _isTrigger;
        private bool _usedByEffector;
        private Vector2 _offset;

        public bool isTrigger
        {
            get => _isTrigger;
            set => _isTrigger = value;
        }

        /// <summary>Set it, with a PlatformEffector2D on the same object, to make the collider one-way.</summary>
        public bool usedByEffector
        {
            get => _usedByEffector;
            set => _usedByEffector = value;
        }

        /// <summary>Local offset of the box centre; scaled (and mirrored) by the transform's lossyScale.</summary>
        public Vector2 offset
        {
            get => _offset;
            set => _offset = value;
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent that has one.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                Aabb box = WorldBox();
                return new Bounds(
                    new Vector3((box.MinX + box.MaxX) * 0.5f, (box.MinY + box.MaxY) * 0.5f, transform.position.z),
                    new Vector3(box.MaxX - box.MinX, box.MaxY - box.MinY, 0f));
            }
        }

        /// <summary>The unscaled size of the shape.</summary>
        internal abstract Vector2 LocalSize { get; }

        internal Aabb WorldBox()
        {
            Vector3 position = transform.position;
            Vector3 scale = transform.lossyScale;
            Vector2 size = LocalSize;
            float centerX = position.x + _offset.x * scale.x;
            float centerY = position.y + _offset.y * scale.y;
            float halfX = Math.Abs(size.x * scale.x) * 0.5f;
            float halfY = Math.Abs(size.y * scale.y) * 0.5f;
            return new Aabb(centerX - halfX, centerY - halfY, centerX + halfX, centerY + halfY);
        }

        /// <summary>The enabled platform effector that makes this collider one-way, else null.</summary>
        internal PlatformEffector2D ActiveEffector()
        {
            if (!_usedByEffector) return null;
            PlatformEffector2D effector = GetComponent<PlatformEffector2D>();
            return effector != null && effector.isActiveAndEnabled ? effector : null;
        }
    }

    /// <summary>An axis-aligned box collider; size (default 1 × 1) is scaled by the transform's lossyScale.</summary>
    public class BoxCollider2D : Collider2D
    {
        private Vector2 _size = new Vector2(1f, 1f);

        public Vector2 size
        {
            get => _size;
            set => _size = value;
        }

        internal override Vector2 LocalSize => _size;
    }

    /// <summary>
    /// A body moved by Physics2D.Simulate: gravity × gravityScale, forces (mass 1), velocity, then pushed out of
    /// solid colliders. Prefabs may set _gravityScale and _constraints.
    /// </summary>
    public class Rigidbody2D : Component
    {
        private float _gravityScale = 1f;
        private RigidbodyConstraints2D _constraints;
        private Vector2 _velocity;
        private Vector2 _force;

        public Vector2 velocity
        {
            get => _velocity;
            set => _velocity = value;
        }

        public float gravityScale
        {
            get => _gravityScale;
            set => _gravityScale = value;
        }

        public RigidbodyConstraints2D constraints
        {
            get => _constraints;
            set => _constraints = value;
        }

        /// <summary>A continuous force: the next physics step adds force × step time to the velocity.</summary>
        public void AddForce(Vector2 force)
        {
            _force += force;
        }

        internal Vector2 TakeForce()
        {
            Vector2 force = _force;
            _force = Vector2.zero;
            return force;
        }
    }

    /// <summary>
    /// Makes colliders on its object with usedByEffector one-way: solid only for a body coming down from above
    /// while rotationalOffset points up (0); turned away from up (e.g. 180) it lets everything through.
    /// </summary>
    public class PlatformEffector2D : Behaviour
    {
        private float _rotationalOffset;

        public float rotationalOffset
        {
            get => _rotationalOffset;
            set => _rotationalOffset = value;
        }

        internal bool BlocksFromAbove
        {
            get
            {
                float angle = ((_rotationalOffset % 360f) + 360f) % 360f;
                return angle < 90f || angle > 270f;
            }
        }
    }

    /// <summary>What a raycast hit; collider is null when it hit nothing.</summary>
    public struct RaycastHit2D
    {
        private readonly Collider2D _collider;
        private readonly Vector2 _point;
        private readonly Vector2 _normal;
        private readonly float _distance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            _collider = collider;
            _point = point;
            _normal = normal;
            _distance = distance;
        }

        public Collider2D collider => _collider;

        public Vector2 point => _point;

        public Vector2 normal => _normal;

        public float distance => _distance;
    }

    /// <summary>Which colliders an overlap query returns: triggers only with useTriggers.</summary>
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public LayerMask layerMask;
    }

    /// <summary>
    /// Queries and the step. Simulate moves the bodies; DispatchTriggers sends OnTriggerEnter2D/Stay2D/Exit2D.
    /// Queries see every enabled collider on an active object, triggers too.
    /// </summary>
    public static class Physics2D
    {
        private const float Gravity = -9.81f;
        private const int DefaultRaycastLayers = ~(1 << 2);
        private const float MaxMove = 0.1f;
        private const float Overlap = 1e-4f;
        private const float Tolerance = 1e-3f;
        private const float OneWayTolerance = 0.02f;

        private static Dictionary<(int, int), (Collider2D a, Collider2D b)> _touching = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        static Physics2D()
        {
            StandIn.Engine.ResetHooks += () => _touching.Clear();
        }

        /// <summary>The nearest hit along the ray (direction is normalized); a ray starting inside a box hits it at 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = default;
            foreach (RaycastHit2D hit in Cast(origin, direction, distance, layerMask))
            {
                if (best.collider == null || hit.distance < best.distance) best = hit;
            }
            return best;
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, distance, layerMask).OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Fills results (cleared first) with the colliders overlapping the box; angle is ignored.</summary>
        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            float halfX = Math.Abs(size.x) * 0.5f, halfY = Math.Abs(size.y) * 0.5f;
            var query = new Aabb(point.x - halfX, point.y - halfY, point.x + halfX, point.y + halfY);
            foreach (Collider2D c in LiveColliders())
            {
                if (c.isTrigger && !contactFilter.useTriggers) continue;
                if (query.Overlaps(c.WorldBox())) results.Add(c);
            }
            return results.Count;
        }

        /// <summary>One physics step for every Rigidbody2D on an active object (the host loop calls it after FixedUpdate).</summary>
        public static void Simulate(float dt)
        {
            List<Collider2D> colliders = LiveColliders();
            List<Rigidbody2D> bodies = GameObject.All.ToList()
                .Where(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<Rigidbody2D>())
                .ToList();
            foreach (Rigidbody2D body in bodies)
            {
                if (body != null && body.gameObject.activeInHierarchy) Step(body, colliders, dt);
            }
        }

        /// <summary>
        /// Sends trigger messages for each overlapping pair of a trigger and another collider where either side has a
        /// Rigidbody2D (not both the same one): Enter on the first frame, Stay after, Exit once they part or one side
        /// is gone. Both sides get the message with the other collider.
        /// </summary>
        internal static void DispatchTriggers()
        {
            List<Collider2D> live = LiveColliders();
            var now = new Dictionary<(int, int), (Collider2D a, Collider2D b)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    if (bodyA == null && bodyB == null) continue;
                    if (bodyA != null && bodyA == bodyB) continue;
                    if (!a.WorldBox().Overlaps(b.WorldBox())) continue;
                    now[Key(a, b)] = (a, b);
                }
            }

            Dictionary<(int, int), (Collider2D a, Collider2D b)> before = _touching;
            _touching = now;
            foreach (var pair in before)
            {
                if (!now.ContainsKey(pair.Key)) SendBoth(pair.Value.a, pair.Value.b, "OnTriggerExit2D");
            }
            foreach (var pair in now)
            {
                SendBoth(pair.Value.a, pair.Value.b, before.ContainsKey(pair.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            }
        }

        private static void Step(Rigidbody2D body, List<Collider2D> colliders, float dt)
        {
            RigidbodyConstraints2D constraints = body.constraints;
            bool freezeX = (constraints & RigidbodyConstraints2D.FreezePositionX) != 0;
            bool freezeY = (constraints & RigidbodyConstraints2D.FreezePositionY) != 0;

            Vector2 velocity = body.velocity;
            Vector2 force = body.TakeForce();
            velocity.y += Gravity * body.gravityScale * dt;
            velocity += force * dt;
            if (freezeX) velocity.x = 0f;
            if (freezeY) velocity.y = 0f;
            body.velocity = velocity;

            List<Collider2D> own = new List<Collider2D>();
            List<Collider2D> solid = new List<Collider2D>();
            foreach (Collider2D c in colliders)
            {
                if (c.isTrigger) continue;
                if (c.attachedRigidbody == body) own.Add(c);
                else solid.Add(c);
            }

            float moveX = Math.Abs(velocity.x * dt), moveY = Math.Abs(velocity.y * dt);
            int parts = Math.Min(100, Math.Max(1, (int)Math.Ceiling(Math.Max(moveX, moveY) / MaxMove)));
            float partTime = dt / parts;
            for (int i = 0; i < parts; i++)
            {
                float dx = body.velocity.x * partTime, dy = body.velocity.y * partTime;
                if (dx != 0f || dy != 0f) body.transform.position += new Vector3(dx, dy, 0f);
                Resolve(body, own, solid, dx, dy, freezeX, freezeY);
            }
        }

        /// <summary>
        /// Pushes the body out of each solid box it overlaps: along the axis on which it was outside before this move
        /// (else the one of least penetration), zeroing the velocity into the surface.
        /// </summary>
        private static void Resolve(Rigidbody2D body, List<Collider2D> own, List<Collider2D> solid, float dx, float dy, bool freezeX, bool freezeY)
        {
            foreach (Collider2D mine in own)
            {
                foreach (Collider2D other in solid)
                {
                    Aabb a = mine.WorldBox();
                    Aabb b = other.WorldBox();
                    float penetrationX = Math.Min(a.MaxX, b.MaxX) - Math.Max(a.MinX, b.MinX);
                    float penetrationY = Math.Min(a.MaxY, b.MaxY) - Math.Max(a.MinY, b.MinY);
                    if (penetrationX <= Overlap || penetrationY <= Overlap) continue;

                    float prevMinX = a.MinX - dx, prevMaxX = a.MaxX - dx, prevMinY = a.MinY - dy, prevMaxY = a.MaxY - dy;
                    float pushX = 0f, pushY = 0f;
                    PlatformEffector2D effector = other.ActiveEffector();
                    if (effector != null)
                    {
                        if (!effector.BlocksFromAbove || body.velocity.y > 0f || prevMinY < b.MaxY - OneWayTolerance) continue;
                        pushY = b.MaxY - a.MinY;
                    }
                    else
                    {
                        bool wasAbove = prevMinY >= b.MaxY - Tolerance, wasBelow = prevMaxY <= b.MinY + Tolerance;
                        bool wasRight = prevMinX >= b.MaxX - Tolerance, wasLeft = prevMaxX <= b.MinX + Tolerance;
                        bool apartY = wasAbove || wasBelow, apartX = wasRight || wasLeft;
                        bool alongY = apartY != apartX ? apartY : penetrationY <= penetrationX;
                        if (alongY)
                        {
                            bool up = wasAbove || (!wasBelow && a.MinY + a.MaxY >= b.MinY + b.MaxY);
                            pushY = up ? b.MaxY - a.MinY : b.MinY - a.MaxY;
                        }
                        else
                        {
                            bool right = wasRight || (!wasLeft && a.MinX + a.MaxX >= b.MinX + b.MaxX);
                            pushX = right ? b.MaxX - a.MinX : b.MinX - a.MaxX;
                        }
                    }
                    if (freezeX) pushX = 0f;
                    if (freezeY) pushY = 0f;
                    if (pushX == 0f && pushY == 0f) continue;

                    body.transform.position += new Vector3(pushX, pushY, 0f);
                    Vector2 velocity = body.velocity;
                    if ((pushX > 0f && velocity.x < 0f) || (pushX < 0f && velocity.x > 0f)) velocity.x = 0f;
                    if ((pushY > 0f && velocity.y < 0f) || (pushY < 0f && velocity.y > 0f)) velocity.y = 0f;
                    body.velocity = velocity;
                }
            }
        }

        private static IEnumerable<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            float length = direction.magnitude;
            Vector2 dir = length > 0f ? direction / length : Vector2.zero;
            float maxDistance = Math.Max(0f, distance);
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in LiveColliders())
            {
                if (!InMask(layerMask, c.gameObject.layer)) continue;
                if (RayBox(origin, dir, maxDistance, c.WorldBox(), out float t, out Vector2 normal))
                {
                    hits.Add(new RaycastHit2D(c, origin + dir * t, normal, t));
                }
            }
            return hits;
        }

        /// <summary>Slab test; a ray only grazing a face does not hit it.</summary>
        private static bool RayBox(Vector2 origin, Vector2 dir, float maxDistance, Aabb box, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -dir;
            if (origin.x > box.MinX && origin.x < box.MaxX && origin.y > box.MinY && origin.y < box.MaxY) return true;

            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            if (!Slab(origin.x, dir.x, box.MinX, box.MaxX, ref enter, ref exit, out bool enteredX)) return false;
            if (enteredX) normal = new Vector2(dir.x > 0f ? -1f : 1f, 0f);
            if (!Slab(origin.y, dir.y, box.MinY, box.MaxY, ref enter, ref exit, out bool enteredY)) return false;
            if (enteredY) normal = new Vector2(0f, dir.y > 0f ? -1f : 1f);
            if (float.IsNegativeInfinity(enter) || enter < 0f || enter > exit || enter > maxDistance) return false;
            t = enter;
            return true;
        }

        private static bool Slab(float origin, float dir, float min, float max, ref float enter, ref float exit, out bool entered)
        {
            entered = false;
            if (dir == 0f) return origin > min && origin < max;
            float near = ((dir > 0f ? min : max) - origin) / dir;
            float far = ((dir > 0f ? max : min) - origin) / dir;
            if (near > enter)
            {
                enter = near;
                entered = true;
            }
            if (far < exit) exit = far;
            return true;
        }

        private static List<Collider2D> LiveColliders()
        {
            return GameObject.All.ToList()
                .Where(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<Collider2D>())
                .Where(c => c.enabled)
                .ToList();
        }

        private static void SendBoth(Collider2D a, Collider2D b, string message)
        {
            Send(a, b, message);
            Send(b, a, message);
        }

        private static void Send(Collider2D receiver, Collider2D other, string message)
        {
            if (receiver == null || !receiver.gameObject.activeInHierarchy) return;
            receiver.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        private static (int, int) Key(Collider2D a, Collider2D b)
        {
            int idA = a.GetInstanceID(), idB = b.GetInstanceID();
            return idA < idB ? (idA, idB) : (idB, idA);
        }

        private static bool InMask(int mask, int layer) => layer >= 0 && layer < 32 && (mask & (1 << layer)) != 0;
    }

    /// <summary>A world-space axis-aligned box.</summary>
    internal readonly struct Aabb
    {
        public readonly float MinX;
        public readonly float MinY;
        public readonly float MaxX;
        public readonly float MaxY;

        public Aabb(float minX, float minY, float maxX, float maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        /// <summary>True when the boxes share some area (touching edges do not count).</summary>
        public bool Overlaps(Aabb other)
        {
            return MinX < other.MaxX && other.MinX < MaxX && MinY < other.MaxY && other.MinY < MaxY;
        }
    }
}
