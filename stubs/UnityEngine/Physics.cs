// Stand-in for the engine's physics (UnityEngine): box colliders (rotated boxes for rays), raycasts with
// layer masks and the trigger rule, trigger enter / exit messages from overlapping bounds, a character
// controller that moves by rays and stops at colliders, and rigidbodies that integrate the forces they are
// given (no gravity, no collisions). No physics engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    /// <summary>Every collider is a box: its world centre, rotation and half size.</summary>
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal abstract void Box(out Vector3 centre, out Quaternion rotation, out Vector3 half);

        internal bool Live => enabled && !m_Destroyed && gameObject.activeInHierarchy;

        /// <summary>The ray against the box; a ray that starts inside it does not hit it.</summary>
        internal bool Cast(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Box(out var c, out var rot, out var h);
            var inv = Quaternion.Inverse(rot);
            Vector3 o = inv * (origin - c), d = inv * dir;
            if (Mathf.Abs(o.x) <= h.x && Mathf.Abs(o.y) <= h.y && Mathf.Abs(o.z) <= h.z) return false;
            float near = 0f, far = maxDistance;
            int axis = -1;
            float side = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (Mathf.Abs(o[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > near || axis < 0) { if (t1 > near) near = t1; axis = i; side = s; }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            if (axis < 0) return false;
            var n = Vector3.zero;
            n[axis] = side;
            hit = new RaycastHit { point = origin + dir * near, normal = rot * n, distance = near, collider = this };
            return true;
        }

        /// <summary>World bounds of the box.</summary>
        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            Box(out var c, out var rot, out var h);
            var e = Vector3.zero;
            for (int i = 0; i < 3; i++)
                e[i] = Mathf.Abs((rot * Vector3.right)[i]) * h.x + Mathf.Abs((rot * Vector3.up)[i]) * h.y + Mathf.Abs((rot * Vector3.forward)[i]) * h.z;
            min = c - e;
            max = c + e;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void Box(out Vector3 centre, out Quaternion rotation, out Vector3 half)
        {
            var s = transform.lossyScale;
            rotation = transform.rotation;
            centre = transform.position + rotation * Vector3.Scale(center, s);
            half = Vector3.Scale(size, s) * 0.5f;
            half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    /// <summary>An upright box (radius, height, center) that Move slides along colliders, climbing
    /// what is lower than stepOffset.</summary>
    public class CharacterController : Collider
    {
        public float radius = 0.5f, height = 2f, stepOffset = 0.3f;
        public Vector3 center;
        public Vector3 velocity { get; private set; }

        /// <summary>
        /// Unity's CharacterController is a capsule; this stub treats it as an upright box of half
        /// size radius, height / 2 and radius, so corners reach further than the capsule would.
        /// </summary>
        internal override void Box(out Vector3 centre, out Quaternion rotation, out Vector3 half)
        {
            centre = transform.position + center;
            rotation = Quaternion.identity;
            half = new Vector3(radius, height / 2f, radius);
        }

        /// <summary>
        /// Returns nothing in this stub, unlike Unity, whose Move returns CollisionFlags telling
        /// which sides were touched.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var start = transform.position;
            var pos = start;
            var hits = new List<RaycastHit>();
            var flat = new Vector3(motion.x, 0f, motion.z);
            // Forward until blocked, then what is left of the step slides along the surface once.
            for (int pass = 0; pass < 2 && flat.sqrMagnitude > 1e-12f; pass++)
            {
                float length = flat.magnitude;
                var dir = flat / length;
                if (!SideCast(pos, dir, length + radius, out var hit)) { pos += flat; break; }
                float moved = Mathf.Max(0f, hit.distance - radius);
                pos += dir * moved;
                hits.Add(hit);
                flat = Vector3.ProjectOnPlane(dir * (length - moved), hit.normal);
                flat.y = 0f;
            }
            float feet = pos.y + center.y - height / 2f;
            if (motion.y < 0f)
            {
                // Down from step height: ground up to stepOffset above the feet lifts them onto it.
                if (Physics.Cast(new Vector3(pos.x, feet + stepOffset, pos.z), Vector3.down, stepOffset - motion.y, ~0, false, this, out var ground))
                {
                    pos.y += ground.point.y - feet;
                    hits.Add(ground);
                }
                else pos.y += motion.y;
            }
            else if (motion.y > 0f)
            {
                if (Physics.Cast(new Vector3(pos.x, feet + height, pos.z), Vector3.up, motion.y, ~0, false, this, out var ceiling))
                {
                    pos.y += ceiling.distance;
                    hits.Add(ceiling);
                }
                else pos.y += motion.y;
            }
            transform.position = pos;
            velocity = Time.deltaTime > 0f ? (pos - start) / Time.deltaTime : Vector3.zero;
            foreach (var hit in hits)
                Host.Send(gameObject, "OnControllerColliderHit", new ControllerColliderHit
                    { collider = hit.collider, point = hit.point, normal = hit.normal });
        }

        /// <summary>The nearest hit of rays from the body's centre line and its sides, above step height.</summary>
        bool SideCast(Vector3 pos, Vector3 dir, float length, out RaycastHit nearest)
        {
            nearest = default;
            nearest.distance = float.PositiveInfinity;
            float feet = pos.y + center.y - height / 2f;
            var across = Vector3.Cross(Vector3.up, dir) * radius * 0.9f;
            foreach (float y in new[] { feet + stepOffset + 0.01f, feet + height - 0.01f })
                foreach (var side in new[] { Vector3.zero, across, -across })
                    if (Physics.Cast(new Vector3(pos.x, y, pos.z) + side, dir, length, ~0, false, this, out var hit) && hit.distance < nearest.distance)
                        nearest = hit;
            return nearest.collider != null;
        }
    }

    /// <summary>Velocity and spin from the forces it is given; constraints freeze axes.</summary>
    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f;
        public Vector3 velocity, angularVelocity;
        public RigidbodyConstraints constraints;

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            // Force and Acceleration act over one step; mass divides Force and Impulse.
            float k = (mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.deltaTime : 1f)
                      / (mode == ForceMode.Force || mode == ForceMode.Impulse ? mass : 1f);
            velocity += force * k;
            // Spin: torque over the box's inertia per unit of mass (about the world axes).
            var box = GetComponent<BoxCollider>();
            var s = box != null ? Vector3.Scale(box.size, transform.lossyScale) : Vector3.one;
            var inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) / 12f;
            var torque = Vector3.Cross(position - transform.position, force) * k;
            angularVelocity += new Vector3(torque.x / inertia.x, torque.y / inertia.y, torque.z / inertia.z);
            for (int i = 0; i < 3; i++)
            {
                if (((int)constraints & (2 << i)) != 0) { var v = velocity; v[i] = 0f; velocity = v; }
                if (((int)constraints & (16 << i)) != 0) { var w = angularVelocity; w[i] = 0f; angularVelocity = w; }
            }
        }

        /// <summary>
        /// Only drag and the current velocities move the body in this stub, unlike Unity, where
        /// gravity acts by default and collisions push bodies apart.
        /// </summary>
        internal void Step(float dt)
        {
            velocity *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            transform.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 1e-6f)
                transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static readonly HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            Host.PhysicsPhase += Step;
            Host.ResetPhase += () => { s_Touching.Clear(); gravity = new Vector3(0f, -9.81f, 0f); };
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// UseGlobal always hits triggers in this stub, which matches Unity only while
        /// Physics.queriesHitTriggers is true, its default.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction.normalized, maxDistance, layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore, null, out hitInfo);

        /// <summary>The nearest hit among the live colliders on the mask, but skip.</summary>
        internal static bool Cast(Vector3 origin, Vector3 dir, float maxDistance, int layerMask, bool triggers, Collider skip, out RaycastHit nearest)
        {
            nearest = default;
            bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (c == skip || !c.Live || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Cast(origin, dir, maxDistance, out var hit) && (!found || hit.distance < nearest.distance))
                {
                    nearest = hit;
                    found = true;
                }
            }
            return found;
        }

        static void Step()
        {
            // Bodies advance by Time.deltaTime once per physics phase in this stub, unlike Unity,
            // which steps physics by Time.fixedDeltaTime.
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) rb.Step(Time.deltaTime);

            // Triggers: a pair where one is a trigger and their bounds overlap.
            var all = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Unity sends trigger messages only when at least one of the pair has a
                    // Rigidbody; this stub sends them for any overlapping pair with a trigger, and
                    // it sends no OnTriggerStay.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b))
                        now.Add(s_Touching.Contains((b, a)) ? (b, a) : (a, b));
                }
            var left = s_Touching.Where(p => !now.Contains(p)).ToList();
            var entered = now.Where(p => !s_Touching.Contains(p)).ToList();
            s_Touching.Clear();
            s_Touching.UnionWith(now);
            foreach (var (a, b) in left)
                if (a.Live && b.Live) Message(a, b, "OnTriggerExit");
            foreach (var (a, b) in entered) Message(a, b, "OnTriggerEnter");
        }

        static void Message(Collider a, Collider b, string name)
        {
            Host.Send(a.gameObject, name, b);
            if (b.Live) Host.Send(b.gameObject, name, a);
        }

        static bool Overlap(Collider a, Collider b)
        {
            a.Bounds(out var amin, out var amax);
            b.Bounds(out var bmin, out var bmax);
            for (int i = 0; i < 3; i++)
                if (amax[i] < bmin[i] || bmax[i] < amin[i]) return false;
            return true;
        }
    }
}
