/*
 * Keeps a client description and a scene so that Connect can ask that scene to connect to a
 * server. Awake uses the scene singleton only when no scene is assigned, while Reset always
 * overwrites the field with it.
 */
using UnityEngine;
using XdeNetwork;
using XdeScene = RalmeTor.Core.XdeScene;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Xde Connection")]
    public class XdeConnection : MonoBehaviour
    {
        public ClientDescription desc;
        public XdeScene scene;

        public void Awake()
        {
            if (scene == null) scene = XdeScene.Instance;
        }

        public void Reset()
        {
            scene = XdeScene.Instance;
        }

        public void Connect()
        {
            scene.ConnectToServer(desc);
        }
    }
}
