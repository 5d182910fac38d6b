/*
 * Declares an empty action-step node type that the graph's create menu lists.
 */
using XNode;

namespace RalmeTor.Assembly.StepNodeGraph
{
    [Node.CreateNodeMenu("Xde Asb Action Step")]
	public class XdeAsbNodeActionStep : XdeAsbNodeStep
	{

	}
}
