using System.Collections.Generic;

namespace xde.client.control
{
    /// <summary>
    /// Makes the robot monitors of the control plugin.
    /// </summary>
    public class robot_monitorModuleFactory : IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            switch (type)
            {
            case "control/RobotMonitor": return new RobotMonitor(client, id);
            }
            return null;
        }
    }

    /// <summary>
    /// The control plugin: robot models and their monitors.
    /// </summary>
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName { get { return "control"; } }
        public string name { get { return "controlPlugin"; } }

        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new modelModuleFactory());
            factories.Add(new robot_monitorModuleFactory());
        }
    }
}
