namespace xde.client.hand
{
/// <summary>
/// Makes the components of the hand module: the parametric hand and its parameters.
/// </summary>
public class handModuleFactory: IModuleFactory
{
	public IClientComponent createComponent(string type, XdeClient client, long id)
	{
		if (type == "hand/ParametricHand")
		{
			return new ParametricHand(client, id);
		}
		if (type == "hand/HandParameters")
		{
			return new HandParameters(client, id);
		}
		return null;
	}
} // class handModuleFactory

} // namespace xde.client.hand
