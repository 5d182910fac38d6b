/*
 * Inspector for OctopclAppearance that replaces the plain appearance enum with a popup limited to
 * the component's supported_appearance list. It then shows extra fields that depend on the chosen
 * mode, colour scheme and post process. Name and index caches are built when the editor is
 * enabled. Each repaint records undo and marks the object dirty on change. It then pushes the
 * settings to the material and repaints the scene view.
 */
using System;
using UnityEditor;
using UnityEngine;
using xde.unity.editor;
using System.Collections.Generic;

namespace xde.unity.editor
{
    [CustomEditor(typeof(OctopclAppearance))]
    public class OctopclAppearanceEditor : Editor
    {
        /// <summary>
        /// Position of the current appearance inside supported_appearance, which is the popup's
        /// selected index.
        /// </summary>
        int _appearance_index = 0;
        /// <summary>
        /// Display names, parallel to supported_appearance, so popup index i maps back to
        /// supported_appearance[i].
        /// </summary>
        string[] _supported_appearance;
        /// <summary>
        /// Builds the name cache in the same order as supported_appearance and looks up the index
        /// of the current appearance; it does nothing if the target is not an OctopclAppearance.
        /// </summary>
        void Awake()
        {
            OctopclAppearance appearance = this.target as OctopclAppearance;
            if (appearance == null)
                return;

            List<string> names = new List<string>();
            //supported_appearance
            foreach (Appearance app in appearance.supported_appearance)
            {
                names.Add(Enum.GetName(typeof(Appearance), app));
            }

            _supported_appearance = names.ToArray();

            _appearance_index = appearance.AppearanceIndex(appearance.appearance);
        }

        private void OnEnable()
        {
            // Rebuilds the caches each time the inspector is enabled, so a newly selected object
            // gets its own list.
            Awake();
            if (SceneView.lastActiveSceneView != null)
            {
                SceneView.lastActiveSceneView.Repaint();
            }
        }


        public override void OnInspectorGUI()
        {

            OctopclAppearance appearance = this.target as OctopclAppearance;

            // Disables every control drawn after this point, including the default inspector,
            // while the component is locked; this method does not switch it back on.
            GUI.enabled = !appearance.locked;

            DrawDefaultInspector();
            // Recording before any field is assigned lets the edits made in this pass be undone as
            // one "Change appearance" step.
            Undo.RecordObject(appearance, "Change appearance");
            EditorGUI.BeginChangeCheck();

            // Re-derived from the component each repaint, so changes made elsewhere show in the
            // popup.
            _appearance_index = appearance.AppearanceIndex(appearance.appearance);

            _appearance_index = EditorGUILayout.Popup("Appearance", _appearance_index, _supported_appearance);

            // Writes only when the selection differs, so an unchanged popup leaves the field
            // alone.
            if (appearance.appearance != appearance.supported_appearance[_appearance_index])
            {
                appearance.appearance = appearance.supported_appearance[_appearance_index];
            }

            // Splat size is shown only in Splat mode, and min depth splat size only for the two
            // hybrid octree modes.
            if( appearance.appearance == Appearance.Splat )
            {
                GUILayout.BeginHorizontal();
                appearance._splat_size = EditorGUILayout.FloatField("Splat Size ", appearance._splat_size);
                GUILayout.EndHorizontal();
            }

            if( appearance.appearance == Appearance.Octree_Hybrid || appearance.appearance == Appearance.Octree_Hybrid_LOD )
            {
                GUILayout.BeginHorizontal();
                appearance._min_depth_splat_size = EditorGUILayout.IntField("Min Depth Splat Size ", appearance._min_depth_splat_size);
                GUILayout.EndHorizontal();
            }

            appearance.colors = (Colors)EditorGUILayout.EnumPopup("Color", appearance.colors);

            if (appearance.colors == Colors.Gradient)
            {
                GUILayout.BeginHorizontal();
                appearance._gradientSize = EditorGUILayout.FloatField("Gradient Size ", appearance._gradientSize);
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                appearance._gradientTx = (Texture2D) EditorGUILayout.ObjectField("Gradient Texture",appearance._gradientTx,typeof(Texture2D),true);
                GUILayout.EndHorizontal();

                // Auto Size lets the component pick the gradient size itself.
                if(GUILayout.Button("Auto Size"))
                    appearance.GradientAutoSize();
            }



            appearance.postProcess = (PostProcess)EditorGUILayout.EnumPopup("Post process", appearance.postProcess);

            // EDL radius and magnitude are editable only when the EDL post process is selected.
            if (appearance.postProcess.Equals(PostProcess.EDL))
            {
                GUILayout.BeginHorizontal();
                appearance._edlRadius = EditorGUILayout.FloatField("EDL Radius ", appearance._edlRadius);
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                appearance._edlMagnitude = EditorGUILayout.FloatField("EDL Magnitude ", appearance._edlMagnitude);
                GUILayout.EndHorizontal();
            }
            // Marks the asset dirty only if a control between BeginChangeCheck and here changed,
            // so it gets saved.
            if (EditorGUI.EndChangeCheck())
                EditorUtility.SetDirty(appearance);


            // The material is updated on every repaint, whether or not anything changed.
            appearance.UpdateMaterial();

            if (SceneView.lastActiveSceneView != null)
            {
                SceneView.lastActiveSceneView.Repaint();
            }
        }
    }
}
