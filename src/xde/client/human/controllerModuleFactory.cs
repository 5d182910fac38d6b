/*
 * Creates a SkeletonController for the type string "human/SkeletonController" and returns null for
 * any other type.
 */
using xde_types;
using xsm.serialization.msgpack;


namespace xde.client.human
{
	public class controllerModuleFactory : IModuleFactory
	{
		/// <summary>
		/// Runs once before the class is first used, registering serializers for controller_bone
		/// and controller_mode with Registry.
		/// </summary>
		static controllerModuleFactory()
		{
			Registry.Register<xde_types.human.controller_bone>(new xde_types.human.xde_controller_bone());
			Registry.Register<xde_types.human.controller_mode>(new xde_types.human.xde_controller_mode());
		}
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			if (type == "human/SkeletonController") return new SkeletonController(client, id);
			return null;
		}
	}
}
