using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.Tools
{
    /// <summary>
    /// A hit that unifies physics colliders and simulated cables. Cable hits have triangleIndex -1
    /// and no barycentric data.
    /// </summary>
    public struct UniversalRaycastHit
    {
        public Vector3 origin;
        public Vector3 direction;
        public Transform transform;
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public int triangleIndex;
        public Vector3? barycentricCoordinate;

        public UniversalRaycastHit(RaycastHit p_hit)
        {
            // This constructor stores the hit point as origin and a point-to-object direction. It
            // differs from the raycast paths, which store the ray itself.
            origin = p_hit.point;
            direction = p_hit.transform ? p_hit.transform.position - p_hit.point : Vector3.zero;
            transform = p_hit.transform;
            point = p_hit.point;
            normal = p_hit.normal;
            distance = p_hit.distance;
            triangleIndex = p_hit.triangleIndex;
            collider = p_hit.collider;
            barycentricCoordinate = p_hit.barycentricCoordinate;
        }
    }

    public class UniversalRaycast : UnityEngine.Object
    {
        static UniversalRaycast Instance { get; } = new UniversalRaycast();
        /// <summary>
        /// A shared buffer, so the non-alloc path is not reentrant. Physics hits beyond 256 are
        /// dropped.
        /// </summary>
        private static readonly RaycastHit[] s_physicsHitBuffer = new RaycastHit[256];

        private static xde.unity.RaycastHit[] RaycastAgainstAllPcl(Vector3 p_origin,
                                                                   Vector3 p_direction,
                                                                   float p_maxDistance)
        {
            // Returns an empty array when there is no manager or no raycast scene, so callers can
            // iterate without a null check.
            if (Simulation.InteractPhysicsManager.Instance && Simulation.InteractPhysicsManager.Instance.RaycastScene != null)
                return Simulation.InteractPhysicsManager.Instance.RaycastScene.Raycast(
                    Instance.GetInstanceID(), p_origin, p_direction, p_maxDistance);
            else
                return Array.Empty<xde.unity.RaycastHit>();
        }

        private static int RaycastAgainstAllNonAlloc(UniversalRaycastHit[] p_results,
                                                      Vector3 p_origin,
                                                      Vector3 p_direction,
                                                      float p_maxDistance = Mathf.Infinity,
                                                      int p_layerMask = Physics.DefaultRaycastLayers,
                                                      QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                                                      PhysicsScene p_physicsScene = new PhysicsScene())
        {
            int hitCount = 0;
            int maxResults = p_results.Length;

            // A default-constructed PhysicsScene is invalid, so the default parameter falls back
            // to the default scene.
            PhysicsScene physicsScene = p_physicsScene.IsValid() ? p_physicsScene : UnityEngine.Physics.defaultPhysicsScene;
            int physicsHitCount = physicsScene.Raycast(p_origin,
                                                       p_direction,
                                                       s_physicsHitBuffer,
                                                       p_maxDistance,
                                                       p_layerMask,
                                                       p_queryTriggerInteraction);

            // Physics hits are filled first. Cable hits only use the slots left in p_results.
            for (int hitIndex = 0; hitIndex < physicsHitCount && hitCount < maxResults; hitIndex++)
            {
                RaycastHit hitInfo = s_physicsHitBuffer[hitIndex];
                p_results[hitCount++] = new UniversalRaycastHit
                {
                    origin = p_origin,
                    direction = p_direction,
                    transform = hitInfo.transform,
                    point = hitInfo.point,
                    normal = hitInfo.normal,
                    distance = hitInfo.distance,
                    triangleIndex = hitInfo.triangleIndex,
                    collider = hitInfo.collider,
                    barycentricCoordinate = hitInfo.barycentricCoordinate
                };
            }

            xde.unity.RaycastHit[] pclRaycastHits = RaycastAgainstAllPcl(p_origin, p_direction, p_maxDistance);
            for (int hitIndex = 0; hitIndex < pclRaycastHits.Length && hitCount < maxResults; hitIndex++)
            {
                xde.unity.RaycastHit hitInfo = pclRaycastHits[hitIndex];
                p_results[hitCount++] = new UniversalRaycastHit
                {
                    origin = p_origin,
                    direction = p_direction,
                    transform = hitInfo.transform,
                    point = hitInfo.point,
                    normal = hitInfo.normal,
                    distance = hitInfo.distance,
                    triangleIndex = -1,
                    barycentricCoordinate = null
                };
            }

            return hitCount;
        }

        private static IEnumerable<UniversalRaycastHit> RaycastAgainstAll(Vector3 p_origin,
                                                                          Vector3 p_direction,
                                                                          float p_maxDistance = Mathf.Infinity,
                                                                          int p_layerMask = Physics.DefaultRaycastLayers,
                                                                          QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                                                                          PhysicsScene p_physicsScene = new PhysicsScene())
        {
            PhysicsScene physicsScene = p_physicsScene.IsValid() ? p_physicsScene : UnityEngine.Physics.defaultPhysicsScene;
            // A new buffer is allocated on every call. More than 256 physics hits are silently
            // truncated.
            RaycastHit[] physicsHits = new RaycastHit[256];
            int physicsHitCount = physicsScene.Raycast(p_origin,
                                                       p_direction,
                                                       physicsHits,
                                                       p_maxDistance,
                                                       p_layerMask,
                                                       p_queryTriggerInteraction);

            // These queries are lazy. They must be materialized before returning, because the
            // enclosing call restores the backface setting afterwards.
            IEnumerable<UniversalRaycastHit> universalHitInfos = physicsHits.Take(physicsHitCount).Select(p_hitInfo =>
            {
                return new UniversalRaycastHit
                {
                    origin = p_origin,
                    direction = p_direction,
                    transform = p_hitInfo.transform,
                    point = p_hitInfo.point,
                    normal = p_hitInfo.normal,
                    distance = p_hitInfo.distance,
                    triangleIndex = p_hitInfo.triangleIndex,
                    collider = p_hitInfo.collider,
                    barycentricCoordinate = p_hitInfo.barycentricCoordinate
                };
            });

            xde.unity.RaycastHit[] raycastHits = RaycastAgainstAllPcl(p_origin, p_direction, p_maxDistance);
            IEnumerable<UniversalRaycastHit> cableUniversalRaycastHits = raycastHits.Select(p_hitInfo =>
            {
                return new UniversalRaycastHit
                {
                    origin = p_origin,
                    direction = p_direction,
                    transform = p_hitInfo.transform,
                    point = p_hitInfo.point,
                    normal = p_hitInfo.normal,
                    distance = p_hitInfo.distance,
                    triangleIndex = -1,
                    barycentricCoordinate = null
                };
            });

            // Physics hits are not sorted by distance, and cable hits are appended after them.
            var out_finalHitInfo = new List<UniversalRaycastHit>();
            out_finalHitInfo.AddRange(universalHitInfos);
            out_finalHitInfo.AddRange(cableUniversalRaycastHits);

            return out_finalHitInfo;
        }

        /// <summary>
        /// Casts a ray against all XDE cables and regular scene collider meshes combined.
        /// The raycast results will be appended to the RaycastHit array, with the additional XDE cable
        /// raycast hits appended to the end of the array. The query will only consider colliders within the
        /// layer mask's specified layers.
        /// </summary>
        /// <param name="p_origin">The origin of the ray.</param>
        /// <param name="p_direction">The direction of the ray.</param>
        /// <param name="p_maxDistance">The max distance the ray should check for collisions.</param>
        /// <param name="p_layerMask">A layer mask that is used to selectively ignore colliders when casting a ray.</param>
        /// <param name="p_queryTriggerInteraction">Specifies whether this query should hit Triggers.</param>
        /// <returns> If the ray intersects any cable or collider in the scene, will return an array of Hits.</returns>
        public static UniversalRaycastHit[] RaycastAll(Vector3 p_origin,
                                                       Vector3 p_direction,
                                                       float p_maxDistance = Mathf.Infinity,
                                                       int p_layerMask = Physics.DefaultRaycastLayers,
                                                       QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                                                       PhysicsScene p_physicsScene = new PhysicsScene())
        {
            // Backfaces are forced on so that rays starting inside meshes or hitting inverted
            // faces still register. The global setting is restored afterwards, and an exception
            // here would leave it changed.
            bool previousHitBackfaces = Physics.queriesHitBackfaces;
            Physics.queriesHitBackfaces = true;
            var out_universalHitInfos = RaycastAgainstAll(p_origin,
                                                          p_direction,
                                                          p_maxDistance,
                                                          p_layerMask,
                                                          p_queryTriggerInteraction,
                                                          p_physicsScene);
            Physics.queriesHitBackfaces = previousHitBackfaces;
            return out_universalHitInfos.ToArray();
        }
        /// <summary>
        /// Casts a ray against XDE cables and regular scene colliders combined and returns the first hit with shortest distance.
        /// The query will only consider colliders within the layer mask's specified layers.
        /// </summary>
        /// <param name="p_origin">The origin of the ray.</param>
        /// <param name="p_direction">The direction of the ray.</param>
        /// <param name="p_raycastHit">When the method completes, contains the raycast hit info.</param>
        /// <param name="p_maxDistance">The max distance the ray should check for collisions.</param>
        /// <param name="p_layerMask">A layer mask that is used to selectively ignore colliders when casting a ray.</param>
        /// <param name="p_queryTriggerInteraction">Specifies whether this query should hit Triggers.</param>
        /// <returns>True when the ray intersects any collider or any cable segment.</returns>
        public static bool Raycast(Vector3 p_origin,
                                    Vector3 p_direction,
                                    out UniversalRaycastHit p_raycastHit,
                                    float p_maxDistance,
                                    int p_layerMask = Physics.DefaultRaycastLayers,
                                    QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                                    PhysicsScene p_physicsScene = new PhysicsScene())
        {
            bool previousHitBackfaces = Physics.queriesHitBackfaces;
            Physics.queriesHitBackfaces = true;
            PhysicsScene physicsScene = p_physicsScene.IsValid() ? p_physicsScene : UnityEngine.Physics.defaultPhysicsScene;
            bool physicsHit = physicsScene.Raycast(p_origin,
                                                   p_direction,
                                                   out RaycastHit physicsRaycastHit,
                                                   p_maxDistance,
                                                   p_layerMask,
                                                   p_queryTriggerInteraction);

            bool pclCableHasHit = false;
            xde.unity.RaycastHit closestCableHit = new xde.unity.RaycastHit();
            if (Simulation.InteractPhysicsManager.Instance)
            {
                foreach (xde.unity.RaycastHit cableRaycastHit in RaycastAgainstAllPcl(p_origin,
                                                                                       p_direction,
                                                                                       p_maxDistance))
                {
                    // Keeps the nearest cable hit. The first hit is always accepted, because the
                    // default distance is zero.
                    if (!pclCableHasHit || cableRaycastHit.distance < closestCableHit.distance)
                    {
                        closestCableHit = cableRaycastHit;
                        pclCableHasHit = true;
                    }
                }
            }

            // On equal distance the cable hit wins, since the physics hit must be strictly closer.
            bool returnPhysicsHit = physicsHit && (!pclCableHasHit || physicsRaycastHit.distance < closestCableHit.distance);
            bool returnCableHit = pclCableHasHit && !returnPhysicsHit;

            if (returnPhysicsHit)
            {
                p_raycastHit = new UniversalRaycastHit
                {
                    origin = p_origin,
                    direction = p_direction,
                    transform = physicsRaycastHit.transform,
                    point = physicsRaycastHit.point,
                    normal = physicsRaycastHit.normal,
                    distance = physicsRaycastHit.distance,
                    triangleIndex = physicsRaycastHit.triangleIndex >= 0 ? physicsRaycastHit.triangleIndex : -1,
                    barycentricCoordinate = physicsRaycastHit.barycentricCoordinate,
                    collider = physicsRaycastHit.collider
                };
            }
            else if (returnCableHit)
            {
                p_raycastHit = new UniversalRaycastHit
                {
                    origin = p_origin,
                    direction = p_direction,
                    transform = closestCableHit.transform,
                    point = closestCableHit.point,
                    normal = closestCableHit.normal,
                    distance = closestCableHit.distance,
                    triangleIndex = -1,
                    barycentricCoordinate = null,
                    collider = GetColliderFromTransform(closestCableHit.transform)
                };
            }
            else
            {
                // On a miss, the out value is default, with a null transform and a distance of
                // zero.
                p_raycastHit = new UniversalRaycastHit();
            }

            Physics.queriesHitBackfaces = previousHitBackfaces;
            return returnPhysicsHit || returnCableHit;
        }

        /// <summary>
        /// Casts a ray against XDE cables and regular scene collider meshes combined.
        /// The raycast results will be appended to the RaycastHit array, with the additional XDE cable
        /// raycast hits appended to the end of the array. The query will only consider colliders within the
        /// layer mask's specified layers.
        /// </summary>
        /// <param name="p_ray">The ray that used in raycasting.</param>
        /// <param name="p_maxDistance">The max distance the ray should check for collisions.</param>
        /// <param name="p_layerMask">A layer mask that is used to selectively ignore colliders when casting a ray.</param>
        /// <param name="p_queryTriggerInteraction">Specifies whether this query should hit Triggers.</param>
        public static UniversalRaycastHit[] RaycastAll(Ray p_ray,
                                                       float p_maxDistance = Mathf.Infinity,
                                                       int p_layerMask = Physics.DefaultRaycastLayers,
                                                       QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                                                       PhysicsScene p_physicsScene = new PhysicsScene())
        {
            return RaycastAll(p_ray.origin, p_ray.direction, p_maxDistance, p_layerMask, p_queryTriggerInteraction, p_physicsScene);
        }

        /// <summary>
        /// Casts a ray against XDE cables and regular scene colliders combined and returns the first hit with shortest distance.
        /// The query will only consider colliders within the layer mask's specified layers.
        /// </summary>
        /// <param name="p_ray">The ray that used in raycasting.</param>
        /// <param name="p_raycastHit">When the method completes, contains the raycast hit info.</param>
        /// <param name="p_maxDistance">The max distance the ray should check for collisions.</param>
        /// <param name="p_layerMask">A layer mask that is used to selectively ignore colliders when casting a ray.</param>
        /// <param name="p_queryTriggerInteraction">Specifies whether this query should hit Triggers.</param>
        public static bool Raycast(Ray p_ray,
                                    out UniversalRaycastHit p_raycastHit,
                                    float p_maxDistance = Mathf.Infinity,
                                    int p_layerMask = Physics.DefaultRaycastLayers,
                                    QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                                    PhysicsScene p_physicsScene = new PhysicsScene())
        {
            return Raycast(p_ray.origin, p_ray.direction, out p_raycastHit, p_maxDistance, p_layerMask, p_queryTriggerInteraction, p_physicsScene);
        }
        /// <summary>
        /// Prefers a MeshCollider when a transform has several colliders. It returns null if none
        /// of them is a MeshCollider.
        /// </summary>
        internal static Collider GetColliderFromTransform(Transform p_transform)
        {
            var colliders = p_transform.GetComponents<Collider>().ToList();
            if (colliders.Count == 0)
            {
                return null;
            }
            if (colliders.Count > 1)
            {
                return colliders.Find(p_collider => p_collider.GetType() == typeof(MeshCollider));
            }
            return colliders[0];
        }
    }
}
