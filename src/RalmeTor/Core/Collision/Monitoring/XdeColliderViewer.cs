/*
 * Tints the mesh renderers of each body watched by an XdeColliderMonitor with a collision color
 * while that body has colliders in contact, and restores the saved colors otherwise. It also draws
 * a small sphere at every reported contact point using GPU instancing. Start caches renderers and
 * their original colors per body index, so entry i lines up with monitor.bodies[i] and
 * monitor.BodyColliders[i]. Update depends on that alignment. ResetTemplate supplies the sphere
 * mesh and, if none is assigned, a point material.
 */
using UnityEngine;
using System.Collections.Generic;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Collision.Monitoring {
    public class XdeColliderViewer : MonoBehaviour
    {
        /// <summary>
        /// Renderer arrays per body, indexed like monitor.bodies; bodyMeshesColor holds a parallel
        /// list of original colors, one per renderer.
        /// </summary>
        List<MeshRenderer[]> bodyMeshes = new List<MeshRenderer[]>();
        List<List<Color>> bodyMeshesColor = new List<List<Color>>();

        public XdeColliderMonitor monitor;
        public bool showContactColor = true;
        public Color collisionColor = Color.red;

        public bool showContactPoints = true;
        public Material pointMaterial;
        public float pointScale = 0.02f;
        
        /// <summary>
        /// Reused every frame and cleared before refilling, so it holds only the current contacts.
        /// </summary>
        List<Matrix4x4> contact_points_matrix = new List<Matrix4x4>();

        private Mesh pointMesh;
        private bool supportsInstancing = true;

        void Reset()
        {
            monitor = GetComponent<XdeColliderMonitor>();
            ResetTemplate();
        }

        void ResetTemplate()
        {
            if (pointMaterial == null)
            {
                // Loaded only when no material was assigned; if the shader resource is missing,
                // pointMaterial stays null.
                var shader = Resources.Load("ContactArrowShader") as Shader;
                if (shader != null)
                {   
                    pointMaterial = new Material(shader);
                    pointMaterial.SetColor("_Color", Color.yellow);
                    pointMaterial.enableInstancing = true;
                }
            }

            // A temporary primitive provides Unity's built-in sphere mesh; the object is destroyed
            // at once and only the shared mesh reference is kept.
            var prim = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pointMesh = prim.GetComponent<MeshFilter>().sharedMesh;

            DestroyImmediate(prim);
        }

        void Start()
        {
            // Queried once; without instancing support, the point drawing in Update is skipped.
            supportsInstancing = SystemInfo.supportsInstancing;

            bodyMeshes.Clear();
            bodyMeshesColor.Clear();

            for (int i = 0; i < monitor.bodies.Count; i++)
            {
                //Save mesh renderers
                bodyMeshes.Add(monitor.bodies[i].GetComponentsInChildren<MeshRenderer>());
                bodyMeshesColor.Add(new List<Color>());
                // Reading material gives each renderer its own material instance, so later color
                // changes affect only that renderer.
                for (int j = 0; j < bodyMeshes[i].Length; j++)
                {
                    //save default color
                    bodyMeshesColor[i].Add(bodyMeshes[i][j].material.color);
                }
            }

            // Called again because pointMesh is private and not serialized, so a mesh set by Reset
            // in the editor is not available at play start.
            ResetTemplate();
        }

        void Update()
        {
            // Change the body color to the contact color at each body mesh ("NOT OPTIMIZED")
            if (showContactColor)
            {
                // Assumes monitor.BodyColliders has an entry for every cached body index.
                for (int i = 0; i < bodyMeshes.Count; i++)
                {
                    if (bodyMeshes[i] != null)
                    {
                        // test if there is a contact
                        if (monitor.BodyColliders[i].colliders.Count > 0)
                        {
                            for (int j = 0; j < bodyMeshes[i].Length; j++)
                            {
                                    bodyMeshes[i][j].material.color = collisionColor;
                            }
                        }
                        //Restore default color
                        else
                        {
                            for (int j = 0; j < bodyMeshes[i].Length; j++)
                            {
                                bodyMeshes[i][j].material.color = bodyMeshesColor[i][j];
                            }
                        }
                    }
                }
            }

            // Instanced drawing needs a mesh and instancing support, so the method returns before
            // collecting any points.
            if (pointMesh == null || supportsInstancing == false || !showContactPoints)
                return;
            
            contact_points_matrix.Clear();

            for (int i = 0; i < monitor.BodyColliders.Count; i++)
            {
                foreach (var colliders in monitor.BodyColliders[i].collidersData.Values)
                {
                    for (int j = 0; j < colliders.Count; j++)
                    {
                        // Each contact gets a translation-only matrix with uniform scale; with
                        // pointScale 0.02, the unit-diameter sphere is drawn 0.02 units wide.
                        contact_points_matrix.Add(Matrix4x4.TRS(colliders[j].contactPoint, Quaternion.identity, pointScale * Vector3.one));
                    }
                }
            }

            // Instanced draws last only one frame, so this call must be issued on every Update.
            Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, contact_points_matrix);
        }
    }
}
