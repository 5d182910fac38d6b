/*
 * Maps a component type string to a new instance of the matching class for the given client and
 * id; any type it does not handle yields null.
 */
using xsm;
using xde.client.core;
using xde.client.control;

namespace xde.client.control
{
    public class modelModuleFactory : IModuleFactory
    {
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            switch (type)
            {
            case "control/Model": return new Model(client, id);
            case "control/ControlEfforts": return new ControlEfforts(client, id);
    
            }
            return null;
        }
    }
}
