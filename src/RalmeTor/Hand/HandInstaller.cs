/*
 * Registers the hand plugin with the client, then declares the Zenject bindings for hand
 * components. One Leap Motion manager is shared and is also initialized and ticked by the
 * container. The other hand components are transient, so each behaviour that injects one gets its
 * own instance.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Hand
{
    using Component;
    using Device;

    [AddComponentMenu("XDE/Hand/Xde Hand Installer")]
    public class HandInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            xde.client.XdeClient.AddBasePlugin(xde.client.hand.PluginFactory.pluginName);

            Container.Bind<LeapMotionManager>().AsSingle();
            Container.Bind<IInitializable>().To<LeapMotionManager>().AsSingle();
            Container.Bind<ITickable>().To<LeapMotionManager>().AsSingle();

            Container.Bind<UCParametricHand>().AsTransient();
            Container.Bind<UCHandParameters>().AsTransient();
            Container.Bind<UCLeapSkeletonDevice>().AsTransient();
            Container.Bind<UCLeapSmartAttach>().AsTransient();
            Container.Bind<UCArtHandDevice>().AsTransient();
            Container.Bind<UCMittenHand>().AsTransient();
        }
    }
}
