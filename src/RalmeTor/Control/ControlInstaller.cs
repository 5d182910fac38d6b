using UnityEngine;
using Zenject;

namespace RalmeTor.Control
{
    using Component;

    [AddComponentMenu("XDE/Control/Xde Control Installer")]
    public class ControlInstaller : MonoInstaller
    {
        /// <summary>
        /// The control plugin is registered with the client before the components that depend on
        /// it are bound. Transient bindings give each behaviour its own adapter.
        /// </summary>
        public override void InstallBindings()
        {
            xde.client.XdeClient.AddBasePlugin(xde.client.control.PluginFactory.pluginName);

            Container.Bind<UCControlModel>().AsTransient();
            Container.Bind<UCControlEfforts>().AsTransient();
            Container.Bind<UCControlEffortsViewer>().AsTransient();
            Container.Bind<UCControlEffortsExporter>().AsTransient();
            Container.Bind<UCControlRobotMonitor>().AsTransient();
        }
    }
}
