/*
 * Draws the inspector for XdeHumanSkinning with its own layout instead of the default one. It
 * shows the skeleton references, then a foldout listing each skin bone under a readable label,
 * then the offsets and the lateUpdate flag. Init Skinning and Update Skinning buttons follow.
 * Property edits go through the serialized object, while the buttons call the component directly
 * and, outside play mode, mark both the component and the scene dirty.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;
using RalmeTor.Human;

namespace XdeEditor.Human
{
  [CustomEditor(typeof(XdeHumanSkinning))]
  public class XdeHumanSkinningInspector : Editor
  {
      private bool showSkinBones = false;

      private SerializedProperty lateUpdateProp      = null;
      private SerializedProperty offsetsProp         = null;
      private SerializedProperty skeletonProp        = null;
      private SerializedProperty skeletonBonesProp   = null;
      private SerializedProperty skinBones           = null;

      /// <summary>
      /// Labels for the skinBones elements, matched by position: element i is shown as
      /// skinBoneNames[i]. With 21 names, a skinBones array longer than 21 makes the label lookup
      /// throw IndexOutOfRangeException. The leading spaces indent the labels under the foldout.
      /// </summary>
      private static string[] skinBoneNames = new string[]
      {
          "  Hips",            // 0
          "  Spine1",          // 1
          "  Spine2",          // 2
          "  Neck",            // 3
          "  Head",            // 4

          "  RightShoulder",   // 5
          "  RightArm",        // 6
          "  RightForeArm",    // 7
          "  RightHand",       // 8

          "  LeftShoulder",    // 9
          "  LeftArm",         // 10
          "  LeftForeArm",     // 11
          "  LeftHand",        // 12

          "  RightUpLeg",      // 13
          "  RightLeg",        // 14
          "  RightFoot",       // 15
          "  RightToes",       // 16

          "  LeftUpLeg",       // 17
          "  LeftLeg",         // 18
          "  LeftFoot",        // 19
          "  LeftToes"         // 20
      };

      // -----------------------------------
      private void OnEnable()
      {
          // Each string must match a serialized field name on the component, because FindProperty
          // returns null for a name it does not find.
          lateUpdateProp = serializedObject.FindProperty("lateUpdate");
          offsetsProp = serializedObject.FindProperty("offsets");
          skeletonProp = serializedObject.FindProperty("skeleton");
          skeletonBonesProp = serializedObject.FindProperty("skeletonBones");
          skinBones = serializedObject.FindProperty("skinBones");
      }

      // -----------------------------------
      public override void OnInspectorGUI()
      {
          XdeHumanSkinning skinning = target as XdeHumanSkinning;

          serializedObject.Update();

          EditorGUILayout.PropertyField(skeletonProp);
          EditorGUILayout.PropertyField(skeletonBonesProp);

          showSkinBones = EditorGUILayout.Foldout(showSkinBones, "Skin Bones");
          if (showSkinBones)
          {
              for (int i = 0; i < skinBones.arraySize; i++)
              {
                  // Element 13, for example, is labelled RightUpLeg and element 20 LeftToes.
                  EditorGUILayout.PropertyField(skinBones.GetArrayElementAtIndex(i), new GUIContent(skinBoneNames[i]));
              }
          }

          EditorGUILayout.PropertyField(offsetsProp);
          EditorGUILayout.PropertyField(lateUpdateProp);

          if (GUILayout.Button("Init Skinning"))
          {
              // Init runs on the component itself rather than through the serialized object. The
              // component is therefore marked dirty by hand below, in addition to the scene.
              skinning.Init();

              if (!Application.isPlaying)
              {
                  EditorUtility.SetDirty(skinning);
                  EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
              }
          }

          if (GUILayout.Button("Update Skinning"))
          {
              // Same dirty marking as Init Skinning, for the same reason.
              skinning.UpdateSkinBones();

              if (!Application.isPlaying)
              {
                  EditorUtility.SetDirty(skinning);
                  EditorSceneManager.MarkSceneDirty(SceneManager.GetActiveScene());
              }
          }

          // Commits only the PropertyField edits; the button calls above have already acted on the
          // component.
          serializedObject.ApplyModifiedProperties();
      }
  }

}
