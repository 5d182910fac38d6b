using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace XdeStereo
{
    /// <summary>
    /// A physical screen of the holo/CAVE set-up: a w x h metre rectangle centred on this transform, facing its forward.
    /// </summary>
    [AddComponentMenu("XDE/Stereo/Screen Portal")]
    public class XdeScreenPortal : MonoBehaviour
    {
        public float w = 1f;
        public float h = 1f;
    }

    /// <summary>
    /// Makes its camera look through a screen portal: each LateUpdate the camera's projection becomes the off-axis
    /// frustum from the camera position to the portal's rectangle (holo mode), else it is left as it is.
    /// </summary>
    [AddComponentMenu("XDE/Stereo/Screen Projector")]
    [RequireComponent(typeof(Camera))]
    public class XdeScreenProjector : MonoBehaviour
    {
        public XdeScreenPortal mPortal;
        public bool holoMode = true;

        void LateUpdate()
        {
            if (!holoMode || mPortal == null)
                return;
            Camera cam = GetComponent<Camera>();
            Transform screen = mPortal.transform;
            // The camera faces the screen; the eye's offset from the screen centre in the screen's frame gives the frustum.
            transform.rotation = screen.rotation;
            Vector3 eye = screen.InverseTransformPoint(transform.position);
            float d = Mathf.Abs(eye.z);
            if (d < 1e-4f)
                return;
            float n = cam.nearClipPlane, f = cam.farClipPlane, k = n / d;
            float left = (-mPortal.w / 2 - eye.x) * k, right = (mPortal.w / 2 - eye.x) * k;
            float bottom = (-mPortal.h / 2 - eye.y) * k, top = (mPortal.h / 2 - eye.y) * k;
            Matrix4x4 m = Matrix4x4.zero;
            m[0, 0] = 2 * n / (right - left); m[0, 2] = (right + left) / (right - left);
            m[1, 1] = 2 * n / (top - bottom); m[1, 2] = (top + bottom) / (top - bottom);
            m[2, 2] = -(f + n) / (f - n); m[2, 3] = -2 * f * n / (f - n);
            m[3, 2] = -1;
            cam.projectionMatrix = m;
        }
    }

    /// <summary>
    /// A camera whose image goes to a native stereo window: `type` is the signal kind of the VR file (mono, left, right),
    /// `myRTT` the render texture handed to the window's display library for that signal.
    /// </summary>
    [AddComponentMenu("XDE/Stereo/Camera Signal")]
    public class XdeCameraSignal : MonoBehaviour
    {
        public int type;
        public RenderTexture myRTT;

        private int m_windowId = -1;

        [DllImport("XdeQuadDisplay")]
        private static extern void SetTextureFromUnity(int win, int type, IntPtr texture, int w, int h);

        public void SetWindowId(int windowId)
        {
            m_windowId = windowId;
        }

        /// <summary>
        /// Makes the render texture the camera draws into, at the window's size when none was given, and hands it to
        /// the display library as this signal of the window.
        /// </summary>
        public void PassRTTToPlugin(int width, int height)
        {
            if (myRTT == null)
            {
                myRTT = new RenderTexture(width, height, 24);
                myRTT.name = name + "_signal";
            }
            Camera cam = GetComponent<Camera>();
            if (cam != null)
                cam.targetTexture = myRTT;
            SetTextureFromUnity(m_windowId, type, myRTT.GetNativeTexturePtr(), myRTT.width, myRTT.height);
        }
    }

    /// <summary>
    /// The desktop window of a cluster node: its size and position in pixels.
    /// </summary>
    [AddComponentMenu("XDE/Stereo/Window Control")]
    public class XdeWindowControl : MonoBehaviour
    {
        public int w = 1920;
        public int h = 1080;
        public int left = 0;
        public int top = 0;
    }
}
