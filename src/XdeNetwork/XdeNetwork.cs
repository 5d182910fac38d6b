/*
 * Launches, updates and stops replica applications on remote machines, using the replica list,
 * daemon port and folders from NetworkSettings loaded at injection. Each operation walks the
 * replica list and acts only on active entries through RemoteCommand. In a process configured as a
 * replica, every operation returns without doing anything.
 */
using UnityEngine;
using Zenject;

namespace XdeNetwork
{
    /// <summary>
    /// XDE Network component.
    /// </summary>
    [AddComponentMenu("XDE/Network/Xde Network")]
    public class XdeNetwork : MonoBehaviour
    {
        [Inject] private ClientConfig m_config;
        private NetworkSettings m_settings;


        [Inject]
        private void Init()
        {
            m_settings = NetworkSettings.getNetworkSettings();
        }
        
        private ConnectionSettings GetReplicaConnection()
        {
            // A connection in the network settings takes precedence over this client's own
            // configured connection.
            if(m_settings.connection != null) 
                return m_settings.connection;
            return m_config.desc.connection;
        }
        
        public void StartReplicas(bool windowed)
        {
            if (m_config.isReplica) return;

            for(int i = 0; i < m_settings.replicas.Count; i++)
            {
                ReplicaDescription desc = m_settings.replicas[i];
                // An empty replica app name falls back to this client's appName; for example, ""
                // with appName "Sim" launches "Sim".
                string name = desc.appname.Length > 0 ? desc.appname : m_config.desc.appName;
                ConnectionSettings c = GetReplicaConnection();
                // The last argument is the inverse of windowed, so requesting windowed replicas
                // passes false.
                if(desc.active)
                    RemoteCommand.RemoteLaunch(desc, m_settings.daemon_port,
                                               name, m_settings.app_folder, 
                                               c.serverAddress, c.serverPort, !windowed);   
            }
        }

        public void CopyReplicas()
        {
            if (m_config.isReplica) return;

            for(int i = 0; i < m_settings.replicas.Count; i++)
            {
                ReplicaDescription desc = m_settings.replicas[i];	
                // Same copy call as ReplaceReplicas, except that the final flag is false here and
                // true there.
                if(desc.active)
                    RemoteCommand.RemoteCopy(desc.address, m_settings.daemon_port, m_settings.app_folder, m_settings.shared_folder_path, false);
            }
        }

        public void ReplaceReplicas()
        {
            if (m_config.isReplica) return;

            for(int i = 0; i < m_settings.replicas.Count; i++)
            {
                ReplicaDescription desc = m_settings.replicas[i];	
                if(desc.active)
                    RemoteCommand.RemoteCopy(desc.address, m_settings.daemon_port, m_settings.app_folder, m_settings.shared_folder_path, true);
            }
        }

        public void KillReplicas()
        {
            if (m_config.isReplica) return;

            for(int i = 0; i < m_settings.replicas.Count; i++)
            {
                ReplicaDescription desc = m_settings.replicas[i];	
                string name = desc.appname.Length > 0 ? desc.appname : m_config.desc.appName;
                // Kills the process by the same resolved application name that StartReplicas
                // launched with.
                if(desc.active)
                    RemoteCommand.RemoteKill(desc.address, m_settings.daemon_port, name);
            }
        }
    }//end class
}
