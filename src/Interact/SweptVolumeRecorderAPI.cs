using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Splines;
using RalmeTor.Core;

namespace Interact
{
    /// <summary>
    /// <para>
    ///  The SweptVolumeRecorderAPI provides a simple interface to control the recording and reading
    ///  of <see cref="XdeSweptVolume"/> files.
    ///  
    ///  The API operations are synchronized with XDE.
    ///  It means that control operations (like <see cref="StartRecording()"/>) are enqueued for the next time-step.
    /// 
    ///  <b> Needs to be initialized with an <see cref="XdeSweptVolume"/> with <see cref="SweptVolumeRecorderAPI.Init(XdeSweptVolume, bool)"/> within the Play mode
    ///  Otherwise the API might not behave as expected</b>
    /// </para>
    /// </summary>
    public static class SweptVolumeRecorderAPI
    {
        private static XdeSweptVolume m_sweptVolumeComponent;

        private static bool m_isRecording;
        private static bool m_hasRecord;
        private static bool m_hasVolumeComputed;

        /// <summary>
        /// Emitted when a swept volume is available for saving (e.g. after <see cref="ComputeSweptVolume"/>).
        /// Use <see cref="SaveSweptVolumeMeshAsPrefab"/> to trigger a save with the correct relative origin.
        /// </summary>
        public static event Action<XdeSweptVolume, Transform> AskSweptVolumeSave;

        #region API State
        /// <summary>
        /// Gets the current recording status
        /// </summary>
        /// <remarks>
        /// This is not a live state. The API method <see cref="StopRecording"/> is asynchronously invoked so the state
        /// might be out of sync sometimes
        /// </remarks>
        public static bool IsRecording => m_isRecording;

        /// <summary>
        /// Gets the current record status. If the traj has a record. 
        /// </summary>
        /// <remarks>
        /// This is not a live state. The API method <see cref="StopRecording"/> is asynchronously invoked so the state
        /// might be out of sync sometimes
        /// </remarks>
        public static bool HasRecord => m_hasRecord;

        /// <summary>
        /// Indicates whether a swept volume has been computed from the current trajectory.
        /// Set to true by <see cref="ComputeSweptVolume"/>.
        /// </summary>
        public static bool HasVolumeComputed => m_hasVolumeComputed;

        #endregion

        /// <summary>
        /// Forcefully resets the API state.
        /// <remarks> Internal use only, do not use.</remarks>
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void InitOnPlayMode()
        {
            // Runs at SubsystemRegistration so that static state from a previous play session in
            // the editor does not leak into the next one.
            m_sweptVolumeComponent = null;
            m_isRecording = false;
            m_hasRecord = false;
            m_hasVolumeComputed = false;
        }

        #region API Methods
        /// <summary>
        /// Places the swept volume recorder set-up in the scene: the shipped prefab holding the swept volume, its
        /// trajectory and the trajectory's line renderers.
        /// </summary>
        public static GameObject LoadSVRWindowPrefab()
        {
            GameObject l_recorder = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/SweptVolumeRecorder"));
            l_recorder.name = "SweptVolumeRecorder";
            return l_recorder;
        }

        /// <summary>
        /// <para> Sets the <see cref="XdeSweptVolume"/> component to be used by the API.</para>
        /// </summary>
        /// <param name="p_sweptVolumeComponent"> XdeSweptVolume to be controlled by this API. </param>
        /// <param name="p_override"> Indicate if it should override the current component (or log an
        /// error if this param is false).</param>
        /// <returns></returns>
        public static bool Init(XdeSweptVolume p_sweptVolumeComponent, bool p_override = false)
        {
            if (p_sweptVolumeComponent == null)
            {
                Debug.LogError("SweptVolumeAPI initialization failed: given XdeSweptVolume is null.");
                return false;
            }

            // Without p_override, a second Init is refused so another caller cannot silently take
            // over the recorder.
            if (m_sweptVolumeComponent != null)
            {
                if (p_override)
                {
                    m_sweptVolumeComponent = p_sweptVolumeComponent;
                    Debug.Log("Overriding XdeSweptVolume component");
                    return true;
                }
                else
                {
                    Debug.LogError("SweptVolumeAPI is already initialized. Use param p_override if you want to " +
                                   "override the XdeSweptVolume component.");
                    return false;
                }
            }
            
            m_sweptVolumeComponent = p_sweptVolumeComponent;
            return true;
        }

        /// <summary>
        /// Asynchronously invokes the XdeSweptVolume component method
        ///     <see cref="XdeSweptVolume.LaunchTrajectoryRecordingAsync"/> to start recording a trajectory
        /// </summary>
        public static async Task StartRecording()
        {
            if(CheckAPIState())
            {
                await m_sweptVolumeComponent.LaunchTrajectoryRecordingAsync(false);
                // The cached flags are copied from the component only after the awaited call, so
                // while a call is still pending the properties show the earlier values.
                m_isRecording = m_sweptVolumeComponent.IsRecording;
                m_hasRecord = m_sweptVolumeComponent.HasRecord;
            }
        }

        /// <summary>
        /// Asynchronously invokes the XdeSweptVolume component method
        ///     <see cref="XdeSweptVolume.StopTrajectoryRecordingAsync"/> to stop recording a trajectory
        /// </summary>
        public static async Task StopRecording()
        {
            if(CheckAPIState())
            {
                await m_sweptVolumeComponent.StopTrajectoryRecordingAsync();
                m_isRecording = m_sweptVolumeComponent.IsRecording;
                m_hasRecord = m_sweptVolumeComponent.HasRecord;
            }
        }

        /// <summary>
        /// Asynchronously invokes the XdeSweptVolume component method
        ///     <see cref="XdeSweptVolume.ComputeTrajectorySweptVolumeAsync"/> to compute the swept volume.
        /// </summary>
        public static async Task ComputeSweptVolume()
        {
            if(CheckAPIState())
            {
                await m_sweptVolumeComponent.ComputeTrajectorySweptVolumeAsync();
                m_isRecording = m_sweptVolumeComponent.IsRecording;
                // HasVolumeComputed is set even if the component produced no mesh, and it is never
                // cleared by StartRecording or SetTarget.
                m_hasVolumeComputed = true;
            }
        }

        /// <summary>
        /// Raises <see cref="AskSweptVolumeSave"/> (in the editor only) so the computed mesh can be saved as a prefab.
        /// </summary>
        /// <param name="p_origin"> Transform used as the relative origin for the mesh data. Pass the SVR object transform for correct placement. </param>
        public static void SaveSweptVolumeMeshAsPrefab(Transform p_origin = null)
        {
            // The save event is raised only in the editor; in a player build this call does
            // nothing.
            if (CheckAPIState() && Application.isEditor)
                AskSweptVolumeSave?.Invoke(m_sweptVolumeComponent, p_origin);
        }

        /// <summary>
        /// Asynchronously sets the target <see cref="XdeBody"/> of the <see cref="XdeSweptVolume"/> component.
        /// </summary>
        /// <param name="p_target"> Target </param>
        /// <returns></returns>
        public static async Task SetTarget(XdeBody p_target)
        {
            if(CheckAPIState())
            {
                await m_sweptVolumeComponent.SetTargetAsync(p_target);
                // A new target invalidates the previous trajectory, so HasRecord is cleared while
                // IsRecording is left as it was.
                m_hasRecord = false;
            }
        }

        private static bool CheckAPIState()
        {
            // The Play-mode check comes first because the static component reference is meaningful
            // only while playing.
            if (!Application.isPlaying)
            {
                Debug.LogError("You can only use SweptVolumeRecorderAPI in Play mode.");
                return false;
            }

            if (m_sweptVolumeComponent == null)
            {
                Debug.LogError("The SweptVolumeAPI is not initialized. Use Init() method first.");
                return false;
            }

            return true;
        }
        #endregion
    }
}
