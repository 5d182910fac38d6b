/*
 * Holds the gateway's network settings as a ScriptableObject asset that is loaded from Resources
 * by name. When no asset is found, getGatewaySettings returns a new in-memory instance with
 * default values and logs a warning. That instance is not saved, so edits made to it are lost.
 */
using UnityEngine;
using UnityEditor;
using System;

using RalmeTor.Core.Utils;

using XdeNetwork;

namespace RalmeTor.Core
{
    [Serializable]
    public class XdeGatewaySettings: ScriptableObject
    {
        static public string fname { get { return "XsmGatewaySettings"; } }
        /// <summary>
        /// The asset path sits under Assets/Resources and is built from fname, which lets
        /// Resources.Load find it by the same name.
        /// </summary>
        static public string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        static public XdeGatewaySettings getGatewaySettings() {
            var r = Resources.Load<XdeGatewaySettings>(XdeGatewaySettings.fname);
            if(r != null) {
                return r;
            } else {
                // The fallback keeps the field defaults below: port 9998, realm "gw" and verbose
                // off.
                r = ScriptableObject.CreateInstance<XdeGatewaySettings>();
                Debug.LogWarning("Please edit the 'XdeGatewaySettings' file in resources folder", r);
                return r;
            }

        }

        [Header("WAN")]
        [Tooltip("Connection to remote router")]
        public ConnectionSettings connection;

        [Header("Gateway Binding")]
        [Tooltip("Port of Xsm Gateway")]
        public int port = 9998;
        [Tooltip("Realm of Xsm Gateway")]
        public string realm = "gw";

        public bool verbose;
    }
}
