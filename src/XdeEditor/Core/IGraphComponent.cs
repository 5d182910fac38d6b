using UnityEngine;

namespace XdeEditor.Core
{
    /// <summary>
    /// Interface of xde graph module.
    /// </summary>
    public interface IGraphComponent
    {
        /// <summary>
        /// Name of the fmu corresponding to this module.
        /// </summary>
        string ModuleName { get; }

        /// <summary>
        /// The number of components available in this module, whatever number of fmu contains it.
        /// </summary>
        int NodeCount { get; }


        /// <summary>
        /// Gather nodes in the panel of the module.
        /// </summary>
        /// <param name="gw">The owner panel.</param>
        void SearchNodes(XdeGraphWindow gw);

        /// <summary>
        /// Used to clone the helper nodes of this FMU into the specified parent.
        /// </summary>
        /// <param name="gw">The owner panel.</param>
        /// <param name="indexStartCopy">Where to begin the copy.</param>
        void CopyNodes(XdeGraphWindow gw, ref int indexStartCopy);
    }
}
