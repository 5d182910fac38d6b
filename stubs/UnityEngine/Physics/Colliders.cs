// Stand-in for the Unity engine: colliders, Rigidbody, joints, CharacterController as data (no simulation runs; the physics
// step sends the trigger messages: Physics/Triggers.cs).
using System;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        [SerializeField] bool m_IsTrigger;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public LayerMask excludeLayers { get; set; }

        /// World-space axis-aligned box around the collider.
        public Bounds bounds
        {
            // A disabled collider still reports its box here; Unity gives an empty box when the
            // collider is disabled or its object is inactive.
            get
            {
                Bounds? lb = LocalShapeBounds();
                return lb == null ? new Bounds(transform.position, Vector3.zero) : Renderer.TransformBounds(lb.Value, transform.localToWorldMatrix);
            }
        }
        internal virtual Bounds? LocalShapeBounds() => null;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!PhysicsQueries.RaycastCollider(this, ray, maxDistance, true, out hitInfo)) return false;
            return true;
        }
        public Vector3 ClosestPoint(Vector3 position) => PhysicsQueries.ClosestPoint(this, position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds? LocalShapeBounds() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        internal override Bounds? LocalShapeBounds() => new Bounds(center, Vector3.one * (radius * 2f));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;
        internal override Bounds? LocalShapeBounds()
        {
            Vector3 size = Vector3.one * (radius * 2f);
            size[direction] = Math.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds? LocalShapeBounds() => sharedMesh?.bounds;
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        [SerializeField] bool m_IsKinematic;
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
    }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        [SerializeField] Vector3 m_Center;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float skinWidth { get; set; } = 0.08f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        /// Moves by motion; stops on the ground found below (a ray against the scene's colliders).
        public CollisionFlags Move(Vector3 motion)
        {
            // Walls and ceilings never stop the motion and Sides or Above are never set, unlike
            // Unity, whose Move slides along any collider in the way.
            Vector3 start = transform.position;
            Vector3 target = start + motion;
            CollisionFlags flags = CollisionFlags.None;
            float foot = height * 0.5f - center.y;
            var down = new Ray(target + Vector3.up * (foot + skinWidth), Vector3.down);
            int mask = ~excludeLayers.value;
            if (motion.y <= 0f && PhysicsQueries.Raycast(down, foot * 2f + skinWidth, mask, QueryTriggerInteraction.Ignore, this, out RaycastHit hit)
                && hit.distance <= foot + skinWidth * 2f)
            {
                target.y = hit.point.y + foot;
                flags |= CollisionFlags.Below;
            }
            transform.position = target;
            velocity = Time.deltaTime > 0f ? (target - start) / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            collisionFlags = flags;
            return flags;
        }
        internal override Bounds? LocalShapeBounds() => new Bounds(center, new Vector3(radius * 2f, height, radius * 2f));
    }
}
