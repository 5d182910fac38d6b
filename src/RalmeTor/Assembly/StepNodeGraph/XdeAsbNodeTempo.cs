/*
 * Graph node for tempo steps, matched by name to a step type.
 */
using XNode;

namespace RalmeTor.Assembly.StepNodeGraph
{
    [CreateNodeMenu("Xde Asb Tempo")]
    public class XdeAsbNodeTempo : XdeAsbNodeStep
    {
    }
}
