// Plain stand-in for Unity's colliders, rigid bodies, joints, layers and physics queries (written from what the game's scripts call).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        static int nextId;
        [NonSerialized] internal readonly int id = ++nextId;
        public bool enabled = true;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return WorldBox().Aabb; } }

        internal virtual OrientedBox WorldBox() { return OrientedBox.From(transform.localToWorldMatrix, Vector3.zero, Vector3.zero); }

        internal bool Live
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                var rb = attachedRigidbody;
                return rb == null || rb.detectCollisions;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override OrientedBox WorldBox() { return OrientedBox.From(transform.localToWorldMatrix, center, size); }
    }

    /// <summary>
    /// Bodies are never simulated here: there is no gravity, no velocity integration and no
    /// sleeping, so a Rigidbody stays where its transform puts it, unlike in Unity. velocity keeps
    /// whatever a script writes.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1;
        public float drag;
        [NonSerialized] public bool detectCollisions = true;
        [NonSerialized] public Vector3 velocity;

        public void WakeUp() { }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public struct LayerMask
    {
        public int value;

        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layers)
            {
                // Unity returns -1 for a name that is not set up as a layer. Here an unknown name
                // takes the lowest free layer from 8 up and keeps it, so GetMask with a misspelt
                // name still sets a bit.
                if (layers.TryGetValue(layerName, out var layer)) return layer;
                for (int i = 8; i < 32; i++)
                    if (!layers.ContainsValue(i)) { layers[layerName] = i; return i; }
                return -1;
            }
        }


        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static HashSet<long> touching = new HashSet<long>();

        static IEnumerable<Collider> Candidates(int layerMask)
        {
            foreach (var go in Engine.SceneObjects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.GetComponents<Collider>())
                    if (c.Live) yield return c;
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            var dir = ray.direction.normalized;
            if (dir.sqrMagnitude == 0) return false;
            bool found = false;
            foreach (var c in Candidates(layerMask))
            {
                if (c.WorldBox().Ray(ray.origin, dir, out float t, out Vector3 normal) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = ray.origin + dir * t, normal = normal, distance = t, collider = c };
                }
            }
            return found;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return OverlapBox(center, halfExtents, Quaternion.identity, DefaultRaycastLayers);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers)
        {
            var box = OrientedBox.From(Matrix4x4.TRS(center, orientation, Vector3.one), Vector3.zero, halfExtents * 2);
            return Candidates(layerMask).Where(c => box.Overlaps(c.WorldBox())).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Candidates(layerMask).Where(c => c.WorldBox().OverlapsSphere(position, radius)).ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Candidates(layerMask).Any(c => c.WorldBox().OverlapsSphere(position, radius));
        }

        // Called by the engine once per fixed step: OnCollisionEnter for pairs that started touching.
        internal static void SendCollisionMessages()
        {
            var all = Candidates(AllLayers).Select(c => { var box = c.WorldBox(); return (c, rb: c.attachedRigidbody, box, aabb: box.Aabb); }).ToList();
            var now = new HashSet<long>();
            var fresh = new List<(Collider, Rigidbody, Collider, Rigidbody)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    var a = all[i]; var b = all[j];
                    // Unity sends collision messages only when at least one side has a
                    // non-kinematic Rigidbody. This test also lets a kinematic body touching a
                    // static collider, or two kinematic bodies, collide.
                    if ((a.rb == null && b.rb == null) || a.rb == b.rb) continue;
                    if (!OrientedBox.Near(a.aabb, b.aabb) || !a.box.Overlaps(b.box)) continue;
                    long key = ((long)Math.Min(a.c.id, b.c.id) << 32) | (uint)Math.Max(a.c.id, b.c.id);
                    now.Add(key);
                    if (!touching.Contains(key)) fresh.Add((a.c, a.rb, b.c, b.rb));
                }
            touching = now;
            // Only OnCollisionEnter is sent, for pairs new this step. Unity also sends
            // OnCollisionStay and OnCollisionExit, and its Collision carries contacts and relative
            // velocity, which this one lacks.
            foreach (var (ca, ra, cb, rb) in fresh)
            {
                SendCollision(ca, ra, new Collision { collider = cb, rigidbody = rb });
                SendCollision(cb, rb, new Collision { collider = ca, rigidbody = ra });
            }
        }

        static void SendCollision(Collider self, Rigidbody body, Collision collision)
        {
            if (self == null) return;
            Engine.Send(self.gameObject, "OnCollisionEnter", collision);
            if (body != null && body.gameObject != self.gameObject) Engine.Send(body.gameObject, "OnCollisionEnter", collision);
        }
    }

    // A box through an affine matrix: center c, unit axes d and half extents h along them.
    internal sealed class OrientedBox
    {
        const float Eps = 1e-4f;
        public Vector3 c;
        public readonly Vector3[] d = new Vector3[3];
        public readonly float[] h = new float[3];

        static readonly Vector3[] units = { Vector3.right, Vector3.up, Vector3.forward };

        public static OrientedBox From(Matrix4x4 m, Vector3 center, Vector3 size)
        {
            var b = new OrientedBox { c = m.MultiplyPoint3x4(center) };
            for (int i = 0; i < 3; i++)
            {
                var v = m.MultiplyVector(units[i]);
                float len = v.magnitude;
                b.d[i] = len > 1e-12f ? v / len : units[i];
                b.h[i] = len * Mathf.Abs(size[i]) * 0.5f;
            }
            return b;
        }

        public float Radius(Vector3 axis)
        {
            return h[0] * Mathf.Abs(Vector3.Dot(d[0], axis)) + h[1] * Mathf.Abs(Vector3.Dot(d[1], axis)) + h[2] * Mathf.Abs(Vector3.Dot(d[2], axis));
        }

        public Bounds Aabb
        {
            get
            {
                var e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    e += new Vector3(Mathf.Abs(d[i].x), Mathf.Abs(d[i].y), Mathf.Abs(d[i].z)) * h[i];
                return new Bounds(c, e * 2);
            }
        }

        public static bool Near(Bounds a, Bounds b)
        {
            var d = a.center - b.center;
            var e = a.extents + b.extents;
            return Mathf.Abs(d.x) <= e.x + Eps && Mathf.Abs(d.y) <= e.y + Eps && Mathf.Abs(d.z) <= e.z + Eps;
        }

        public bool Overlaps(OrientedBox o)
        {
            var axes = new List<Vector3>(15);
            axes.AddRange(d);
            axes.AddRange(o.d);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    axes.Add(Vector3.Cross(d[i], o.d[j]));
            var between = o.c - c;
            foreach (var a in axes)
            {
                float len = a.magnitude;
                if (len < 1e-6f) continue;
                var l = a / len;
                if (Mathf.Abs(Vector3.Dot(between, l)) > Radius(l) + o.Radius(l) + Eps) return false;
            }
            return true;
        }

        public bool OverlapsSphere(Vector3 p, float radius)
        {
            var v = p - c;
            var q = c;
            for (int i = 0; i < 3; i++)
                q += d[i] * Mathf.Clamp(Vector3.Dot(v, d[i]), -h[i], h[i]);
            float r = radius + Eps;
            return (p - q).sqrMagnitude <= r * r;
        }

        // Slab test; a ray that starts inside the box does not hit it.
        public bool Ray(Vector3 origin, Vector3 dir, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            t = 0;
            for (int i = 0; i < 3; i++)
            {
                float s = Vector3.Dot(origin - c, d[i]), v = Vector3.Dot(dir, d[i]);
                if (Mathf.Abs(v) < 1e-9f)
                {
                    if (Mathf.Abs(s) > h[i] + Eps) return false;
                    continue;
                }
                float t1 = (-h[i] - s) / v, t2 = (h[i] - s) / v;
                var n = -d[i];
                if (t1 > t2) { (t1, t2) = (t2, t1); n = d[i]; }
                if (t1 > tmin) { tmin = t1; normal = n; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax + 1e-6f) return false;
            }
            if (tmin < 0) return false;
            t = tmin;
            return true;
        }
    }

    public struct JointMotor
    {
        public float targetVelocity;
        public float force;
    }

    public struct SoftJointLimit
    {
        public float limit;
        public float bounciness;
    }

    public struct SoftJointLimitSpring
    {
        public float spring;
        public float damper;
    }

    public struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public Vector3 axis = Vector3.right;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
        public bool autoConfigureConnectedAnchor = true;
        public bool enableCollision;

        internal override void OnAdded()
        {
            if (gameObject.GetComponent<Rigidbody>() == null) gameObject.AddComponent<Rigidbody>();
        }
    }

    public class FixedJoint : Joint { }

    public class HingeJoint : Joint
    {
        public bool useMotor;
        public JointMotor motor;
        /// <summary>
        /// Unity reports the hinge's angular velocity in degrees per second. Nothing is simulated
        /// here, so it is always 0, and useMotor and motor have no effect.
        /// </summary>
        public float velocity { get { return 0; } }
    }

    public class SpringJoint : Joint
    {
        public float spring = 2;
        public float damper = 0.2f;
        public float minDistance;
        public float maxDistance;
        public float tolerance = 0.025f;
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free, angularZMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit lowAngularXLimit, highAngularXLimit, angularYLimit, angularZLimit;
        public SoftJointLimitSpring angularXLimitSpring, angularYZLimitSpring;
        public Vector3 targetPosition;
        public JointDrive xDrive;
    }
}
