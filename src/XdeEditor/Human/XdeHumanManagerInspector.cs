/*
 * Builds the inspector for XdeHumanManager, with one block for each entry of its serialized users
 * list. Each block is split into Creation (prefab plus create and delete), Configuration
 * (instance, height, mass, device, collision group, contact material, client id, then configure,
 * morphology and joint-controller buttons) and Runtime (calibrate, attach, detach). Field edits go
 * through the serialized object. Button actions call the manager directly by user index and,
 * outside play mode, mark the active scene dirty so the editor treats those changes as unsaved.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;

using RalmeTor.Core;
using RalmeTor.Human;

using XdeNetwork;

namespace XdeEditor.Human
{

    [CustomEditor(typeof(XdeHumanManager))]
    public class XdeHumanManagerInspector : Editor
    {
        // -----------------------------------
        public override void OnInspectorGUI()
        {
            XdeHumanManager manager = target as XdeHumanManager;

            DrawDefaultInspector();

            // Refresh the serialized copy from the component before the users array is read, so
            // its size and values match the live object.
            serializedObject.Update();
            SerializedProperty usersProp = serializedObject.FindProperty("users");
            // The index i selects the array element being drawn and is also the argument passed to
            // every manager call in this block, so the buttons in block i act on user i.
            for (int i = 0; i < usersProp.arraySize; i++)
            {
                SerializedProperty userProp = usersProp.GetArrayElementAtIndex(i);

                EditorGUILayout.BeginHorizontal();
                {
                    // A fixed 50-pixel width keeps the user header short, for example "User 0",
                    // "User 1".
                    EditorGUILayout.LabelField("User " + i, GUILayout.Width(50));
                }
                EditorGUILayout.EndHorizontal();

                // Indent level is a global editor setting. It is raised to 1 for the block's
                // fields and set back to 0 at the end of each iteration, so the buttons after the
                // loop are not indented.
                EditorGUI.indentLevel = 1;
                EditorGUILayout.LabelField("-- Creation --");

                EditorGUILayout.BeginHorizontal();
                {
                    // An empty fixed-width label acts as a spacer: field rows sit 20 pixels in,
                    // while button rows use 30 pixels.
                    EditorGUILayout.LabelField("", GUILayout.Width(20));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("prefab"));
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(30));
                    if (GUILayout.Button("Create User"))
                    {
                        manager.CreateUser(i);
                        // Outside play mode the manager call edits scene objects behind the
                        // serialized object's back, so the scene is marked dirty explicitly.
                        // Play-mode changes are not kept, so no marking is done there.
                        if (!Application.isPlaying)
                            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                    }

                    if (GUILayout.Button("Delete User"))
                    {
                        manager.DeleteUser(i);
                        if (!Application.isPlaying)
                            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                    }
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.LabelField("-- Configuration --");

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(20));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("instance"));
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(20));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("height"));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("mass"));
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(20));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("device"));
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(20));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("collisionGroup"));
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(20));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("contactMaterial"));
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(20));
                    EditorGUILayout.PropertyField(userProp.FindPropertyRelative("clientId"));
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(30));
                    if (GUILayout.Button("Configure User"))
                    {
                        // Configuration and identity activation run in this order for the same
                        // user, and both finish before any dirty marking.
                        manager.ConfigureUser(i);
                        manager.ActivateIdentities(i);
                        if (!Application.isPlaying)
                        {
                            // Besides the scene, each XdeSkeleton, XdeRigidBody, XdeIdentity and
                            // XdeNetworkCuller under the user's instance is marked dirty, so
                            // component edits made by the calls above are recorded for saving.
                            // This reads manager.users[i].instance directly, so that instance must
                            // be set.
                            List<Object> dirty = new List<Object>();
                            dirty.AddRange(manager.users[i].instance.GetComponentsInChildren<RalmeTor.Core.XdeSkeleton>());
                            dirty.AddRange(manager.users[i].instance.GetComponentsInChildren<RalmeTor.Core.XdeRigidBody>());
                            dirty.AddRange(manager.users[i].instance.GetComponentsInChildren<XdeNetwork.XdeIdentity>());
                            dirty.AddRange(manager.users[i].instance.GetComponentsInChildren<XdeNetwork.XdeNetworkCuller>());
                            foreach (Object dirty_o in dirty)
                                EditorUtility.SetDirty(dirty_o);

                            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                        }
                    }

                    if (GUILayout.Button("Update Morphology"))
                    {
                        // The update call is not awaited here, so the scene is marked dirty as
                        // soon as the call returns.
                        manager.UpdateUserAsync(i);
                        if (!Application.isPlaying)
                            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                    }
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(30));
                    if (GUILayout.Button("Create Joint Controllers"))
                    {
                        manager.CreateJointControllers(i);
                        if (!Application.isPlaying)
                            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                    }

                    if (GUILayout.Button("Delete Joint Controllers"))
                    {
                        manager.DeleteJointControllers(i);
                        if (!Application.isPlaying)
                            EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
                    }
                }
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.LabelField("-- Runtime --");

                EditorGUILayout.BeginHorizontal();
                {
                    EditorGUILayout.LabelField("", GUILayout.Width(30));
                    // Runtime buttons only call the manager and mark nothing dirty.
                    if (GUILayout.Button("Calibrate User"))
                    {
                        manager.CalibrateUser(i);
                    }

                    if (GUILayout.Button("Attach User"))
                    {
                        manager.AttachUser(i);
                    }

                    if (GUILayout.Button("Detach User"))
                    {
                        manager.DetachUser(i);
                    }
                }
                EditorGUILayout.EndHorizontal();

                EditorGUI.indentLevel = 0;
            }

            // Add User and Remove User sit outside the loop and take no index.
            if (GUILayout.Button("Add User", GUILayout.Width(150)))
            {
                manager.AddUser();
            }

            if (GUILayout.Button("Remove User", GUILayout.Width(150)))
            {
                manager.RemoveUser();
            }

            // Writes back edits made through the PropertyField calls above. Button actions changed
            // the component directly and do not pass through this step.
            serializedObject.ApplyModifiedProperties();
        }
    }
}
