// Stand-in for the Unity engine: 2D bodies, box colliders, joints and queries. No real physics:
// bodies move by their velocities, with no gravity and no collisions; joints hold their values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints2D { None = 0, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyConstraints2D constraints;

        /// <summary>
        /// The torque is added straight to angularVelocity in this stub, whereas Unity divides it
        /// by the body's inertia and applies it through the physics step.
        /// </summary>
        public void AddTorque(float torque) { angularVelocity += torque; }
    }

    public struct Bounds
    {
        public Vector3 min, max;

        /// <summary>
        /// Only x and y are tested here, while Unity's Bounds.Contains also checks z.
        /// </summary>
        public bool Contains(Vector3 point) => point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        internal HashSet<Collider2D> touching = new HashSet<Collider2D>();

        public abstract Bounds bounds { get; }

        public Vector2 ClosestPoint(Vector2 position) => new Vector2(
            Math.Clamp(position.x, bounds.min.x, bounds.max.x), Math.Clamp(position.y, bounds.min.y, bounds.max.y));

        public bool OverlapPoint(Vector2 point) => bounds.Contains(point);
    }

    /// <summary>An axis-aligned box of size around the transform's position plus offset.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        public override Bounds bounds
        {
            get
            {
                Vector2 center = (Vector2)transform.position + offset;
                return new Bounds { min = center - 0.5f * size, max = center + 0.5f * size };
            }
        }
    }

    public class AnchoredJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public Vector2 connectedAnchor;
    }

    public class SpringJoint2D : AnchoredJoint2D { }

    public class FixedJoint2D : AnchoredJoint2D { }

    public struct JointAngleLimits2D
    {
        public float min, max;
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
    }

    public class HingeJoint2D : Behaviour
    {
        public JointAngleLimits2D limits;
        public JointMotor2D motor;
        public bool useMotor;
        public float jointAngle;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider?.transform;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0);

        /// <summary>The nearest collider that the ray meets within distance, by the slab test.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = (1 / direction.magnitude) * direction;
            RaycastHit2D hit = new RaycastHit2D();
            float nearest = distance;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                float enter = 0, exit = float.MaxValue;
                foreach ((float o, float dir, float lo, float hi) in new[] { (origin.x, d.x, b.min.x, b.max.x), (origin.y, d.y, b.min.y, b.max.y) })
                {
                    if (Math.Abs(dir) < 1e-6f)
                    {
                        if (o < lo || o > hi) exit = -1;
                        continue;
                    }
                    enter = Math.Max(enter, Math.Min((lo - o) / dir, (hi - o) / dir));
                    exit = Math.Min(exit, Math.Max((lo - o) / dir, (hi - o) / dir));
                }
                if (enter <= exit && enter <= nearest)
                {
                    nearest = enter;
                    hit.collider = c;
                }
            }
            return hit;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            Colliders(layerMask).FirstOrDefault(c => Vector2.Distance(point, c.ClosestPoint(point)) <= radius);

        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body.constraints == RigidbodyConstraints2D.FreezeAll)
                {
                    body.velocity = Vector2.zero;
                    body.angularVelocity = 0;
                }
                else if (body.velocity != Vector2.zero || body.angularVelocity != 0)
                {
                    body.transform.position += (Vector3)(deltaTime * body.velocity);
                    body.transform.eulerAngles += new Vector3(0, 0, body.angularVelocity * deltaTime);
                }
            }

            foreach (HingeJoint2D hinge in Object.FindObjectsOfType<HingeJoint2D>().Where(h => h.enabled && h.useMotor))
            {
                // The motor turns jointAngle at exactly motorSpeed degrees per second and clamps
                // it to limits at once. Unity drives a motor through physics with a maximum torque
                // and applies limits only when useLimits is set.
                hinge.jointAngle = Math.Max(hinge.limits.min, Math.Min(hinge.limits.max, hinge.jointAngle + hinge.motor.motorSpeed * deltaTime));
            }

            Collider2D[] colliders = Object.FindObjectsOfType<Collider2D>();
            foreach (Collider2D trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider2D other in colliders.Where(c => c != trigger))
                {
                    Bounds a = trigger.bounds, b = other.bounds;
                    bool overlapping = trigger.enabled && other.enabled &&
                        a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
                    if (overlapping != trigger.touching.Contains(other))
                    {
                        if (overlapping) trigger.touching.Add(other); else trigger.touching.Remove(other);
                        // Trigger messages go only to the trigger's own object here. Unity also
                        // sends them to the other collider's object.
                        foreach (MonoBehaviour behaviour in trigger.gameObject.components.OfType<MonoBehaviour>())
                        {
                            Engine.Send(behaviour, overlapping ? "OnTriggerEnter2D" : "OnTriggerExit2D", other);
                        }
                    }
                }
            }
        }
    }
}
