/*
 * Registers the hand plugin: loadFactories appends three module factories to the caller's list,
 * and each factory creates components from a type string.
 */
using System.Collections.Generic;
namespace xde.client.hand
{

public class PluginFactory: IPluginFactory
{
	public static string pluginName
	{
		get { 
			return "hand";
		}
	}
	public string name
	{
		get { 
			return "handPlugin";
		}
	}
	public void loadFactories(List<IModuleFactory> factories)
	{
		factories.Add(new handModuleFactory());
		factories.Add(new mitten_handModuleFactory());
		factories.Add(new skeletondevicesModuleFactory());
	}
} // class PluginFactory

} // namespace xde.client.hand
