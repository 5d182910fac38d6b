/*
 * Drives a list of XdeCustomExporter components as a single recorder. Each control call is passed
 * to every exporter that is non-null, active and enabled. Status properties and events come from
 * the first list entry only. Event forwarding is set up once Zenject has injected the client
 * config, and only on a client whose description is primary. On Start, each active exporter gets a
 * file named after its GameObject inside the export folder.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Utils
{
    public class XdeMultiCustomExporter : MonoBehaviour
    {
        /// <summary>
        /// RegisterEvents and UnregisterEvents read this to decide whether this client forwards
        /// events.
        /// </summary>
        [Inject]
        XdeNetwork.ClientConfig xdeClient;

        public List<XdeCustomExporter> exporters = new List<XdeCustomExporter>();

        /// <summary>
        /// Serialized but hidden in the inspector. Start passes it to the exporters, and later
        /// changes go through SetExportFolder.
        /// </summary>
        [HideInInspector, SerializeField]
        private string exportFolder = "";

        public delegate void RecordStartedHandler();
        public event RecordStartedHandler RecordStarted;

        public delegate void RecordEndedHandler();
        public event RecordEndedHandler RecordEnded;

        public delegate void ReplayStartedHandler();
        public event ReplayStartedHandler ReplayStarted;

        public delegate void ReplayEndedHandler();
        public event ReplayEndedHandler ReplayEnded;

        public delegate void ReplayPausedHandler();
        public event ReplayPausedHandler ReplayPaused;

        public delegate void ReplayResumedHandler();
        public event ReplayResumedHandler ReplayResumed;

        /// <summary>
        /// Zenject calls this after filling the injected fields, so xdeClient is set when
        /// RegisterEvents reads it.
        /// </summary>
        [Inject]
        private void PostInject()
        {
            RegisterEvents();
        }

        void Start()
        {
            SetExportFolder(exportFolder);
        }

        private void OnDestroy()
        {
            UnregisterEvents();
        }

        /// <summary>
        /// Only exporters[0] is hooked, so these events follow that exporter alone. Each lambda
        /// raises this class's event with ?.Invoke, so nothing happens when no one listens.
        /// </summary>
        public virtual void RegisterEvents() {
            if (!xdeClient.desc.isPrimary) return;
            if (exporters.Count > 0) {
                exporters[0].RecordStarted += () => { RecordStarted?.Invoke(); };
                exporters[0].RecordEnded += () => { RecordEnded?.Invoke(); };

                exporters[0].ReplayStarted += () => { ReplayStarted?.Invoke(); };
                exporters[0].ReplayEnded += () => { ReplayEnded?.Invoke(); };

                exporters[0].ReplayPaused += () => { ReplayPaused?.Invoke(); };
                exporters[0].ReplayResumed += () => { ReplayResumed?.Invoke(); };
            }
        }
        /// <summary>
        /// Uses the same conditions as RegisterEvents: a primary client and a non-empty list.
        /// </summary>
        public virtual void UnregisterEvents()
        {
            if (!xdeClient.desc.isPrimary) return;
            if (exporters.Count > 0)
            {
                exporters[0].RecordStarted -= () => { RecordStarted?.Invoke(); };
                exporters[0].RecordEnded -= () => { RecordEnded?.Invoke(); };

                exporters[0].ReplayStarted -= () => { ReplayStarted?.Invoke(); };
                exporters[0].ReplayEnded -= () => { ReplayEnded?.Invoke(); };

                exporters[0].ReplayPaused -= () => { ReplayPaused?.Invoke(); };
                exporters[0].ReplayResumed -= () => { ReplayResumed?.Invoke(); };
            }
        }

        #region Properties
        public string ExportFolder { get { return exportFolder; } }

        /// <summary>
        /// Builds folder + "/" + GameObject name + ".csv", so the folder Records and an exporter
        /// named Arm give Records/Arm.csv. Exporters that are inactive at this moment keep their
        /// previous path.
        /// </summary>
        public void SetExportFolder(string newFolder)
        {
            exportFolder = newFolder;
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].recordFile = exportFolder + "/" + exporters[i].name + ".csv";
                }
            }
        }

        /// <summary>
        /// Every status value mirrors exporters[0]. It falls back to false or 0 when the list is
        /// empty or its first entry is null.
        /// </summary>
        public bool IsPaused { get { return (exporters.Count > 0 && exporters[0] != null && exporters[0].IsPaused); } }
        public bool IsOperating { get { return (exporters.Count > 0 && exporters[0] != null && exporters[0].IsOperating); } }

        public bool IsRecording { get { return (exporters.Count > 0 && exporters[0] != null && exporters[0].IsRecording); } }
        public bool IsReplaying { get { return (exporters.Count > 0 && exporters[0] != null && exporters[0].IsReplaying); } }

        public float RecordTime { get { return (exporters.Count > 0 && exporters[0] != null ? exporters[0].RecordTime : 0f); } }
        public float ReplayTime { get { return (exporters.Count > 0 && exporters[0] != null ? exporters[0].ReplayTime : 0f); } }
        #endregion Properties

        #region Controls
        /// <summary>
        /// Checks every active exporter before starting any of them. One busy exporter or one empty
        /// path leaves them all idle, and CheckExporter logs the reason.
        /// </summary>
        public virtual void StartRecording()
        {
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    if (!exporters[i].CheckExporter(false))
                    {
                        return;
                    }
                }
            }

            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].StartRecording();
                }
            }
        }

        public void StopRecording()
        {
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].StopRecording();
                }
            }
        }

        /// <summary>
        /// There is no pre-check here. Each exporter checks itself, so exporters whose file is
        /// missing stay idle while the rest replay.
        /// </summary>
        public void StartReplaying()
        {
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].StartReplaying();
                }
            }

        }

        public void StopReplaying()
        {
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].StopReplaying();
                }
            }
        }

        public void StopCurrentOperation()
        {
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].StopCurrentOperation();
                }
            }
        }

        /// <summary>
        /// Pause and resume are passed on too, but each exporter ignores them unless it is
        /// replaying.
        /// </summary>
        public void PauseCurrentOperation()
        {
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].PauseCurrentOperation();
                }
            }
        }

        public void ResumeCurrentOperation()
        {
            for (int i = 0; i < exporters.Count; i++)
            {
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    exporters[i].ResumeCurrentOperation();
                }
            }            
        }
        #endregion Controls
    }
}
