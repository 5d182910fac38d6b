/*
 * Adds a GameObject menu entry under Xde/Winch that only forwards to
 * XdeWirePullyHelper.CreateWizard; this class holds no wizard logic of its own.
 */
using UnityEngine;
using UnityEditor;
using XdeEditor.Core;
using RalmeTor.Core;

namespace XdeEditor.EFlexible
{
    public class XdeWirePullyHelperMenu : ScriptableWizard
    {
        [MenuItem("GameObject/Xde/Winch/Create Pulley Attach Points", false, 10)]
        private static void CreateWizard()
        {
            // open the Create Object Wizard
            XdeWirePullyHelper.CreateWizard();
        }
    }
}
