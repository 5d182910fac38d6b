/*
 * Registers the haptic plugin by adding its one module factory to the caller's list.
 */
using System.Collections.Generic;

namespace xde.client.haptic
{
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName { get { return "haptic"; } }
        public string name { get { return "hapticPlugin"; } }

        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new virtuoseModuleFactory());
        }
    }
}
