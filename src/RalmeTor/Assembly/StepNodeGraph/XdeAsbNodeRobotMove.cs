/*
 * Declares a robot-move node type, 300 pixels wide, listed in the graph's create menu.
 */
using OCTOPCL_SDK;

using XNode;

using RalmeTor.Assembly.StepNodeGraph;

namespace RalmeTor.Assembly.StepNodeGraph
{
    [Node.NodeWidthAttribute(300)]
    [Node.CreateNodeMenu("Xde Asb Robot Move")]
    public class XdeAsbNodeRobotMove : XdeAsbNodeStep
	{
	}
}
