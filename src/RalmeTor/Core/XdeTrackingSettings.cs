/*
 * Two settings assets for the tracking servers, each stored under Resources and read by its short
 * name. Each getter returns the saved asset when Resources.Load finds it. Otherwise it returns a
 * new in-memory default and logs a warning pointing at the file to edit. Nothing is cached, so
 * every call made without the asset creates another instance and logs again. Changes to such a
 * default are never saved.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// Settings of the Optitrack server (run_optitrack_server), kept in a Resources asset like
    /// XdeArtSettings.
    /// </summary>
    [System.Serializable]
    public class XdeOptitrackSettings : ScriptableObject
    {
        public static string fname { get { return "XsmOptitrackSettings"; } }
        /// <summary>
        /// Editor path of the same asset. Resources.Load takes only fname, relative to a Resources
        /// folder and without the extension.
        /// </summary>
        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        [Tooltip("Port of XSM Optitrack Server")]
        public int port = 6670;

        [Tooltip("if none, will use physical server address")]
        public string hostAddress = "";

        [Tooltip("Address of the Motive (NatNet) server; 127.0.0.1 if none")]
        public string natnetServer = "";

        [Tooltip("Local address NatNet answers to; 127.0.0.1 if none")]
        public string natnetClient = "";

        public bool fakeMode = false;
        public int fakeBodiesNum = 2;

        public static XdeOptitrackSettings getOptitrackSettings()
        {
            var res = Resources.Load<XdeOptitrackSettings>(fname);
            if (res != null)
                return res;
            // This fallback holds the field defaults: port 6670, empty addresses and fakeMode off.
            res = ScriptableObject.CreateInstance<XdeOptitrackSettings>();
            Debug.LogWarning("Please edit the '" + fname + "' file in resources folder", res);
            return res;
        }
    }

    /// <summary>
    /// Settings of the OpenVR server (run_openvr_server), kept in a Resources asset like
    /// XdeArtSettings.
    /// </summary>
    [System.Serializable]
    public class XdeOpenVRSettings : ScriptableObject
    {
        public static string fname { get { return "XsmOpenVRSettings"; } }
        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        [Tooltip("Port of XSM OpenVR Server")]
        public int port = 6671;

        [Tooltip("if none, will use physical server address")]
        public string hostAddress = "";

        [Tooltip("Published frame is openvr_frame_<userId>")]
        public int userId = 0;

        /// <summary>
        /// 0.0111 s between publications is about 90 per second.
        /// </summary>
        [Tooltip("Publication period (s)")]
        public float period = 0.0111f;

        public bool fakeMode = false;

        public static XdeOpenVRSettings getOpenVRSettings()
        {
            var res = Resources.Load<XdeOpenVRSettings>(fname);
            if (res != null)
                return res;
            // Fallback default with port 6671, userId 0 and fakeMode off.
            res = ScriptableObject.CreateInstance<XdeOpenVRSettings>();
            Debug.LogWarning("Please edit the '" + fname + "' file in resources folder", res);
            return res;
        }
    }
}
