// Stand-in for the Unity engine (UnityEngine.Ray, UnityEngine.RaycastHit): plain data so the game's scripts run without Unity.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }

        public Vector3 GetPoint(float distance) => origin + m_Direction * distance;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", origin, m_Direction);
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>
        /// Settable here, unlike Unity's read-only collider, so a hit can be built by hand.
        /// </summary>
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
}
