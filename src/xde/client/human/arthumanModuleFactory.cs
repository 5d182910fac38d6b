/*
 * Creates the client component for "human/ARTHumanSkeleton" or "human/ARTHumanUpperSkeleton",
 * passing client and id through; any other type string yields null.
 */
using xde_types;
using xsm.serialization.msgpack;


namespace xde.client.human
{
	public class arthumanModuleFactory : IModuleFactory
	{
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			if (type == "human/ARTHumanSkeleton") return new ARTHumanSkeleton(client, id);
			if (type == "human/ARTHumanUpperSkeleton") return new ARTHumanUpperSkeleton(client, id);
			return null;
		}
	}
}
