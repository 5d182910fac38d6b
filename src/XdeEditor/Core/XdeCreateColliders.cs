/*
 * Editor commands that build simulation components from the current selection. One walks the
 * selected object's hierarchy depth-first and, with undo, adds an XdeMeshCollider to each object
 * whose mesh filter holds a triangle mesh with vertices and that has none yet, then logs the
 * counts. The other creates a small cube carrying a rigid body, a hinge joint and a mesh collider,
 * parented under the selection if there is one.
 */
using UnityEditor;
using RalmeTor;
using RalmeTor.Core;
using UnityEngine;
using System.Collections.Generic;

namespace XdeEditor.Core
{
    public class XdeCreateColliders
    {

        public static void CreateCustomGameObject(MenuCommand menuCommand)
        {
            var res = ReCreateCollider(Selection.activeGameObject);
            int nbColliders = res.Value;
            int nbGameObjects = res.Key;
            Debug.Log("created " + nbColliders.ToString() + " colliders on " + nbGameObjects.ToString() + " game objects");
        }

        /// <summary>
        /// Returns Key as objects visited and Value as colliders added, summed over the subtree.
        /// For example, a root with two children where only one child qualifies gives (3, 1). A
        /// null object gives (0, 0), so an empty selection logs zero counts.
        /// </summary>
        private static KeyValuePair<int, int> ReCreateCollider(GameObject go)
        {
            if(go == null)  return new KeyValuePair<int, int>(0,0);

            int nbGameObjects = 1;
            int nbColliders = 0;
            var mf = go.GetComponent<MeshFilter>();


            // Objects that already have a collider are skipped, so running the command again adds
            // no duplicates. Only submesh 0's topology is checked, and an empty mesh gets a
            // warning instead of a collider.
            if (go.GetComponent<XdeMeshCollider>() == null 
                && mf != null
                && mf.sharedMesh != null
                && mf.sharedMesh.GetTopology(0) == MeshTopology.Triangles)
            {
                if(mf.sharedMesh.vertexCount == 0)
                {
                    Debug.LogWarning("Mesh " + mf.sharedMesh.name + " has no vertice. Consider removing its MeshFilter or MeshRenderer.");
                }
                else
                {
                    nbColliders++;
                    Undo.AddComponent<XdeMeshCollider>(go);
                }

            }

            // Recursion depth equals the hierarchy depth below the selected object.
            for(int i=0; i < go.transform.childCount; i++)
            {
                KeyValuePair<int, int> res = ReCreateCollider(go.transform.GetChild(i).gameObject);
                nbGameObjects += res.Key;
                nbColliders += res.Value;
            }

            return new KeyValuePair<int, int>(nbGameObjects, nbColliders);
        }

        public static void CreatePendulum(MenuCommand menuCommand)
        {
            var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            g.name = "pendulum";
            GameObject sceneChild = Selection.activeGameObject;
            if (sceneChild != null)
            {
                g.transform.parent = sceneChild.transform;
            }
            // Scaled to a tenth of a unit cube before the physics components are added.
            g.transform.localScale = Vector3.one * 0.1f;
            Undo.AddComponent<XdeRigidBody>(g);
            var h = Undo.AddComponent<XdeHingeJoint>(g);
            h.center = new Vector3(0, 0, 5);
            Undo.AddComponent<XdeMeshCollider>(g);
        }

    }
}
