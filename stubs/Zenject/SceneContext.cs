// Replaces Zenject's SceneContext: runs the installers, injects the scene, then drives IInitializable, ITickable and IDisposable.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Awake (before the scene's other behaviours): makes the container, binds itself, runs the installers and
    /// injects every MonoBehaviour of its scene. Start: Initialize. Update: Tick. OnDestroy: Dispose (reverse order).
    /// </summary>
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        [SerializeField]
        List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();

        DiContainer m_container;
        List<IInitializable> m_initializables = new List<IInitializable>();
        List<ITickable> m_tickables = new List<ITickable>();
        List<IDisposable> m_disposables = new List<IDisposable>();

        public IEnumerable<MonoInstaller> Installers
        {
            get { return _monoInstallers; }
            set { _monoInstallers = new List<MonoInstaller>(value); }
        }

        void Awake()
        {
            m_container = new DiContainer();
            m_container.BindInstance(typeof(SceneContext), this);
            foreach (MonoInstaller installer in _monoInstallers)
                if (installer != null)
                    installer.InstallInto(m_container);
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
                m_container.InjectGameObject(root);
            m_initializables = m_container.ResolveAll<IInitializable>();
            m_tickables = m_container.ResolveAll<ITickable>();
            m_disposables = m_container.ResolveAll<IDisposable>();
        }

        void Start()
        {
            foreach (IInitializable initializable in m_initializables)
                initializable.Initialize();
        }

        void Update()
        {
            foreach (ITickable tickable in m_tickables)
                tickable.Tick();
        }

        void OnDestroy()
        {
            for (int i = m_disposables.Count - 1; i >= 0; i--)
                m_disposables[i].Dispose();
        }
    }
}
