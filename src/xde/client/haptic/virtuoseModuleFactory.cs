/*
 * Builds haptic client components from their type strings and registers serializers for the two
 * haptic enums before the factory is first used.
 */
using xde.client;
using xsm.serialization.msgpack;

namespace xde.client.haptic
{
    public class virtuoseModuleFactory : IModuleFactory
    {
        /// <summary>
        /// Runs once, before the first use of the type, so both enum serializers are in the
        /// Registry before any component is created.
        /// </summary>
        static virtuoseModuleFactory()
        {
            Registry.Register<xde_types.haptic.button_mode>(new xde_types.haptic.xde_button_mode());
            Registry.Register<xde_types.haptic.trigger_input>(new xde_types.haptic.xde_trigger_input());
        }

        /// <summary>
        /// Matching is by exact, case-sensitive string, checked in order. Any unlisted type returns
        /// null, which callers must handle. The HapticManipulator string equals that class's Type
        /// property.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if (type == "haptic/VirtuoseCartesian") { return new VirtuoseCartesian(client, id); }
            if (type == "haptic/VirtuoseGripperController") { return new VirtuoseGripperController(client, id); }
            if (type == "haptic/VirtuoseUnitJointController") { return new VirtuoseUnitJointController(client, id); }
            if (type == "haptic/RaptorCartesian") { return new RaptorCartesian(client, id); }
            if (type == "haptic/RaptorUnitJointController") { return new RaptorUnitJointController(client, id); }
            if (type == "haptic/HapticManipulator") { return new HapticManipulator(client, id); }
            return null;
        }
    }
}
