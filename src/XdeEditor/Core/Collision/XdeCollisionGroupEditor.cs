/*
 * Extends the default XdeCollisionGroup inspector with a button that selects, in the editor, the
 * game objects of every XdeBody in the loaded scenes whose collisionGroups list the inspected
 * group.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using xde_types.core;

namespace XdeEditor.Core.Collision
{
    // Inspector for XdeCollisionGroup
    [CustomEditor(typeof(XdeCollisionGroup))]
    public class XdeCollisionGroupEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
            if (GUILayout.Button(
                new GUIContent(
                    "Select Bodies in this Group", 
                    "will select XdeBodies using this group in the current scene")))
            {
                XdeCollisionGroup group = target as XdeCollisionGroup;
                // The search runs again on every click, and sorting by instance ID keeps the order
                // of the resulting selection stable between clicks.
                XdeBody[] bodies = GameObject.FindObjectsByType<XdeBody>(FindObjectsSortMode.InstanceID);
                List<GameObject> gameObjects = new List<GameObject>();
                foreach (XdeBody body in bodies)
                {
                    foreach (XdeCollisionGroup other in body.collisionGroups)
                    {
                        // If a body lists the group twice, its game object is added twice.
                        if (other == group)
                        {
                            gameObjects.Add(body.gameObject);
                        }
                    }
                }
                // When no body matches, the current selection is kept rather than cleared.
                if (gameObjects.Count > 0)
                {
                    UnityEngine.Object[] objs = gameObjects.ToArray();
                    Selection.objects = objs;
                }
            }
        }
    }
}
