// Plain stand-in for the Unity engine's 2D physics (the engine is not part of this project).
// Bodies integrate velocity, forces, impulses, torque and gravity; there is no collision
// detection or response: the host delivers contacts (EngineHost.Touch). Ignored pairs are kept
// and honoured, queries test the colliders' shapes (a sprite shape's edge collider lies on its
// spline), and joints keep their settings, connected bodies and the angle or translation their
// bodies have.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum JointLimitState2D { Inactive, LowerLimit, UpperLimit, EqualLimits }

    public class PhysicsMaterial2D : Object { }

    public class Rigidbody2D : Component
    {
        Vector2 bodyVelocity;
        float spin;
        Vector2 force;
        float torque;
        float stillTime;

        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public float mass = 1.0f;
        public float drag;
        public float angularDrag = 0.05f;
        public float gravityScale = 1.0f;
        /// <summary>
        /// Inertia is a plain field here, 0.1 by default. Unity works it out from the mass and the
        /// attached colliders' shapes unless it is set by hand.
        /// </summary>
        public float inertia = 0.1f;
        public bool freezeRotation;
        public CollisionDetectionMode2D collisionDetectionMode;

        public Vector2 velocity { get { return bodyVelocity; } set { bodyVelocity = value; stillTime = 0; } }
        public float angularVelocity { get { return spin; } set { spin = value; stillTime = 0; } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }

        public bool IsSleeping() { return bodyType != RigidbodyType2D.Dynamic || stillTime >= 0.5f; }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                velocity += f / mass;
            }
            else
            {
                force += f;
                stillTime = 0;
            }
        }

        public void AddForceAtPosition(Vector2 f, Vector2 at, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(f, mode);
            Vector2 arm = at - (Vector2)transform.position;
            AddTorque(arm.x * f.y - arm.y * f.x, mode);
        }

        public void AddTorque(float t, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                angularVelocity += t / inertia * Mathf.Rad2Deg;
            }
            else
            {
                torque += t;
                stillTime = 0;
            }
        }

        /// <summary>One physics step; returns the new world position and z angle.</summary>
        internal void Step(float dt, out Vector3 newPosition, out float newAngle)
        {
            newPosition = transform.position;
            newAngle = transform.eulerAngles.z;
            if (bodyType == RigidbodyType2D.Static)
            {
                bodyVelocity = Vector2.zero;
                spin = 0;
            }
            else
            {
                if (bodyType == RigidbodyType2D.Dynamic)
                {
                    bodyVelocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
                    bodyVelocity *= 1.0f / (1.0f + drag * dt);
                    spin += torque / inertia * Mathf.Rad2Deg * dt;
                    spin *= 1.0f / (1.0f + angularDrag * dt);
                }
                if (freezeRotation)
                {
                    spin = 0;
                }
                newPosition += (Vector3)(bodyVelocity * dt);
                newAngle += spin * dt;
            }
            force = Vector2.zero;
            torque = 0;
            stillTime = bodyVelocity.magnitude < 0.01f && Mathf.Abs(spin) < 2.0f ? stillTime + dt : 0;
        }
    }

    public class Collider2D : Behaviour
    {
        internal readonly List<Collision2D> touching = new List<Collision2D>();

        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public Bounds bounds
        {
            get
            {
                Vector2 half = HalfSize();
                Bounds b = new Bounds(transform.position, Vector3.zero);
                foreach (Vector2 corner in new[] { new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(1, 1) })
                {
                    b.Encapsulate(transform.position + transform.rotation * (Vector3)(corner * half));
                }
                return b;
            }
        }

        internal virtual Vector2 HalfSize() { return Vector3.Scale(new Vector3(0.5f, 0.5f), transform.lossyScale); }

        public int GetContacts(List<ContactPoint2D> contacts)
        {
            contacts.Clear();
            foreach (Collision2D c in touching)
            {
                contacts.Add(c.contact);
            }
            return contacts.Count;
        }

        /// <summary>Where the segment from a to b first enters this collider, as a fraction of it.</summary>
        internal virtual float? Cast(Vector2 a, Vector2 b, out Vector2 normal)
        {
            Vector2 half = HalfSize();
            Quaternion toLocal = Quaternion.Inverse(transform.rotation);
            Vector2 la = toLocal * (Vector3)(a - (Vector2)transform.position), lb = toLocal * (Vector3)(b - (Vector2)transform.position);
            float enter = 0, exit = 1;
            Vector2 localNormal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float start = axis == 0 ? la.x : la.y, delta = (axis == 0 ? lb.x : lb.y) - start, h = axis == 0 ? half.x : half.y;
                if (Mathf.Abs(delta) < 1e-7f)
                {
                    if (Mathf.Abs(start) > h)
                    {
                        normal = Vector2.zero;
                        return null;
                    }
                    continue;
                }
                float t1 = (-h - start) / delta, t2 = (h - start) / delta;
                float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    localNormal = axis == 0 ? new Vector2(-Mathf.Sign(delta), 0) : new Vector2(0, -Mathf.Sign(delta));
                }
                exit = Mathf.Min(exit, far);
            }
            normal = transform.rotation * (Vector3)localNormal;
            return enter <= exit ? enter : (float?)null;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfSize() { return Vector3.Scale(size * 0.5f, transform.lossyScale); }
    }

    /// <summary>
    /// A polygon collider has no points of its own in this stub, so its bounds and casts treat it
    /// as a unit square scaled by the transform. Unity uses the collider's path instead.
    /// </summary>
    public class PolygonCollider2D : Collider2D { }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        float WorldRadius { get { return radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y)); } }

        /// <summary>
        /// bounds rotates this square, so a rotated circle's bounds grow: at 45° a radius of 1
        /// gives half-extents of about 1.41. In Unity a circle's bounds always stay at its radius.
        /// </summary>
        internal override Vector2 HalfSize() { return new Vector2(WorldRadius, WorldRadius); }

        internal override float? Cast(Vector2 a, Vector2 b, out Vector2 normal)
        {
            Vector2 center = transform.position, d = b - a, f = a - center;
            float r = WorldRadius;
            normal = f.normalized;
            if (f.sqrMagnitude <= r * r)
            {
                return 0;
            }
            float qa = Vector2.Dot(d, d), qb = 2 * Vector2.Dot(f, d), qc = f.sqrMagnitude - r * r;
            float disc = qb * qb - 4 * qa * qc;
            if (qa < 1e-12f || disc < 0)
            {
                return null;
            }
            float t = (-qb - Mathf.Sqrt(disc)) / (2 * qa);
            normal = (a + d * t - center).normalized;
            return t >= 0 && t <= 1 ? t : (float?)null;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };

        public int pointCount { get { return Points().Length; } }

        /// <summary>On a sprite shape the engine keeps the edge collider on the shape's spline.</summary>
        Vector2[] Points()
        {
            U2D.SpriteShapeController shape = GetComponent<U2D.SpriteShapeController>();
            if (shape == null)
            {
                return points;
            }
            Vector2[] onSpline = new Vector2[shape.spline.GetPointCount()];
            for (int i = 0; i < onSpline.Length; i++)
            {
                onSpline[i] = shape.spline.GetPosition(i);
            }
            return onSpline;
        }

        internal override float? Cast(Vector2 a, Vector2 b, out Vector2 normal)
        {
            float? best = null;
            normal = Vector2.zero;
            Vector2[] points = Points();
            for (int i = 0; i + 1 < points.Length; i++)
            {
                Vector2 p = transform.position + transform.rotation * Vector3.Scale(points[i], transform.lossyScale);
                Vector2 q = transform.position + transform.rotation * Vector3.Scale(points[i + 1], transform.lossyScale);
                Vector2 r = b - a, s = q - p;
                float denominator = r.x * s.y - r.y * s.x;
                if (Mathf.Abs(denominator) < 1e-12f)
                {
                    continue;
                }
                float t = ((p.x - a.x) * s.y - (p.y - a.y) * s.x) / denominator;
                float u = ((p.x - a.x) * r.y - (p.y - a.y) * r.x) / denominator;
                if (t >= 0 && t <= 1 && u >= 0 && u <= 1 && (best == null || t < best))
                {
                    best = t;
                    normal = new Vector2(-s.y, s.x).normalized;
                    if (Vector2.Dot(normal, r) > 0)
                    {
                        normal = -normal;
                    }
                }
            }
            return best;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
        public float normalImpulse;
        public Rigidbody2D otherRigidbody;
    }

    public class Collision2D
    {
        internal ContactPoint2D contact;

        internal Collision2D(Collider2D own, Collider2D other, Vector2 relativeVelocity, Vector2 point, Vector2 normal)
        {
            otherCollider = own;
            collider = other;
            this.relativeVelocity = relativeVelocity;
            // normalImpulse is the relative speed times the other body's mass, or times 1 with no
            // body: 3 m/s against a 2 kg body gives 6. In Unity the solver computes this value.
            contact = new ContactPoint2D { point = point, normal = normal, normalImpulse = relativeVelocity.magnitude * (other.attachedRigidbody != null ? other.attachedRigidbody.mass : 1.0f), otherRigidbody = other.attachedRigidbody };
        }

        /// <summary>The other collider; otherCollider is the one receiving the message.</summary>
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Vector2 relativeVelocity { get; }
        public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }

        /// <summary>
        /// This always reports exactly one contact. Unity can report two points, for example for
        /// two boxes lying face to face.
        /// </summary>
        public int GetContacts(List<ContactPoint2D> contacts)
        {
            contacts.Clear();
            contacts.Add(contact);
            return 1;
        }
    }

    public struct ContactFilter2D
    {
        public LayerMask layerMask;
        public bool useLayerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float fraction;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        internal static bool IsIgnored(Collider2D a, Collider2D b) { return ignored.Contains((a, b)); }

        /// <summary>Colliders the segment crosses, nearest first; triggers are left out.</summary>
        public static int Linecast(Vector2 start, Vector2 end, ContactFilter2D contactFilter, List<RaycastHit2D> results)
        {
            results.Clear();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.enabled || c.isTrigger || (contactFilter.useLayerMask && (contactFilter.layerMask.value & (1 << c.gameObject.layer)) == 0))
                {
                    continue;
                }
                float? t = c.Cast(start, end, out Vector2 normal);
                if (t.HasValue)
                {
                    results.Add(new RaycastHit2D { collider = c, point = start + (end - start) * t.Value, normal = normal, fraction = t.Value });
                }
            }
            results.Sort((x, y) => x.fraction.CompareTo(y.fraction));
            return results.Count;
        }

        internal static void ResetWorld()
        {
            gravity = new Vector2(0, -9.81f);
            ignored.Clear();
        }

        internal static void Forget(Component c)
        {
            if (c is Collider2D collider)
            {
                ignored.RemoveWhere(pair => ReferenceEquals(pair.Item1, collider) || ReferenceEquals(pair.Item2, collider));
            }
        }

        internal static void TrackContact(Collider2D own, Collision2D collision, bool ended)
        {
            own.touching.RemoveAll(c => ReferenceEquals(c.collider, collision.collider));
            if (!ended)
            {
                own.touching.Add(collision);
            }
        }

        /// <summary>Moves every simulated body one step; positions are worked out first and then
        /// written parents first, so a body under a moving parent keeps its own motion.</summary>
        internal static void Simulate(float dt)
        {
            List<(Rigidbody2D, Vector3, float)> moves = new List<(Rigidbody2D, Vector3, float)>();
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.Step(dt, out Vector3 position, out float angle);
                moves.Add((body, position, angle));
            }
            foreach ((Rigidbody2D body, Vector3 position, float angle) in moves)
            {
                if (body.bodyType != RigidbodyType2D.Static)
                {
                    Vector3 euler = body.transform.eulerAngles;
                    body.transform.SetPositionAndRotation(position, Quaternion.Euler(euler.x, euler.y, angle));
                }
            }
        }
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public struct JointAngleLimits2D
    {
        public float min;
        public float max;
    }

    public struct JointTranslationLimits2D
    {
        public float min;
        public float max;
    }

    public struct JointSuspension2D
    {
        public float dampingRatio;
        public float frequency;
    }

    public class Joint2D : Behaviour
    {
        Rigidbody2D connected;
        internal bool referenceTaken;

        /// <summary>
        /// Nothing here reads breakForce or breakTorque, so joints never break in this stub, unlike
        /// Unity.
        /// </summary>
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;

        public Rigidbody2D connectedBody { get { return connected; } set { connected = value; referenceTaken = false; } }
        public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }

        /// <summary>This body's angle relative to the connected body (or the world).</summary>
        internal float RelativeAngle()
        {
            float connectedAngle = connectedBody != null ? connectedBody.transform.eulerAngles.z : 0;
            return Mathf.DeltaAngle(connectedAngle, transform.eulerAngles.z);
        }
    }

    public class AnchoredJoint2D : Joint2D
    {
        Vector2 fixedConnectedAnchor;
        bool autoConfigure = true;

        public Vector2 anchor;

        public bool autoConfigureConnectedAnchor
        {
            get { return autoConfigure; }
            set
            {
                if (autoConfigure && !value)
                {
                    fixedConnectedAnchor = connectedAnchor;
                }
                autoConfigure = value;
            }
        }

        /// <summary>Automatic: where this joint's anchor lies, in the connected body's space (or
        /// the world's when there is none).</summary>
        public Vector2 connectedAnchor
        {
            get
            {
                if (!autoConfigure)
                {
                    return fixedConnectedAnchor;
                }
                Vector3 world = transform.position + transform.rotation * Vector3.Scale(anchor, transform.lossyScale);
                if (connectedBody == null)
                {
                    return world;
                }
                Transform other = connectedBody.transform;
                Vector3 local = Quaternion.Inverse(other.rotation) * (world - other.position);
                Vector3 s = other.lossyScale;
                return new Vector2(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y);
            }
            set { fixedConnectedAnchor = value; }
        }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        float referenceAngle;

        /// <summary>
        /// The motor and limits move no body here; the limits only feed limitState. In Unity they
        /// drive and stop the connected bodies.
        /// </summary>
        public bool useMotor;
        public JointMotor2D motor;
        public bool useLimits;
        public JointAngleLimits2D limits;

        /// <summary>
        /// The reference angle is taken on the first read after connectedBody is set, so that read
        /// always gives 0. Unity fixes the reference when the joint is set up.
        /// </summary>
        public float jointAngle
        {
            get
            {
                if (!referenceTaken)
                {
                    referenceTaken = true;
                    referenceAngle = RelativeAngle();
                }
                return RelativeAngle() - referenceAngle;
            }
        }

        public JointLimitState2D limitState
        {
            get
            {
                float angle = jointAngle;
                // Equal min and max still give LowerLimit or UpperLimit here, never EqualLimits as
                // Unity reports.
                return !useLimits ? JointLimitState2D.Inactive : angle <= limits.min ? JointLimitState2D.LowerLimit : angle >= limits.max ? JointLimitState2D.UpperLimit : JointLimitState2D.Inactive;
            }
        }
    }

    public class SliderJoint2D : AnchoredJoint2D
    {
        Vector2 referencePosition;

        public float angle;
        public bool useMotor;
        public JointMotor2D motor;
        public bool useLimits;
        public JointTranslationLimits2D limits;

        /// <summary>
        /// Translation is measured between the two transforms' origins rather than the anchors,
        /// along angle, from where they stood at the first read, so that read gives 0. Unity
        /// measures it from the anchors.
        /// </summary>
        public float jointTranslation
        {
            get
            {
                Vector2 here = connectedBody != null ? (Vector2)(transform.position - connectedBody.transform.position) : (Vector2)transform.position;
                if (!referenceTaken)
                {
                    referenceTaken = true;
                    referencePosition = here;
                }
                return Vector2.Dot(here - referencePosition, new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)));
            }
        }

        public JointLimitState2D limitState
        {
            get
            {
                float translation = jointTranslation;
                return !useLimits ? JointLimitState2D.Inactive : translation <= limits.min ? JointLimitState2D.LowerLimit : translation >= limits.max ? JointLimitState2D.UpperLimit : JointLimitState2D.Inactive;
            }
        }
    }

    /// <summary>
    /// The motor and suspension are only stored here. Unlike in Unity, they drive and spring no
    /// body.
    /// </summary>
    public class WheelJoint2D : AnchoredJoint2D
    {
        public bool useMotor;
        public JointMotor2D motor;
        public JointSuspension2D suspension;
    }

    public class FixedJoint2D : AnchoredJoint2D { }

    public class TargetJoint2D : Joint2D { }
}
