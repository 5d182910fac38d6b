namespace Interact
{
    /// <summary>
    /// Marks the root of each environment branch in the scene hierarchy.
    /// <para>
    /// Required for AR passthrough mode: when passthrough is active this component is found
    /// via <c>FindObjectsByType</c> and the entire environment branches are disabled, allowing
    /// the headset's passthrough layer to show through completely.
    /// </para>
    /// </summary>
    public class EnvironmentRoot : UnityEngine.MonoBehaviour
    {
    }
}
