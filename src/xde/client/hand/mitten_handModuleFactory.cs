namespace xde.client.hand
{
/// <summary>
/// Makes the components of the mitten-hand module.
/// </summary>
public class mitten_handModuleFactory: IModuleFactory
{
	public IClientComponent createComponent(string type, XdeClient client, long id)
	{
		if (type == "hand/MittenHand")
		{
			return new MittenHand(client, id);
		}
		return null;
	}
} // class mitten_handModuleFactory

} // namespace xde.client.hand
