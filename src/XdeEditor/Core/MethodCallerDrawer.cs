/*
 * Draws a MethodCaller as three rows: the target GameObject, a popup of the callable methods found
 * by reflection on its components, and an editor for the method's single argument. ParseNewObject
 * builds the popup names and a map from popup entry to component and method, cached per target
 * instance id in the shared MethodCallerUIRef.MethodCallerDic. OnGUI rebuilds that cache when the
 * target changes, when no cache entry exists yet, or when methodIndex is -2. The chosen entry is
 * written back as targetComponent, targetMethod, arg_type and argumentName, and argumentName then
 * decides which field the third row shows. methodIndex is 0 for None, -3 for a stored method that
 * can no longer be found, and positive for list entries.
 */
using System;
using System.Collections.Generic;

using System.Reflection;

using UnityEngine;
using UnityEditor;

using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Core.UI;
using System.Linq;

namespace XdeEditor.Core
{
    /// <summary>
    /// custom editor
    /// </summary>
    [CustomPropertyDrawer(typeof(MethodCaller))]
    //custom editor for methodcallers
    public class MethodCallerDrawer : PropertyDrawer
    {
        /// <summary>
        /// no content
        /// </summary>
        static GUIContent no_content = new GUIContent("");

        /// <summary>
        /// label for object
        /// </summary>
        static GUIContent object_content = new GUIContent("Target");

        /// <summary>
        /// activation of editor
        /// </summary>
        bool activated = false;


        /// <summary>
        /// rectangle of editor area
        /// </summary>
        private Rect bRect;


        /// <summary>
        /// retrieve the type names of the given components
        /// </summary>
        /// <param name="monos"></param>
        /// <returns></returns>
        static string[] GetComponentNames(Component[] monos)
        {
            // One name per component, in the same order as the input array.
            string[] names = new string[monos.Length];

            for (var i = 0; i < names.Length;i++)
            {
                names[i] = monos[i].GetType().Name;
            }

            return names;
        }

        /// <summary>
        /// find out if a method is allowed as an actual method over the previous requirements 
        /// tag (or InteractiveUserAction)
        /// </summary>
        /// <param name="minfo"></param>
        /// <returns></returns>
        static bool CheckReturnType(MethodInfo minfo)
        {
            // Only these six return types are accepted without the InteractiveUserAction
            // attribute; any other return type, such as string, needs the attribute.
            return (minfo.ReturnType == typeof(void) ||
                    minfo.ReturnType == typeof(bool) ||
                    minfo.ReturnType == typeof(int) ||
                    minfo.ReturnType == typeof(System.Threading.Tasks.Task) ||
                    minfo.ReturnType == typeof(System.Threading.Tasks.Task<bool>) ||
                    minfo.ReturnType == typeof(System.Threading.Tasks.Task<int>)
                    );
        }

        /// <summary>
        /// return the list of member functions for the specified component
        /// that are either special functions or tagged with InteractiveUserAction
        /// and that are the right number of arguments (0-1)
        /// </summary>
        /// <param name="co"></param>
        /// <returns></returns>
        static List<MethodInfo> FindAllowedMethods(Component co)
        {
            List<MethodInfo> res = new List<MethodInfo>();
            if (co == null)
                return res;
            // GetMethods without binding flags returns public instance and static methods,
            // inherited ones included.
            var mems = co.GetType().GetMethods();

            foreach (var minfo in mems)
            {
                // Special-name methods with no parameters, such as property getters, are dropped,
                // while special-name methods with parameters, such as property setters, are kept.
                if ((!minfo.IsSpecialName || minfo.GetParameters().Length != 0) &&
                    minfo.IsPublic)
                {
                    if (CheckReturnType(minfo))
                    {
                        if (MethodCaller.CheckArguments(minfo))
                        {
                            res.Add(minfo);
                        }
                    }
                    else
                    {
                        // A method with any other return type is kept only when it carries
                        // InteractiveUserAction and still passes the argument check.
                        var cas = minfo.GetCustomAttributes(true);
                        foreach (var ca in cas)
                        {
                            if (ca is InteractiveUserAction &&
                                MethodCaller.CheckArguments(minfo)
                                )
                            {
                                res.Add(minfo);
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// retrieve all the names of the infos (given by FindAllowedMethods)
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        static string[] GetMethodsNames(List<MethodInfo> infos)
        {
            // Bare method names without component prefix or suffix, in the order of the input
            // list.
            string[] names = new string[infos.Count];

            for (int i = 0; i < names.Length; i++)
            {
                names[i] = infos[i].Name;
            }

            return names;
        }

        /// <summary>
        /// Special behaviour when the xob has changed, 
        /// Synchronize method callers
        /// </summary>
        /// <param name="mcuf"></param>
        /// <param name="t_object"></param>
        /// <param name="targetObject"></param>
        /// <param name="targetComponent"></param>
        /// <param name="targetMethod"></param>
        /// <param name="arg_type"></param>
        /// <returns></returns>
        int ParseNewObject(
            MethodCallerUIRef mcuf,
            UnityEngine.Object t_object,
            SerializedProperty targetObject,
            SerializedProperty targetComponent,
            SerializedProperty targetMethod,
            SerializedProperty arg_type
            )
        {
            targetObject.objectReferenceValue = t_object as GameObject;

            // Missing scripts appear here as null entries and are handled in the loop below.
            var comps = (t_object as GameObject).GetComponents<Component>();

            // Both lists are rebuilt from scratch, so earlier entries for this target are
            // discarded.
            mcuf.methodsInfoList = new List<List<MethodInfo>>();
            mcuf.index2ObjectAndMethod = new List<KeyValuePair<int, int>>();

            // index counts only non-null components and becomes the Key in index2ObjectAndMethod;
            // sel_index starts at 1 because popup slot 0 is None.
            int index = 0;
            int sel_index = 1;

            List<string> names = new List<string>();
            names.Add("None");
            int selectedmethod = 0;
            foreach (var comp in comps)
            {
                // A missing script is skipped without advancing index, which is why OnGUI filters
                // out null components before indexing them with pair.Key.
                if (comp == null)
                {
                    Debug.Log("A change in a component (removal, replacement, compilation issue ...) prevents the display of the associated methods");
                }
                else
                {



                    // Only the component currently stored can supply the preselected method.
                    bool active = (comp == targetComponent.objectReferenceValue);

                    var valids = FindAllowedMethods(comp);
                    string comp_name = comp.GetType().Name + "/";
                    for (int j = 0; j < valids.Count; j++)
                    {
                        // Example: with a Transform that has no allowed methods and a component
                        // Foo exposing A and B, Transform gets index 0 and Foo index 1, the names
                        // become None, Foo/A, Foo/B and the map holds (1,0) and (1,1), so popup
                        // entry 2 maps through map entry 1 to Foo's method B.
                        mcuf.index2ObjectAndMethod.Add(new KeyValuePair<int, int>(index, j));
                        MethodInfo mi = valids[j];



                        string method = mi.Name;
                        string suffix = MethodCaller.GetMethodSuffix(mi);
                        names.Add(comp_name + method + suffix);
                        // Both the method name and the parameter name must match, so overloads of
                        // one method are told apart.
                        if (active
                            && method == targetMethod.stringValue
                            && MethodCaller.GetMethodParamName(mi) == arg_type.stringValue
                            )
                        {
                            selectedmethod = sel_index;
                        }

                        sel_index++;
                    }
                    // Added even when empty, so methodsInfoList stays aligned with index.
                    mcuf.methodsInfoList.Add(valids);

                    index++;
                }
            }

            mcuf.selectionNames = names.ToArray();
            // 0 means the stored method was not found and the popup shows None.
            return selectedmethod;
        }


        /// <summary>
        /// The item needs three lines
        /// </summary>
        /// <param name="property"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            // Three 16-pixel rows placed 18 pixels apart: 16 + 18 + 18 = 52.
            return 52f;
        }

        /// <summary>
        /// update of the item
        /// </summary>
        /// <param name="position"></param>
        /// <param name="property"></param>
        /// <param name="label"></param>
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            SerializedProperty targetObject = property.FindPropertyRelative("targetObject");
            SerializedProperty targetComponent = property.FindPropertyRelative("targetComponent");
            SerializedProperty methodIndex = property.FindPropertyRelative("methodIndex");
            SerializedProperty argumentName = property.FindPropertyRelative("argumentName");
            SerializedProperty arg_type = property.FindPropertyRelative("arg_type");
            SerializedProperty a_Enum = property.FindPropertyRelative("a_Enum");
            SerializedProperty a_Component = property.FindPropertyRelative("a_Component");
            SerializedProperty targetMethod = property.FindPropertyRelative("targetMethod");


            // Using BeginProperty / EndProperty on the parent property means that
            // prefab override logic works on the entire property.
            EditorGUI.BeginProperty(position, label, property);


            // Set when the cache for this target is new or empty; it then also forces the argument
            // to be worked out again.
            bool forceUpdate = false;
            //TARGET
            bRect.xMin = position.xMin;
            bRect.yMin = position.yMin;
            bRect.width = position.width;
            bRect.height = 16f;

            EditorGUI.BeginChangeCheck();

            EditorGUI.ObjectField(bRect, targetObject, object_content);

            // True when the user picked another target in the first row.
            bool objectChanged =  EditorGUI.EndChangeCheck();

            GameObject tcomp = targetObject.objectReferenceValue as GameObject;
            
            // With no target, only the object field is drawn.
            if (tcomp != null)//no null, no method....
            {
                // activated belongs to this drawer instance, so the shared cache is cleared once
                // per instance before its first use and stale entries are dropped.
                if(!activated)
                {
                    //refresh UI, because OnEnd is called after saving scene, not after closing it
                    MethodCallerUIRef.MethodCallerDic.Clear();
                    activated = true;//this makes sure this will only be done once (=when the editor is loaded)
                }

                // The cache is keyed by the target GameObject's instance id, so every MethodCaller
                // pointing at the same object shares one entry.
                int instanceid = targetObject.objectReferenceValue.GetInstanceID();
                if (!MethodCallerUIRef.MethodCallerDic.ContainsKey(instanceid))
                {
                    MethodCallerUIRef.MethodCallerDic.Add(instanceid, new MethodCallerUIRef());
                    forceUpdate = true;
                }
                MethodCallerUIRef mcuf = MethodCallerUIRef.MethodCallerDic[instanceid];
                if (mcuf.selectionNames == null)
                {
                    forceUpdate = true;
                }

                // Moving yMin first and then yMax shifts the rect down by 18 pixels while keeping
                // its 16-pixel height.
                bRect.yMin += 18f;
                bRect.yMax += 18f;

                bool active_changed = false;

                // -2 is set by XdeKeyMatcherInspector when it is enabled, to force this reparse.
                if (forceUpdate || objectChanged || methodIndex.intValue == -2)
                {
                    int newmethlist = ParseNewObject(mcuf, tcomp, targetObject, targetComponent, targetMethod, arg_type);
                    //in this case, better try to keep the selected method
                    if (newmethlist == 0 && methodIndex.intValue == -2)
                    {
                        methodIndex.intValue = -3;//method no available anymore
                    }
                    else
                    {
                        methodIndex.intValue = newmethlist;
                    }

                    forceUpdate = true;
                }

                //METHOD POPUP
                EditorGUI.BeginChangeCheck();
                // Picking any entry in the popup replaces a -3 value.
                methodIndex.intValue = EditorGUI.Popup(bRect,
                    methodIndex.intValue,
                    mcuf.selectionNames);

                active_changed = EditorGUI.EndChangeCheck();

                bRect.yMin += 18f;
                bRect.yMax += 18f;

                // The red message needs a stored component to name; EndProperty must run before
                // each early return to pair with BeginProperty.
                if (methodIndex.intValue == -3)
                {
                    GUIStyle red_style = new GUIStyle();
                    red_style.normal.textColor = Color.red;
                    if (targetComponent.objectReferenceValue != null)
                    {
                        EditorGUI.LabelField(bRect, "The method " + targetComponent.objectReferenceValue.GetType().Name + "/" + targetMethod.stringValue + " is no longer available", red_style);
                    }

                    EditorGUI.EndProperty();

                    return;
                }


                // Covers None; the stored method name is cleared.
                if (methodIndex.intValue < 1)
                {
                    EditorGUI.LabelField(bRect, "No function selected");

                    targetMethod.stringValue = "";

                    EditorGUI.EndProperty();

                    return;
                }



                //ARGUMENT
                if (forceUpdate || active_changed || argumentName.stringValue == "")
                {
                    // Popup index minus one gives the map entry, since slot 0 is None.
                    var pair = mcuf.index2ObjectAndMethod[methodIndex.intValue - 1];//-1 for none
                    var comps = tcomp.GetComponents<Component>().Where(c => c != null).ToArray();
                    // pair.Key counts only non-null components, so missing scripts are filtered
                    // out here as well.
                    targetComponent.objectReferenceValue = comps[pair.Key];
                    // pair.Key selects the component's method list and pair.Value the method
                    // within it.
                    MethodInfo mis = mcuf.methodsInfoList[pair.Key][pair.Value];
                    string methodname = mis.Name;
                    targetMethod.stringValue = methodname;

                    if (mis.GetParameters().Length != 0)
                    {
                        // Only the first parameter is read; methods reach this list only after
                        // passing MethodCaller.CheckArguments.
                        ParameterInfo mod_par = mis.GetParameters()[0];
                        // The assembly-qualified name lets Type.GetType resolve the type again on
                        // later repaints.
                        arg_type.stringValue = mod_par.ParameterType.AssemblyQualifiedName;
                        if (mod_par.ParameterType.IsEnum)
                        {
                            // Enum arguments are stored as the member name in a_Enum.
                            argumentName.stringValue = "a_Enum";

                            try
                            {
                                // The parse only checks that the stored name is valid; its result
                                // is not used.
                                object a = Enum.Parse(mod_par.ParameterType, a_Enum.stringValue);
                            }
                            catch (ArgumentException)
                            {
                                //default value... This is XDE job to create correct default values, 
                                //not the editor
                                if (Enum.GetNames(mod_par.ParameterType).Length > 0)
                                {
                                    // If the stored name no longer exists in the enum, the first
                                    // declared name replaces it.
                                    a_Enum.stringValue = Enum.GetNames(mod_par.ParameterType)[0];
                                }
                                else
                                {
                                    // An enum with no members has no valid value, so the type is
                                    // cleared.
                                    arg_type.stringValue = "";
                                }
                            }
                        }
                        else if (mod_par.ParameterType.IsSubclassOf(typeof(Component)))
                        {
                            // Component arguments go into a_Component, drawn below as an object
                            // field limited to the parameter type.
                            argumentName.stringValue = "a_Component";
                        }
                        else
                        {
                          // For other types the returned string is used below as the name of the
                          // serialized field holding the value.
                          argumentName.stringValue = MethodCaller.GetArgumentName(mod_par);
                        }
                    }
                    else
                     {
                        // "void" marks a method without parameters, and the third row then shows
                        // no field.
                        argumentName.stringValue = "void";
                        arg_type.stringValue = "";
                    }
                }

                //ARGUMENT POPUP
                if (argumentName.stringValue == "a_Enum")
                {
                    // If the type cannot be resolved, the argument row is left empty.
                    Type enumerationType = Type.GetType(arg_type.stringValue);
                    if (enumerationType != null)
                    {
                        // The stored name is parsed into an Enum value for the popup, and the
                        // selection is stored back as its name.
                        a_Enum.stringValue = EditorGUI.EnumPopup(bRect, Enum.Parse(enumerationType, a_Enum.stringValue) as Enum).ToString();
                    }
                }
                else if (argumentName.stringValue == "a_Component")
                {
                    Type componentType = Type.GetType(arg_type.stringValue);
                    EditorGUI.ObjectField(bRect, a_Component, componentType, new GUIContent(componentType.Name));
                }
                else
                {
                    if (argumentName.stringValue != "void")
                    {
                        // argumentName is looked up as a field of this MethodCaller property.
                        SerializedProperty sp = property.FindPropertyRelative(argumentName.stringValue);
                         EditorGUI.PropertyField(bRect, sp, no_content);
                    }
                }

            }

            EditorGUI.EndProperty();
        }



    }
}
