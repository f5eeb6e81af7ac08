// Stand-in for the Unity engine (UnityEngine): the Physics queries, run against the scene's live colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Colliders read their transforms on every query, so there is nothing to push.
        public static void SyncTransforms() { }

        // Active, enabled colliders on a layer in the mask (the stand-in has no triggers to filter).
        internal static List<Collider> Kolliderler(int layerMask)
        {
            var l = new List<Collider>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.Etkin && (layerMask & (1 << c.gameObject.layer)) != 0) l.Add(c);
            return l;
        }

        internal static bool EnYakin(List<Collider> cs, Vector3 o, Vector3 d, float max, out RaycastHit hit)
        {
            hit = default;
            bool bulundu = false;
            d = d.normalized;
            if (d == Vector3.zero || !(max > 0f)) return false;
            foreach (var c in cs)
                if (c.Kesis(o, d, bulundu ? hit.distance : max, out var h) && (!bulundu || h.distance < hit.distance))
                { h.collider = c; hit = h; bulundu = true; }
            return bulundu;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => EnYakin(Kolliderler(layerMask), origin, direction, maxDistance, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => EnYakin(Kolliderler(layerMask), origin, direction, maxDistance, out hitInfo);

        // Every collider the ray hits, one hit each, in no particular order (as Unity).
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var l = new List<RaycastHit>();
            foreach (var c in Kolliderler(layerMask))
                if (c.Raycast(new Ray(origin, direction), out var h, maxDistance)) l.Add(h);
            return l.ToArray();
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var c in Kolliderler(layerMask))
                if (c.Capsul(start, end, radius)) return true;
            return false;
        }
    }
}
