using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

using xde.unity.math;
using xde.control;
using xde.control.serialisation;
using xde.network.serialisation;
using RalmeTor.Core;
using RalmeTor.Control.Component;
using XdeNetwork;

namespace RalmeTor.Control
{
    /// <summary>
    /// A Unity exporter of a Xde control efforts.
    /// To setup a control efforts exporter:
    /// - create a GO
    /// - attach to it a control efforts
    /// - create and attach this exporter component
    /// - in the control efforts custom editor, resolve the client control efforts
    /// </summary>
    [AddComponentMenu("XDE/Control/Control Efforts Exporter")]
    public class XdeControlEffortsExporter : XdeBehaviour
    {
        [Inject]
        UCControlEffortsExporter m_component; 
        [Inject]
        ClientConfig m_config;

        public string exportFolder = "C:\\";
        public double samplingPeriod = 0.5;

        /// <summary>
        /// Handle to the control efforts to export
        /// </summary>
        public XdeControlEfforts efforts;

        bool isExporting;
        double prevExportTime;
        double newExportTime;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        internal UCControlEffortsExporter Component { get { return m_component; } }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public bool IsExporting
        {
            get
            {
                return isExporting;
            }
        }

        public double NewExportTime
        {
            get
            {
                return newExportTime;
            }
        }

        #region MonoBehaviour functions
        public void Reset()
        {
            efforts = GetComponent<XdeControlEfforts>();
        }

        void Start()
        {
            //make sure that the export folder exists
            if (!Directory.Exists(exportFolder))
                Directory.CreateDirectory(exportFolder);
        }

        /// <summary>
        /// Runs each frame, but only the primary client exports, and only between BeginExport and
        /// EndExport.
        /// </summary>
        void Update()
        {
            //do stuff when we are the primary client only
            if (!m_config.isPrimary || m_component == null)
                return;

            if (!isExporting)
                return;

            // Compared with the previous write, so a sample is taken at most once per sampling
            // period; with 0.5 s and 60 fps that is about every 31st frame.
            newExportTime = Time.time;
            if (newExportTime - prevExportTime > samplingPeriod)
            {
                ExportPosture();

                prevExportTime = newExportTime;
            }
        }
        #endregion

        #region public interface
        /// <summary>
        /// Export this control efforts to the exporter
        /// </summary>
        public void ExportPosture()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null)
                return;

            // Writes one row of the current control efforts to the file set by BeginExportAsync.
            m_component.Write();
        }

        /// <summary>
        /// Begin the export of the GO to the exporter
        /// </summary>
        public async void BeginExport()
        {
            await BeginExportAsync();
        }

        /// <summary>
        /// Does nothing unless this is the primary client and the component has been injected, so
        /// IsExporting stays false on other clients.
        /// </summary>
        public async Task BeginExportAsync()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null)
                return;

            //build a file name from the current date and time
            StringBuilder fileName = new StringBuilder();
            // Date parts are not zero-padded, so files do not sort by name in time order; two
            // exports started within the same second share one file name.
            fileName.Append(exportFolder + Path.DirectorySeparatorChar);
            fileName.Append(DateTime.Now.Year.ToString());
            fileName.Append("-");
            fileName.Append(DateTime.Now.Month.ToString());
            fileName.Append("-");
            fileName.Append(DateTime.Now.Day.ToString());
            fileName.Append("--");
            fileName.Append(DateTime.Now.Hour.ToString());
            fileName.Append("h");
            fileName.Append(DateTime.Now.Minute.ToString());
            fileName.Append("min");
            fileName.Append(DateTime.Now.Second.ToString());
            fileName.Append("s");
            fileName.Append(".csv");
            // Creates the file, or leaves an existing one as it is, before the component is
            // pointed at it.
            File.AppendAllText(fileName.ToString(), "");
            await m_component.SetExportFileAsync(fileName.ToString());
            // IsExporting follows the component's answer, so a refused export leaves Update idle.
            isExporting = await m_component.BeginExport();
        }

        /// <summary>
        /// End the export of the GO to the exporter
        /// </summary>
        public async void EndExport()
        {
            await EndExportAsync();
        }

        /// <summary>
        /// Clears IsExporting only after the component has finished, so Update never writes to a
        /// closed export.
        /// </summary>
        public async Task EndExportAsync()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null)
                return;

            await m_component.EndExportAsync();

            isExporting = false;
        }
        #endregion
    }
}
