/*
 * Serializable asset holding the server and ART ports, host address, verbosity, axis flag and
 * fake-body options. getARTSettings loads it from Resources by fname, or returns a new default
 * instance with a warning.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    [System.Serializable]
    public class XdeArtSettings : ScriptableObject
    {
        public static string fname { get { return "XsmArtSettings"; } }
        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        [Tooltip("Port of XSM ART Server")]
        public int port = 6669;

        [Tooltip("Port of ART system")]
        public int artPort = 5000;

        [Tooltip("if none, will use physical server address")]
        public string hostAddress = "";

        public bool verbose = false;

        public bool isYUp = false;

        public int nbFakeBodies = 2;
        public bool fakeMode = false;

        public static XdeArtSettings getARTSettings()
        {
            var res = Resources.Load<XdeArtSettings>(fname);
            if (res != null)
                return res;
            // The fallback exists only in memory, so each call made without an asset returns a
            // separate default instance.
            res = ScriptableObject.CreateInstance<XdeArtSettings>();
            Debug.LogWarning("Please edit the 'XdeARTSettings' file in resources folder", res);
            return res;
        }
    }
}
