/*
 * Editor helpers that restructure transform hierarchies with undo support. One parents a selection
 * under a new group object. The other moves an object's pivot to a given world pose while its
 * mesh, colliders and children stay visually in place, and records every step in a single undo
 * group so one undo reverts the move.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace InteractEditor
{
    public static class ObjectEditor
    {
        public static GameObject GroupObjects(Transform p_root, IEnumerable<GameObject> p_gameObjects)
        {
            HashSet<Transform> l_comonParents = new HashSet<Transform>();
            Transform[] l_transforms = p_gameObjects.Select(p_go => p_go.transform).ToArray();
            
            // Climbs from each selected transform to its highest ancestor that is also selected,
            // so only top-level items get reparented; for a selection of A, A/B and C the set
            // becomes {A, C} and B stays under A.
            foreach (Transform l_transform in l_transforms)
            {
                Transform l_parent = l_transform;
                while (l_parent.parent != null && l_transforms.Contains(l_parent.parent))
                {
                    l_parent = l_parent.parent;
                }
                
                l_comonParents.Add(l_parent);
            }
            
            // The suffix is added only once, so grouping an already grouped root reuses its name.
            // The new object takes the root's world pose and the parent of the first collected
            // top-level item, so at least one object must be passed in.
            GameObject l_group = new GameObject(p_root.name.EndsWith("_Grouped") ? p_root.name : p_root.name + "_Grouped");
            l_group.transform.SetPositionAndRotation(p_root.position, p_root.rotation);
            l_group.transform.parent = l_comonParents.First().parent;
            Undo.RegisterCreatedObjectUndo(l_group, "Group Selected");
            foreach (Transform l_parent in l_comonParents)
            {
                Undo.SetTransformParent(l_parent, l_group.transform, "Group Selected");
            }
            
            return l_group;
        }

        internal static void MovePivot(Transform p_pivot, Vector3 p_worldPosition, Quaternion p_worldRotation)
        {
            // Opening a fresh undo group here and collapsing into it at the end makes the whole
            // pivot move a single undo step.
            Undo.IncrementCurrentGroup();
            Undo.SetCurrentGroupName("Move Pivot");
            int l_undoGroup = Undo.GetCurrentGroup();
            
            Undo.RecordObject(p_pivot.gameObject, "Move Pivot");
            
            GameObject l_pivot = new GameObject()
            {
                transform =
                {
                    position = p_worldPosition,
                    rotation = p_worldRotation,
                    localScale = p_pivot.lossyScale
                }
            };
            
            Undo.RegisterCreatedObjectUndo(l_pivot, "Move Pivot");
            // Maps a point in the pivot's current local space into the local space of the
            // temporary object at the target pose. Because the temporary object copies the pivot's
            // lossy scale, this matrix is what children need to keep their world placement once
            // the pivot moves.
            Matrix4x4 l_oldLocalToWorld = l_pivot.transform.worldToLocalMatrix * p_pivot.localToWorldMatrix;
            
            if (p_pivot.TryGetComponent(out MeshFilter l_meshFilter))
            {
                Mesh l_originalMesh = l_meshFilter.sharedMesh;
                if (l_originalMesh != null)
                {
                    Undo.RecordObject(l_originalMesh, "Move Pivot");
                    Mesh l_newMesh = Object.Instantiate(l_originalMesh);
                    // 32-bit indices let the copy hold more than 65535 vertices. The name suffix
                    // is added only if it is missing, so repeated moves don't stack it.
                    l_newMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                    l_newMesh.name = l_originalMesh.name;
                    
                    if (!l_newMesh.name.EndsWith("_moved"))
                        l_newMesh.name += "_moved";

                    Undo.RegisterCreatedObjectUndo(l_newMesh, "Move Pivot");
                    
                    for (int l_i = 0; l_i < l_originalMesh.subMeshCount; l_i++)
                    {
                        l_newMesh.SetTriangles(l_originalMesh.GetTriangles(l_i), l_i);
                    }
                    
                    Undo.RecordObject(l_meshFilter, "Move Pivot");
                    l_meshFilter.sharedMesh = l_newMesh;
                    ResetTransform.ChangeMeshReferential(l_meshFilter, l_pivot.transform);
                    
                    // The filter's mesh is read again after ChangeMeshReferential, so the Xde
                    // collider and the Unity MeshCollider both receive whatever mesh the filter
                    // holds at that point.
                    var l_xdeMesh = l_meshFilter.sharedMesh;
                    if (l_meshFilter.TryGetComponent(out RalmeTor.Core.XdeMeshCollider l_xdeCollider))
                    {
                        Undo.RecordObject(l_xdeCollider, "Move Pivot");
                        l_xdeCollider.mesh = l_xdeMesh;
                    }
                    
                    if (p_pivot.TryGetComponent(out MeshCollider l_collider))
                    {
                        Undo.RecordObject(l_collider, "Move Pivot");
                        l_collider.sharedMesh = l_xdeMesh;
                    }
                }
            }

            LODGroup[] l_lodGroups = p_pivot.GetComponentsInChildren<LODGroup>();
            foreach (LODGroup l_lodGroup in l_lodGroups)
            {
                l_lodGroup.RecalculateBounds();
            }
            
            Undo.RecordObject(p_pivot, "Move Pivot");
            p_pivot.position = l_pivot.transform.position;
            p_pivot.rotation = l_pivot.transform.rotation;

            foreach (Transform l_child in p_pivot)
            {
                Undo.RecordObject(l_child, "Move Pivot");
                // Only direct children are visited, and each one's local pose is re-expressed
                // through the matrix; for example, a child at local (1,0,0) under a pivot moved
                // one unit along +X with no rotation and unit scale ends at local (0,0,0).
                l_child.localPosition = l_oldLocalToWorld.MultiplyPoint3x4(l_child.localPosition);
                l_child.localRotation = l_oldLocalToWorld.rotation * l_child.localRotation;
            }

            Undo.DestroyObjectImmediate(l_pivot);
            
            Undo.CollapseUndoOperations(l_undoGroup);
        }
    }
}
