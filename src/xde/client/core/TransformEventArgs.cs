using System;

namespace xde.client.core
{
    /// <summary>
    /// Event data about a transform of the skeleton components (the files that name it pass no
    /// data with it).
    /// </summary>
    public class TransformEventArgs : EventArgs
    {
    }
}
