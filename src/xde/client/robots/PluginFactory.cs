/*
 * Lets the robots plugin hand out its components: PluginFactory reports the plugin name and adds
 * four module factories to a list the caller supplies. trajectoryModuleFactory turns a type string
 * into a TrajectoryPlayer or TrajectoryRecorder bound to the given client and id.
 */
using System.Collections.Generic;

namespace xde.client.robots
{
    public class trajectoryModuleFactory : IModuleFactory
    {
        static trajectoryModuleFactory() { }
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if (type == "robots/TrajectoryPlayer") return new TrajectoryPlayer(client, id);
            if (type == "robots/TrajectoryRecorder") return new TrajectoryRecorder(client, id);
            // Any other type string, including null, yields null rather than throwing.
            return null;
        }
    }
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName { get { return "robots"; } }
        public string name
        {
            // For example, pluginName "robots" gives "robotsPlugin".
            get { return PluginFactory.pluginName + "Plugin"; }
        }
        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new cortexModuleFactory());
            factories.Add(new robotsModuleFactory());
            factories.Add(new robot_moveModuleFactory());
            factories.Add(new trajectoryModuleFactory());
        }
    }
}
