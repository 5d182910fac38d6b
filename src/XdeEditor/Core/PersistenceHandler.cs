using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace XdeEditor.Core
{
    /// <summary>
    /// Class loaded with the editor, holding a handler for opened scenes
    /// </summary>
    [InitializeOnLoad]
    public class PersistenceHandler
    {

        /// <summary>
        /// InitializeOnLoad runs this static constructor when the editor loads and after each
        /// script reload.
        /// </summary>
        static PersistenceHandler()
        {
        }

        private static void OnSceneOpened(Scene scene, OpenSceneMode mode)
        {
            XdeScene xdeScene = XdeScene.Instance;
        }
    }
}
