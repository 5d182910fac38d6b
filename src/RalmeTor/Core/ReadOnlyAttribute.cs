using UnityEngine;
namespace RalmeTor.Core
{
    /// <summary>
    /// Read only attribute field that shows a non editable value in inspector
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {

    }
}
