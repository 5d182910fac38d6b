/*
 * An editor window that lets the user pick an Xde body as the target of an XdeSweptVolume, record
 * its motion in play mode, compute a swept volume from that recording and save it as a prefab.
 * OnEnable loads a UXML layout, finds or loads the XdeSweptVolume and its SweptVolumeTrajectory,
 * wires the UI callbacks and subscribes to scene, undo and play-mode events, which OnDisable
 * removes. In edit mode, field changes write straight to the component under Undo. In play mode,
 * targeting, recording, computing and saving go through SweptVolumeRecorderAPI. After a rigid-body
 * recording, a ghost copy replays the stored poses, stepped by a slider and eased toward each
 * sample in Update.
 */
using System.Threading.Tasks;
using Interact;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using RalmeTor.Core;

namespace InteractEditor
{
    /// <summary>
    /// Window state lives in these fields. UpdateButtonClickability rebuilds button visibility and
    /// enabled state from them and from the API flags, so it is rerun after every state change.
    /// </summary>
    public class SweptVolumeRecorderWindow : EditorWindow
    {
        private VisualElement m_root;
        private VisualTreeAsset m_visualTreeAsset;

        /// <summary>
        /// Kind of body the target is. RIGIDBODY shows the voxel field and the chain toggle, BEAM
        /// shows only the voxel field, and NONE hides both and blocks recording.
        /// </summary>
        private enum TargetType { NONE, RIGIDBODY, BEAM };
        private TargetType m_targetType;

        /// <summary>
        /// Component being configured: the first one found in the scene, or the one on the prefab
        /// returned by SweptVolumeRecorderAPI.LoadSVRWindowPrefab when the scene has none.
        /// </summary>
        private XdeSweptVolume m_sweptVolume;
        private SweptVolumeTrajectory m_trajectory;
        private GameObject m_selection;
        
        /// <summary>
        /// Serialized so Unity keeps it when it serializes the window. SyncUIWithBehaviour and
        /// ActiveSceneChanged push it back into the origin field.
        /// </summary>
        [SerializeField] private Transform m_origin;

        private string m_savedPrefabPath;
        /// <summary>
        /// Set by SavePrefab and cleared after each computation. DisplaySavePrefabDialog reads it
        /// on leaving play mode to decide whether to ask about saving.
        /// </summary>
        private bool m_prefabSaved = false;

        /// <summary>
        /// Instantiated copy of the rigid-body target, used only for replay. Update and
        /// SetPlayerSlider do nothing while it is null or destroyed.
        /// </summary>
        private GameObject m_ghostTarget;

        /// <summary>
        /// Loop flag for PlayTrajectory. Cleared by PauseTrajectory and ResetPlayback to end the
        /// loop.
        /// </summary>
        private bool m_playbackPlaying = false;
        /// <summary>
        /// Wall-clock length of the last recording, read by StopRecording and InitPlayback for
        /// their labels. StartRecording resets it, so recordings do not accumulate.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch m_trajectoryStopwatch = new();

        private ObjectField m_targetField;
        private ObjectField m_originField;
        private Button m_startRecordingButton;
        private Button m_stopRecordingButton;
        private VisualElement m_trajectoryInfoFeedback;
        private Button m_replayTrajectoryButton;
        private VisualElement m_trajectoryPlayer;
        private Button m_playPauseTrajectoryButton;
        private SliderInt m_trajectoryPlayerSlider;
        private Label m_trajectoryDurationLabel;
        private FloatField m_voxelResField;
        private VisualElement m_voxelResWarning;
        private Toggle m_includeChainToggle;
        private Button m_computeSweptVolumeButton;
        private Button m_savePrefabButton;
        private VisualElement m_computationFeedback;
        private VisualElement m_prefabSavedFeedback;
        private Label m_prefabSavedFeedbackText;
        private Button m_locatePrefabButton;
        private Label m_trajectoryLengthLabel;

        /// <summary>
        /// Drives picking for the target field and calls OnPicking so the window repaints.
        /// OnDisable stops any picking still in progress.
        /// </summary>
        private InteractEditor.UI.Utils.ObjectFieldPickerController m_targetPickerController;

        /// <summary>
        /// GetWindow returns the open window or creates one. This overload returns it to the
        /// caller.
        /// </summary>
        public static SweptVolumeRecorderWindow OpenWindow()
        {
            SweptVolumeRecorderWindow wnd = GetWindow<SweptVolumeRecorderWindow>();
            wnd.titleContent = new GUIContent("Swept Volume Recorder");

            return wnd;
        }

        /// <summary>
        /// Opens or focuses the same window with the same title, without returning it.
        /// </summary>
        public static void OpenWindow(GameObject p_selectedObject)
        {
            SweptVolumeRecorderWindow wnd = GetWindow<SweptVolumeRecorderWindow>();
            wnd.titleContent = new GUIContent("Swept Volume Recorder");
        }

        private void OnEnable()
        {
            m_root = rootVisualElement;

            // The layout must be cloned into the root before the Q lookups below, since they find
            // elements by name in this cloned tree.
            m_visualTreeAsset = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>("Assets/INTERACT/00_CORE/Editor/UI/Windows/SweptVolumeRecorder/SweptVolumeRecorderWindow.uxml");

            m_visualTreeAsset.CloneTree(m_root);

            m_sweptVolume = FindFirstObjectByType<XdeSweptVolume>();

            if (m_sweptVolume == null)
            {
                // Fallback when the scene has no XdeSweptVolume: the component comes from the
                // prefab the API loads.
                GameObject prefab = SweptVolumeRecorderAPI.LoadSVRWindowPrefab();
                m_sweptVolume = prefab.GetComponent<XdeSweptVolume>();
            }

            m_trajectory = m_sweptVolume.GetComponent<SweptVolumeTrajectory>();

            // Turned on every time the window is enabled, whatever value the component held.
            m_sweptVolume.interpolateTrajectory = true;

            m_targetField = m_root.Q<ObjectField>("TargetField");
            m_targetField.RegisterValueChangedCallback(SetTargetType);

            m_targetPickerController = new InteractEditor.UI.Utils.ObjectFieldPickerController(m_targetField, OnPicking, null, null);

            m_originField = m_root.Q<ObjectField>("OriginField");
            m_originField.RegisterValueChangedCallback(SetOrigin);

            m_voxelResField = m_root.Q<FloatField>("VoxelResField");
            m_voxelResField.RegisterValueChangedCallback(SetVoxelResolution);

            m_includeChainToggle = m_root.Q<Toggle>("IncludeChainToggle");
            m_includeChainToggle.RegisterValueChangedCallback(SetKinematicChainInclusion);

            m_voxelResWarning = m_root.Q<VisualElement>("VoxelResWarning");

            m_startRecordingButton = m_root.Q<Button>("StartRecordingButton");
            m_startRecordingButton.clicked += StartRecording;

            m_stopRecordingButton = m_root.Q<Button>("StopRecordingButton");
            m_stopRecordingButton.clicked += StopRecording;

            m_computeSweptVolumeButton = m_root.Q<Button>("ComputeSweptVolumeButton");
            m_computeSweptVolumeButton.clicked += ComputeSweptVolume;

            m_savePrefabButton = m_root.Q<Button>("SavePrefabButton");
            m_savePrefabButton.clicked += SavePrefab;

            m_computationFeedback = m_root.Q<VisualElement>("ComputationFeedback");
            m_prefabSavedFeedback = m_root.Q<VisualElement>("PrefabSavedFeedback");
            m_trajectoryInfoFeedback = m_root.Q<VisualElement>("TrajectoryInfoFeedback");
            m_prefabSavedFeedbackText = m_root.Q<Label>("PrefabSavedFeedbackText");

            m_locatePrefabButton = m_root.Q<Button>("LocatePrefabButton");
            m_locatePrefabButton.clicked += LocatePrefab;

            m_trajectoryLengthLabel = m_root.Q<Label>("TrajectoryLengthLabel");

            m_replayTrajectoryButton = m_root.Q<Button>("ReplayTrajectoryButton");
            m_replayTrajectoryButton.clicked += InitPlayback;

            m_trajectoryPlayer = m_root.Q<VisualElement>("TrajectoryPlayer");
            m_playPauseTrajectoryButton = m_root.Q<Button>("PlayPauseTrajectoryButton");
            m_trajectoryPlayerSlider = m_root.Q<SliderInt>("TrajectoryPlayerSlider");
            m_trajectoryPlayerSlider.RegisterValueChangedCallback(SetPlayerSlider);
            m_trajectoryDurationLabel = m_root.Q<Label>("TrajectoryDurationLabel");

            // Each handler is removed before it is added. Removing an absent delegate does
            // nothing, so re-enabling the window never subscribes it twice.
            SceneManager.activeSceneChanged -= ActiveSceneChanged;
            SceneManager.activeSceneChanged += ActiveSceneChanged;
            UnityEditor.SceneManagement.EditorSceneManager.activeSceneChangedInEditMode -= ActiveSceneChanged; ;
            UnityEditor.SceneManagement.EditorSceneManager.activeSceneChangedInEditMode += ActiveSceneChanged;
            Undo.undoRedoPerformed -= SyncUIWithBehaviour;
            Undo.undoRedoPerformed += SyncUIWithBehaviour;

            // In edit mode this runs SetTargetType synchronously, which sets m_targetType. The two
            // calls below read that value.
            SyncUIWithBehaviour();

            UpdateButtonClickability();

            SetFieldsVisibility();

            EditorApplication.playModeStateChanged -= UpdateInterface;
            EditorApplication.playModeStateChanged += UpdateInterface;
        }

        private void OnDisable()
        {
            m_targetPickerController.StopPicking();

            SceneManager.activeSceneChanged -= ActiveSceneChanged;
            UnityEditor.SceneManagement.EditorSceneManager.activeSceneChangedInEditMode -= ActiveSceneChanged;
            Undo.undoRedoPerformed -= SyncUIWithBehaviour;
            EditorApplication.playModeStateChanged -= UpdateInterface;
        }

        /// <summary>
        /// Repaints on every picking change, whatever the flag says.
        /// </summary>
        private void OnPicking(bool e)
        {
            Repaint();
        }

        /// <summary>
        /// Reacts to play-mode transitions. On entering play or edit mode, SafeInit is deferred
        /// through delayCall instead of running inside this callback. On ExitingPlayMode the editor
        /// is still playing, so the save dialog can still reach the API before playback is torn
        /// down.
        /// </summary>
        private void UpdateInterface(PlayModeStateChange p_playModeState)
        {
            if (p_playModeState == PlayModeStateChange.EnteredPlayMode)
            {
                EditorApplication.delayCall += SafeInit;

                UpdateButtonClickability();
            }
            else if (p_playModeState == PlayModeStateChange.ExitingPlayMode)
            {
                DisplaySavePrefabDialog();

                ResetPlayback();

                m_trajectoryInfoFeedback.style.display = DisplayStyle.None;
            }
            else if (p_playModeState == PlayModeStateChange.EnteredEditMode)
            {
                EditorApplication.delayCall += SafeInit;

                UpdateButtonClickability();
            }
        }

        /// <summary>
        /// Re-acquires the component after a mode change. Unity's == null is true for destroyed
        /// objects, so a stale reference triggers a new scene search. The UI is then resynced, and
        /// in play mode the API is initialised with the component.
        /// </summary>
        private void SafeInit()
        {
            if (m_sweptVolume == null)
            {
                m_sweptVolume = FindFirstObjectByType<XdeSweptVolume>();

                if (m_sweptVolume == null)
                {
                    Debug.LogWarning("No XdeSweptVolume found in scene. Close and reopen the Swept Volume Recorder Window to add one.");
                }
                else
                {
                    m_trajectory = m_sweptVolume.GetComponent<SweptVolumeTrajectory>();
                }
            }
            else
            {
                m_trajectory = m_sweptVolume.GetComponent<SweptVolumeTrajectory>();
            }

            SyncUIWithBehaviour();

            SetFieldsVisibility();

            if (EditorApplication.isPlaying)
            {
                SweptVolumeRecorderAPI.Init(m_sweptVolume, true);
            }
        }

        /// <summary>
        /// Advances the slider by one step per timeStep until m_playbackPlaying is cleared, and
        /// swaps the button's handler to PauseTrajectory. The modulo wraps at the end: with
        /// highValue 9, the value goes 9 → (9 + 1) % 10 = 0. Each slider change reaches
        /// SetPlayerSlider, and Update eases the ghost toward the new sample.
        /// </summary>
        private async void PlayTrajectory()
        {
            if (m_sweptVolume.target is not XdeRigidBody) return;

            m_playPauseTrajectoryButton.clicked -= PlayTrajectory;
            m_playPauseTrajectoryButton.clicked += PauseTrajectory;

            m_playbackPlaying = true;
            while (m_playbackPlaying)
            {
                m_trajectoryPlayerSlider.value = (m_trajectoryPlayerSlider.value + 1) % (m_trajectoryPlayerSlider.highValue + 1);
                await Task.Delay(m_trajectory.timeStep);
            }
        }

        /// <summary>
        /// Swaps the button back to PlayTrajectory and clears the flag. The running loop exits at
        /// its next check, after its current delay.
        /// </summary>
        private void PauseTrajectory()
        {
            if (m_sweptVolume.target is not XdeRigidBody) return;

            m_playPauseTrajectoryButton.clicked -= PauseTrajectory;
            m_playPauseTrajectoryButton.clicked += PlayTrajectory;

            m_playbackPlaying = false;
        }

        /// <summary>
        /// Each editor update moves the ghost 10% of the remaining distance toward the pose at the
        /// slider index. For example, 1 m away becomes 0.9 m after one update and 0.81 m after two,
        /// so motion looks smooth but lags the slider.
        /// </summary>
        private void Update()
        {
            if (m_ghostTarget)
            {
                m_ghostTarget.transform.position = Vector3.Lerp(m_ghostTarget.transform.position, m_trajectory.RigidBodyPositions[m_trajectoryPlayerSlider.value], 0.1f);
                m_ghostTarget.transform.rotation = Quaternion.Slerp(m_ghostTarget.transform.rotation, m_trajectory.RigidBodyRotations[m_trajectoryPlayerSlider.value], 0.1f);
            }
        }

        // Callbacks
        private void SetTargetType(ChangeEvent<Object> p_changeEvent)
        {
            // Recorded before the change so Undo restores the previous target. The undo then fires
            // SyncUIWithBehaviour, which reapplies it to the UI.
            Undo.RecordObject(m_sweptVolume, "Change XdeSweptVolume target");

            // The "as" cast yields null for any object that is not an XdeBody, which lands in the
            // NONE branch.
            SetTargetType(p_changeEvent.newValue as XdeBody);

            // Edit-mode changes mark the scene dirty so they are saved with it.
            if (!EditorApplication.isPlaying)
            {
                UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            }
        }

        /// <summary>
        /// Classifies the body and applies it. In edit mode it writes the component directly. In
        /// play mode it awaits the API, setting m_targetType before the await but refreshing
        /// visibility and buttons only after it. An unsupported body clears both the field and the
        /// target.
        /// </summary>
        private async void SetTargetType(XdeBody p_body)
        {
            if (!Application.isPlaying)
            {
                if (p_body is XdeRigidBody xdeRigidBody)
                {
                    m_targetType = TargetType.RIGIDBODY;
                    m_sweptVolume.target = xdeRigidBody;
                }
                else if (p_body is XdeCircularBeam xdeCircularBeam)
                {
                    m_targetType = TargetType.BEAM;
                    m_sweptVolume.target = xdeCircularBeam;
                }
                else
                {
                    m_targetType = TargetType.NONE;
                    // Cleared without notifying, so the change callback does not fire again.
                    m_targetField.SetValueWithoutNotify(null);
                    m_sweptVolume.target = null;
                }
            }
            else
            {
                if (p_body is XdeRigidBody xdeRigidBody)
                {
                    m_targetType = TargetType.RIGIDBODY;

                    await SweptVolumeRecorderAPI.SetTarget(xdeRigidBody);
                }
                else if (p_body is XdeCircularBeam xdeCircularBeam)
                {
                    m_targetType = TargetType.BEAM;

                    await SweptVolumeRecorderAPI.SetTarget(xdeCircularBeam);
                }
                else
                {
                    m_targetType = TargetType.NONE;

                    await SweptVolumeRecorderAPI.SetTarget(null);
                }
            }

            SetFieldsVisibility();

            UpdateButtonClickability();
        }

        /// <summary>
        /// Only a Transform is kept. Null or any other object leaves the previous origin in place.
        /// </summary>
        private void SetOrigin(ChangeEvent<Object> p_changeEvent)
        {
            if (p_changeEvent.newValue is Transform newOrigin)
            {
                m_origin = newOrigin;
            }
        }

        private void SetVoxelResolution(ChangeEvent<float> p_changeEvent)
        {
            Undo.RecordObject(m_sweptVolume, "Change XdeSweptVolume Voxel Resolution");

            // For a beam, the stored resolution is capped at the beam radius. With radius 0.005
            // and 0.01 entered, 0.005 is stored and the warning shows, while the field still reads
            // 0.01.
            if (m_targetType == TargetType.BEAM)
            {
                m_sweptVolume.voxelRes = CheckBeamRadius();
            }
            else
            {
                m_sweptVolume.voxelRes = p_changeEvent.newValue;
            }

            if (!EditorApplication.isPlaying)
            {
                UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            }
        }

        private void SetKinematicChainInclusion(ChangeEvent<bool> p_changeEvent)
        {
            Undo.RecordObject(m_sweptVolume, "Toggle XdeSweptVolume Kinematic Chain Inclusion");

            // The toggle is inverted: checked means include the chain, so onlyConsiderTopPart
            // becomes false.
            m_sweptVolume.onlyConsiderTopPart = !p_changeEvent.newValue;

            if (!EditorApplication.isPlaying)
            {
                UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
            }
        }

        private void SetPlayerSlider(ChangeEvent<int> p_changeEvent)
        {
            if (!m_ghostTarget) return;

            // Index 0 snaps the ghost instead of easing it. The early return also keeps a wrap
            // from last frame to 0 (for example 9 → 0, a step of -9) from pausing playback below.
            if (p_changeEvent.newValue == 0)
            {
                m_ghostTarget.transform.position = m_trajectory.RigidBodyPositions[0];
                m_ghostTarget.transform.rotation = m_trajectory.RigidBodyRotations[0];
                return;
            }

            // Pause if we try to jump between frames
            if (m_playbackPlaying && (p_changeEvent.newValue - p_changeEvent.previousValue) != 1)
            {
                // Any step other than +1 during playback, such as a drag on the slider, pauses the
                // loop.
                PauseTrajectory();
            }
        }
        
        // On button pressed
        private async void StartRecording()
        {
            // Destroys any ghost and hides the player before a new recording replaces the
            // trajectory.
            ResetPlayback();

            m_trajectoryStopwatch.Reset();
            m_trajectoryInfoFeedback.style.display = DisplayStyle.None;

            await SweptVolumeRecorderAPI.StartRecording();

            // The trajectory and stopwatch start only after the API call finishes, so its time is
            // not counted in the recording length.
            m_trajectory.StartRecording(m_sweptVolume.target);
            m_trajectoryStopwatch.Start();

            DisplayRecordMode(true);

            UpdateButtonClickability();
        }

        private async void StopRecording()
        {
            // Stopped in the reverse order of StartRecording: the API first, then the trajectory
            // and the stopwatch.
            await SweptVolumeRecorderAPI.StopRecording();

            m_trajectory.StopRecording();
            m_trajectoryStopwatch.Stop();

            SetTrajectoryInfoFeeback(m_trajectoryStopwatch.ElapsedMilliseconds);


            DisplayRecordMode(false);

            // Replay is offered only for rigid bodies, since playback reads RigidBodyPositions and
            // RigidBodyRotations.
            if (m_targetType is TargetType.RIGIDBODY)
            {
                m_replayTrajectoryButton.style.display = DisplayStyle.Flex;
            }
            
            UpdateButtonClickability();
        }

        private async void ComputeSweptVolume()
        {
            // Disabled while the computation is awaited so it cannot be started twice.
            // UpdateButtonClickability re-enables it from the API state.
            m_computeSweptVolumeButton.SetEnabled(false);

            m_computationFeedback.style.display = DisplayStyle.Flex;

            await SweptVolumeRecorderAPI.ComputeSweptVolume();

            // A fresh volume counts as unsaved, so leaving play mode will prompt again.
            m_prefabSaved = false;

            UpdateButtonClickability();

            m_computationFeedback.style.display = DisplayStyle.None;
        }

        private void SavePrefab()
        {
            m_prefabSaved = true;
            // Subscribed before the save call so the PrefabSaved event is not missed. The flag is
            // set at once, before the event arrives.
            SweptVolumeSaver.PrefabSaved += PrefabSaved;

            SweptVolumeRecorderAPI.SaveSweptVolumeMeshAsPrefab(m_originField.value as Transform);
        }

        /// <summary>
        /// Unsubscribes itself so each click handles exactly one event. It stores the path for
        /// LocatePrefab and shows it for five seconds.
        /// </summary>
        private async void PrefabSaved(string p_prefabPath)
        {
            SweptVolumeSaver.PrefabSaved -= PrefabSaved;

            m_prefabSavedFeedbackText.text = p_prefabPath;

            m_prefabSavedFeedback.style.display = DisplayStyle.Flex;
            m_savedPrefabPath = p_prefabPath;

            await Task.Delay(5000);

            m_prefabSavedFeedback.style.display = DisplayStyle.None;
        }

        private void LocatePrefab()
        {
            // Highlights the last saved prefab in the Project window by loading it from the stored
            // path.
            EditorGUIUtility.PingObject(AssetDatabase.LoadAssetAtPath<GameObject>(m_savedPrefabPath));
        }

        /// <summary>
        /// Sets up replay for a rigid body. The slider runs from 0 to Count - 1, and the ghost
        /// starts at the first pose. Duration example: 83456 ms gives totalSeconds 83, so minutes
        /// 1, seconds 23 and centiseconds 456 / 10 = 45, shown as 1:23"45.
        /// </summary>
        private void InitPlayback()
        {
            if (m_sweptVolume.target is not XdeRigidBody) return;

            m_replayTrajectoryButton.style.display = DisplayStyle.None;

            m_trajectoryPlayer.style.display = DisplayStyle.Flex;

            m_playPauseTrajectoryButton.clicked += PlayTrajectory;

            m_trajectoryPlayerSlider.highValue = m_trajectory.RigidBodyPositions.Count - 1;

            m_ghostTarget = Instantiate(m_sweptVolume.target.gameObject);

            m_trajectoryPlayerSlider.value = 0;
            m_ghostTarget.transform.position = m_trajectory.RigidBodyPositions[0];
            m_ghostTarget.transform.rotation = m_trajectory.RigidBodyRotations[0];

            long totalRecordTime = m_trajectoryStopwatch.ElapsedMilliseconds;
            long totalSeconds = totalRecordTime / 1000;

            int minutes = (int)totalSeconds / 60;
            int seconds = (int)totalSeconds % 60;
            int centiSeconds = (int)m_trajectoryStopwatch.ElapsedMilliseconds % 1000 / 10;

            m_trajectoryDurationLabel.text = $"{minutes}:{seconds:00}\"{centiSeconds:00}";
        }

        private void ResetPlayback()
        {
            // Both handlers are removed because either one may be attached, depending on whether
            // playback was running.
            m_playPauseTrajectoryButton.clicked -= PlayTrajectory;
            m_playPauseTrajectoryButton.clicked -= PauseTrajectory;

            m_playbackPlaying = false;

            m_replayTrajectoryButton.style.display = DisplayStyle.None;

            m_trajectoryPlayer.style.display = DisplayStyle.None;

            if (m_ghostTarget)
            {
                Destroy(m_ghostTarget);
            }
        }

        /// <summary>
        /// Returns the smaller of the beam radius and the field value, and shows the warning only
        /// when the radius is smaller. It casts the component target and the field value to
        /// XdeCircularBeam, so it expects a beam target.
        /// </summary>
        private float CheckBeamRadius()
        {
            XdeCircularBeam xdeCircularBeam = m_sweptVolume.target as XdeCircularBeam;

            if (xdeCircularBeam.beamMaterial.radius < m_voxelResField.value)
            {
                m_voxelResWarning.style.display = DisplayStyle.Flex;
                
                return (float)(m_targetField.value as XdeCircularBeam).beamMaterial.radius;

            }
            else
            {
                m_voxelResWarning.style.display = DisplayStyle.None;

                return m_voxelResField.value;
            }
        }

        // Window UI
        public void SyncUIWithBehaviour()
        {
            // Copies component values into the fields without notifying, so no Undo records or
            // scene-dirty marks result. In edit mode, SetTargetType then recomputes m_targetType,
            // visibility and buttons from the target.
            if (m_sweptVolume != null)
            {
                m_targetField.SetValueWithoutNotify(m_sweptVolume.target);
                m_originField.SetValueWithoutNotify(m_origin);
                m_voxelResField.SetValueWithoutNotify(m_sweptVolume.voxelRes);
                // Inverse of the mapping in SetKinematicChainInclusion.
                m_includeChainToggle.SetValueWithoutNotify(!m_sweptVolume.onlyConsiderTopPart);

                if (!Application.isPlaying)
                {
                    SetTargetType(m_sweptVolume.target);
                }
            }
        }

        private void SetFieldsVisibility()
        {
            if (m_targetType == TargetType.RIGIDBODY)
            {
                m_voxelResField.style.display = DisplayStyle.Flex;
                m_includeChainToggle.style.display = DisplayStyle.Flex;

                m_voxelResWarning.style.display = DisplayStyle.None;
            }
            else if (m_targetType == TargetType.BEAM)
            {
                m_voxelResField.style.display = DisplayStyle.Flex;
                m_includeChainToggle.style.display = DisplayStyle.None;

                // For beams, visibility also recomputes the radius warning from the current field
                // value.
                CheckBeamRadius();
            }
            else
            {
                m_voxelResField.style.display = DisplayStyle.None;
                m_includeChainToggle.style.display = DisplayStyle.None;

                m_voxelResWarning.style.display = DisplayStyle.None;
            }
        }
        
        /// <summary>
        /// Starts from every button visible but disabled, then enables per state. With no play mode
        /// or no target, Start is shown but disabled and Stop is hidden. When playing and idle,
        /// Start is enabled and Compute too if a record exists. While recording, Stop is enabled,
        /// Start is hidden and the target field is locked. Save follows HasVolumeComputed alone.
        /// </summary>
        private void UpdateButtonClickability()
        {
            m_startRecordingButton.style.display = DisplayStyle.Flex;
            m_stopRecordingButton.style.display = DisplayStyle.Flex;

            m_startRecordingButton.SetEnabled(false);
            m_stopRecordingButton.SetEnabled(false);
            m_computeSweptVolumeButton.SetEnabled(false);
            m_savePrefabButton.SetEnabled(false);

            // Disable everything if not in play mode
            if (!Application.isPlaying || m_targetType is TargetType.NONE)
            {
                m_stopRecordingButton.style.display = DisplayStyle.None;

                return;
            }

            if (!SweptVolumeRecorderAPI.IsRecording)
            {
                m_targetField.SetEnabled(true);
                m_startRecordingButton.SetEnabled(true);
                m_stopRecordingButton.style.display = DisplayStyle.None;

                if (SweptVolumeRecorderAPI.HasRecord)
                {
                    m_computeSweptVolumeButton.SetEnabled(true);
                }
            }
            else
            {
                m_targetField.SetEnabled(false);
                m_stopRecordingButton.SetEnabled(true);
                m_startRecordingButton.style.display = DisplayStyle.None;
            }

            if (SweptVolumeRecorderAPI.HasVolumeComputed)
            {
                m_savePrefabButton.SetEnabled(true);
            }
        }

        /// <summary>
        /// Marks recording by giving every open GameView and SceneView window a 3-pixel red border
        /// with 5-pixel corners. It matches them by type name and restores clear, zero-width
        /// borders when recording ends.
        /// </summary>
        private void DisplayRecordMode(bool p_isRecording)
        {
            foreach (EditorWindow editorWindow in Resources.FindObjectsOfTypeAll<EditorWindow>())
            {
                if (editorWindow.GetType().Name == "GameView" || editorWindow.GetType().Name == "SceneView")
                {
                    if (p_isRecording)
                    {
                        editorWindow.rootVisualElement.style.borderBottomColor = Color.red;
                        editorWindow.rootVisualElement.style.borderTopColor = Color.red;
                        editorWindow.rootVisualElement.style.borderRightColor = Color.red;
                        editorWindow.rootVisualElement.style.borderLeftColor = Color.red;

                        editorWindow.rootVisualElement.style.borderBottomWidth = 3f;
                        editorWindow.rootVisualElement.style.borderTopWidth = 3f;
                        editorWindow.rootVisualElement.style.borderRightWidth = 3f;
                        editorWindow.rootVisualElement.style.borderLeftWidth = 3f;

                        editorWindow.rootVisualElement.style.borderBottomLeftRadius = 5f;
                        editorWindow.rootVisualElement.style.borderBottomRightRadius = 5f;
                        editorWindow.rootVisualElement.style.borderTopLeftRadius = 5f;
                        editorWindow.rootVisualElement.style.borderTopRightRadius = 5f;
                    }
                    else
                    {
                        editorWindow.rootVisualElement.style.borderBottomColor = Color.clear;
                        editorWindow.rootVisualElement.style.borderTopColor = Color.clear;
                        editorWindow.rootVisualElement.style.borderRightColor = Color.clear;
                        editorWindow.rootVisualElement.style.borderLeftColor = Color.clear;

                        editorWindow.rootVisualElement.style.borderBottomWidth = 0f;
                        editorWindow.rootVisualElement.style.borderTopWidth = 0f;
                        editorWindow.rootVisualElement.style.borderRightWidth = 0f;
                        editorWindow.rootVisualElement.style.borderLeftWidth = 0f;

                        editorWindow.rootVisualElement.style.borderBottomLeftRadius = 0f;
                        editorWindow.rootVisualElement.style.borderBottomRightRadius = 0f;
                        editorWindow.rootVisualElement.style.borderTopLeftRadius = 0f;
                        editorWindow.rootVisualElement.style.borderTopRightRadius = 0f;
                    }
                }
            }
        }

        private void SetTrajectoryInfoFeeback(long p_ellapsedMilliseconds)
        {
            m_trajectoryInfoFeedback.style.display = DisplayStyle.Flex;

            // Milliseconds are shown as seconds with two decimals, so 1500 becomes 1.50 second(s).
            m_trajectoryLengthLabel.text = "Recording time: " + (p_ellapsedMilliseconds / 1000f).ToString("0.00") + " second(s)";
        }

        private void DisplaySavePrefabDialog()
        {
            // Prompts only when a volume exists and SavePrefab has not run since it was computed.
            // Saving from the dialog passes a null origin.
            if (SweptVolumeRecorderAPI.HasVolumeComputed && !m_prefabSaved)
            {
                if (EditorUtility.DisplayDialog("INTERACT - Swept volume", "A swept volume has been computed but the associated mesh has not been saved. If you want to keep seeing it after you quit PlayMode, you have to save it. Do you want to save it?", "Yes", "No"))
                {
                    SweptVolumeRecorderAPI.SaveSweptVolumeMeshAsPrefab(null);
                }
            }
        }

        private void ActiveSceneChanged(Scene p_oldScene, Scene p_newScene)
        {
            // Re-finds the component in the new scene. If there is none, the fields reset to
            // defaults: no target, voxel size 0.01, chain unchecked, and the origin kept.
            m_sweptVolume = FindFirstObjectByType<XdeSweptVolume>();

            if (m_sweptVolume == null)
            {
                m_targetField.SetValueWithoutNotify(null);
                m_originField.SetValueWithoutNotify(m_origin);
                m_voxelResField.SetValueWithoutNotify(0.01f);
                m_includeChainToggle.SetValueWithoutNotify(false);
            }
            else
            {
                SyncUIWithBehaviour();
            }
        }
    }
}
