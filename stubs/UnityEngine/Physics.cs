// Stand-in for Unity: plain physics (bodies move by velocity, colliders are spheres, trigger/collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };
    }

    public static class Physics
    {
        public const int AllLayers = -1;

        /// Pairs of colliders touching after the last step, keyed by their two ids.
        private static readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        private sealed class Contact
        {
            public Collider a;
            public Collider b;
            public bool trigger;
        }

        /// The project's layer collision matrix: pairs of layers whose colliders never touch.
        private static readonly HashSet<int> ignoredLayerPairs = new HashSet<int>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            int pair = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore)
            {
                ignoredLayerPairs.Add(pair);
            }
            else
            {
                ignoredLayerPairs.Remove(pair);
            }
        }

        /// Transforms are read directly, so there is nothing to push.
        public static void SyncTransforms()
        {
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var result = new List<Collider>();
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                // UseGlobal counts as Collide, as with Unity's default queriesHitTriggers of true.
                // This class has no setting that changes it.
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                {
                    continue;
                }
                float reach = radius + c.WorldRadius;
                if ((c.WorldCenter - position).sqrMagnitude <= reach * reach)
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        /// Host side (Engine.Reset): forget every contact.
        internal static void ResetWorld()
        {
            contacts.Clear();
            ignoredLayerPairs.Clear();
        }

        /// Host side (Engine.Step, once per fixed step): move the bodies, then send the messages of
        /// pairs that began or stopped touching.
        internal static void Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                if (body != null && !body.isKinematic)
                {
                    // Only velocity moves a body. Gravity (useGravity), constraints, drag and
                    // angularVelocity are not applied, and bodies pass through each other, where
                    // Unity simulates all of these.
                    body.transform.position += body.linearVelocity * step;
                }
            }

            List<Collider> live = LiveColliders();
            var touching = new Dictionary<long, Contact>();
            var began = new List<Contact>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i];
                    Collider b = live[j];
                    if (!CanTouch(a, b) || !Overlaps(a, b))
                    {
                        continue;
                    }
                    long key = Key(a, b);
                    if (!contacts.TryGetValue(key, out Contact contact))
                    {
                        contact = new Contact { a = a, b = b, trigger = a.isTrigger || b.isTrigger };
                        began.Add(contact);
                    }
                    touching[key] = contact;
                }
            }

            var ended = new List<Contact>();
            foreach (KeyValuePair<long, Contact> pair in contacts)
            {
                if (!touching.ContainsKey(pair.Key))
                {
                    ended.Add(pair.Value);
                }
            }
            contacts.Clear();
            foreach (KeyValuePair<long, Contact> pair in touching)
            {
                contacts[pair.Key] = pair.Value;
            }

            // Only triggers get an exit. Unity also sends OnCollisionExit and the Stay messages of
            // both kinds, and none of these are sent here.
            foreach (Contact contact in ended)
            {
                // As Unity documents, a collider switched off, deactivated or destroyed inside a
                // trigger sends no exit.
                if (contact.trigger && contact.a.IsLive && contact.b.IsLive)
                {
                    Send(contact.a, "OnTriggerExit", contact.b);
                    Send(contact.b, "OnTriggerExit", contact.a);
                }
            }
            foreach (Contact contact in began)
            {
                // An earlier message this step may have switched one of the two off.
                if (!contact.a.IsLive || !contact.b.IsLive)
                {
                    contacts.Remove(Key(contact.a, contact.b));
                    continue;
                }
                if (contact.trigger)
                {
                    Send(contact.a, "OnTriggerEnter", contact.b);
                    Send(contact.b, "OnTriggerEnter", contact.a);
                }
                else
                {
                    // The one contact lies at the midpoint of the two centers, not on the surfaces
                    // as in Unity. Any non-trigger pair collides here, including two kinematic
                    // bodies, which send no collision messages in Unity.
                    Vector3 point = (contact.a.WorldCenter + contact.b.WorldCenter) * 0.5f;
                    Send(contact.a, "OnCollisionEnter", new Collision(contact.a, contact.b, point));
                    Send(contact.b, "OnCollisionEnter", new Collision(contact.b, contact.a, point));
                }
            }
        }

        private static List<Collider> LiveColliders()
        {
            var live = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (c.IsLive)
                {
                    live.Add(c);
                }
            }
            return live;
        }

        /// Colliders of one body never touch each other, nor body-less ones of one hierarchy (a
        /// character's own parts), as static colliders never meet in Unity; nor layers the matrix ignores.
        private static bool CanTouch(Collider a, Collider b)
        {
            int layerA = a.gameObject.layer;
            int layerB = b.gameObject.layer;
            if (ignoredLayerPairs.Contains(Math.Min(layerA, layerB) * 32 + Math.Max(layerA, layerB)))
            {
                return false;
            }
            Rigidbody bodyA = a.attachedRigidbody;
            Rigidbody bodyB = b.attachedRigidbody;
            if (bodyA == null && bodyB == null)
            {
                // Two colliders without a Rigidbody on different roots still touch here. In Unity,
                // a trigger or collision message needs a Rigidbody on at least one side.
                return a.transform.root != b.transform.root;
            }
            return bodyA != bodyB;
        }

        private static bool Overlaps(Collider a, Collider b)
        {
            float reach = a.WorldRadius + b.WorldRadius;
            return (a.WorldCenter - b.WorldCenter).sqrMagnitude <= reach * reach;
        }

        private static long Key(Collider a, Collider b)
        {
            long low = Math.Min(a.physicsId, b.physicsId);
            long high = Math.Max(a.physicsId, b.physicsId);
            return (high << 32) | low;
        }

        /// To the collider's object and to its body's object, once each; a gone or inactive one hears nothing.
        private static void Send(Collider self, string message, object argument)
        {
            if (self == null || self.gameObject == null || !self.gameObject.activeInHierarchy)
            {
                return;
            }
            Engine.SendMessage(self.gameObject, message, argument);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject && body.gameObject.activeInHierarchy)
            {
                Engine.SendMessage(body.gameObject, message, argument);
            }
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        [field: NonSerialized]
        public Vector3 linearVelocity { get; set; }

        [field: NonSerialized]
        public Vector3 angularVelocity { get; set; }

        public Vector3 position
        {
            get => transform.position;
            // Setting this moves the transform at once. Unity's Rigidbody.position moves the body,
            // and the transform follows after the next physics step.
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    linearVelocity += force / mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    linearVelocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    linearVelocity += force / mass;
                    break;
                default:
                    linearVelocity += force;
                    break;
            }
        }
    }

    /// Taken as a sphere around its transform (see each shape's Radius).
    public abstract class Collider : Component
    {
        private static int nextId;

        [NonSerialized] internal int physicsId = ++nextId;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// The Rigidbody on this object or its nearest parent.
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal abstract Vector3 LocalCenter { get; }
        internal abstract float LocalRadius { get; }

        internal bool IsLive => this != null && enabled && gameObject.activeInHierarchy;

        internal Vector3 WorldCenter => transform.position + transform.rotation * Vector3.Scale(LocalCenter, LossyScale());

        internal float WorldRadius
        {
            get
            {
                Vector3 s = LossyScale();
                return LocalRadius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        private Vector3 LossyScale()
        {
            Vector3 scale = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
            {
                scale = Vector3.Scale(scale, t.localScale);
            }
            return scale;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;

        internal override Vector3 LocalCenter => center;
        internal override float LocalRadius => radius;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;

        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// Unity's capsule also has a height along an axis. Here it is only a sphere of this
        /// radius, so a long capsule touches less.
        /// </summary>
        internal override float LocalRadius => radius;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;

        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// The radius is half the longest side, so it is 0.5 for the unit box and misses its
        /// corners, which lie about 0.87 out. A flat 10x1x10 box reaches 5 above and below.
        /// </summary>
        internal override float LocalRadius => Math.Max(size.x, Math.Max(size.y, size.z)) * 0.5f;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    /// What OnCollisionEnter receives: the other collider and the one contact at the midpoint.
    public class Collision
    {
        private readonly ContactPoint contact;

        internal Collision(Collider self, Collider other, Vector3 point)
        {
            collider = other;
            contact = new ContactPoint { point = point };
        }

        public Collider collider { get; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
        public int contactCount => 1;

        public ContactPoint GetContact(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return contact;
        }
    }
}
