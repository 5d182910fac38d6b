using System;
using UnityEngine;
using UnityEngine.XR.Management;

namespace Interact
{
    /// <summary>
    /// <para>
    /// Centralized runtime API for XR passthrough (AR) mode.
    /// </para>
    ///
    /// <para>
    /// Enabling AR mode snapshots the main and screenshot cameras of the registered <see cref="PlayerInfo"/>,
    /// makes them clear to a transparent solid color without HDR, and disables every active
    /// <see cref="EnvironmentRoot"/> in the scene. Disabling AR mode restores the snapshot.
    /// </para>
    /// </summary>
    public static class Passthrough
    {
        #region Private Attributes

        /// <summary>
        /// True if passthrough (AR) mode is active.
        /// </summary>
        private static bool s_passthroughEnabled = false;
        /// <summary>
        /// Snapshot of camera and environment state captured before enabling AR, used to restore on disable.
        /// </summary>
        private static State s_state;
        /// <summary>
        /// Player info registered through <see cref="PlayerInfo"/>.
        /// </summary>
        private static PlayerInfo s_playerInfo;

        #endregion

        /// <summary>
        /// <para> Events invoked on new value of attribute <see cref="PassthroughEnabled"/>. </para>
        /// </summary>
        public static event Action<bool> OnToggle;

        #region Public methods

        /// <summary>
        /// <para> Activates or deactivates the AR mode. </para>
        /// </summary>
        /// <returns> True if AR mode is activated, false otherwise. </returns>
        public static bool Toggle()
        {
            // Toggle returns the new mode, so callers can update UI from the return value without
            // reading PassthroughEnabled again.
            if (PassthroughEnabled)
            {
                Disable();
                return false;
            }
            Enable();
            return true;
        }

        /// <summary>
        /// <para> Call this method to enable the AR mode. </para>
        /// </summary>
        public static void Enable()
        {
            // Enabling twice must not take a second snapshot, or the snapshot would hold the
            // passthrough camera settings and the restore would keep the scene transparent.
            if (PassthroughEnabled)
                return;

            if (s_playerInfo == null)
            {
                Debug.LogError("Passthrough Enable called without PlayerInfo");
                return;
            }

            // A snapshot left over from an earlier enable is reused, because Disable clears it
            // only after it has restored everything.
            if (s_state == null)
                s_state = State.Snapshot(s_playerInfo);

            if (s_state == null)
                return;

            // The flag is set, and OnToggle raised, before the cameras and environments change, so
            // listeners run while the scene still shows the old look.
            PassthroughEnabled = true;
            s_state.ApplyPassthrough();
        }

        /// <summary>
        /// <para> Call this method to disable the AR mode. </para>
        /// </summary>
        public static void Disable()
        {
            // Without a snapshot there is nothing to restore, so the flag is left as it is rather
            // than reporting a disabled state that the scene does not show.
            if (!s_passthroughEnabled || s_state == null)
                return;

            PassthroughEnabled = false;
            s_state.Restore();
            // The snapshot is dropped so the next Enable captures fresh camera settings and the
            // environment roots that are active at that moment.
            s_state = null;
        }

        #endregion

        #region Private
        /// <summary>
        /// <para> Attribute used to access the value and an event  </para>
        /// </summary>
        public static bool PassthroughEnabled
        {
            get
            {
                return s_passthroughEnabled;
            }
            private set
            {
                // OnToggle fires only on a real change, so a repeated Enable or Disable raises no
                // event.
                if (value == s_passthroughEnabled)
                    return;

                s_passthroughEnabled = value;
                OnToggle?.Invoke(value);
            }
        }
        /// <summary>
        /// <para>
        /// Stores previous properties of camera in order to restore them after AR mode was disabled
        /// </para>
        /// </summary>
        private readonly struct CameraSettings
        {
            private readonly Camera camera;
            private readonly CameraClearFlags clearFlags;
            private readonly Color backgroundColor;
            private readonly bool allowHdr;

            private CameraSettings(Camera p_camera)
            {
                this.camera = p_camera;
                this.clearFlags = p_camera.clearFlags;
                this.backgroundColor = p_camera.backgroundColor;
                this.allowHdr = p_camera.allowHDR;
            }

            /// <summary>
            /// Returns null for a missing camera, so a player with no screenshot camera still gets
            /// passthrough on the main camera.
            /// </summary>
            public static CameraSettings? Make(Camera p_camera)
            {
                if (p_camera == null)
                    return null;
                return new CameraSettings(p_camera);
            }

            public void ApplyPassthrough()
            {
                camera.clearFlags = CameraClearFlags.SolidColor;
                // A fully transparent solid clear with HDR off lets the headset compositor show
                // the passthrough feed behind the rendered content.
                camera.backgroundColor = Color.clear;
                camera.allowHDR = false;
            }

            public void Restore()
            {
                camera.clearFlags = this.clearFlags;
                camera.backgroundColor = this.backgroundColor;
                camera.allowHDR = this.allowHdr;
            }
        }

        /// <summary>
        /// <para>
        /// Stores previous properties of hideable gameobjects in order to restore them after AR mode was disabled
        /// </para>
        /// </summary>
        private class State
        {
            private CameraSettings? mainCamera;
            private CameraSettings? screenshotCamera;

            private EnvironmentRoot[] environmentRoots;

            public static State Snapshot(PlayerInfo p_playerInfo)
            {
                if (p_playerInfo == null)
                    return null;

                return new State
                {
                    mainCamera = CameraSettings.Make(p_playerInfo.MainCamera),
                    screenshotCamera = CameraSettings.Make(p_playerInfo.ScreenshotCamera),

                    environmentRoots = UnityEngine.Object.FindObjectsByType<EnvironmentRoot>(FindObjectsInactive.Exclude, FindObjectsSortMode.None),
                };
            }

            /// <summary>
            /// <para> Call this method to apply passthrough-specific state </para>
            /// </summary>
            public void ApplyPassthrough()
            {
                this.mainCamera?.ApplyPassthrough();
                this.screenshotCamera?.ApplyPassthrough();

                foreach (var envRoot in this.environmentRoots)
                    envRoot.gameObject.SetActive(false);
            }

            /// <summary>
            /// <para> Call this method to restore the previous state </para>
            /// </summary>
            public void Restore()
            {
                this.mainCamera?.Restore();
                this.screenshotCamera?.Restore();

                foreach (var envRoot in this.environmentRoots)
                    envRoot.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// <para> Attribute used to access to the playerInfo (can only be set once) </para>
        /// </summary>
        public static PlayerInfo PlayerInfo
        {
            get
            {
                return s_playerInfo;
            }
            set 
            {
                // Assignment is allowed only once per run; a second StartOpenXr call with a player
                // already set throws here.
                if (s_playerInfo)
                    throw new Exception("Camera has already been set");
                s_playerInfo = value;
            }
        }
        #endregion
    }
}
