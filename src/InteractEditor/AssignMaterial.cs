#if UNITY_EDITOR
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
namespace InteractEditor {
  public static class AssignMaterial {
    public static void Assign(IEnumerable<GameObject> p_selection, Material p_material) {
      foreach(var l_selected in p_selection) {
        var l_renderers = l_selected.GetComponentsInChildren<Renderer>();
        foreach(var l_renderer in l_renderers) {
          Undo.RecordObject(l_renderer, "Assign Materials");
          var l_materials = l_renderer.sharedMaterials;
          for(int l_i = 0; l_i < l_renderer.sharedMaterials.Length; l_i++) {
            l_materials[l_i] = p_material;
          }
          l_renderer.sharedMaterials = l_materials;
        }
      }
    }

    public static int CountMeshes(IEnumerable<GameObject> p_selection) {
      if(p_selection == null) {
        return 0;
      }
      return p_selection.Sum(selected => selected.GetComponentsInChildren<MeshFilter>().Length);
    }
  }
}
#endif
