using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering.Universal;

using Interact.PointCloud;
using Interact.PointCloud.URP;
using xde.unity;

namespace InteractEditor.PointCloud
{
    /// <summary>
    /// Detects when a point cloud has EDL enabled but its URP renderer lacks an
    /// <see cref="EdlRendererFeature"/>: EDL is then a no-op in URP and splat clouds
    /// are not drawn. Offers to add the feature on detection (via a dialog) and on
    /// every point cloud Inspector while the issue persists.
    /// </summary>
    [InitializeOnLoad]
    public static class EdlRendererFeatureSetup
    {
        private const string k_DialogTitle = "Point Cloud - Eye-Dome Lighting";

        /// <summary>
        /// Subscribing in the static constructor, which runs on every editor domain reload because
        /// of InitializeOnLoad, keeps the Inspector warning active without any setup step.
        /// </summary>
        static EdlRendererFeatureSetup()
        {
            Editor.finishedDefaultHeaderGUI += OnPostHeaderGUI;
        }

        /// <summary>
        /// URP renderer datas that lack an <see cref="EdlRendererFeature"/>, taken from the
        /// project's default pipeline asset and from every quality-level pipeline asset.
        /// Empty when the current pipeline is not URP.
        /// </summary>
        public static System.Collections.Generic.List<ScriptableRendererData> GetRenderersMissingEdl()
        {
            var renderers = new System.Collections.Generic.List<ScriptableRendererData>();

            // The built-in pipeline has no renderer datas: nothing to do.
            if (UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline is not UniversalRenderPipelineAsset)
                return renderers;

            // The default pipeline asset can be a different asset from the one returned by
            // currentRenderPipeline, so it is scanned in its own right.
            AddRenderersMissingEdl(UnityEngine.Rendering.GraphicsSettings.defaultRenderPipeline, renderers);

            // Each quality level may override the pipeline asset; levels sharing one renderer data
            // add it only once, because duplicates are skipped.
            for (int i = 0; i < QualitySettings.count; i++)
                AddRenderersMissingEdl(QualitySettings.GetRenderPipelineAssetAt(i), renderers);

            return renderers;
        }

        public static bool IsEdlMissing()
        {
            return GetRenderersMissingEdl().Count > 0;
        }

        /// <summary>
        /// Asks the user to add the feature when a URP renderer lacks it. Called after an import.
        /// </summary>
        public static void PromptIfMissing()
        {
            var missing = GetRenderersMissingEdl();
            if (missing.Count == 0)
                return;

            // The names are joined so that one dialog covers every affected renderer, for example
            // "Forward, Mobile".
            string names = string.Join(", ", missing.ConvertAll(r => r.name));

            if (EditorUtility.DisplayDialog(
                k_DialogTitle,
                $"The URP renderer ({names}) has no EDL Renderer Feature. Without it, the point cloud's EDL post-process has no effect and splat point clouds with EDL enabled are not drawn.\n\nAdd the EDL Renderer Feature now?",
                "Add",
                "Not now"))
            {
                AddFeature(missing);
            }
            else
            {
                // Passing the first renderer as the log context lets a click on the console entry
                // select that asset.
                Debug.LogWarning($"[Point Cloud] EDL Renderer Feature was not added to {names}. EDL will have no effect (and splat point clouds with EDL enabled will not be drawn) until it is added (Inspector warning on point clouds with EDL enabled, or the renderer asset's 'Add Renderer Feature' button).", missing[0]);
            }
        }

        /// <summary>
        /// Registers an <see cref="EdlRendererFeature"/> on each of the given renderer datas.
        /// </summary>
        public static void AddFeature(System.Collections.Generic.List<ScriptableRendererData> p_renderers)
        {
            foreach (var renderer in p_renderers)
            {
                var feature = ScriptableObject.CreateInstance<EdlRendererFeature>();
                feature.name = "EdlRendererFeature";
                // Registering the creation with Undo lets the user revert the new feature object
                // through Undo.
                Undo.RegisterCreatedObjectUndo(feature, "Add EDL Renderer Feature");

                // Store the feature as a sub-asset of the renderer data.
                AssetDatabase.AddObjectToAsset(feature, renderer);

                // Register the feature in the renderer's serialized feature list and
                // feature map (local file id of the sub-asset).
                AssetDatabase.TryGetGUIDAndLocalFileIdentifier(feature, out _, out long localId);
                // Both the feature list and the map must grow together by one entry, keeping them
                // the same length with matching indices; a feature in one without the other would
                // leave the renderer data inconsistent.
                var so = new SerializedObject(renderer);
                var featuresProperty = so.FindProperty("m_RendererFeatures");
                var mapProperty = so.FindProperty("m_RendererFeatureMap");
                featuresProperty.arraySize++;
                featuresProperty.GetArrayElementAtIndex(featuresProperty.arraySize - 1).objectReferenceValue = feature;
                mapProperty.arraySize++;
                // The map entry holds the sub-asset's local file id, so it is read only after
                // AddObjectToAsset has given the feature a place in the asset.
                mapProperty.GetArrayElementAtIndex(mapProperty.arraySize - 1).longValue = localId;
                so.ApplyModifiedProperties();

                renderer.SetDirty();
                EditorUtility.SetDirty(renderer);
                // Saving right away writes the new sub-asset to disk instead of leaving it as an
                // unsaved change in memory.
                AssetDatabase.SaveAssetIfDirty(renderer);

                Debug.Log($"[Point Cloud] Added EDL Renderer Feature to {renderer.name}.", renderer);
            }
        }

        private static void AddRenderersMissingEdl(UnityEngine.Rendering.RenderPipelineAsset p_pipeline, System.Collections.Generic.List<ScriptableRendererData> p_missing)
        {
            if (p_pipeline is not UniversalRenderPipelineAsset universalPipeline)
                return;

            foreach (var renderer in universalPipeline.rendererDataList)
            {
                // Null slots in the renderer list are skipped, and a renderer that appears again,
                // even from another pipeline asset, is reported only once.
                if (renderer == null || p_missing.Contains(renderer))
                    continue;

                if (!renderer.TryGetRendererFeature<EdlRendererFeature>(out _))
                    p_missing.Add(renderer);
            }
        }

        /// <summary>
        /// This runs for every header drawn in the editor, so the cheap type and EDL checks come
        /// before the scan of the pipeline assets.
        /// </summary>
        private static void OnPostHeaderGUI(Editor p_editor)
        {
            // Point cloud components only: GameObject targets that use EDL.
            if (p_editor.target is not GameObject || !AnyTargetUsesEdl(p_editor.targets))
                return;

            var missing = GetRenderersMissingEdl();
            if (missing.Count == 0)
                return;

            EditorGUILayout.HelpBox(s_WarningContent.text, MessageType.Warning);

            // The missing list was built during this same GUI pass, so the button only adds to
            // renderers that lacked the feature when the header was drawn.
            if (GUILayout.Button(s_AddButtonContent))
                AddFeature(missing);
        }

        private static bool AnyTargetUsesEdl(Object[] p_targets)
        {
            foreach (var target in p_targets)
            {
                if (target is not GameObject go)
                    continue;

                // True when EDL is enabled on at least one point cloud among the selection.
                if (go.TryGetComponent<OctopclAppearance>(out var appearance)
                    && appearance.postProcess == PostProcess.Edl)
                    return true;
            }
            return false;
        }

        private static readonly GUIContent s_WarningContent = new GUIContent(
            "EDL is enabled on this point cloud, but the URP renderer has no EDL Renderer Feature: EDL has no effect and splat point clouds are not drawn.");

        private static readonly GUIContent s_AddButtonContent = new GUIContent(
            "Add EDL Renderer Feature",
            "Registers EdlRendererFeature on every URP renderer used by the project's pipeline assets.");
    }
}
