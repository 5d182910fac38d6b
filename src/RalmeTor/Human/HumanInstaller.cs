using UnityEngine;
using Zenject;

namespace RalmeTor.Human
{
    using Component;

    /// <summary>
    /// Binds the adapters of the human behaviours (bodies, ART skeletons, morphological parameters,
    /// skeleton controller), as HandInstaller and HapticInstaller do for theirs.
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde Human Installer")]
    public class HumanInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // The human plugin is registered with the client before any human component is bound.
            xde.client.XdeClient.AddBasePlugin(xde.client.human.PluginFactory.pluginName);

            // Transient bindings give each behaviour its own adapter.
            Container.Bind<UCFullBody>().AsTransient();
            Container.Bind<UCUpperBody>().AsTransient();
            Container.Bind<UCLowerBody>().AsTransient();
            Container.Bind<UCArtHumanSkeleton>().AsTransient();
            Container.Bind<UCArtHumanUpperSkeleton>().AsTransient();
            Container.Bind<UCMorphologicalParameters>().AsTransient();
            Container.Bind<UCSkeletonController>().AsTransient();
        }
    }
}
