/*
 * Hooks into the editor when scripts load to keep XsmUIDManager in step while editing. On every
 * edit-mode update with pending new items, it lets the manager process them, records undo for the
 * returned objects and marks their scenes dirty. It clears the manager whenever the active scene
 * changes.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    [InitializeOnLoad]
    public static class XsmUIDOverseer
    {
        static XsmUIDOverseer()
        {
            EditorSceneManager.activeSceneChangedInEditMode += SceneChanged;
            EditorApplication.update += EditorUpdate;
        }

        public static void EditorUpdate()
        {
            if (EditorApplication.isPlaying)
            {
                return;
            }
            if (XsmUIDManager.NewItems)
            {
                EditorGUI.BeginChangeCheck();
                XsmUIDManager.UpdateNewItems(out var before, out var after);
                EditorGUI.EndChangeCheck();

                if (!Application.isPlaying && before.Count + after.Count > 0)
                {
                    // A set is used so each scene is marked dirty once, however many of its
                    // objects changed.
                    var scenes = new HashSet<Scene>();
                    foreach (var item in before)
                    {
                        if (item != null)
                        {
                            Undo.RecordObject(item, "Fix XsmUID " + item.name);
                            scenes.Add(item.gameObject.scene);
                        }
                    }

                    foreach (var scene in scenes)
                        EditorSceneManager.MarkSceneDirty(scene);
                }
            }
        }

        public static void SceneChanged(Scene olds, Scene news)
        {
            XsmUIDManager.Clear();
        }
    }
}
