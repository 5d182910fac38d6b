#if UNITY_EDITOR
using UnityEditor;
using UnityEngine;

namespace InteractEditor {
  /// <summary>
  /// The background colour the Unity editor gives a hierarchy row, so that a custom icon can be drawn over
  /// the original one with the row's own colour.
  /// </summary>
  internal static class UnityEditorBackgroundColor {
    // Dark (pro) skin, then light skin.
    private static readonly Color s_defaultPro            = new Color32(56, 56, 56, 255);
    private static readonly Color s_defaultLight          = new Color32(200, 200, 200, 255);
    private static readonly Color s_selectedPro           = new Color32(44, 93, 135, 255);
    private static readonly Color s_selectedLight         = new Color32(58, 114, 176, 255);
    private static readonly Color s_selectedUnfocusedPro  = new Color32(77, 77, 77, 255);
    private static readonly Color s_selectedUnfocusedLight= new Color32(174, 174, 174, 255);
    private static readonly Color s_hoveredPro            = new Color32(69, 69, 69, 255);
    private static readonly Color s_hoveredLight          = new Color32(178, 178, 178, 255);

    /// <summary>
    /// Selected rows take the selection colour (blue while the hierarchy has the focus, grey otherwise).
    /// A hovered row takes the hover colour, except while the mouse drags, and except a row pressed while
    /// nothing is selected yet, which already shows the selection it is becoming.
    /// </summary>
    public static Color Get(HierarchyObjectStatus p_status, bool p_hierarchyHasFocus, int p_selectedCount) {
      bool l_pro     = EditorGUIUtility.isProSkin;
      bool l_pressed = (p_status.IsHovered || p_status.IsDropDownHovered) && MouseStatus.IsMouseDown
                       && !MouseStatus.IsMouseDragged && p_selectedCount == 0;
      if(p_status.IsSelected || l_pressed) {
        if(p_hierarchyHasFocus) {
          return l_pro ? s_selectedPro : s_selectedLight;
        }
        return l_pro ? s_selectedUnfocusedPro : s_selectedUnfocusedLight;
      }
      if((p_status.IsHovered || p_status.IsDropDownHovered) && !MouseStatus.IsMouseDragged) {
        return l_pro ? s_hoveredPro : s_hoveredLight;
      }
      return l_pro ? s_defaultPro : s_defaultLight;
    }
  }
}
#endif
