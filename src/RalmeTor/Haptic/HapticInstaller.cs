/*
 * Registers the haptic plugin with the client and binds the six haptic Unity component types in
 * the Zenject container. The bindings are transient, so each resolve creates a new component
 * instance.
 */
using RalmeTor.Haptic;
using xde.client;
using UnityEngine;
using Zenject;

namespace RalmeTor.Haptic
{
    // Use this installer to configure Zenject so that it can inject your environement on scripts
    // that need it.
    [AddComponentMenu("XDE/Haptic/Xde Haptic Installer")]
    public class HapticInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            XdeClient.AddBasePlugin(xde.client.haptic.PluginFactory.pluginName);

            Container.Bind<RalmeTor.Haptic.Component.UCHapticManipulator>().AsTransient();
            Container.Bind<RalmeTor.Haptic.Component.UCVirtuose>().AsTransient();
            Container.Bind<RalmeTor.Haptic.Component.UCVirtuoseGripperController>().AsTransient();
            Container.Bind<RalmeTor.Haptic.Component.UCVirtuoseUnitJointController>().AsTransient();

            Container.Bind<RalmeTor.Haptic.Component.UCRaptor>().AsTransient();
            Container.Bind<RalmeTor.Haptic.Component.UCRaptorUnitJointController>().AsTransient();
        }
    }
}
