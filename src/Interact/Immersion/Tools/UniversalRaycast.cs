/*
 * Casts one ray against both Unity physics colliders and the point-cloud raycast scene of
 * InteractPhysicsManager, and reports every hit in a single struct type. RaycastAll joins the
 * physics hits and the point-cloud hits into one array. Raycast keeps only the nearer of the
 * nearest physics hit and the nearest point-cloud hit. Both public entry points turn
 * Physics.queriesHitBackfaces on for the query and then put back the caller's value. The Ray
 * overloads forward to the origin and direction versions.
 */
using System.Collections.Generic;
using System.Linq;
using Interact.Simulation;
using UnityEngine;

namespace Interact.Immersion.Tools
{
    /// <summary>
    /// One hit record for both sources; hits built for the point cloud carry triangleIndex -1 and a
    /// null barycentricCoordinate.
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
        /// <summary>
        /// Physics hits copy Unity's value here, so it may be -1 as well, and a default struct
        /// leaves it at 0.
        /// </summary>
        public int triangleIndex;
        /// <summary>
        /// Nullable so a point-cloud hit can store no value, while every physics hit stores Unity's
        /// coordinate.
        /// </summary>
        public Vector3? barycentricCoordinate;

        public UniversalRaycastHit(RaycastHit p_hit)
        {
            // Origin is set to the hit point here, unlike the raycast helpers, which store the ray
            // origin.
            this.origin = p_hit.point;
            // Points from the hit toward the object's pivot rather than along the ray; zero when
            // there is no transform.
            this.direction = p_hit.transform ? p_hit.transform.position - p_hit.point : Vector3.zero;
            this.transform = p_hit.transform;
            this.point = p_hit.point;
            this.normal = p_hit.normal;
            this.distance = p_hit.distance;
            this.triangleIndex = p_hit.triangleIndex;
            this.collider = p_hit.collider;
            this.barycentricCoordinate = p_hit.barycentricCoordinate;
        }
    }

    /// <summary>
    /// The single instance exists only to supply an instance ID to the point-cloud raycast.
    /// </summary>
    public class UniversalRaycast : Object
    {
        private static UniversalRaycast Instance { get; } = new UniversalRaycast();

        /// <summary>
        /// Returns the raw point-cloud hits in the order the raycast scene gives them, passing the
        /// single instance's ID as the first argument of the scene query.
        /// </summary>
        private static IEnumerable<xde.unity.RaycastHit> RaycastAgainstAllPcl(Vector3 p_origin, Vector3 p_direction, float p_maxDistance)
        {
            var results = new List<xde.unity.RaycastHit>();

            // With no manager instance or no raycast scene the result is empty.
            if (InteractPhysicsManager.Instance && InteractPhysicsManager.Instance.RaycastScene != null)
            {
                xde.unity.RaycastHit[] pclHits = InteractPhysicsManager.Instance.RaycastScene.Raycast(Instance.GetInstanceID(), p_origin, p_direction, p_maxDistance);
                results.AddRange(pclHits);
            }

            return results;
        }

        /// <summary>
        /// Only RaycastAll calls this, and it sets the backface flag around the call. Point-cloud
        /// hits built here leave collider null, unlike those built in Raycast.
        /// </summary>
        private static IEnumerable<UniversalRaycastHit> RaycastAgainstAll(Vector3 p_origin, Vector3 p_direction, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Deferred by Select; it runs when added to the list below, after which RaycastAll
            // restores the backface setting.
            IEnumerable<UniversalRaycastHit> rayTracingResults = Physics.RaycastAll(p_origin, p_direction, p_maxDistance, p_layerMask, p_queryTriggerInteraction).Select(p_hitInfo => new UniversalRaycastHit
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
            });

            // Point-cloud hits have no collider and no triangle data.
            IEnumerable<UniversalRaycastHit> pclResults = RaycastAgainstAllPcl(p_origin, p_direction, p_maxDistance).Select(p_hitInfo => new UniversalRaycastHit
            {
                origin = p_origin,
                direction = p_direction,
                transform = p_hitInfo.transform,
                point = p_hitInfo.point,
                normal = p_hitInfo.normal,
                distance = p_hitInfo.distance,
                triangleIndex = -1,
                barycentricCoordinate = null
            });
            
            // Physics hits come first, then point-cloud hits; the list is not sorted by distance.
            var results = new List<UniversalRaycastHit>();
            // The physics hits keep Unity's order and the point-cloud hits keep the scene's order,
            // so callers must sort by distance themselves if they need to.
            results.AddRange(rayTracingResults);
            results.AddRange(pclResults);
            return results;
        }

        /// <summary>
        /// Returns every hit from both sources, or an empty array when neither source hits
        /// anything.
        /// </summary>
        public static UniversalRaycastHit[] RaycastAll(Vector3 p_origin, Vector3 p_direction, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Saved so that the global setting the caller had is left unchanged once the query
            // ends.
            bool queriesHitBackfacesState = Physics.queriesHitBackfaces;

            // Backface hits are forced on for this query and the previous global value is restored
            // afterwards.
            Physics.queriesHitBackfaces = true;
            IEnumerable<UniversalRaycastHit> rayTracingResults = RaycastAgainstAll(p_origin, p_direction, p_maxDistance, p_layerMask, p_queryTriggerInteraction);
            Physics.queriesHitBackfaces = queriesHitBackfacesState;

            // The list is already filled inside RaycastAgainstAll, so restoring the flag on the
            // line above does not change these hits.
            return rayTracingResults.ToArray();
        }

        /// <summary>
        /// Picks the nearest hit over both sources. For example, a physics hit at 2.0 and a nearest
        /// point-cloud hit at 1.5 yield the point-cloud hit, and 2.0 against 2.0 also yields the
        /// point-cloud hit. Unlike the Ray overload, p_maxDistance has no default here.
        /// </summary>
        public static bool Raycast(Vector3 p_origin, Vector3 p_direction, out UniversalRaycastHit p_raycastHit, float p_maxDistance, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            bool queriesHitBackfacesState = Physics.queriesHitBackfaces;
            Physics.queriesHitBackfaces = true;
            // Unity returns only the nearest collider hit, so this already gives the best physics
            // candidate.
            bool casthit = Physics.Raycast(p_origin, p_direction, out RaycastHit hitInfo, p_maxDistance, p_layerMask, p_queryTriggerInteraction);
            // Starts empty so the Length checks below still work when the manager is missing.
            UniversalRaycastHit[] hits = new UniversalRaycastHit[]{ };
            // Without the manager, only physics colliders are tested.
            if (InteractPhysicsManager.Instance)
            {
                // Sorted so hits[0] is the nearest point-cloud hit.
                hits = RaycastAgainstAllPcl(p_origin, p_direction, p_maxDistance).OrderBy(p_hitInfo => p_hitInfo.distance).Select(p_hitInfo => new UniversalRaycastHit
                {
                    origin = p_origin,
                    transform = p_hitInfo.transform,
                    point = p_hitInfo.point,
                    normal = p_hitInfo.normal,
                    distance = p_hitInfo.distance,
                    triangleIndex = -1,
                    barycentricCoordinate = null,
                    collider = UniversalRaycast.GetColliderFromTransform(p_hitInfo.transform),
                    direction = p_direction
                }).ToArray();
            }
            // There are four cases: both sources hit, only physics hits, only the point cloud
            // hits, or neither hits. The out parameter is assigned in every one of them.
            if (casthit && hits.Length > 0)
            {
                // On equal distance the point-cloud hit wins.
                if (hitInfo.distance < hits[0].distance)
                {
                    // The physics hit wins only when it is strictly nearer than the nearest
                    // point-cloud hit.
                    p_raycastHit = new UniversalRaycastHit
                    {
                        origin = p_origin,
                        transform = hitInfo.transform,
                        point = hitInfo.point,
                        normal = hitInfo.normal,
                        distance = hitInfo.distance,
                        triangleIndex = hitInfo.triangleIndex >= 0 ? hitInfo.triangleIndex : -1,
                        barycentricCoordinate = hitInfo.barycentricCoordinate,
                        collider = hitInfo.collider,
                        direction = p_direction
                    };
                }
                else
                {
                    // Unlike in RaycastAll, this point-cloud hit carries a collider looked up from
                    // its transform.
                    p_raycastHit = hits[0];
                }
            }
            else if (casthit)
            {
                p_raycastHit = new UniversalRaycastHit
                {
                    origin = p_origin,
                    transform = hitInfo.transform,
                    point = hitInfo.point,
                    normal = hitInfo.normal,
                    distance = hitInfo.distance,
                    triangleIndex = hitInfo.triangleIndex >= 0 ? hitInfo.triangleIndex : -1,
                    barycentricCoordinate = hitInfo.barycentricCoordinate,
                    collider = hitInfo.collider,
                    direction = p_direction
                };
            }
            else if (hits.Length > 0)
            {
                p_raycastHit = hits[0];
            }
            else
            {
                // A default struct on a miss: null transform, zero point, and triangleIndex 0, not
                // -1.
                p_raycastHit = new UniversalRaycastHit();
            }
            // Restored after both queries have run and before returning, on every path.
            Physics.queriesHitBackfaces = queriesHitBackfacesState;
            // Returns true when either source hit; when it returns false, p_raycastHit holds the
            // default struct.
            return casthit || hits.Length > 0;
        }

        public static UniversalRaycastHit[] RaycastAll(Ray p_ray, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Splits the ray into origin and direction and forwards to the overload that takes
            // them.
            return RaycastAll(p_ray.origin, p_ray.direction, p_maxDistance, p_layerMask, p_queryTriggerInteraction);
        }

        public static bool Raycast(Ray p_ray, out UniversalRaycastHit p_raycastHit, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Forwards to the origin and direction overload, adding an infinite default for the
            // maximum distance.
            return Raycast(p_ray.origin, p_ray.direction, out p_raycastHit, p_maxDistance, p_layerMask, p_queryTriggerInteraction);
        }

        /// <summary>
        /// With several colliders the first MeshCollider is preferred, and null comes back if there
        /// is none; a null transform throws.
        /// </summary>
        internal static Collider GetColliderFromTransform(Transform p_transform)
        {
            // Reads only the colliders on this transform itself, not those on its children or
            // parents.
            List<Collider> collidersInTransform = p_transform.GetComponents<Collider>().ToList();
            if (collidersInTransform.Count > 1)
            {
                // Compares the exact runtime type, and Find returns null when none of the several
                // colliders is a MeshCollider.
                return collidersInTransform.Find(p_collider => p_collider.GetType() == typeof(MeshCollider));
            }
            else
            {
                // A lone collider is returned whatever its type, and a transform with no collider
                // gives null.
                return collidersInTransform.Count > 0 ? collidersInTransform[0] : null;
            }
        }
    }
}
