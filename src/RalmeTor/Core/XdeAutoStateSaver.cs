using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core
{
    /// <summary>
    /// Component that allows state saving
    /// </summary>
    [AddComponentMenu("XDE/Tools/Xde Auto State Saver")]
    [RequireComponent(typeof(XdeStateSaver))]
    public class XdeAutoStateSaver : MonoBehaviour
    {

        /// <summary>
        /// Saves the state of the physical scene according to a certain directory
        /// </summary>
        public string saveFolder;

        /// <summary>
        /// Behaviour that  is able to save the states
        /// </summary>
        public XdeStateSaver stateSaver;

        /// <summary>
        /// indicates if state saving should be automatically  enable
        /// </summary>
        public bool autoSave = false;

        /// <summary>
        /// instance of the XdeScene
        /// </summary>
        public XdeScene xdeScene;

        /// <summary>
        /// interval in terms of time for state saving
        /// </summary>
        public int saveInterval = 30;

        /// <summary>
        /// Reinit velocities after state loading
        /// </summary>
        public bool apply_velocities = true;

        /// <summary>
        /// maximum number of state to save before rewriting
        /// </summary>
        public int maxSaves = 2;

        /// <summary>
        /// Actions to operate when error detection has been made
        /// </summary>
        public enum FailureAction
        {
            Notify,
            StopPhysic,
            StopAndLoadLastSave
        }

        /// <summary>
        /// Counting starts again each time the simulation becomes active, so inactive time is not
        /// counted.
        /// </summary>
        private bool countStarted = false;
        private float countTime;
        private int numSaves;


        // Use this for initialization
        /// <summary>
        /// Start monobehaviour method
        /// </summary>
        public void Start()
        {
            // The rotation count starts at zero per run, so saves from an earlier run are
            // overwritten rather than shifted.
            numSaves = 0;
            stateSaver = GetComponent<XdeStateSaver>();
        }


        /// <summary>
        /// Reset method  that allows to give the correct instanciation of XdeStateSaver and XdeScene
        /// </summary>
        public void Reset()
        {
            if (stateSaver == null)
            {
                stateSaver = GetComponent<XdeStateSaver>();
            }
            if(xdeScene==null)
            {
                xdeScene = XdeScene.Instance;
            }
            
        }

        /// <summary>
        /// Monobehaviour update method
        /// </summary>
        public void Update()
        {
            if (xdeScene == null)
            {
                return;
            }

            if (!autoSave)
            {
                return;
            }
            // The first active frame only starts the count; later frames accumulate time while the
            // app is not paused.
            if (xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                if (countStarted)
                {
                    if (!xdeScene.ApplicationIsPaused)
                    {
                        countTime += Time.deltaTime;

                        // saveInterval is in seconds, compared against summed frame times; e.g. 30
                        // means a save about every 30 seconds.
                        if (autoSave && countTime > saveInterval)
                        {
                            Save();
                        }
                    }
                }
                else // started count
                {
                    countStarted = true;
                    countTime = 0;

                }
            }
            else
            {
                countStarted = false;
            }



        }

        /// <summary>
        /// Trigger the saving operation
        /// </summary>
        public void Save()
        {
            Debug.LogWarning("auto saving state");
            // The timer is reset before any early return, so a failed save is not retried every
            // frame.
            countTime = 0;
            if (!Directory.Exists(saveFolder))
            {
                if (!Directory.CreateDirectory(saveFolder).Exists)
                {
                    Debug.LogError("save directory doesn't exist");
                    // Auto saving stops when the folder cannot be created.
                    autoSave = false;
                    return;
                }
            }
            string path = UpdateFileNames();
            stateSaver.SaveStateToFile(path);
            // numSaves stays at maxSaves, so the rotation keeps at most maxSaves files.
            if (numSaves < maxSaves)
            {
                numSaves++;
            }
        }


        /// <summary>
        /// Load the last save, based  on the path defined by <see cref="saveFolder"/>
        /// </summary>
        public void LoadLastSave()
        {
            // Index 0 is always the newest save.
            string template = TemplatePath;

            string path = nthpath(template, 0);
            Debug.Log("loading " + path);
            XdeStateSaver.ApplyState(XdeStateSaver.LoadStateFromFile(path), apply_velocities);
        }

        private string nthpath(string spath, int i)
        {
            // E.g. template "Scene_autosave" and index 1 give "Scene_autosave1.sav".
            return spath + i + ".sav";
        }

        /// <summary>
        /// Computes the file name according to the current scene name and the <see cref="saveFolder"/> directory
        /// </summary>
        string TemplatePath
        {
            get
            {
                // File names depend on the active scene, so each scene keeps its own rotation.
                string tplName = SceneManager.GetActiveScene().name + "_autosave";
                return Path.Combine(saveFolder, tplName);
            }
        }

        /// <summary>
        /// Increment the number of files to save up to the threshold set by <see cref="maxSaves"/>
        /// </summary>
        /// <returns></returns>
        string UpdateFileNames()
        {
            string template = TemplatePath;
            if (numSaves > 0)
            {
                string last = nthpath(template, maxSaves - 1);
                if (File.Exists(last))
                {
                    // The oldest kept file is deleted first so the move below does not find its
                    // target already present.
                    File.Delete(last);
                }
                // Goes from highest to lowest so no file is moved onto one that has not yet moved.
                for (int i = System.Math.Min(numSaves, maxSaves - 1) - 1; i >= 0; i--)
                {
                    string f = nthpath(template, i);
                    string moved = nthpath(template,i+1);
                    if (File.Exists(f))
                    {
                        File.Move(f, moved);
                    }

                }
            }
            return nthpath(template, 0);
        }

    }
}
