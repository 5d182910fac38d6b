namespace xde.client.human
{
	/// <summary>
	/// The skeleton-devices module of the human plugin. The code creates none of its components
	/// (the human models are driven through the core skeleton devices), so it knows no type.
	/// </summary>
	public class skeletondevicesModuleFactory : IModuleFactory
	{
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			return null;
		}
	}
}
