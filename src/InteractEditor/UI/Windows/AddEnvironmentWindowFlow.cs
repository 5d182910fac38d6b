/*
 * Defines two named modes for an add-environment window, selectable by callers.
 */
namespace InteractEditor.UI.Windows
{
    public enum AddEnvironmentWindowFlow
    {
        CREATE_SIMULATION,
        CHANGE_ENVIRONMENT,
    }
}
