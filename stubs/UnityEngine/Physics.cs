// Stand-in for Unity's physics and navigation, kept plain: no gravity is simulated, bodies move by
// their velocity, boxes are axis-aligned, and a NavMeshAgent walks straight to its destination.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionY = 4,
        FreezeRotationX = 16,
        FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;

        /// <summary>
        /// A force applied for one fixed step.
        /// </summary>
        public void AddForce(Vector3 _force)
        {
            velocity += _force / mass * Engine.FixedTime;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale);
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();

        internal static void Clear() { touching.Clear(); }

        static IEnumerable<T> Live<T>() where T : Component
        {
            return Engine.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToList();
        }

        static bool HasBody(Collider _c)
        {
            for (Transform t = _c.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Rigidbody>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves every body by its velocity, then sends OnCollisionEnter to both sides of each pair of
        /// objects whose boxes have begun to overlap.
        /// </summary>
        internal static void Step(float _dt)
        {
            // Only position moves here. angularVelocity and the FreezeRotation constraints are
            // ignored, whereas Unity turns a body by its angular velocity.
            foreach (Rigidbody body in Live<Rigidbody>())
            {
                Vector3 move = body.velocity * _dt;
                if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0)
                {
                    move.y = 0;
                }
                body.transform.position += move;
            }

            List<BoxCollider> boxes = Live<BoxCollider>().Where(b => b.enabled).ToList();
            HashSet<(GameObject, GameObject)> now = new HashSet<(GameObject, GameObject)>();
            List<(BoxCollider, BoxCollider, Vector3)> began = new List<(BoxCollider, BoxCollider, Vector3)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    if (a.gameObject == b.gameObject || !(HasBody(a) || HasBody(b)) || !Overlap(a, b, out Vector3 point))
                    {
                        continue;
                    }
                    (GameObject, GameObject) key = a.gameObject.GetHashCode() < b.gameObject.GetHashCode() ? (a.gameObject, b.gameObject) : (b.gameObject, a.gameObject);
                    if (now.Add(key) && !touching.Contains(key))
                    {
                        began.Add((a, b, point));
                    }
                }
            }
            touching = now;

            // Only OnCollisionEnter is sent. Unity also sends OnCollisionStay and OnCollisionExit,
            // which this stub never raises.
            foreach ((BoxCollider a, BoxCollider b, Vector3 point) in began)
            {
                Notify(a, b, point);
                Notify(b, a, point);
            }
        }

        static void Notify(Collider _self, Collider _other, Vector3 _point)
        {
            Collision collision = new Collision { gameObject = _other.gameObject, contacts = new[] { new ContactPoint { point = _point } } };
            foreach (Component c in _self.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    Engine.Send(c, "OnCollisionEnter", collision);
                }
            }
        }

        static bool Overlap(BoxCollider _a, BoxCollider _b, out Vector3 _middle)
        {
            Vector3 ca = _a.transform.position, cb = _b.transform.position, ha = _a.HalfExtents, hb = _b.HalfExtents;
            Vector3 min = new Vector3(Math.Max(ca.x - ha.x, cb.x - hb.x), Math.Max(ca.y - ha.y, cb.y - hb.y), Math.Max(ca.z - ha.z, cb.z - hb.z));
            Vector3 max = new Vector3(Math.Min(ca.x + ha.x, cb.x + hb.x), Math.Min(ca.y + ha.y, cb.y + hb.y), Math.Min(ca.z + ha.z, cb.z + hb.z));
            _middle = (min + max) * 0.5f;
            return min.x <= max.x && min.y <= max.y && min.z <= max.z;
        }

        /// <summary>
        /// True when the ray meets an enabled box within maxDistance.
        /// </summary>
        public static bool Raycast(Vector3 _origin, Vector3 _direction, float _maxDistance)
        {
            Vector3 d = _direction.normalized;
            foreach (BoxCollider box in Live<BoxCollider>().Where(b => b.enabled))
            {
                Vector3 c = box.transform.position, h = box.HalfExtents;
                // Because near starts at 0, a ray whose origin lies inside a box counts as a hit.
                // Unity's Raycast does not detect colliders that contain the origin.
                float near = 0f, far = _maxDistance;
                bool hit = true;
                float[] o = { _origin.x - c.x, _origin.y - c.y, _origin.z - c.z };
                float[] dir = { d.x, d.y, d.z };
                float[] half = { h.x, h.y, h.z };
                for (int i = 0; i < 3 && hit; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f)
                    {
                        hit = Math.Abs(o[i]) <= half[i];
                        continue;
                    }
                    float t1 = (-half[i] - o[i]) / dir[i], t2 = (half[i] - o[i]) / dir[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    hit = near <= far;
                }
                if (hit)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>
    /// Walks straight to its destination at speed; there is no mesh to path over.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        bool hasDestination;
        Vector3 destination;

        public Vector3 velocity { get; private set; }
        public bool hasPath => hasDestination;
        public bool pathPending => false;
        public Vector3 steeringTarget => hasDestination ? destination : transform.position;
        public float remainingDistance => hasDestination ? Vector3.Distance(transform.position, destination) : 0f;

        public bool SetDestination(Vector3 _target)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return false;
            }
            destination = _target;
            hasDestination = true;
            return true;
        }

        public void ResetPath()
        {
            hasDestination = false;
            velocity = Vector3.zero;
        }

        internal static void StepAll(float _dt)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
                if (agent != null && agent.enabled && agent.hasDestination && go.activeInHierarchy)
                {
                    Vector3 from = go.transform.position;
                    // Only the position changes. A Unity agent also turns its transform toward its
                    // heading by default, through updateRotation.
                    go.transform.position = Vector3.MoveTowards(from, agent.destination, agent.speed * _dt);
                    agent.velocity = (go.transform.position - from) / _dt;
                    if (go.transform.position == agent.destination)
                    {
                        agent.ResetPath();
                    }
                }
            }
        }
    }

    public class NavMeshSurface : Behaviour
    {
        /// <summary>
        /// Agents walk straight, so there is nothing to bake.
        /// </summary>
        public void BuildNavMesh() { }
    }
}
