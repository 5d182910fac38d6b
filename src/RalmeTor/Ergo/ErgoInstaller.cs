using UnityEngine;
using Zenject;

namespace RalmeTor.Ergo
{
    using Component;

    /// <summary>
    /// Binds the adapters of the ergonomics behaviours, as HandInstaller and HapticInstaller do for
    /// theirs.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Ergo Installer")]
    public class ErgoInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Transient: each exporter gets its own adapter and file.
            Container.Bind<UCPostureExporter>().AsTransient();
        }
    }
}
