/*
 * Inspector for beam swept volume components. While physics is active, it drives trajectory
 * recording and an asynchronous swept-volume mesh computation. A pending computation is held in
 * _compute, which pairs the mesh task with an editor progress entry. OnInspectorGUI checks it on
 * each call and, once it is complete, hands the mesh to the sibling renderer component and
 * disposes it. If the inspector is disabled first, OnDisable attaches a continuation that does the
 * same hand-over on the editor thread. The current renderer mesh can also be saved as an asset.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEditor;

using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeBeamSweptVolume))]
    public class XdeBeamSweptVolumeInspector : Editor
    {
        /// <summary>
        /// Pairs a mesh task with an indefinite progress entry. Dispose waits for the task and then
        /// finishes the entry. This class calls it only after the task has completed, either when
        /// polled or from a continuation.
        /// </summary>
        private class ComputeSweptVolumeTask : IDisposable
        {
            public Task<Mesh> mesh;

            /// <summary>
            /// Id returned by Progress.Start, used for the later Report and Finish calls.
            /// </summary>
            private readonly int progress;

            public ComputeSweptVolumeTask()
            {
                mesh = null;
                progress = Progress.Start(
                    "XdeBeamSweptVolume",
                    "Computing beam trajectory swept volume",
                    Progress.Options.Indefinite);
            }

            public void UpdateProgress(float p)
            {
                Progress.Report(progress, p);
            }

            public void Dispose()
            {
                mesh?.Wait();
                Progress.Finish(progress);
            }
        }

        private ComputeSweptVolumeTask _compute;

        public XdeBeamSweptVolume SweptVolume => target as XdeBeamSweptVolume;

        /// <summary>
        /// Looked up with GetComponent on each access. It is null when no
        /// XdeBeamSweptVolumeRenderer is on the same GameObject.
        /// </summary>
        private XdeBeamSweptVolumeRenderer Renderer => SweptVolume.GetComponent<XdeBeamSweptVolumeRenderer>();

        private void OnDisable()
        {
            if (_compute == null)
                return;

            // The continuation captures local copies because _compute is cleared now and this
            // inspector may not exist when the task ends. The renderer is resolved now, while the
            // target is known to be alive.
            var compute = _compute;
            var renderer = SweptVolume != null ? Renderer : null;
            _compute = null;

            // The inspector may be gone before the computation ends, so the result is handed over
            // on the editor thread once the task completes.
            compute.mesh.ContinueWith(t =>
            {
                // A faulted or cancelled task delivers no mesh, but the progress entry is still
                // disposed.
                if (renderer != null && t.Status == TaskStatus.RanToCompletion)
                    renderer.SetSweptVolume(t.Result, true);
                compute.Dispose();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public override void OnInspectorGUI()
        {
            base.DrawDefaultInspector();

            // The inspector gets no callback from the task, so a finished result is picked up here
            // on a later GUI call.
            if (_compute != null && _compute.mesh.IsCompleted)
            {
                Renderer?.SetSweptVolume(_compute.mesh.Result, true);
                _compute.Dispose();
                _compute = null;
            }

            // This only warns; no value is changed here.
            if(SweptVolume.beam != null && SweptVolume.voxelRes > SweptVolume.beam.beamMaterial.radius)
                EditorGUILayout.HelpBox("voxelRes must be <= BeamRadius. Will use voxelRes=BeamRadius", MessageType.Warning);

            if (!XdeSceneInspector.IsPhysicActive)
                return;

            if(Renderer == null)
            {
                EditorGUILayout.HelpBox("An XdeBeamSweptVolumeRenderer is required to use an XdeBeamSweptVolume in Editor", MessageType.Info);
                // Undo.AddComponent makes adding the renderer undoable. The return skips the
                // remaining controls, which need a renderer.
                if(GUILayout.Button("Create XdeBeamSweptVolumeRenderer"))
                    Undo.AddComponent<XdeBeamSweptVolumeRenderer>(SweptVolume.gameObject);
                return;
            }

            // While a computation is pending, the record, compute and export buttons are all
            // disabled, so at most one task is started from here at a time.
            EditorGUI.BeginDisabledGroup(_compute != null);

            if (!SweptVolume.IsRecording)
            {
                OnInspectorGUI_DrawStartRecordButtons(
                    () => { SweptVolume.LaunchTrajectoryRecording(false); },
                    SweptVolume.HasRecord, 
                    () => { SweptVolume.LaunchTrajectoryRecording(true); });
            }
            else
            {
                OnInspectorGUI_DrawStopRecordButton(() => { SweptVolume.StopTrajectoryRecording(); });
            }

            // Compute is allowed only when a record exists and no recording is running. The
            // progress entry is started before the async call, whose task is then stored in the
            // wrapper.
            OnInspectorGUI_DrawComputeButton(SweptVolume.HasRecord && !SweptVolume.IsRecording, 
                () =>
                {
                    _compute = new ComputeSweptVolumeTask();
                    _compute.mesh = SweptVolume.ComputeTrajectorySweptVolumeMeshAsync();
                });

            // Export is enabled only when the renderer's MeshFilter holds a mesh.
            OnInspectorGUI_DrawExportButton(Renderer?.MeshFilter.sharedMesh != null,
                () =>
                {
                    var m = Renderer.MeshFilter.sharedMesh;
                    var path = EditorUtility.SaveFilePanel("Save Mesh Asset", "Assets/", m.name, "asset");

                    // Cancelling the save panel gives an empty path, which ends the action without
                    // saving.
                    if (string.IsNullOrEmpty(path))
                        return;

                    // AssetDatabase.CreateAsset expects a project-relative path such as
                    // Assets/name.asset, while the panel returns an absolute one.
                    path = FileUtil.GetProjectRelativePath(path);

                    AssetDatabase.CreateAsset(m, path);
                    AssetDatabase.SaveAssets();
                });

            EditorGUI.EndDisabledGroup();
        }

        private void OnInspectorGUI_DrawStartRecordButtons(Action recordButton, bool appendButtonEnabled, Action appendButton)
        {
            GUILayout.BeginHorizontal();

            // Record needs a beam assigned. Append instead depends on an earlier record, passed in
            // as appendButtonEnabled.
            EditorGUI.BeginDisabledGroup(SweptVolume.beam == null);
            if (GUILayout.Button(new GUIContent("Record trajectory", "Record robot trajectory, clear formerly saved trajectory")))
            {
                recordButton?.Invoke();
            }
            EditorGUI.EndDisabledGroup();
                            
            EditorGUI.BeginDisabledGroup(!appendButtonEnabled);
            if (GUILayout.Button(new GUIContent("Append trajectory", "Record robot trajectory, append to formerly saved trajectory")))
            {
                appendButton?.Invoke();
            }
            EditorGUI.EndDisabledGroup();

            GUILayout.EndHorizontal();
        }

        private void OnInspectorGUI_DrawStopRecordButton(Action stopButton)
        {
            if (GUILayout.Button("Stop recording"))
            {
                stopButton?.Invoke();
            }
        }

        /// <summary>
        /// Each drawing helper wraps its button in a disabled group and tolerates a null action.
        /// </summary>
        private void OnInspectorGUI_DrawComputeButton(bool computeButtonEnabled, Action computeButton)
        {
            EditorGUI.BeginDisabledGroup(!computeButtonEnabled);
            if(GUILayout.Button("Compute beam trajectory swept volume"))
            {
                computeButton?.Invoke();
            }
            EditorGUI.EndDisabledGroup();
        }

        private void OnInspectorGUI_DrawExportButton(bool exportButtonEnabled, Action exportButton)
        {
            EditorGUI.BeginDisabledGroup(!exportButtonEnabled);
            if(GUILayout.Button("Export mesh"))
            {
                exportButton?.Invoke();
            }
            EditorGUI.EndDisabledGroup();
        }
    }
}
