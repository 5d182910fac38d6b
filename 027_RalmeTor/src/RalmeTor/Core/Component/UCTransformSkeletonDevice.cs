using xde.client.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Transform skeleton device adapter: the client component has no parameter of its own.
    /// </summary>
    internal class UCTransformSkeletonDevice : UnityComponent<TransformSkeletonDevice, XdeTransformSkeletonDevice>
    {
    }
}
