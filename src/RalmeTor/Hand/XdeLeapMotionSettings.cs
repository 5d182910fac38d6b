/*
 * Holds Leap Motion connection settings as an asset loaded from Resources, and falls back to an
 * in-memory default when the asset is absent.
 */
using UnityEngine;

namespace RalmeTor.Hand
{
    [System.Serializable]
    public class XdeLeapMotionSettings : ScriptableObject
    {
        public int port = 6666;
        public bool leapUseHMD = true;
        public bool leapRunInBackground = true;
        [Tooltip("if none, will use physical server address")]
        public string hostAddress = "";
        public int deviceId = 0;
        public bool leapFakeMode = false;
        public bool verbose = false;


        public static string fname
        {
            get
            {
                return "XsmLeapMotionSettings";
            }
        }
        public static string path
        {
            get
            {
                // Editor path of the asset. fname carries no extension because Resources.Load
                // takes the name without one.
                return "Assets/Resources/" + fname + ".asset";
            }
        }

        public static XdeLeapMotionSettings getLeapMotionSettings()
        {
            XdeLeapMotionSettings settings = Resources.Load<XdeLeapMotionSettings>(fname);
            if (settings != null)
            {
                return settings;
            }
            else
            {
                // The fallback instance holds the field initializer values and is not saved as an
                // asset.
                settings = ScriptableObject.CreateInstance<XdeLeapMotionSettings>();
                return settings;
            }
        }
    }
}
