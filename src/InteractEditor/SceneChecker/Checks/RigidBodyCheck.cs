/*
 * Validates the rigid bodies and mesh colliders listed in a SceneCheckContext and appends
 * SceneIssue entries at Info, Warning or Error level to the caller's list. Check always runs five
 * structural checks: collider pairing, persistence names, contact material, joint loops and one
 * body per GameObject. It then runs the parent-scale, mass/inertia and orphan-collider checks only
 * when the matching public flag is true. Each helper is static and works only from its array
 * argument and the components it reaches. The collider check can also write a missing mesh
 * reference onto a collider.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.SceneChecker.Checks
{
    public class RigidBodyCheck : ISceneCheck
    {
        /// <summary>
        /// Setting any of these to false skips that check entirely; the five checks before them are
        /// not affected.
        /// </summary>
        public bool CheckParentScale = true;
        public bool CheckRigidBodyDynamicParameters = true;
        public bool CheckOrphanXdeMeshCollider = true;

        /// <summary>
        /// Only appends to issues and never clears it, so entries already added by other checks
        /// sharing the list are kept.
        /// </summary>
        public void Check(SceneCheckContext context, bool dryrun, List<SceneIssue> issues, List<Component> modifiedComponents)
        {
            CheckUnicityOfXdeMeshCollider(context.RigidBodies, issues);
            CheckUnicityOfPersistenceName(context.RigidBodies, issues);
            CheckUnknownMaterial(context.RigidBodies, issues);
            CheckNoLoop(context.RigidBodies, issues);
            CheckOneRigidBodyPerMonoBehaviour(context.RigidBodies, issues);

            if (CheckParentScale)
            {
                CheckRigidBodyParentScale(context.RigidBodies, issues);
            }

            if (CheckRigidBodyDynamicParameters)
            {
                // Can not automatically fix incorrect physical properties (inertia / mass / etc.)
                CheckRigidBodyDynamicParametersInternal(context.RigidBodies, issues);
            }

            if (CheckOrphanXdeMeshCollider)
            {
                CheckOrphanXdeMeshColliderInternal(context.MeshColliders, issues);
            }
        }

        private static void CheckUnicityOfPersistenceName(XdeRigidBody[] rigidBodies, List<SceneIssue> issues)
        {
            // Names are tracked per Unity scene, so the same name in two loaded scenes never
            // clashes. Persistent and non-persistent bodies go into separate sets so each clash
            // can be graded by which set it hit.
            Dictionary<UnityEngine.SceneManagement.Scene, HashSet<string>> usedPersistentFilenames = new Dictionary<UnityEngine.SceneManagement.Scene, HashSet<string>>();
            Dictionary<UnityEngine.SceneManagement.Scene, HashSet<string>> usedFilenames = new Dictionary<UnityEngine.SceneManagement.Scene, HashSet<string>>();

            for (int i = 0; i < rigidBodies.Length; ++i)
            {
                XdeRigidBody rigidbody = rigidBodies[i];
                UnityEngine.SceneManagement.Scene scene = rigidbody.gameObject.scene;
                string name = rigidbody.PersistenceFilename;

                // A body is compared only with bodies earlier in the array, so the first holder of
                // a name is never reported, only each later duplicate.
                bool persistentConflict = usedPersistentFilenames.ContainsKey(scene) && usedPersistentFilenames[scene].Contains(name);
                bool nonPersistentConflict = usedFilenames.ContainsKey(scene) && usedFilenames[scene].Contains(name);

                if (persistentConflict || nonPersistentConflict)
                {
                    string message = "Two XdeRigidBodies have the same absolute name, which is forbidden if you want to use persistence" +
                        "\nName: " + XdeRigidBody.GetGameObjectPath(rigidbody.gameObject);

                    // The clash is an Error when this body uses persistence and its name was
                    // already taken by another persistent body. Every other clash is a Warning.
                    issues.Add(new SceneIssue("'" + rigidbody.name + "' " + message, rigidbody.gameObject, (rigidbody.useMeshColliderPersistence && persistentConflict) ? SceneIssueLevel.Error : SceneIssueLevel.Warning));
                }

                // The name is recorded after the comparison, so a body never clashes with itself.
                if (rigidbody.useMeshColliderPersistence)
                {
                    if (!usedPersistentFilenames.ContainsKey(scene))
                        usedPersistentFilenames[scene] = new HashSet<string>();

                    usedPersistentFilenames[scene].Add(name);
                }
                else
                {
                    if (!usedFilenames.ContainsKey(scene))
                        usedFilenames[scene] = new HashSet<string>();

                    usedFilenames[scene].Add(name);
                }
            }
        }

        private static void CheckUnicityOfXdeMeshCollider(XdeRigidBody[] rigidBodies, List<SceneIssue> issues)
        {
            for (int i = 0; i < rigidBodies.Length; ++i)
            {
                XdeRigidBody rigidbody = rigidBodies[i];
                // With the default argument, GetComponentsInChildren searches the body's own
                // GameObject and its active descendants, including those under nested rigid
                // bodies, so colliders of child bodies appear here too.
                XdeMeshCollider[] childMeshColliders = rigidbody.GetComponentsInChildren<XdeMeshCollider>();

                // Warns only when the body has no collider at all, custom inertia is off and it is
                // not generated; the message states that dummy moments are used in that case.
                if (childMeshColliders.Length == 0 && !rigidbody.customMomentsOfInertia && !rigidbody.generated)
                {
                    issues.Add(new SceneIssue("'" + rigidbody.name + "' XdeRigidBody has no mesh collider, but the moments of inertia were not specified. Using dummy moments of inertia", rigidbody.gameObject, SceneIssueLevel.Warning));
                }

                for (int j = 0; j < childMeshColliders.Length; ++j)
                {
                    XdeMeshCollider meshCollider = childMeshColliders[j];

                    if (meshCollider.mesh == null)
                    {
                        // Colliders that belong to another body are left to that body's own pass,
                        // so each null mesh is repaired or reported once and not once per ancestor
                        // body.
                        if (meshCollider.Body != rigidbody)
                            continue;

                        MeshFilter mf = meshCollider.GetComponent<MeshFilter>();

                        if (mf != null && mf.sharedMesh != null)
                        {
                            // Fix mesh
                            meshCollider.mesh = mf.sharedMesh;
                            // The mesh is assigned whenever this runs; this helper receives
                            // neither Check's dryrun flag nor modifiedComponents.
                            issues.Add(new SceneIssue("'" + meshCollider.name + "' Reassigning mesh for XdeMeshCollider", meshCollider.gameObject, SceneIssueLevel.Warning));
                        }
                        else
                        {
                            // A generated collider with no mesh source is passed over silently.
                            if (!meshCollider.generated)
                                issues.Add(new SceneIssue("'" + meshCollider.name + "' XdeMeshCollider can't be associated to a mesh!", meshCollider.gameObject, SceneIssueLevel.Warning));
                        }
                    }

                    // Each pair is compared once because k starts after j. A clash needs both the
                    // same mesh reference and the same Transform, so the two colliders must sit on
                    // one GameObject, and two null meshes there also match. The duplicate test is
                    // not limited to this body's own colliders, so a duplicate pair under nested
                    // body B inside body A is reported once for A and once for B.
                    for (int k = j + 1; k < childMeshColliders.Length; ++k)
                    {
                        if (meshCollider.mesh == childMeshColliders[k].mesh && meshCollider.transform == childMeshColliders[k].transform)
                        {
                            issues.Add(new SceneIssue("'" + rigidbody.name + "' Two XdeMeshCollider consider the same mesh for one rigid body (" + meshCollider.name + ", " + childMeshColliders[k].name + ")", rigidbody.gameObject, SceneIssueLevel.Warning));
                        }
                    }

                }
            }
        }

        private static void CheckUnknownMaterial(XdeRigidBody[] rigidBodies, List<SceneIssue> issues)
        {
            for (int i = 0; i < rigidBodies.Length; ++i)
            {
                XdeRigidBody rigidbody = rigidBodies[i];

                // Info only, and only for a body that is in at least one collision group; a null
                // collisionGroups list counts as no groups.
                if (rigidbody.contactMaterial == null && rigidbody.collisionGroups != null && rigidbody.collisionGroups.Count > 0 && !rigidbody.generated)
                {
                    issues.Add(new SceneIssue("'" + rigidbody.name + "' Rigid Body has no material", rigidbody.gameObject, SceneIssueLevel.Info));
                }
            }
        }

        private static void CheckNoLoop(XdeRigidBody[] rigidBodies, List<SceneIssue> issues)
        {
            // Bodies not yet used as a start or visited as a parent; removing a body that is
            // already gone does nothing.
            List<XdeRigidBody> remainingRb = new List<XdeRigidBody>(rigidBodies);

            while (remainingRb.Count > 0)
            {
                int maxTravel = 0;

                XdeRigidBody rb0 = remainingRb[0];
                XdeRigidBody rb = rb0;
                remainingRb.Remove(rb0);
                XdeJoint joint = rb.GetComponent<XdeJoint>();
                // Climbs parentBody links, capped at rigidBodies.Length steps. If every parent is
                // in the array, an open chain of n bodies has at most n - 1 links, so hitting the
                // cap means the walk went round a loop. Example: A→B→C→A with n = 3, where the
                // walk from A takes 3 steps and reaches the cap.
                while (joint?.parentBody != null && maxTravel < rigidBodies.Length)
                {
                    rb = joint.parentBody;
                    joint = rb.GetComponent<XdeJoint>();

                    // Bodies passed through are dropped from the start list, but a body that only
                    // leads into a loop can still start its own walk if it was not reached here,
                    // and it then reports the same loop again.
                    remainingRb.Remove(rb);
                    ++maxTravel;
                }

                if (maxTravel == rigidBodies.Length)
                {
                    // This is going to move to the next rigidbodies in the loop in order to print it
                    // in scene if any

                    HashSet<XdeRigidBody> alreadyVisited = new HashSet<XdeRigidBody>();

                    // The second walk stops at the first body seen twice. That body is on the loop
                    // even when rb0 only leads into it, so the issue points at a loop member.
                    rb = rb0;
                    joint = rb.GetComponent<XdeJoint>();
                    while (joint?.parentBody != null && !alreadyVisited.Contains(rb))
                    {
                        alreadyVisited.Add(rb);
                        rb = joint.parentBody;
                        joint = rb.GetComponent<XdeJoint>();
                    }

                    issues.Add(new SceneIssue("There is a closed loop in the scene, starting from " + rb.name, rb.gameObject, SceneIssueLevel.Error));
                }
            }
        }

        private static void CheckOneRigidBodyPerMonoBehaviour(XdeRigidBody[] rigidBodies, List<SceneIssue> issues)
        {
            for (int i = 0; i < rigidBodies.Length; ++i)
            {
                // The count includes this body itself, so any value other than 1 means two or more
                // on one GameObject, and each of them reports its own Error.
                int count = rigidBodies[i].GetComponents<XdeRigidBody>().Length;

                if (count != 1)
                {
                    issues.Add(new SceneIssue("'" + rigidBodies[i].name + "' Only one Rigid Body per GameObject is authorized", rigidBodies[i].gameObject, SceneIssueLevel.Error));
                }
            }
        }

        private static void CheckRigidBodyParentScale(XdeRigidBody[] rigidBodies, List<SceneIssue> issues)
        {
            for (int i = 0; i < rigidBodies.Length; ++i)
            {
                // Look for Lossy scale
                if (rigidBodies[i].transform.parent != null)
                {
                    // lossyScale combines all ancestors' scales; the body's own local scale is not
                    // tested.
                    Vector3 parentScale = rigidBodies[i].transform.parent.lossyScale;

                    const double eps = 0.0001;

                    // All three axes must agree pairwise within eps. Example: parent scale (1, 1,
                    // 2) is reported, while (2, 2.00005, 2) is not.
                    if (System.Math.Abs(parentScale.x - parentScale.y) > eps || System.Math.Abs(parentScale.x - parentScale.z) > eps || System.Math.Abs(parentScale.y - parentScale.z) > eps)
                    {
                        issues.Add(new SceneIssue(string.Format("'{0}' Lossy scale of RigidBody's parent is not homogeneous {1:F4}", rigidBodies[i].gameObject.name, parentScale), rigidBodies[i].gameObject, SceneIssueLevel.Info));
                    }
                }
            }
        }

        private static void CheckRigidBodyDynamicParametersInternal(XdeRigidBody[] rigidBodies, List<SceneIssue> issues)
        {
            for (int i = 0; i < rigidBodies.Length; ++i)
            {
                XdeRigidBody rigidbody = rigidBodies[i];

                // A generated body with mass 0 fails this test and the negative test, so it ends
                // in the last branch, where only the full-matrix diagonal test can still warn for
                // it.
                if (rigidbody.mass == 0 && !rigidbody.generated)
                {
                    // Moments are inspected only when custom inertia is given as three diagonal
                    // values, not as a full matrix.
                    if (rigidbody.customMomentsOfInertia && !rigidbody.defineFullInertiaMatrix && rigidbody.momentsOfInertia.x == 0 && rigidbody.momentsOfInertia.y == 0 && rigidbody.momentsOfInertia.z == 0)
                    {
                        // CASE: mass = moments = 0
                        bool hasMeshCollider = false;

                        XdeMeshCollider[] meshColliders = rigidbody.GetComponentsInChildren<XdeMeshCollider>();

                        // A collider counts only if its nearest XdeRigidBody ancestor is this
                        // body; colliders owned by nested bodies are ignored.
                        for (int j = 0; !hasMeshCollider && j < meshColliders.Length; ++j)
                        {
                            hasMeshCollider = meshColliders[j].GetComponentInParent<XdeRigidBody>() == rigidbody;
                        }

                        issues.Add(new SceneIssue((hasMeshCollider ? "'" + rigidbody.gameObject.name + "' The rigibody has a null mass and null momentsOfInertia but has XdeMeshColliders. This is physically inconsistent." : "'" + rigidbody.gameObject.name + "' This rigibody has a null mass and null momentsOfInertia. This may raise an issue within the physics engine"), rigidbody.gameObject, SceneIssueLevel.Warning));
                    }
                    else if (rigidbody.customMomentsOfInertia && !rigidbody.defineFullInertiaMatrix)
                    {
                        // CASE: mass = 0 AND (momentsOfInertia.x or .y or .z != 0)
                        issues.Add(new SceneIssue("'" + rigidbody.gameObject.name + "' The rigibody has a null mass but its momentsOfInertia are not null (incoherent). This can raise an issue within the physics engine", rigidbody.gameObject, SceneIssueLevel.Warning));
                    }
                    else
                    {
                        // CASE: mass = 0 AND (!customMomentsOfInertia OR defineFullInertiaMatrix)
                        issues.Add(new SceneIssue("'" + rigidbody.gameObject.name + "' The rigibody has a null mass. This can raise an issue within the physics engine", rigidbody.gameObject, SceneIssueLevel.Warning));
                    }
                }
                else if (rigidbody.mass < 0)
                {
                    // CASE: mass < 0
                    issues.Add(new SceneIssue("'" + rigidbody.gameObject.name + "' Rigibody with negative mass.", rigidbody.gameObject, SceneIssueLevel.Error));
                }
                else
                {
                    // CASE: mass > 0
                    if (rigidbody.customMomentsOfInertia && !rigidbody.defineFullInertiaMatrix)
                    {
                        // One zero moment is enough to warn; continue then skips the matrix test
                        // below, which does not apply here anyway because defineFullInertiaMatrix
                        // is false.
                        if (rigidbody.momentsOfInertia.x == 0 || rigidbody.momentsOfInertia.y == 0 || rigidbody.momentsOfInertia.z == 0)
                        {
                            // False only for a generated body with mass 0 that reached this
                            // branch, which gets no warning.
                            if (rigidbody.mass != 0)
                                issues.Add(new SceneIssue("'" + rigidbody.gameObject.name + "' A rigibody whose moments of inertia have a null value may raise an issue within the physics engine", rigidbody.gameObject, SceneIssueLevel.Warning));

                            continue;
                        }
                    }

                    if (rigidbody.customMomentsOfInertia && rigidbody.defineFullInertiaMatrix)
                    {
                        // Only the diagonal entries are tested; off-diagonal values are not
                        // checked.
                        if (rigidbody.inertiaMatrix.m11 == 0 || rigidbody.inertiaMatrix.m22 == 0 || rigidbody.inertiaMatrix.m33 == 0)
                        {
                            issues.Add(new SceneIssue("'" + rigidbody.gameObject.name + "' A rigibody whose inertia matrix has a null diagonal value may raise an issue within the physics engine", rigidbody.gameObject, SceneIssueLevel.Warning));
                        }
                    }
                }
            }
        }

        private static void CheckOrphanXdeMeshColliderInternal(XdeMeshCollider[] meshColliders, List<SceneIssue> issues)
        {
            for (int i = 0; i < meshColliders.Length; ++i)
            {
                // GetComponentInParent also looks at the collider's own GameObject, so a collider
                // sharing an object with an XdeRigidBody is not orphaned.
                if (meshColliders[i].GetComponentInParent<XdeRigidBody>() == null)
                {
                    issues.Add(new SceneIssue("'" + meshColliders[i].gameObject.name + "' MeshCollider has no parent", meshColliders[i].gameObject, SceneIssueLevel.Error));
                }
            }
        }
    }
}
