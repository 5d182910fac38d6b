/*
 * Declares an empty logical-operator node type that the graph's create menu lists.
 */
using UnityEngine;
using XNode;

namespace RalmeTor.Assembly.StepNodeGraph
{
    [Node.CreateNodeMenu("Xde Asb Logical Operator")]
	public class XdeAsbNodeLogicalOperator : XdeAsbNodeStep
	{

    }
}
