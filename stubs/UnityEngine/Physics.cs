// Stand-in for the Unity engine (UnityEngine): rigidbodies, box colliders and a plain physics step.
// Physics.Simulate only integrates velocity and spin with drag; it detects no contacts, so the host
// sends collision and trigger messages itself.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// VelocityChange: the force is added to the velocity as it is, ignoring mass and time.
    /// </summary>
    public enum ForceMode
    {
        VelocityChange
    }

    public enum QueryTriggerInteraction
    {
        Ignore,
        Collide
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; }
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// As in Unity, forces do not move a kinematic body.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
            {
                velocity += force;
            }
        }

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode)
        {
            if (!isKinematic)
            {
                angularVelocity += rotation * new Vector3(x, y, z);
            }
        }

        public void MovePosition(Vector3 position) => this.position = position;

        public void MoveRotation(Quaternion rotation) => this.rotation = rotation;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// Axis-aligned: the box turns its center with the object but not its size.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + transform.rotation * center, size);
    }

    public class Collision
    {
        public Collision(Collider collider)
        {
            this.collider = collider;
        }

        public Collider collider { get; }
    }

    public static class Physics
    {
        /// <summary>
        /// Moves each non-kinematic body of an active object by its velocity and spin, after drag.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (var body in GameObject.Live<Rigidbody>().Where(body => !body.isKinematic))
            {
                body.velocity *= Mathf.Clamp01(1f - body.drag * step);
                body.angularVelocity *= Mathf.Clamp01(1f - body.angularDrag * step);
                body.position += body.velocity * step;
                if (body.angularVelocity.sqrMagnitude > 0f)
                {
                    body.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * step * Mathf.Rad2Deg, body.angularVelocity) * body.rotation;
                }
            }
        }

        /// <summary>
        /// The nearest enabled collider on the masked layers; colliders that hold the origin are not hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var ray = new Ray(origin, direction);
            var found = false;
            hitInfo = default;
            foreach (var collider in GameObject.Live<Collider>())
            {
                var bounds = collider.bounds;
                var skip = !collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0
                    || (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore);
                if (skip || bounds.Contains(origin) || !bounds.IntersectRay(ray, out var distance) || distance > maxDistance)
                {
                    continue;
                }

                maxDistance = distance;
                hitInfo.point = ray.origin + ray.direction * distance;
                found = true;
            }

            return found;
        }
    }
}
