/*
 * Connects the eflexible components to the client. PluginFactory adds one wireModuleFactory to the
 * list it receives, and that factory maps component type strings to new component objects. The
 * factory's static constructor registers stream serializers for the eflexible data types with
 * Registry before the factory is first used.
 */
using System.Collections.Generic;
using xsm.serialization.msgpack;

namespace xde.client.eflexible
{
    public class wireModuleFactory : IModuleFactory
    {
        /// <summary>
        /// Runs once, before the first wireModuleFactory instance is created, so the five Registry
        /// serializers exist before this factory builds any component.
        /// </summary>
        static wireModuleFactory()
        {

   Registry.Register<xde_types.eflexible.wire_state>(new xde_types.eflexible.xde_wire_state());
Registry.Register<xde_types.eflexible.stretcher_state>(new xde_types.eflexible.xde_stretcher_state());
Registry.Register<xde_types.eflexible.winch_state>(new xde_types.eflexible.xde_winch_state());
Registry.Register<xde_types.eflexible.tabulated_value>(new xde_types.eflexible.xde_tabulated_value());
Registry.Register<xde_types.eflexible.tabulated_field>(new xde_types.eflexible.xde_tabulated_field());
        }
        /// <summary>
        /// Uses exact, case-sensitive string comparison. Each string must match the Type of the
        /// class it creates, as the TabulatedTether branch does.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {

            if (type == @"eflexible/WireAttach")
            {
                return new WireAttach(client, id);
            }

            if (type == @"eflexible/WireInteraction")
            {
                return new WireInteraction(client, id);
            }

            if (type == @"eflexible/WireInteractionStretcher")
            {
                return new WireInteractionStretcher(client, id);
            }

            if (type == @"eflexible/WireInteractionWinch")
            {
                return new WireInteractionWinch(client, id);
            }

            if (type == @"eflexible/Winch")
            {
                return new Winch(client, id);
            }

            if (type == @"eflexible/WinchAdvanced")
            {
                return new WinchAdvanced(client, id);
            }

            if (type == @"eflexible/TabulatedTether")
            {
                return new TabulatedTether(client, id);
            }

            // Unknown type strings give null rather than an exception, so the caller has to check
            // the result.
            return null;
        }

    }

    public class PluginFactory : global::xde.client.IPluginFactory
    {
        /// <summary>
        /// The static pluginName is "eflexible", while the instance name adds a "Plugin" suffix.
        /// </summary>
        static public string pluginName { get { return "eflexible"; } }


        public string name { get { return "eflexiblePlugin"; } }

        /// <summary>
        /// Appends to the caller's list without clearing it, so each call adds one more factory.
        /// </summary>
        public void loadFactories(System.Collections.Generic.List<IModuleFactory> factories)
        {
            // create a module for each component. 
            factories.Add(new wireModuleFactory());
        }
    }
}
