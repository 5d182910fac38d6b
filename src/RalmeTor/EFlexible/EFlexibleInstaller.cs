/*
 * Installs the eflexible plugin. It registers the plugin as a base plugin with the client, then
 * binds the seven UnityComponent-derived types as transient, so each behaviour that injects one
 * gets its own instance.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.EFlexible
{
    using Component;

    [AddComponentMenu("XDE/EFlexible/Xde EFlexible Installer")]
    public class EFlexibleInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            xde.client.XdeClient.AddBasePlugin(xde.client.eflexible.PluginFactory.pluginName);

            Container.Bind<UCWireInteraction>().AsTransient();
            Container.Bind<UCWireInteractionStretcher>().AsTransient();
            Container.Bind<UCWireInteractionWinch>().AsTransient();
            Container.Bind<UCWireAttach>().AsTransient();
            Container.Bind<UCWinch>().AsTransient();
            Container.Bind<UCWinchAdvanced>().AsTransient();
            Container.Bind<UCTabulatedTether>().AsTransient();
        }
    }
}
