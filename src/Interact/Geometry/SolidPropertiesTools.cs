using System;
using System.Collections.Generic;
using System.Linq;
using InteractEditor.Geometry;
using Unity.Mathematics;
using UnityEngine;
using RalmeTor;
using RalmeTor.Core;
using Debug = UnityEngine.Debug;
using float3x3 = Unity.Mathematics.float3x3;
using Matrix4x4 = UnityEngine.Matrix4x4;

namespace Interact.Geometry
{
    /// <summary>
    /// Computes volume, center of mass and inertia tensor of a rigid body from the meshes of its
    /// child colliders, assuming constant density.
    /// </summary>
    public static class SolidPropertiesTools
    {
        /// <summary>
        /// Returns an empty SolidProperties when no collider is found or when no mesh is manifold.
        /// Only meshes whose own center of mass falls inside their bounds are kept.
        /// </summary>
        public static SolidProperties ComputeObjectPhysics(XdeRigidBody p_rigidBody)
        {
            var retval = new SolidProperties();

            var meshColliders = new List<XdeMeshCollider>();
            GetMeshCollidersInChildren(p_rigidBody.gameObject.transform, meshColliders);
            if(meshColliders.Count == 0)
            {
                Debug.LogWarning("No mesh found in given GameObject. Aborting calculation.", p_rigidBody.gameObject);
                return retval;
            }

            // We do not proceed exactly as within the Gazebo plugin. Actually, computing first the overall
            // center of mass of every meaningful mesh is not relevant, since the tensor integral and
            // the possible offset of local center of mass are computed in one pass.
            // In our algorithm, we keep the "temporary" middle computation steps in case they could be useful, but we
            // do not really exploit the result - except its delivery to user.

            var globalCenterOfMass = Vector3.zero;
            // The tetrahedra fan out from this averaged point of the bounds centers. Picking a
            // point near the body keeps the products small, which limits precision loss in the
            // sums.
            foreach(var collider in meshColliders)
            {
                globalCenterOfMass += collider.transform.TransformPoint(collider.mesh.bounds.center);
            }
            double3 temporaryCenterOfMass = new double3(globalCenterOfMass) / meshColliders.Count;

            double totalMeshVolume = 0.0;

            var validProperties = new List<SolidProperties>();
            foreach(var collider in meshColliders)
            {
                // From now we no longer need the physics colliders, but the actual meshes
                var mesh = collider.GetComponent<MeshFilter>().sharedMesh;
                var optimizedMesh = MeshOptimizerInteract.RemoveRedundantVertices(mesh);
                try
                {
                    // The signed-volume sums are only meaningful on closed meshes, so non-manifold
                    // ones are skipped.
                    if(MeshAnalyzer.IsMeshManifold(optimizedMesh))
                    {
                        var meshProperties = ComputePartialMeshFeatures(collider.transform, optimizedMesh, temporaryCenterOfMass);

                        // if computed center of mass, transformed in the mesh local space, is inside the mesh bounds,
                        // the mesh is eligible to be processed. It may seem like a futile check, as the bigger the
                        // result of the surface integral, the farther from the object the center of mass lies,
                        // but in case some meshes dive too much inside the object, it adds a safeguard against huge results.
                        var worldCenterOfMassAsVector3 = new Vector3((float)meshProperties.centerOfMass.x, (float)meshProperties.centerOfMass.y, (float)meshProperties.centerOfMass.z);
                        if(collider.mesh.bounds.Contains(collider.transform.InverseTransformPoint(worldCenterOfMassAsVector3)))
                        {
                            validProperties.Add(meshProperties);
                        }
                        else
                        {
                            Debug.LogWarning("Mesh from " + collider.transform.name + " ignored (incompatible with algorithm)", collider);
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Mesh from " + collider.transform.name + " is not manifold", collider);
                    }
                }
                finally
                 {
                     // The optimized mesh is a temporary object; it is destroyed even if the
                     // analysis throws, so no meshes leak.
                     UnityEngine.Object.DestroyImmediate(optimizedMesh);
                 }
            }
            
            double3 totalCenterOfMass = double3.zero;
            double3x3 totalInertiaTensor = double3x3.zero;

            if(validProperties.Count == 0)
            {
                Debug.LogWarning("No manifold meshes found. Cannot compute physics properties.", p_rigidBody.gameObject);
                return retval;
            }

            // Mass is computed from density and actual mesh volume
            // Center of mass is computed thanks to surface integral
            foreach(var solidProperties in validProperties)
            {
                totalMeshVolume += solidProperties.meshVolume;
                // Centers are weighted by volume. For example, volume 2 centered at x=0 and volume
                // 1 centered at x=3 give x=1.
                totalCenterOfMass += solidProperties.centerOfMass * solidProperties.meshVolume;
                // The raw integrals are summed as they come. The density and the 1/60 and 1/120
                // factors are applied once, below.
                totalInertiaTensor += solidProperties.inertiaTensor;
            }

            totalCenterOfMass /= totalMeshVolume;
            // A zero total volume, for example when the signed volumes cancel out, would give an
            // infinite density here and NaN above.
            double rho = p_rigidBody.mass / totalMeshVolume;

            // A first point: the returned tensor is computed at the computed local center of mass;
            // but we need the inertia tensor in the body's origin, that is where the collider itself is centered.
            // Theorem to use: I_origin = I_localCenterOfMass + M * d(origin, centerOfMass)²
            // Translation: for each coefficient, we must either add or subtract the squared distance along two coordinates, scaled by mass.

            double xx = rho * totalInertiaTensor.c0.x / 60.0 - p_rigidBody.mass * (totalCenterOfMass.y * totalCenterOfMass.y + totalCenterOfMass.z * totalCenterOfMass.z);
            // The inertia integrals have 1/60 on the moments and 1/120 on the products. The mass
            // times squared-distance terms move the tensor to the center of mass, with the
            // parallel axis theorem.
            double yy = rho * totalInertiaTensor.c1.y / 60.0 - p_rigidBody.mass * (totalCenterOfMass.x * totalCenterOfMass.x + totalCenterOfMass.z * totalCenterOfMass.z);
            double zz = rho * totalInertiaTensor.c2.z / 60.0 - p_rigidBody.mass * (totalCenterOfMass.x * totalCenterOfMass.x + totalCenterOfMass.y * totalCenterOfMass.y);
            double xy = rho * totalInertiaTensor.c0.y / 120.0 - p_rigidBody.mass * (totalCenterOfMass.x * totalCenterOfMass.y);
            double xz = rho * totalInertiaTensor.c0.z / 120.0 - p_rigidBody.mass * (totalCenterOfMass.x * totalCenterOfMass.z);
            double yz = rho * totalInertiaTensor.c1.z / 120.0 - p_rigidBody.mass * (totalCenterOfMass.y * totalCenterOfMass.z);

            // Only xx, xy and xz must be recomputed, but we need to compute all the tensor's coefficient,
            // since we construct it manually

            totalInertiaTensor = new double3x3(
                new double3(xx, -xy, -xz),
                new double3(-xy, yy, -yz),
                new double3(-xz, -yz, zz)
            );

            // Matrix is symmetrical by nature, thanks to the algorithm

            var localCenterOfMass = p_rigidBody.transform.InverseTransformPoint(new Vector3((float)totalCenterOfMass.x, (float)totalCenterOfMass.y, (float)totalCenterOfMass.z));

            retval = new SolidProperties
            {
                centerOfMass = totalCenterOfMass,
                localCenterOfMass = localCenterOfMass,
                inertiaTensor = totalInertiaTensor,
                meshVolume = totalMeshVolume
            };

            return retval;
        }

        /// <summary>
        /// Computes center of mass and inertia tensor for one mesh at a time. Body continuous over faces,
        /// as well as density which is assumed to be constant everywhere. Thanks to this continuous density,
        /// the volume surface integral on the surface can be computed thanks to the divergence theorem.
        /// </summary>
        static SolidProperties ComputePartialMeshFeatures(Transform p_meshTransform, Mesh p_mesh, double3 p_origin)
        {
            var localCenterOfMass = double3.zero;

            // Not y2 + z2, etc. because inertia tensor coefficients are defined in a strange way...
            double xx = 0;
            double yy = 0;
            double zz = 0;
            double xy = 0;
            double xz = 0;
            double yz = 0;
            double totalSignedVolume = 0;

            var vertices = p_mesh.vertices;
            // TransformPoints rewrites the copied array in place. p_mesh.vertices already returns
            // a copy, so the mesh itself is left untouched.
            p_meshTransform.TransformPoints(vertices);
            var triangles = p_mesh.triangles;

            for(int i = 0; i < triangles.Length; i += 3)
            {
                double3 a = new double3(vertices[triangles[i]]);
                double3 b = new double3(vertices[triangles[i + 1]]);
                double3 c = new double3(vertices[triangles[i + 2]]);

                // For each tetrahedron formed by the origin, and each face of a mesh.
                // Signed volume needed to take concave parts (notches) into account, without the
                // need of HUUUGE epsilons!
                // WARNING: point order matter, tetrahedron must be defined anti-clockwise (or it would be
                // sensible to orientation).
                // https://en.wikipedia.org/wiki/Tetrahedron#Volume
                var determinant = ComputeTetrahedronSignedVolume(p_origin, a, b, c);

                // Volume from which coefficients are computed a cube of elementary surface + the volume of the tetrahedron given above.
                // Signed volume - same reason.
                var volume = 6.0 * determinant;

                // Geometrical center of the tetrahedron, and the volume it occupies (scalar integration)
                // These two are enough to compute local center of mass
                var tetrahedronCenterOfMass = (p_origin + a + b + c) / 4;

                // Diagonal tensor coefficients
                xx += volume*(ComputeInertiaMoment(a, b, c, p_origin, 1) + ComputeInertiaMoment(a, b, c, p_origin, 2));
                yy += volume*(ComputeInertiaMoment(a, b, c, p_origin, 0) + ComputeInertiaMoment(a, b, c, p_origin, 2));
                zz += volume*(ComputeInertiaMoment(a, b, c, p_origin, 0) + ComputeInertiaMoment(a, b, c, p_origin, 1));

                // Other tensor coefficients
                xy += volume*(ComputeInertiaProduct(a, b, c, p_origin, 0, 1));
                xz += volume*(ComputeInertiaProduct(a, b, c, p_origin, 0, 2));
                yz += volume*(ComputeInertiaProduct(a, b, c, p_origin, 1, 2));

                // The centroid of each tetrahedron is weighted by its signed volume. Faces that
                // point back toward the origin subtract volume, which is how concave parts are
                // handled.
                localCenterOfMass += tetrahedronCenterOfMass * determinant;
                totalSignedVolume += determinant;
            }

            // Divides by zero when the mesh encloses no volume.
            localCenterOfMass /= totalSignedVolume;

            // Using symmetries
            double3x3 inertiaTensorAtOrigin = new double3x3(
                new double3(xx, xy, xz),
                new double3(xy, yy, yz),
                new double3(xz, yz, zz)
            );

            return new SolidProperties()
            {
                meshVolume = totalSignedVolume,
                centerOfMass = localCenterOfMass,
                inertiaTensor = inertiaTensorAtOrigin
            };
        }

        /// <summary>
        /// The sum of all products of degree two among the four vertices along one axis. It goes
        /// into the 1/60 integral of x squared.
        /// </summary>
        static double ComputeInertiaMoment(double3 a, double3 b, double3 c, double3 o, int i)
        {
            return a[i] * a[i] + a[i] * b[i] + b[i] * b[i] + a[i] * c[i] + b[i] * c[i] + c[i] * c[i] +
                a[i] * o[i] + b[i] * o[i] + c[i] * o[i] + o[i] * o[i];
        }

        /// <summary>
        /// The mixed-axis version of the same sum, which goes into the 1/120 integral of xy. The
        /// squared vertex terms count twice.
        /// </summary>
        static double ComputeInertiaProduct(double3 a, double3 b, double3 c, double3 o, int i, int j)
        {
            return 2 * a[i] * a[j] + b[i] * a[j] + c[i] * a[j] + o[i] * a[j] + a[i] * b[j] + 2 * b[i] * b[j] + c[i] * b[j] +
                o[i] * b[j] + a[i] * c[j] + b[i] * c[j] + 2 * c[i] * c[j] + o[i] * c[j] + a[i] * o[j] + b[i] * o[j] +
                c[i] * o[j] + 2 * o[i] * o[j];
        }

        static double ComputeTetrahedronSignedVolume(double3 origin, double3 a, double3 b, double3 c)
        {
            // Positive when a, b, c run counter-clockwise as seen from origin, with the face
            // normal pointing away from it.
            return math.dot(math.cross(a - origin, b - origin), c - origin) / 6.0;
        }

        /// <summary>
        /// Inactive children are skipped, and so is any child carrying its own XdeRigidBody along
        /// with its whole subtree, so nested bodies are not counted twice. Children are collected
        /// before the node itself.
        /// </summary>
        internal static void GetMeshCollidersInChildren(Transform p_transform, List<XdeMeshCollider> p_colliders)
        {
            foreach(Transform child in p_transform)
            {
                if(child.gameObject.activeSelf && !child.GetComponent<XdeRigidBody>())
                {
                    GetMeshCollidersInChildren(child, p_colliders);
                }
            }

            var collider = p_transform.GetComponent<XdeMeshCollider>();
            if(collider)
            {
                p_colliders.Add(collider);
            }
        }
    }
}
