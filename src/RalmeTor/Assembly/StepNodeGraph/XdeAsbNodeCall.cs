/*
 * Declares a call-step node type, 360 pixels wide, listed in the create menu.
 */
using XNode;

namespace RalmeTor.Assembly.StepNodeGraph
{
    [Node.NodeWidthAttribute(360)]
    [Node.CreateNodeMenu("Xde Asb Call")]
	public class XdeAsbNodeCall : XdeAsbNodeStep
	{
	}
}
