// Stand-in for UnityEngine.Physics, RaycastHit, Collider, BoxCollider and SphereCollider: ray casts against the
// enabled colliders on active GameObjects of the loaded scenes (boxes oriented by their transform, spheres). No bodies
// are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only the collider and point are public here; Unity's RaycastHit also exposes distance,
    /// normal, transform and more.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal float m_Distance;

        public Collider collider => m_Collider;
        public Vector3 point
        {
            get => m_Point;
            set => m_Point = value;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static readonly List<RaycastHit> s_Hits = new List<RaycastHit>();
        private static readonly Comparison<RaycastHit> s_ByDistance = (a, b) => a.m_Distance.CompareTo(b.m_Distance);
        public static bool queriesHitTriggers { get; set; } = true;

        // Nothing moves by physics here.
        public static void Simulate(float step) { }

        // Fills results with the nearest hits first; returns how many were stored.
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Cast(ray, maxDistance, layerMask);
            int n = Math.Min(results.Length, s_Hits.Count);
            for (int i = 0; i < n; i++) results[i] = s_Hits[i];
            s_Hits.Clear();
            return n;
        }

        // Collects every hit into s_Hits, nearest first.
        private static void Cast(Ray ray, float maxDistance, int layerMask)
        {
            s_Hits.Clear();
            if (ray.direction.sqrMagnitude < 1e-12f) return;
            s_CastRay = ray;
            s_CastMaxDistance = maxDistance;
            s_CastLayerMask = layerMask;
            EngineLoop.ForEachFindable(typeof(Collider), s_CastVisitor);
            // Unity gives RaycastNonAlloc results in no set order; here they are sorted by
            // distance, so a results array shorter than the hit count keeps the nearest hits.
            s_Hits.Sort(s_ByDistance);
        }

        private static Ray s_CastRay;
        private static float s_CastMaxDistance;
        private static int s_CastLayerMask;
        private static readonly Func<Object, bool> s_CastVisitor = CastOne;

        private static bool CastOne(Object o)
        {
            var c = (Collider)o;
            if (!c.enabled || (c.isTrigger && !queriesHitTriggers)) return true;
            if (((1 << c.gameObject.layer) & s_CastLayerMask) == 0) return true;
            if (c.Raycast(s_CastRay, out RaycastHit hit, s_CastMaxDistance)) s_Hits.Add(hit);
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // World-space box around the collider.
        public Bounds bounds
        {
            get
            {
                GetShape(out Matrix4x4 m, out Bounds local);
                Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
                var ext = new Vector3(
                    Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
                return new Bounds(c, ext * 2f);
            }
        }

        // The collider as a box in local space, with the matrix to world space.
        internal virtual void GetShape(out Matrix4x4 localToWorld, out Bounds local)
        {
            localToWorld = transform != null ? transform.localToWorldMatrix : Matrix4x4.identity;
            local = default;
        }

        // A ray that starts inside the collider does not hit it.
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            GetShape(out Matrix4x4 m, out Bounds local);
            Matrix4x4 inv = m.inverse;
            Vector3 o = inv.MultiplyPoint3x4(ray.origin), d = inv.MultiplyVector(ray.direction);
            Vector3 lo = local.min, hi = local.max;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0f || tMin > maxDistance) return false;
            hitInfo.m_Collider = this;
            hitInfo.m_Distance = tMin;
            hitInfo.m_Point = ray.GetPoint(tMin);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetShape(out Matrix4x4 localToWorld, out Bounds local)
        {
            base.GetShape(out localToWorld, out local);
            local = new Bounds(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private void WorldSphere(out Vector3 c, out float r)
        {
            Transform t = transform;
            if (t == null)
            {
                c = center;
                r = radius;
                return;
            }
            c = t.TransformPoint(center);
            Vector3 s = t.lossyScale;
            r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override void GetShape(out Matrix4x4 localToWorld, out Bounds local)
        {
            WorldSphere(out Vector3 c, out float r);
            localToWorld = Matrix4x4.identity;
            local = new Bounds(c, Vector3.one * (2f * r));
        }

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            WorldSphere(out Vector3 c, out float r);
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float q = oc.sqrMagnitude - r * r;
            if (q <= 0f) return false;
            float disc = b * b - q;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            hitInfo.m_Collider = this;
            hitInfo.m_Distance = t;
            hitInfo.m_Point = ray.GetPoint(t);
            return true;
        }
    }
}
