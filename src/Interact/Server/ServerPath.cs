using System;
using System.IO;
using RalmeTor.Core.Utils;
using UnityEngine;

namespace Interact.Server
{
    /// <summary>
    /// Path of a server executable. A relative path is taken in the plugins folder, and the
    /// platform's executable extension is added when the name has none.
    /// </summary>
    [Serializable]
    public class ServerPath
    {
        [SerializeField]
        private string m_filePath;

        public ServerPath(string p_filePath = "")
        {
            m_filePath = p_filePath;
        }

        public string FilePath
        {
            get
            {
                if (string.IsNullOrEmpty(m_filePath) || Path.IsPathRooted(m_filePath))
                    return m_filePath;

                string l_file = Path.HasExtension(m_filePath) ? m_filePath : m_filePath + Plugins.ExecutableExtension;
                return Path.Combine(Plugins.Path, l_file);
            }
        }
    }
}
