/*
 * Declares a removing-step node type, 300 pixels wide, listed in the create menu.
 */
using UnityEngine;
using XNode;

namespace RalmeTor.Assembly.StepNodeGraph
{
	[Node.NodeWidthAttribute(300)]
	[Node.CreateNodeMenu("Xde Asb Removing Step")]
	public class XdeAsbNodeRemovingStep : XdeAsbNodeStep
	{
	}
}
