/*
 * Keeps at most one cotation panel in the scene, found by its name. Any existing panel is removed
 * through an undoable destroy, then a fresh panel is loaded from Resources, named, wired to the
 * given info and registered for undo.
 */
using UnityEngine;

namespace Interact.Ergonomics.Puppet
{
    public static class PuppetCotationPanel
    {
        private const string PANEL_NAME = "PuppetCotationPanel";
        private const string PANEL_PREFAB_PATH = "Prefabs/ErgoPuppetCotation";

        public static void Configure(PuppetCotationInfo p_info)
        {
            GameObject l_existingPanel = GameObject.Find(PANEL_NAME);
            if (l_existingPanel)
            {
                l_existingPanel.UndoableDestroy();
            }

            // Passing null only clears the current panel.
            if (!p_info)
            {
                return;
            }

            GameObject l_panel = Object.Instantiate(Resources.Load(PANEL_PREFAB_PATH)) as GameObject;

            if (!l_panel)
            {
                return;
            }

            // This name is what lets the next call's Find locate and replace the panel.
            l_panel.name = PANEL_NAME;

            p_info.Configure(l_panel);

            l_panel.RegisterCreatedObjectUndo("Configure Puppet Panel");
        }
    }
}
