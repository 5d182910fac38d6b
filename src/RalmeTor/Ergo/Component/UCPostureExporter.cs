using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Ergo.Component
{
    /// <summary>
    /// Adapter of XdePostureExporter: writes the posture parameters of its behaviour to a .csv
    /// file, a header of the parameter names (xde_types.ergo.posture_parameters) and then one row
    /// per Write, the time first. It has no client component and is not run by the scene manager;
    /// the behaviour calls it.
    /// </summary>
    internal class UCPostureExporter : IUnityComponent
    {
        private XdePostureExporter m_behaviour;
        private string m_file;
        private StreamWriter m_writer;

        public void RegisterBehaviour(XdePostureExporter behaviour)
        {
            m_behaviour = behaviour;
        }

        public XdeBehaviour GetBehaviour() => m_behaviour;

        public xde.client.IClientComponent ICComponent => null;

        public Task SetExportFile(string file)
        {
            m_file = file;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens the file (overwritten) and writes the header; false without a file.
        /// </summary>
        public Task<bool> BeginExport()
        {
            CloseFile();
            if (string.IsNullOrEmpty(m_file))
                return Task.FromResult(false);
            m_writer = new StreamWriter(m_file, false);
            StringBuilder header = new StringBuilder("Time");
            for (int p = 0; p < XdePosture.ParameterCount; ++p)
                header.Append(';').Append(((xde_types.ergo.posture_parameters)p).ToString());
            m_writer.WriteLine(header.ToString());
            return Task.FromResult(true);
        }

        public Task EndExport()
        {
            CloseFile();
            return Task.CompletedTask;
        }

        public void Create() { }
        public void GenericConfigure() { }
        public void Configure() { }
        public void Read() { }

        /// <summary>
        /// Writes one row: the time of the export, then each posture parameter.
        /// </summary>
        public void Write()
        {
            if (m_writer == null || m_behaviour == null)
                return;
            StringBuilder row = new StringBuilder(m_behaviour.NewExportTime.ToString(CultureInfo.InvariantCulture));
            XdePosture posture = m_behaviour.posture;
            for (int p = 0; p < XdePosture.ParameterCount; ++p)
            {
                double value = posture != null && p < posture.parameters.Count ? posture.parameters[p] : 0;
                row.Append(';').Append(value.ToString(CultureInfo.InvariantCulture));
            }
            m_writer.WriteLine(row.ToString());
            m_writer.Flush();
        }

        public void Destroy()
        {
            CloseFile();
        }

        private void CloseFile()
        {
            m_writer?.Dispose();
            m_writer = null;
        }
    }
}
