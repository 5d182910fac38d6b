// Replaces Zenject's MonoInstaller: a component whose InstallBindings fills the scene context's container.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour, IInstaller
    {
        /// <summary>Set by the SceneContext before it calls InstallBindings.</summary>
        protected DiContainer Container { get; private set; }

        internal void InstallInto(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }

        public virtual void InstallBindings()
        {
        }
    }
}
