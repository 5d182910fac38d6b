/*
 * Records values as delimited text lines in a file and replays them later against real time. Each
 * frame, Update calls WriteFile and then ReadFile, and each one works only while its own flag is
 * set. StartRecording and StartReplaying set those flags, and CheckExporter lets only one
 * operation run at a time. Subclasses choose the columns by overriding InitDataTitles, WriteData
 * and ReadData, using the helpers at the end. Each helper appends a value followed by the
 * delimiter, or parses fields and returns the next index. Replay timing subtracts the first line's
 * timestamp and the total paused time, so lines play back at their recorded offsets.
 */
using System.IO;
using UnityEngine;
using System.Text;

namespace RalmeTor.Core.Utils
{
	public class XdeCustomExporter : MonoBehaviour 
	{
        /// <summary>
        /// Replay needs a file that already exists, while recording only needs a non-empty path, as
        /// CheckExporter shows. XdeMultiCustomExporter sets this path from its folder.
        /// </summary>
        [HideInInspector]
        public string recordFile = "";
        protected bool isRecording = false;
        protected StreamWriter writer;

        protected bool isReplaying = false;
        protected StreamReader reader;
        /// <summary>
        /// Holds the next data line waiting to be applied. An empty or null value means the file is
        /// used up, and ReadFile then ends the replay.
        /// </summary>
        protected string replayLine = "";
        /// <summary>
        /// Holds the timestamp of the first data line. It is subtracted from each line's time so
        /// that replay starts at zero, whenever the recording began.
        /// </summary>
        protected float replayDataInitTime = 0f;

        protected string dataTitles = "";
        /// <summary>
        /// Fields are joined with dataDelim when writing and split on dataDelimChar when reading,
        /// so both must hold the same character.
        /// </summary>
        protected string dataDelim = ";"; protected char[] dataDelimChar = new char[] { ';' };

        // record timestep
        public float recordTimeStep = 0.05f;
        protected float recordBeginTime = 0f;
        protected float recordTime = 0f;
        /// <summary>
        /// recordBeginTime anchors RecordTime, and recordDataTime is when the last line was
        /// written, which decides when the next one may be written.
        /// </summary>
        protected float recordDataTime = 0f;

        // replay timestep
        protected float replayBeginTime = 0f;
        protected float replayTime = 0f;
        protected float pauseBeginTime = 0f;
        /// <summary>
        /// pauseTime adds up all paused real time in the current replay. It is subtracted from
        /// elapsed time so that playback carries on from where it stopped.
        /// </summary>
        protected float pauseTime = 0f;
        protected bool pauseCurrentOperation = false;


        public delegate void RecordStartedHandler();
        public event RecordStartedHandler RecordStarted;

        public delegate void RecordEndedHandler();
        public event RecordEndedHandler RecordEnded;

        public delegate void ReplayStartedHandler();
        public event ReplayStartedHandler ReplayStarted;

        public delegate void ReplayPausedHandler();
        public event ReplayPausedHandler ReplayPaused;

        public delegate void ReplayResumedHandler();
        public event ReplayResumedHandler ReplayResumed;

        public delegate void ReplayEndedHandler();
        public event ReplayEndedHandler ReplayEnded;

        #region Properties
        public bool IsRecording { get { return isRecording; } }
        public bool IsReplaying { get { return isReplaying; } }

        public float RecordTime { get { return recordTime; } }
        /// <summary>
        /// replayTime is not updated while paused, because ReadFile returns early. This value
        /// therefore stays still during a pause and continues from there after a resume.
        /// </summary>
        public float ReplayTime { get { return replayTime - pauseTime; } }

        public bool IsPaused { get { return pauseCurrentOperation; } }
        public bool IsOperating { get { return (isRecording || isReplaying); } }
        #endregion

        #region Booléens de Contrôle
        /// <summary>
        /// Logs and returns false when an operation is already running, when the path is empty, or,
        /// with checkFile set, when the file does not exist. Replay passes true and recording
        /// passes false.
        /// </summary>
        public bool CheckExporter(bool checkFile)
        {
            if (IsOperating)
            {
                Debug.Log("Custom Exporter is already at work. Try later.");
                return false;
            }

            if (recordFile.Length == 0 || (checkFile && !File.Exists(recordFile)))
            {
                Debug.Log("Custom Exporter file path is not correct.");
                return false;
            }
            return true;
        }
        #endregion Booléens de Controle

        #region Monobehaviour Functions
        void Start()
        {
            InitDataTitles();
        }

        /// <summary>
        /// Builds the header line. An override must list one title per field, in the same order
        /// that WriteData writes them, starting with Time.
        /// </summary>
        protected virtual void InitDataTitles()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(SingleTitleToString("Time"));

            dataTitles = sb.ToString();
        }

        void Update()
        {
            WriteFile();
            ReadFile();
        }

        void OnDestroy()
        {
            StopCurrentOperation();
        }
        #endregion

        #region Read/Write Files
        protected void WriteFile()
        {
            if (isRecording)
            {
                float realTime = Time.realtimeSinceStartup;
                recordTime = realTime - recordBeginTime;

                // A line is written only when more than recordTimeStep real seconds have passed
                // since the last one. With the default 0.05, a frame 0.06 s after the last write
                // adds a line and a frame 0.04 s after does not. realtimeSinceStartup is not
                // affected by Time.timeScale.
                if ((realTime - recordDataTime) > recordTimeStep)
                {
                    writer.WriteLine(WriteData());
                    recordDataTime = realTime;
                }
            }
        }

        protected void ReadFile()
        {
            if (isReplaying)
            {
                if (pauseCurrentOperation) { return; }

                // This is checked before parsing, so a finished or header-only file ends the
                // replay instead of indexing into an empty line.
                if (replayLine == null || replayLine.Length == 0)
                {
                    StopReplaying();
                    return;
                }

                replayTime = Time.realtimeSinceStartup - replayBeginTime;

                string[] data = replayLine.Split(dataDelimChar);
                // A line is applied once its recorded offset is below the unpaused real time since
                // the start. For example, if the first line was stamped 12.0 and this one 12.5, it
                // plays after 0.5 s of replay, not counting pauses. At most one line is used per
                // frame.
                if (float.Parse(data[0]) - replayDataInitTime < Time.realtimeSinceStartup - replayBeginTime - pauseTime)
                {
                    data = replayLine.Split(dataDelimChar);
                    ReadData(data);

                    // A negative Peek means the end of the stream. Storing an empty line makes the
                    // next frame stop the replay.
                    if (reader.Peek() >= 0)
                        replayLine = reader.ReadLine();
                    else
                        replayLine = "";
                }
            }
        }

        /// <summary>
        /// Every field, including the last, is followed by the delimiter. A base line therefore
        /// looks like "1.25;" and splits into "1.25" plus a trailing empty field. Field 0 must stay
        /// the time, because ReadFile parses it.
        /// </summary>
        protected virtual string WriteData()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FloatToString(recordTime));
            return sb.ToString();
        }

        /// <summary>
        /// The base version ignores the data. Index 0 holds the time that ReadFile has already
        /// used, so fields added after it start at index 1.
        /// </summary>
        protected virtual void ReadData(string[] data) 
        {
        }
        #endregion Read/Write Files

        #region Controls
        public void StartRecording()
        {
            if (!CheckExporter(false)) { return; }

            // The parent folder is created only when the path names one. A bare file name has an
            // empty directory and resolves against the working directory.
            string folder = Path.GetDirectoryName(recordFile);
            if (folder != null && folder.Length > 0 && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // The StreamWriter replaces any earlier content. The header is written first because
            // StartReplaying skips exactly one line.
            writer = new StreamWriter(recordFile);

            // info about data
            InitDataTitles();
            writer.WriteLine(dataTitles);

            // init parameters
            recordBeginTime = recordTime = recordDataTime = Time.realtimeSinceStartup;
            // All three times start at now, so the first data line appears only after
            // recordTimeStep has passed.
            isRecording = true;

            // signal event
            if (RecordStarted != null)
                RecordStarted();
        }

        public void StopRecording()
        {
            // Returns early so that a writer that was never opened is not closed.
            if (!isRecording) return;

            isRecording = false;
            writer.Close();

            // signal event
            if (RecordEnded != null)
                RecordEnded();
        }

        public void StartReplaying()
        {
            if (!CheckExporter(true)) { return; }

            // Skips the header line written by StartRecording, then keeps the first data line for
            // ReadFile.
            reader = new StreamReader(recordFile);
            if (reader.Peek() >= 0)
                reader.ReadLine();
            if (reader.Peek() >= 0)
                replayLine = reader.ReadLine();

            // If the file has only a header, replayLine stays empty and the first field is not
            // parsed; replay then ends on the next frame.
            string[] data = replayLine.Split(dataDelimChar);
            if (data.Length > 0 && data[0].Length > 0)
                replayDataInitTime = float.Parse(data[0]);

            // init parameters
            replayBeginTime = replayTime = Time.realtimeSinceStartup;
            // Clears pause time left over from an earlier replay so it does not shift this one.
            pauseTime = 0f;
            isReplaying = true;

            // signal event
            if (ReplayStarted != null)
                ReplayStarted();
        }

        public void StopReplaying()
        {
            if (!isReplaying) return;

            isReplaying = false;
            pauseCurrentOperation = false;
            reader.Close();

            // signal event
            if (ReplayEnded != null)
                ReplayEnded();
        }

        /// <summary>
        /// Recording is checked first. Only one of the two flags can be set, because both starts go
        /// through CheckExporter.
        /// </summary>
        public void StopCurrentOperation()
        {
            if (isRecording)
            {
                StopRecording();
                return;
            }

            if (isReplaying)
            {
                StopReplaying();
                return;
            }
        }

        /// <summary>
        /// Pause and resume act only on replay. Recording keeps writing whatever these calls do.
        /// </summary>
        public void PauseCurrentOperation()
        {
            if (isReplaying)
            {
                if (!pauseCurrentOperation)
                {
                    pauseBeginTime = Time.realtimeSinceStartup;
                    pauseCurrentOperation = true;

                    // signal event
                    if (ReplayPaused != null)
                        ReplayPaused();
                }
            }
        }

        public void ResumeCurrentOperation()
        {
            if (isReplaying)
            {
                if (pauseCurrentOperation)
                {
                    // Adds this pause's length to the total. For example, a pause from 10.0 to
                    // 13.0 adds 3.0 s, which keeps elapsed replay time continuous.
                    pauseTime += Time.realtimeSinceStartup - pauseBeginTime;
                    pauseCurrentOperation = false;

                    // signal event
                    if (ReplayResumed != null)
                        ReplayResumed();
                }
            }
        }
        #endregion Controls

        #region Utilities
        protected string SingleTitleToString(string title)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(title).Append(dataDelim);

            return sb.ToString();
        }

        /// <summary>
        /// Produces seven titles, position and then quaternion x, y, z, w, in the same order that
        /// TransformToString writes them and StringToTransform reads them.
        /// </summary>
        protected string TransformTitleToString(string title)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(title).Append(" px").Append(dataDelim);
            sb.Append(title).Append(" py").Append(dataDelim);
            sb.Append(title).Append(" pz").Append(dataDelim);
            sb.Append(title).Append(" qx").Append(dataDelim);
            sb.Append(title).Append(" qy").Append(dataDelim);
            sb.Append(title).Append(" qz").Append(dataDelim);
            sb.Append(title).Append(" qw").Append(dataDelim);

            return sb.ToString();
        }

        /// <summary>
        /// Produces three titles with the same px, py, pz suffixes used for a transform's position.
        /// </summary>
        protected string Vector3TitleToString(string title)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(title).Append(" px").Append(dataDelim);
            sb.Append(title).Append(" py").Append(dataDelim);
            sb.Append(title).Append(" pz").Append(dataDelim);

            return sb.ToString();
        }

        protected string FloatToString(float value)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(value).Append(dataDelim);

            return sb.ToString();
        }

        protected string IntToString(int value)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(value).Append(dataDelim);

            return sb.ToString();
        }

        protected string TransformToString(Transform t)
        {
            StringBuilder sb = new StringBuilder();
            xde.unity.math.Displacement disp = xde.unity.math.Displacement.FromTransformWorld(t);

            sb.Append(disp.position.x).Append(dataDelim);
            sb.Append(disp.position.y).Append(dataDelim);
            sb.Append(disp.position.z).Append(dataDelim);
            sb.Append(disp.rotation.x).Append(dataDelim);
            sb.Append(disp.rotation.y).Append(dataDelim);
            sb.Append(disp.rotation.z).Append(dataDelim);
            sb.Append(disp.rotation.w).Append(dataDelim);

            return sb.ToString();
        }

        protected string Vector3ToString(Vector3 v)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(v.x).Append(dataDelim);
            sb.Append(v.y).Append(dataDelim);
            sb.Append(v.z).Append(dataDelim);

            return sb.ToString();
        }

        /// <summary>
        /// Each parse helper reads from index id and returns the index just past the fields it
        /// used, so calls can be chained. For example, StringToTransform(data, 1, t) reads indices
        /// 1 to 7 and returns 8.
        /// </summary>
        protected int StringToFloat(string[] data, int id, ref float value)
        {
            value = float.Parse(data[id++]);

            return id;
        }
        protected int StringToInt(string[] data, int id, ref int value)
        {
            value = int.Parse(data[id++]);

            return id;
        }

        /// <summary>
        /// Rebuilds a Displacement from the seven parsed values and writes it back to t through
        /// ToTransformWorld.
        /// </summary>
        protected int StringToTransform(string[] data, int id, Transform t)
        {
            float px = float.Parse(data[id++]);
            float py = float.Parse(data[id++]);
            float pz = float.Parse(data[id++]);

            float qx = float.Parse(data[id++]);
            float qy = float.Parse(data[id++]);
            float qz = float.Parse(data[id++]);
            float qw = float.Parse(data[id++]);

            xde.unity.math.Displacement disp = new xde.unity.math.Displacement(px, py, pz, qx, qy, qz, qw);
            disp.ToTransformWorld(t);

            return id;
        }

        protected int StringToVector3(string[] data, int id, ref Vector3 v)
        {
            v.x = float.Parse(data[id++]);
            v.y = float.Parse(data[id++]);
            v.z = float.Parse(data[id++]);

            return id;
        }
        #endregion Utilities
    }
}
