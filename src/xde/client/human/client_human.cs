/*
 * Registers the human plugin's module factories. loadFactories appends six factory instances to a
 * list the caller supplies. The upper-body factory builds an UpperBody for the given client and id
 * only when the type string is exactly "human/UpperBody".
 */
using xsm;
using System.Collections.Generic;

namespace xde.client.human
{
    public class upperbodyModuleFactory : IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client,long id)
        {
            if (type == "human/UpperBody") { return new UpperBody(client,id); }
            // Any other type string gives null rather than an exception.
            return null;
        }
    }
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName { get { return "human"; } }
        public string name { get { return "humanPlugin"; } }
        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new arthumanModuleFactory());
            factories.Add(new controllerModuleFactory());
            factories.Add(new fullbodyModuleFactory());
            factories.Add(new lowerbodyModuleFactory());
            factories.Add(new skeletondevicesModuleFactory());
            factories.Add(new upperbodyModuleFactory());
        }
    }
}
