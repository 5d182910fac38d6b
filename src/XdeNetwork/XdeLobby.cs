/*
 * Keeps one persistent XdeLobby holding this client's description and copies it into other
 * ClientDescription objects on request.
 */
using UnityEngine;

namespace XdeNetwork
{
    public class XdeLobby : MonoBehaviour
    {
        public static XdeLobby Instance
        {
            get
            {
                // A cached lobby that was destroyed, disabled or deactivated is replaced by a
                // scene search, which may return null.
                if (s_instance == null || !s_instance.enabled || !s_instance.gameObject.activeInHierarchy)
                {
                    s_instance = FindAnyObjectByType<XdeLobby>();
                }

                return s_instance;
            }
            private set
            {
                if (s_instance == value)
                {
                    return;
                }
                
                // The current active lobby wins; a new one only logs an error and is ignored
                // unless the current one is gone, disabled or inactive.
                if (s_instance == null || !s_instance.enabled || !s_instance.gameObject.activeInHierarchy)
                {
                    s_instance = value;
                }
                else
                {
                    Debug.LogError($"Another XdeLobby already exists on {s_instance}. Ignoring the new one.", s_instance);
                }
            }
        }

        [HideInInspector] public ClientDescription desc;

        private static XdeLobby s_instance;

        private void Reset()
        {
            Instance = this;
        }

        private void Awake()
        {
            Instance = this;
            // Keeps the lobby's GameObject through scene loads so the description survives scene
            // changes.
            DontDestroyOnLoad(transform.gameObject);
        }

        public void Start()
        {
        }

        public void Update()
        {
        }
    
        public void FillDescription(ClientDescription cdesc)
        {
            // Copies field by field into the caller's object, so cdesc and its connection must
            // already exist.
            cdesc.id = desc.id;
            cdesc.isPrimary = desc.isPrimary;
            cdesc.role = desc.role;

            cdesc.connection.serverAddress = desc.connection.serverAddress;
            cdesc.connection.serverPort = desc.connection.serverPort;
            cdesc.connection.serverRealm = desc.connection.serverRealm;
            cdesc.connection.location = desc.connection.location;
        }
    }
}
