/*
 * Keeps the simulation manager's pause state in step with the editor's pause and play controls.
 * Loading the editor runs the static constructor, which hooks play-mode changes, pause changes and
 * the editor update loop. StateChange picks up the scene's manager when play starts and drops it
 * when play stops. It compares its own paused flag with the editor's to choose pause, single step
 * or resume. Update copies the editor's pause state to the scene on every editor tick.
 */
using UnityEditor;
using UnityEngine;
using Zenject;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    //http://wiki.unity3d.com/index.php/Pauseable_Game#SteppingMode.cs
    [InitializeOnLoadAttribute]
    public class SteppingMode
    {
        /// <summary>
        /// The last pause state this class acted on, which StateChange compares with
        /// EditorApplication.isPaused.
        /// </summary>
        static bool paused = false;
        static XsmSceneManager m_manager = null;
        static XdeScene scene = null;

        static SteppingMode()
        {
            EditorApplication.playModeStateChanged += StateChange;
            // the editor tells pausing apart from play mode changes; StateChange reads the pause state itself
            EditorApplication.pauseStateChanged += state => StateChange(PlayModeStateChange.EnteredPlayMode);
            EditorApplication.update += Update;
        }


        public static void StateChange(PlayModeStateChange state)
        {
            // If the object hasn't been setup
            if (!EditorApplication.isPlaying)
            {
                // Clear everything if we've stopped
                if (m_manager != null)
                {
                    m_manager = null;
                    scene = null;
                }
            }
            else if (m_manager == null)
            {
                scene = XdeScene.Instance;
                // If we can find the physics, grab it
                if (scene != null)
                {
                    m_manager = scene.Manager;
                    m_manager.StartInPausedMode = EditorApplication.isPaused;
                    paused = EditorApplication.isPaused;
                    // Returning right after picking up the manager makes the first call only sync
                    // state. The manager starts paused if the editor already is, so no transition
                    // is triggered.
                    return;
                }
            }

            // Running / Playing => Paused
            if (!paused && EditorApplication.isPaused)
            {
                paused = true;
                if (m_manager != null)
                {
                    m_manager.PauseSimulation();
                }
            }
            // Paused => Step
            else if (paused && EditorApplication.isPaused)
            {
                if (m_manager != null)
                {
                    m_manager.StepSimulation();
                }
            }
            // "Paused" => Running / Playing  
            else if (paused && !EditorApplication.isPaused)
            {
                paused = false;
                if (m_manager != null)
                {
                    m_manager.ResumeSimulation();
                }
            }
        }

        /// <summary>
        /// The scene is looked up lazily, so the pause flag is copied once XdeScene.Instance
        /// exists.
        /// </summary>
        static void Update()
        {
            if (EditorApplication.isPlaying)
            {
                if (scene == null) 
                { 
                    scene = XdeScene.Instance; 
                }
                if(scene!=null) 
                { 
                    scene.ApplicationIsPaused = EditorApplication.isPaused; 
                }
            }
        }
    }
}
