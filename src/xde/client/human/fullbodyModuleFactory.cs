namespace xde.client.human
{
	/// <summary>
	/// Makes the components of the full-body module: the morphological parameters of a human model and the full body built from them.
	/// </summary>
	public class fullbodyModuleFactory : IModuleFactory
	{
		public IClientComponent createComponent(string type, XdeClient client, long id)
		{
			if (type == "human/MorphologicalParameters") return new MorphologicalParameters(client, id);
			if (type == "human/FullBody") return new FullBody(client, id);
			return null;
		}
	}
}
