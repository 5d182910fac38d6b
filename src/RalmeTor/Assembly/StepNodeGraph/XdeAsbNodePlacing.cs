/*
 * Declares a serializable placing-step node type, 300 pixels wide, listed in the graph's create
 * menu.
 */
using UnityEngine;

using XNode;
using System;

using RalmeTor.Assembly.StepNodeGraph;

namespace RalmeTor.Assembly.StepNodeGraph
{
	[Serializable]
    [Node.NodeWidthAttribute(300)]
	[Node.CreateNodeMenu("Xde Asb Placing")]
	public class XdeAsbNodePlacing : XdeAsbNodeStep
	{
	}
}
