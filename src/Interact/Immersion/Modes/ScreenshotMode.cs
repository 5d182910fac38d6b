/*
 * Takes a screenshot with the given camera and flash at each button press, and shows the
 * controller tracker only while the mode is resumed.
 */
using System.IO;
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;

namespace Interact.Immersion.Modes
{
    public class ScreenshotMode : ButtonMode
    {
        [SerializeField] private Camera m_camera;
        [SerializeField] private CameraFlash m_flash;

        protected override void OnResume()
        {
            base.OnResume();
            ControllerTracker.gameObject.SetActive(true);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ControllerTracker.gameObject.SetActive(false);
        }


        protected void Awake() {

            // Makes sure a Screenshots folder exists under Application.dataPath.
            if (!Directory.Exists(Path.Combine(Application.dataPath, "Screenshots"))) {
                Directory.CreateDirectory(Path.Combine(Application.dataPath, "Screenshots"));
            }
        }

        protected override void OnPerformed()
        {
            // A release has no effect because OnCanceled is not overridden.
            InteractPhysicsManager.Instance.Screener.TakeScreenshot(m_camera, m_flash, "");
        }
    }
}
