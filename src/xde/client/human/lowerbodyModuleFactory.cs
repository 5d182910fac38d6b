namespace xde.client.human
{
	/// <summary>
	/// Makes the components of the lower-body module.
	/// </summary>
	public class lowerbodyModuleFactory : IModuleFactory
	{
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			if (type == "human/LowerBody") return new LowerBody(client, id);
			return null;
		}
	}
}
