/*
 * Creates a new component for the type strings of three hand components, passing the client and id
 * through; any other type string returns null.
 */
using xde.unity.math;
using xde_types;

namespace xde.client.hand
{
public class skeletondevicesModuleFactory: IModuleFactory
{
	static skeletondevicesModuleFactory()
	{
	}
	public IClientComponent createComponent(string type, XdeClient client, long id)
	{
		if (type == "hand/LeapSkeletonDevice")
		{
			return new LeapSkeletonDevice(client, id);
		}
		if (type == "hand/LeapSmartAttach")
		{
			return new LeapSmartAttach(client, id);
		}
		if (type == "hand/ARTHandDevice")
		{
			return new ARTHandDevice(client, id);
		}
		return null;
	}
} // class skeletondevicesModuleFactory

} // namespace xde.client.hand
