/*
 * Stores the ART and OPTITRACK server prefabs in one editor-side singleton asset at the project
 * path given by FilePath. Callers get or set either prefab by ServerType through the indexer. The
 * indexer and the named properties read and write the same two serialized fields.
 */
using UnityEngine;
using UnityEditor;

namespace InteractEditor.Server
{
    [CreateAssetMenu(fileName = "ServerPrefabDataManager", menuName = "INTERACT/Server/Server Prefab Data Manager")]
    [FilePath("Assets/INTERACT/00_CORE/Content/ServerPrefabDataManager.asset", FilePathAttribute.Location.ProjectFolder)]
    public class ServerPrefabDataManager : ScriptableSingleton<ServerPrefabDataManager>
    {
        public enum ServerType
        {
            /// <summary>
            /// Values start at 1, so an uninitialized ServerType of 0 falls to the default case and
            /// throws.
            /// </summary>
            ART = 1,
            OPTITRACK = 2
        }

        [SerializeField]
        private GameObject m_artServer;

        [SerializeField]
        private GameObject m_optitrackServer;

        public GameObject ArtServer
        {
            get => m_artServer;
            set => m_artServer = value;
        }

        public GameObject OptitrackServer
        {
            get => m_optitrackServer;
            set => m_optitrackServer = value;
        }

        public GameObject this[ServerType p_type]
        {
            get
            {
                switch (p_type)
                {
                    case ServerType.ART: return ArtServer;
                    case ServerType.OPTITRACK: return OptitrackServer;
                    // Any value outside the two named members, including casts from other
                    // integers, throws rather than returning null.
                    default: throw new System.IndexOutOfRangeException($"{p_type} is not supported.");
                }
                
            }
            set
            {
                switch (p_type)
                {
                    case ServerType.ART: ArtServer = value; break;
                    case ServerType.OPTITRACK: OptitrackServer = value; break;
                    default: throw new System.IndexOutOfRangeException($"{p_type} is not supported.");
                }
            }
        }
    }
}
