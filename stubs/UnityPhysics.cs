// Stand-in for the Unity engine's physics types (UnityEngine), for building and running the plug-in without the engine.
// Nothing is simulated: colliders answer closest-point and overlap queries from their shapes.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// The point of the collider nearest worldPoint, in world space; the point itself when inside.
        /// </summary>
        public abstract Vector3 ClosestPoint(Vector3 worldPoint);

        /// <summary>
        /// A world-space sphere holding the whole collider, for ComputePenetration.
        /// </summary>
        internal abstract void BoundingSphere(out Vector3 center, out float radius);

        internal float LargestScale()
        {
            Vector3 scale = transform.lossyScale;
            return Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
        }

        internal static Vector3 BoxClosestPoint(Transform transform, Vector3 center, Vector3 size, Vector3 worldPoint)
        {
            Vector3 local = transform.InverseTransformPoint(worldPoint), low = center - size * .5f, high = center + size * .5f;
            var clamped = new Vector3(Mathf.Clamp(local.x, low.x, high.x), Mathf.Clamp(local.y, low.y, high.y), Mathf.Clamp(local.z, low.z, high.z));
            // Inside, the point itself is returned exactly rather than after a round trip through local space.
            return clamped.Equals(local) ? worldPoint : transform.TransformPoint(clamped);
        }

        internal static void BoxBoundingSphere(Transform transform, Vector3 center, Vector3 size, out Vector3 worldCenter, out float radius)
        {
            worldCenter = transform.TransformPoint(center);
            radius = Vector3.Scale(size, transform.lossyScale).magnitude * .5f;
        }

        // A sphere's nearest point: the point itself inside, else on the surface towards it.
        internal static Vector3 SphereClosestPoint(Vector3 center, float radius, Vector3 worldPoint)
        {
            Vector3 offset = worldPoint - center;
            return offset.magnitude <= radius ? worldPoint : center + offset.normalized * radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = .5f;

        public override Vector3 ClosestPoint(Vector3 worldPoint)
        {
            Vector3 middle;
            float worldRadius;
            BoundingSphere(out middle, out worldRadius);
            return SphereClosestPoint(middle, worldRadius, worldPoint);
        }

        internal override void BoundingSphere(out Vector3 worldCenter, out float worldRadius)
        {
            worldCenter = transform.TransformPoint(center);
            worldRadius = radius * LargestScale();
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Vector3 ClosestPoint(Vector3 worldPoint) => BoxClosestPoint(transform, center, size, worldPoint);
        internal override void BoundingSphere(out Vector3 worldCenter, out float radius) { BoxBoundingSphere(transform, center, size, out worldCenter, out radius); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = .5f;
        public float height { get; set; } = 2f;

        /// <summary>
        /// The capsule's axis in its own space: 0 is x, 1 is y, 2 is z.
        /// </summary>
        public int direction { get; set; } = 1;

        // The world segment between the centres of the two end caps, and the world radius.
        private void Segment(out Vector3 a, out Vector3 b, out float worldRadius)
        {
            var axis = new Vector3(direction == 0 ? 1f : 0f, direction == 1 ? 1f : 0f, direction == 2 ? 1f : 0f);
            Vector3 middle = transform.TransformPoint(center);
            Vector3 end = transform.TransformPoint(center + axis * (height * .5f)) - middle;
            worldRadius = radius * LargestScale();
            Vector3 half = end.normalized * Mathf.Max(0f, end.magnitude - worldRadius);
            a = middle - half;
            b = middle + half;
        }

        public override Vector3 ClosestPoint(Vector3 worldPoint)
        {
            Vector3 a, b;
            float worldRadius;
            Segment(out a, out b, out worldRadius);
            Vector3 span = b - a;
            float t = span.sqrMagnitude > 0f ? Mathf.Clamp(Vector3.Dot(worldPoint - a, span) / span.sqrMagnitude, 0f, 1f) : 0f;
            return SphereClosestPoint(a + span * t, worldRadius, worldPoint);
        }

        internal override void BoundingSphere(out Vector3 worldCenter, out float worldRadius)
        {
            Vector3 a, b;
            Segment(out a, out b, out worldRadius);
            worldCenter = (a + b) * .5f;
            worldRadius += Vector3.Distance(a, b) * .5f;
        }
    }

    /// <summary>
    /// Holds no mesh: it stands for a unit box around its transform.
    /// </summary>
    public class MeshCollider : Collider
    {
        public bool convex { get; set; }

        public override Vector3 ClosestPoint(Vector3 worldPoint) => BoxClosestPoint(transform, Vector3.zero, Vector3.one, worldPoint);
        internal override void BoundingSphere(out Vector3 worldCenter, out float radius) { BoxBoundingSphere(transform, Vector3.zero, Vector3.one, out worldCenter, out radius); }
    }

    public static class Physics
    {
        /// <summary>
        /// Overlap of the two colliders' world bounding spheres. The colliders' own transforms are
        /// used; every caller passes those same poses.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            Vector3 centerA, centerB;
            float radiusA, radiusB;
            colliderA.BoundingSphere(out centerA, out radiusA);
            colliderB.BoundingSphere(out centerB, out radiusB);
            Vector3 apart = centerA - centerB;
            float overlap = radiusA + radiusB - apart.magnitude;
            if (overlap <= 0f)
            {
                direction = Vector3.zero;
                distance = 0f;
                return false;
            }
            // Coinciding centres give no direction; up is as good as any.
            direction = apart.normalized;
            if (direction.sqrMagnitude == 0f) direction = new Vector3(0f, 1f, 0f);
            distance = overlap;
            return true;
        }

        // Transforms are always current here, so there is nothing to sync.
        public static void SyncTransforms()
        {
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class ConfigurableJoint : Joint
    {
    }
}
