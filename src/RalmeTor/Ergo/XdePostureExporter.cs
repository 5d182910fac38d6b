using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using System;
using Zenject;
using System.IO;
using XdeNetwork;
using RalmeTor.Core;
using RalmeTor.Ergo.Component;
using RalmeTor.Core.Component;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// A component to export <see cref="XdePosture"/> parameters in .csv file.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Posture Exporter")]
    public class XdePostureExporter : XdeBehaviour
    {
        [Inject]
        UCPostureExporter m_component;
        [Inject]
        ClientConfig m_config;

        public override IUnityComponent UnityComponent => m_component;

        internal UCPostureExporter Component => m_component;

        /// <summary>
        /// Zenject calls this after injection; only behaviours active in the hierarchy register
        /// with the component.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// The output folder.
        /// </summary>
        public string exportFolder = "C:\\";
        /// <summary>
        /// The sampling period in seconds.
        /// </summary>
        public double samplingPeriod = 0.5;

        public bool IsExporting => isExporting;
        bool isExporting = false;

        private double prevExportTime = 0;
        public double NewExportTime => newExportTime;
        private double newExportTime = 0;
        public XdePosture posture;

        public void Reset()
        {
            posture = GetComponent<XdePosture>();
        }

        private void Start()
        {
            if (!Directory.Exists(exportFolder))
                Directory.CreateDirectory(exportFolder);
        }

        private void Update()
        {
            // Only the primary client writes, so secondary clients never produce files.
            if (!m_config.isPrimary || m_component is null) return;
            if (!isExporting) return;

            newExportTime = Time.time;
            // Samples by game time, so with samplingPeriod 0.5 and 60 fps a row is written roughly
            // every 31 frames. Pausing time scale also pauses export.
            if (newExportTime - prevExportTime > samplingPeriod)
            {
                ExportPosture();
                prevExportTime = newExportTime;
            }
        }

        /// <summary>
        /// Manually exports the current posture parameters.
        /// </summary>
        public void ExportPosture()
        {
            if (m_config is null || !m_config.isPrimary || m_component is null) return;
            m_component.Write();
        }
        /// <summary>
        /// Non-awaitable version of <see cref="BeginExportAsync"/>.
        /// </summary>
        public async void BeginExport()
        {
            await BeginExportAsync();
        }
        /// <summary>
        /// Starts export a new .csv file.
        /// </summary>
        /// <returns>The task for the asynchronous operation.</returns>
        public async Task BeginExportAsync()
        {
            if (m_config is null || !m_config.isPrimary || m_component is null) return;

            // The file name is built from the local time, e.g. folder\2-digit fields without
            // padding such as "-3-7--9h5min2s.csv". Two exports started within the same second
            // share one file.
            StringBuilder sb = new StringBuilder();
            sb.Append(exportFolder);
            sb.Append(Path.DirectorySeparatorChar);
            sb.Append(System.DateTime.Now.Year.ToString());
            sb.Append("-");
            sb.Append(System.DateTime.Now.Month.ToString());
            sb.Append("-");
            sb.Append(System.DateTime.Now.Day.ToString());
            sb.Append("--");
            sb.Append(System.DateTime.Now.Hour.ToString());
            sb.Append("h");
            sb.Append(System.DateTime.Now.Minute.ToString());
            sb.Append("min");
            sb.Append(System.DateTime.Now.Second.ToString());
            sb.Append("s");
            sb.Append(".csv");

            // Creating the file first makes sure it exists before the component opens it.
            File.AppendAllText(sb.ToString(), ""); // this will create an empty file in the path if it does not yet exist
            await m_component.SetExportFile(sb.ToString());

            // isExporting stays false if the component reports that the export did not start.
            isExporting = await m_component.BeginExport();
        }

        /// <summary>
        /// Ends file export.
        /// </summary>
        public async void EndExport()
        {
            await EndExportAsync();
        }

        /// <summary>
        /// Ends file export.
        /// </summary>
        /// <returns>The task for the asynchronous operation.</returns>
        public async Task EndExportAsync()
        {
            if (m_config is null || !m_config.isPrimary || m_component is null) return;
            await m_component.EndExport();
            // Cleared only after the component has finished, so Update keeps sampling until then.
            isExporting = false;
        }
    }
}
