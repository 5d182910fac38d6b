using UnityEngine;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Helper class to instanciate physical parts from prefab at runtime
    /// </summary>
    [AddComponentMenu("XDE/Tools/Phy Instanciator")]
    public class PhyInstanciator : MonoBehaviour
    {
        /// <summary>
        /// Prefab to instanciate
        /// </summary>
        public GameObject prefab;

        [Inject]
        private DiContainer _container;
        [Inject]
        private XsmSceneManager m_sceneManager;
        /// <summary>
        /// Instancite the prefab and plug it to the current object
        /// </summary>
        public void Instantiate()
        {
            // Instantiates through the container so the new object's injected fields are filled.
            GameObject go = _container.InstantiatePrefab(prefab);
            // The instance becomes a child, which Remove later looks up by index.
            go.transform.parent = transform;
        }
        /// <summary>
        /// Removes only the first child, and unregisters its behaviours from the scene manager
        /// before destroying it.
        /// </summary>
        public void Remove()
        {
            // Nothing has been spawned yet, so there is nothing to remove.
            if(transform.childCount==0)
            {
                return;
            }

            GameObject child = transform.GetChild(0).gameObject;
            XdeBehaviour[] behaviours = child.GetComponentsInChildren<XdeBehaviour>(true);
            foreach (var behaviour in behaviours)
            {
                // Unregister first so the scene manager keeps no entries for components about to
                // be destroyed.
                m_sceneManager.UnRegisterComponent(behaviour.UnityComponent);
            }
            UnityEngine.Object.Destroy(child);
        }
        
    }
}
