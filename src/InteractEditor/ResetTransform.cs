#if UNITY_EDITOR
using System.Linq;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using RalmeTor.Core;

namespace InteractEditor {
  public static class ResetTransform {
    public static void ResetTransformTo(Transform p_go) {
      if(p_go == null) {
        return;
      }
      ResetTransformToInternal(p_go);
      EditorUtility.SetDirty(p_go);
    }

    private static void ResetTransformToInternal(Transform p_go) {
      if(p_go == null) {
        return;
      }
      Vector3     l_scale = p_go.localScale;
      MeshFilter  l_mf    = p_go.GetComponent<MeshFilter>();
      if(l_mf && l_mf.sharedMesh) {
        GameObject l_tmp = new GameObject();
        l_tmp.transform.SetParent(p_go.parent, false);
        l_tmp.transform.localPosition = p_go.localPosition;
        l_tmp.transform.localRotation = p_go.localRotation;
        l_tmp.transform.localScale    = Vector3.one;
        ChangeMeshReferential(l_mf, l_tmp.transform);
        if(l_mf.gameObject.TryGetComponent(out MeshCollider l_meshCollider)) {
          l_meshCollider.sharedMesh = l_mf.sharedMesh;
        }else if(l_mf.gameObject.TryGetComponent(out Collider l_col)) {
          Object.DestroyImmediate(l_col);
          l_mf.gameObject.AddComponent<MeshCollider>().sharedMesh = l_mf.sharedMesh;
        }
        if(l_mf.gameObject.TryGetComponent(out XdeMeshCollider l_xdeMeshCollider)) {
          l_xdeMeshCollider.mesh = l_mf.sharedMesh;
        }
        Undo.DestroyObjectImmediate(l_tmp);
      }
      ApplyScaleToJoint(p_go);
      p_go.localScale = Vector3.one;
      Transform[] l_children = new Transform[p_go.childCount];
      for(int l_i = 0; l_i < p_go.childCount; l_i++) {
        l_children[l_i] = p_go.GetChild(l_i);
      }
      foreach(Transform l_child in l_children) {
        if(l_child == null) {
          continue;
        }
        ApplyScale(l_child, l_scale);
        ResetTransformToInternal(l_child);
      }
    }

    private static void ApplyScaleToJoint(Transform p_go) {
      XdeHingeJoint l_hj = p_go.GetComponent<XdeHingeJoint>();
      if(l_hj) {
        l_hj.center.x *= p_go.localScale.x;
        l_hj.center.y *= p_go.localScale.y;
        l_hj.center.z *= p_go.localScale.z;
      }
      XdePrismaticJoint l_pj = p_go.GetComponent<XdePrismaticJoint>();
      if(l_pj) {
        l_pj.center.x *= p_go.localScale.x;
        l_pj.center.y *= p_go.localScale.y;
        l_pj.center.z *= p_go.localScale.z;
      }
      XdeBallJoint l_bj = p_go.GetComponent<XdeBallJoint>();
      if(l_bj) {
        l_bj.center.x *= p_go.localScale.x;
        l_bj.center.y *= p_go.localScale.y;
        l_bj.center.z *= p_go.localScale.z;
      }
      XdeHelicalJoint l_helj = p_go.GetComponent<XdeHelicalJoint>();
      if(l_helj) {
        l_helj.center.x *= p_go.localScale.x;
        l_helj.center.y *= p_go.localScale.y;
        l_helj.center.z *= p_go.localScale.z;
      }
      XdePointOnLineJoint l_polj = p_go.GetComponent<XdePointOnLineJoint>();
      if(l_polj) {
        l_polj.center.x *= p_go.localScale.x;
        l_polj.center.y *= p_go.localScale.y;
        l_polj.center.z *= p_go.localScale.z;
      }
      XdePlanarJoint l_plj = p_go.GetComponent<XdePlanarJoint>();
      if(l_plj) {
        l_plj.center.x *= p_go.localScale.x;
        l_plj.center.y *= p_go.localScale.y;
        l_plj.center.z *= p_go.localScale.z;
      }
      XdeCylindricalJoint l_cj = p_go.GetComponent<XdeCylindricalJoint>();
      if(l_cj) {
        l_cj.center.x *= p_go.localScale.x;
        l_cj.center.y *= p_go.localScale.y;
        l_cj.center.z *= p_go.localScale.z;
      }
    }

    private static void ApplyScale(Transform p_transform, Vector3 p_parentScale) {
      // localScale
      Vector3 l_scale = p_transform.transform.localScale;
      l_scale.Scale(p_parentScale);
      p_transform.transform.localScale = l_scale;
      // pos
      Vector3 l_position = p_transform.localPosition;
      l_position.Scale(p_parentScale);
      p_transform.localPosition = l_position;
      if(p_parentScale.x < 0.0f) {
        Quaternion l_quaternion = p_transform.localRotation;
        l_quaternion.x *= -1.0f;
        l_quaternion.w *= -1.0f;
        p_transform.localRotation = l_quaternion;
      }
      if(p_parentScale.y < 0.0f) {
        Quaternion l_quaternion = p_transform.localRotation;
        l_quaternion.y *= -1.0f;
        l_quaternion.w *= -1.0f;
        p_transform.localRotation = l_quaternion;
      }
      if(p_parentScale.z < 0.0f) {
        Quaternion l_quaternion = p_transform.localRotation;
        l_quaternion.z *= -1.0f;
        l_quaternion.w *= -1.0f;
        p_transform.localRotation = l_quaternion;
      }
    }

    private static Vector3 ChangeReferential(Transform p_oldTransform, Transform p_newTransform, Vector3 p_position) {
      Vector3 l_worldPosition = p_oldTransform.TransformPoint(p_position);
      return p_newTransform.InverseTransformPoint(l_worldPosition);
    }

    internal static void ChangeMeshReferential(MeshFilter p_meshFilter, Transform p_newReferential) {
      Transform  l_old         = p_meshFilter.transform;
      var        l_mesh        = Object.Instantiate(p_meshFilter.sharedMesh);
      var        l_descriptors = new System.Collections.Generic.List<SubMeshDescriptor>();
      foreach(var l_i in Enumerable.Range(0, l_mesh.subMeshCount)) {
        l_descriptors.Add(l_mesh.GetSubMesh(l_i));
      }
    
      var        l_vertices = l_mesh.vertices;
      foreach(var l_i in Enumerable.Range(0, l_vertices.Length)) {
        Vector3 l_vtx = l_vertices[l_i];
        l_vtx             = ChangeReferential(l_old, p_newReferential, l_vtx);
        l_vertices[l_i]   = l_vtx;
      }
      l_mesh.vertices   = l_vertices;
      l_mesh.subMeshCount       = l_descriptors.Count;

      // We need to flip triangle if the change of referential mirrors the mesh
      bool l_hasNegativeScale = (p_newReferential.worldToLocalMatrix * l_old.localToWorldMatrix).determinant < 0.0f;
      var l_indices    = new System.Collections.Generic.List<int>();
      foreach(var l_submeshIndex in Enumerable.Range(0, l_descriptors.Count)) {
        l_indices.Clear();
        l_mesh.GetIndices(l_indices, l_submeshIndex);
        l_mesh.SetSubMesh(l_submeshIndex, l_descriptors[l_submeshIndex]);
        if(l_hasNegativeScale && l_mesh.GetTopology(l_submeshIndex) == MeshTopology.Triangles) {
          for(int l_i = 0; l_i < l_indices.Count; l_i += 3) {
            var l_tmp         = l_indices[l_i];
            l_indices[l_i]    = l_indices[l_i + 2];
            l_indices[l_i+2]  = l_tmp;
          }
          l_mesh.SetIndices(l_indices.ToArray(), MeshTopology.Triangles, l_submeshIndex);
        }
      }
      if(l_mesh.GetTopology(0) == MeshTopology.Triangles) {
        l_mesh.RecalculateNormals();
        l_mesh.RecalculateTangents();
      }
      l_mesh.RecalculateBounds();
      p_meshFilter.sharedMesh = l_mesh;
    }
  }
}
#endif
