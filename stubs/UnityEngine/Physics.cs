// Stand-in for the Unity engine's physics types: colliders and bodies hold their state. There is no geometry but the
// terrain, the flat plane y = 0 on layer 8: a ray on that layer hits it; every other query answers none.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        private Vector3 m_Velocity, m_AngularVelocity, m_CenterOfMass;

        public float mass { get => m_Mass; set => m_Mass = value; }
        /// <summary>
        /// Velocity is only stored: no physics step moves the body by it, as Unity's simulation
        /// does.
        /// </summary>
        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }
        public Vector3 centerOfMass { get => m_CenterOfMass; set => m_CenterOfMass = value; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public const int TerrainLayer = 8;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float distance = ray.direction.y < 0f ? -ray.origin.y / ray.direction.y : -1f;
            if ((layerMask & (1 << TerrainLayer)) == 0 || distance < 0f || distance > maxDistance) return false;
            // The hit names no collider, so its collider and transform are null, while every Unity
            // hit carries the collider it struck.
            hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = Vector3.up, distance = distance };
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => new RaycastHit[0];

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => new RaycastHit[0];

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) => new Collider[0];

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers) => new Collider[0];
    }
}
