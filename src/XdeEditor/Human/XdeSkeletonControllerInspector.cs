/*
 * Draws the inspector for XdeSkeletonController. It shows the default inspector, then a foldout
 * per target bone with enable state, position transform, mode and weight. After that come global
 * buttons that align targets and bones, and, only while XdeSceneInspector.IsPhysicActive, sections
 * to choose XML files and save or load target postures with a scale ratio. Unlike the other
 * inspectors, all edits here are made straight on the controller's fields or methods, with no
 * serialized object involved. Per-target foldout flags and the last-read mode and weight values
 * live in fixed 14-entry arrays on the editor.
 */
using UnityEditor;
using UnityEngine;

using RalmeTor.Human;
using XdeEditor.Core;

namespace XdeEditor.Human
{
  [CustomEditor(typeof(XdeSkeletonController))]
  public class XdeSkeletonControllerInspector : Editor
  {
      /// <summary>
      /// Fixed at 14 entries, so drawing requires controller.targets to have at most 14 elements;
      /// index i of every array here matches target i.
      /// </summary>
      private bool[] targetsDisplay                              = new bool[14];
      private bool targetDisplay                                 = false;
      private bool postureDisplay                                = false;

      private bool saveDisplay                                   = false;
      private bool loadDisplay                                   = false;

      /// <summary>
      /// Holds the mode read back from the popup for each target this frame. It is compared with
      /// the controller's value to detect a user change.
      /// </summary>
      private xde_types.human.controller_mode[] targetModes      = new xde_types.human.controller_mode[14];
      private double[] targetWeights                             = new double[14];
      
      public override void OnInspectorGUI()
      {
          XdeSkeletonController controller = target as XdeSkeletonController;

          DrawDefaultInspector();

          targetDisplay = EditorGUILayout.Foldout(targetDisplay, new GUIContent("Show Targets"));
          if (targetDisplay)
          {
              EditorGUI.indentLevel = 1;
              for (int i = 0; i < controller.targets.Length; i++)
              {
                  // The label joins the index, the upper-cased name of controller_bone value i,
                  // and ENABLED or DISABLED. For index 3 it reads "3 " plus that name plus "
                  // ENABLED" when target 3 is on.
                  targetsDisplay[i] = EditorGUILayout.Foldout(targetsDisplay[i], new GUIContent(i + " " + ((xde_types.human.controller_bone)i).ToString().ToUpper() + (controller.targets[i].enabled ? " ENABLED" : " DISABLED")));
                  if (targetsDisplay[i])
                  {
                      EditorGUI.indentLevel = 2;

                      // With physics active, enabling and disabling go through controller methods.
                      // Otherwise a plain toggle writes the enabled field directly.
                      if (XdeSceneInspector.IsPhysicActive)
                      {
                          EditorGUILayout.BeginHorizontal();
                          {
                              // Because of &&, each button is only drawn when its state check
                              // passes. An enabled target shows Disable, and a disabled one shows
                              // Enable and Enable at Bone pos.
                              if (controller.targets[i].enabled && GUILayout.Button("Disable"))
                              {
                                  controller.DisableTarget(i);
                              }
                              if (!controller.targets[i].enabled && GUILayout.Button("Enable"))
                              {
                                  controller.EnableTarget(i);
                              }
                              if (!controller.targets[i].enabled && GUILayout.Button("Enable at Bone pos"))
                              {
                                  controller.EnableTargetAtSkeletonPos(i);
                              }
                          }
                          EditorGUILayout.EndHorizontal();

                          EditorGUILayout.BeginHorizontal();
                          {
                              if (controller.targets[i].enabled && GUILayout.Button("Set at Bone pos"))
                              {
                                  controller.SetTargetPosAtSkeletonPos(i);
                              }
                          }
                          EditorGUILayout.EndHorizontal();
                      }
                      else
                      {
                          EditorGUILayout.BeginHorizontal();
                          {
                              controller.targets[i].enabled = EditorGUILayout.Toggle("Enabled", controller.targets[i].enabled);
                          }
                          EditorGUILayout.EndHorizontal();
                      }

                      EditorGUILayout.BeginHorizontal();
                      {
                          // Assigns the chosen transform straight to the target each frame,
                          // whether or not it changed.
                          controller.targets[i].position = (Transform)EditorGUILayout.ObjectField("Position", controller.targets[i].position, typeof(Transform), true);
                      }
                      EditorGUILayout.EndHorizontal();

                      EditorGUILayout.BeginHorizontal();
                      {
                          // EnumPopup returns the current mode unless the user picks another one.
                          // SetTargetMode is therefore only called on a real change.
                          this.targetModes[i] = (xde_types.human.controller_mode)EditorGUILayout.EnumPopup("Mode", controller.targets[i].mode);
                          if (this.targetModes[i] != controller.targets[i].mode)
                          {
                              controller.SetTargetMode(i, this.targetModes[i]);
                          }
                      }
                      EditorGUILayout.EndHorizontal();

                      EditorGUILayout.BeginHorizontal();
                      {
                          // Same change check for the weight, using exact double inequality, so
                          // SetTargetWeight only runs when the typed value differs.
                          this.targetWeights[i] = EditorGUILayout.DoubleField("Weight", controller.targets[i].weight);
                          if (this.targetWeights[i] != controller.targets[i].weight)
                          {
                              controller.SetTargetWeight(i, this.targetWeights[i]);
                          }
                      }
                      EditorGUILayout.EndHorizontal();
                      // Nested fields used indent 2; it goes back to 1 so the next target's
                      // foldout lines up with the others.
                      EditorGUI.indentLevel = 1;
                  }
              }
              EditorGUI.indentLevel = 0;
          }

          // These two buttons are shown whether or not physics is active.
          postureDisplay = EditorGUILayout.Foldout(postureDisplay, new GUIContent("Global Posture"));
          if (postureDisplay)
          {
            if (GUILayout.Button("Set Targets At Bones"))
            {
                controller.SetTargetPosAtSkeletonPos();
            }
            if (GUILayout.Button("Set Bones As Targets"))
            {
                controller.SetSkeletonPosAsTargets();
            }
          }

          // Save and load sections appear only while physics is active.
          if (XdeSceneInspector.IsPhysicActive)
          {
              saveDisplay = EditorGUILayout.Foldout(saveDisplay, new GUIContent("Save Posture"));
              if (saveDisplay)
              {
                  EditorGUI.indentLevel = 1;

                  EditorGUILayout.BeginHorizontal();
                  {
                      if (GUILayout.Button("Select File"))
                      {
                          // With no saved name, the dialog opens in the current directory ".";
                          // otherwise it opens in the folder of the previous file.
                          string dirPath = (string.IsNullOrEmpty(controller.saveFileName) ? "." : System.IO.Path.GetDirectoryName(controller.saveFileName));
                          string filePath = EditorUtility.SaveFilePanel("Select an xml file", dirPath, controller.saveFileName, "xml");
                          // An empty result means the dialog was cancelled, so the previous name
                          // is kept. Equals is called on saveFileName, so it must be non-null at
                          // this point.
                          if (filePath.Length != 0 && !controller.saveFileName.Equals(filePath))
                          {
                              controller.saveFileName = filePath;
                          }
                      }

                      // Only the text after the last '/' is shown, for example C:/poses/sit.xml
                      // displays sit.xml. A name with no '/' shows whole.
                      string[] path = controller.saveFileName.Split('/');
                      EditorGUILayout.LabelField(path[path.Length - 1]);
                  }
                  EditorGUILayout.EndHorizontal();

                  EditorGUILayout.BeginHorizontal();
                  {
                      if (GUILayout.Button("Save Targets"))
                      {
                          controller.SaveTargets();
                      }
                  }
                  EditorGUILayout.EndHorizontal();

                  EditorGUILayout.BeginHorizontal();
                  {
                      // The scale is written straight to the controller field on every redraw.
                      controller.saveScaleRatio = EditorGUILayout.DoubleField("Scale", controller.saveScaleRatio);
                  }
                  EditorGUILayout.EndHorizontal();

                  EditorGUI.indentLevel = 0;
              }

              loadDisplay = EditorGUILayout.Foldout(loadDisplay, new GUIContent("Load Posture"));
              if (loadDisplay)
              {
                  EditorGUI.indentLevel = 1;

                  EditorGUILayout.BeginHorizontal();
                  {
                      if (GUILayout.Button("Select File"))
                      {
                          // The open dialog is given the current load file name as its starting
                          // directory argument.
                          string path = EditorUtility.OpenFilePanel("Select an xml file", controller.loadFileName, "xml");
                          // Same handling as saving: a cancelled dialog returns an empty string
                          // and leaves loadFileName unchanged.
                          if (path.Length != 0 && !controller.loadFileName.Equals(path))
                          {
                              controller.loadFileName = path;
                          }
                      }

                      // Shows the file name after the last '/', in the same way as the save
                      // section.
                      string[] path2 = controller.loadFileName.Split('/');
                      EditorGUILayout.LabelField(path2[path2.Length - 1]);
                  }
                  EditorGUILayout.EndHorizontal();

                  EditorGUILayout.BeginHorizontal();
                  {
                      if (GUILayout.Button("Load Targets"))
                      {
                          controller.LoadTargets();
                      }
                  }
                  EditorGUILayout.EndHorizontal();

                  EditorGUILayout.BeginHorizontal();
                  {
                      // The load scale is written straight to the controller field on every
                      // redraw, the same as the save scale.
                      controller.loadScaleRatio = EditorGUILayout.DoubleField("Scale", controller.loadScaleRatio);
                  }
                  EditorGUILayout.EndHorizontal();

                  EditorGUI.indentLevel = 0;
              }
          }
      }
  }

}
