/*
 * Editor tooling for a stereo scene. A custom inspector edits the Y-up flag of XdeArtOrigin with
 * undo support. Static menu handlers create either the scene root or a tagged origin object, then
 * load a VR file into the root or export it. Each creation handler adds its component through
 * Undo, parents the object to the menu's context object, registers it for undo and selects it.
 */
using UnityEngine;
using UnityEditor;
using System;
using UnityEngine.Assertions;
using RalmeTor.Core;

namespace XdeStereo
{
	[CustomEditor(typeof(XdeArtOrigin))]
	public class XdeArtFrameInspector : Editor
	{
		public override void OnInspectorGUI()
		{
			XdeArtOrigin ars = target as XdeArtOrigin;
            // GUI.changed becomes true after any control drawn in this inspector changes, not only
            // this toggle.
            var value = EditorGUILayout.Toggle(axisname, ars.YUp);
            if (GUI.changed) 
            {
                // The undo snapshot must be taken before YUp is written, so that undo restores the
                // earlier value. SetDirty then marks the object for saving.
                Undo.RecordObject(ars, "ART Origin Change");
                if (ars.YUp != value)
                {
                    ars.YUp = value;
                }
                EditorUtility.SetDirty(ars);
            }
		}

		private static GUIContent axisname = new GUIContent("Y Up");
	}
    public class StereoMenuImpl
    {

        public static void CreateStereoRoot(MenuCommand menuCommand)
        {
            GameObject go = new GameObject("XDE HOLO SCENE");
            Undo.AddComponent<XdeZMQHoloScene>(go);
            GameObjectUtility.SetParentAndAlign(go, menuCommand.context as GameObject);
            Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
            Selection.activeObject = go;
        }

        public static void AddARTReference(MenuCommand menuCommand)
        {
            // If the resource is missing, the origin is still created, but with no marker child
            // and markerTarget left unset.
            var prefab = Resources.Load("art_set_square") as GameObject;
            GameObject markerTarget = null;
            if (prefab != null)
            {
                markerTarget = GameObject.Instantiate(prefab);
            }

            GameObject go = new GameObject("ART origin");
            XdeArtOrigin artOrigin = Undo.AddComponent<XdeArtOrigin>(go);
            if (markerTarget != null)
            {
                markerTarget.name = "ART frame";
                artOrigin.markerTarget = markerTarget.transform;
                // Parenting the marker under the origin makes it follow the origin's transform.
                markerTarget.transform.parent = go.transform;
            }
            // The tag has to be defined in the project before it can be assigned to go.tag.
            CheckOriginTagExistence();
            go.tag = "ORIGIN";
           
            GameObjectUtility.SetParentAndAlign(go, menuCommand.context as GameObject);
            Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
            Selection.activeObject = go;
        }

        private static void CheckOriginTagExistence()
        {
            // Takes the first asset stored at the project's tag manager path and edits its "tags"
            // array through serialization.
            SerializedObject tagManager = new SerializedObject(AssetDatabase.LoadAllAssetsAtPath("ProjectSettings/TagManager.asset")[0]);
            SerializedProperty tagsProp = tagManager.FindProperty("tags");

            string tagName = "ORIGIN";

            bool found = false;
            // Linear scan for an exact, case-sensitive match.
            for (int i = 0; i < tagsProp.arraySize; i++)
            {
                var t = tagsProp.GetArrayElementAtIndex(i);
                if (t.stringValue.Equals(tagName)) 
                { 
                    found = true; 
                    break; 
                }
            }
            if (!found) 
            {
                // A missing tag is inserted at the front of the array and then given its name.
                tagsProp.InsertArrayElementAtIndex(0);
                SerializedProperty newTag = tagsProp.GetArrayElementAtIndex(0);
                newTag.stringValue = tagName;
            }
            // Runs even when the tag was found; in that case there are no pending changes to
            // apply.
            tagManager.ApplyModifiedProperties();
        }



        public static void LoadVRFile()
        {
            string exts = "*xvm;*vrx";
            var path = EditorUtility.OpenFilePanel("Pick VR File", "", exts);
            // An empty path means the file dialog was cancelled, and nothing happens.
            if (path.Length != 0)
            {
                if (EditorUtility.DisplayDialog("Network config", 
                 "if this file contains a new network configuration, do you want to apply it to your settings?", "Yes", "No"))
                {
                    // Network settings are read only when the user answers Yes. This read happens
                    // before the scene lookup, so it runs even if no root exists.
                    XdeZMQHoloScene.ReadNetwork(path);
                }
                XdeZMQHoloScene stereoRoot = GameObject.FindAnyObjectByType<XdeZMQHoloScene>();
                if (stereoRoot == null)
                {
                    if (EditorUtility.DisplayDialog("Network config",
                     "There is no XdeImmersion in this scene should one be created?", "Yes", "No"))
                    {
                        var go = new GameObject("XDE HOLO SCENE");
                        stereoRoot = Undo.AddComponent<XdeZMQHoloScene>(go);
                        // The new root is nested under an Installer if the scene has one;
                        // otherwise it stays at the top level.
                        var installer = GameObject.FindAnyObjectByType<Installer>();
                        if (installer != null)
                        {
                            go.transform.parent = installer.transform;
                        }
                    }
                }
                // The root is still null if the user declined to create one, and the file is then
                // not applied.
                if (stereoRoot != null)
                {
                    stereoRoot.vrPath = path;
                    stereoRoot.GenerateScene();
                }
            }
        }


        public static void SaveVRFile() 
        {
            XdeZMQHoloScene stereoRoot = GameObject.FindAnyObjectByType<XdeZMQHoloScene>();
            if (stereoRoot == null) 
            {
                // Without a root there is nothing to export, so the method stops before showing
                // the save panel.
                EditorUtility.DisplayDialog("Save VR config", "There is no XdeHoloScene", "I forgot about it");
                return;
            }

            // The panel starts in the XDE folder under the project's Assets directory, with
            // my_config.xvm as the default name.
            var path = EditorUtility.SaveFilePanel(
            "New VR file",
            Application.dataPath + "/XDE",
            "my_config.xvm",
            "xvm");
            if (path.Length != 0)
            {
                // The exporter is given the root's GameObject rather than the component.
                var writer = new XVMExporter
                {
                    xvmPath = path,
                    stereoRoot = stereoRoot.gameObject
                };
                writer.Write();
            }
        }
    }
}
