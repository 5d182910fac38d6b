/*
 * Defines two named modes, adding or replacing, for an add-player window.
 */
namespace InteractEditor.UI.Windows
{
    public enum AddPlayerWindowFlow
    {
        ADD,
        REPLACE,
    }
}
