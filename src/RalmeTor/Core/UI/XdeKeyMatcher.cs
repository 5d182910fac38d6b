/*
 * Binds keyboard shortcuts to methods on scene components. MethodCaller records a target
 * component, a method name and at most one argument value, kept in typed fields, and invokes the
 * method through reflection. KeyCallback pairs one key and one exact modifier combination with a
 * MethodCaller. XdeKeyMatcher checks each key-down GUI event against its callbacks and calls every
 * one that matches. Fill records the binding and chooses the argument field. Call looks the method
 * up again from the stored name and assembly-qualified argument type, so those two values must
 * stay consistent.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using System.Reflection;
using xde.unity.math;

namespace  RalmeTor.Core.UI
{
    using Component = UnityEngine.Component;
	[AttributeUsage(AttributeTargets.Method)]
	public class InteractiveUserAction : Attribute
	{
	}


    // utility class to store global references to method calls objects
	public class MethodCallerUIRef
	{
		public static Dictionary<int, MethodCallerUIRef> MethodCallerDic = new Dictionary<int, MethodCallerUIRef>();

		public GameObject targetObject;
		public int arrayindex;

		public string[] selectionNames;
		public List<List<MethodInfo>> methodsInfoList;
		public List<KeyValuePair<int, int>> index2ObjectAndMethod;
	}

    /// <summary>
	/// Xsm method caller : object to store a given a method to call in a component on GameObject within a given scene
    /// </summary>
    [Serializable]
	public class MethodCaller
    {
		public GameObject targetObject;
		public Component targetComponent;
		/// <summary>
		/// An empty string means unbound; Call does nothing while this is "" or targetComponent is
		/// null.
		/// </summary>
		public String targetMethod = "";
		public override string ToString ()
		{
			return targetComponent.ToString () + ":" + targetMethod;
		}
		/// <summary>
		/// Names the field that carries the argument: "a_Enum", "a_Component" or "a_" plus the
		/// parameter type name, or "" when the method takes no parameter.
		/// </summary>
		public string argumentName;
		public bool a_Boolean = false;
		public int a_Int32 = 0;
		public float a_Single = 0f;
		public double a_Double = 0D;
		public Vector3 a_Vector3 = Vector3.zero;
		public Quaternion a_Quaternion = Quaternion.identity;
		public string a_String;
		public Displacement a_Displacement = Displacement.identity;
		/// <summary>
		/// Holds the enum member's name as text; Call parses it back against the parameter type,
		/// and Enum.Parse throws if that name is not a member.
		/// </summary>
		public string a_Enum;
		public Component a_Component;
		public int methodIndex = -1;
		/// <summary>
		/// Assembly-qualified name of the single parameter type, or "" for a parameterless method.
		/// </summary>
		public string arg_type;

        /// <summary>
        /// Picks the overload by exact signature: the parameterless one for "void" or "", otherwise
        /// the one-parameter overload whose type Type.GetType resolves from the stored name.
        /// </summary>
        private MethodInfo GetGoodMethod(Type type, string method_name, string argument_type)
        {
            if (argument_type == "void" || argument_type == "")
            {
                return type.GetMethod(method_name, new Type[] { });
            }

            Type targetArgType = Type.GetType(argument_type);
            return type.GetMethod(method_name, new Type[] { targetArgType });
        }

		public void Call ()
        {
			if (targetComponent != null && targetMethod != "") 
            {
                MethodInfo targetMethodInfo = GetGoodMethod(targetComponent.GetType(), targetMethod, arg_type);
                if (targetMethodInfo == null)
                {
                    Debug.LogError(targetComponent.GetType() + " has no method '" + targetMethod + "'");
                }
                else
                {
                    if (targetMethodInfo.GetParameters().Length == 0)
                    {
                        targetMethodInfo.Invoke(targetComponent, null);
                    }
                    else
                    {
                        if (this.argumentName == "a_Enum")
                        {
                            System.Enum enumInstance = Enum.Parse(targetMethodInfo.GetParameters()[0].ParameterType, a_Enum) as System.Enum;
                            targetMethodInfo.Invoke(targetComponent, new object[] { enumInstance });
                        }
                        else if (this.argumentName == "a_Component")
                        {
                            targetMethodInfo.Invoke(targetComponent, new object[] { a_Component });
                        }
                        else
                        {
                            // For example, a float parameter has the type name "Single", so its
                            // value is read from a_Single; a type with no matching a_ field only
                            // logs an error.
                            string calltype_name = "a_" + targetMethodInfo.GetParameters()[0].ParameterType.Name;
                            FieldInfo finfo = typeof(MethodCaller).GetField(calltype_name);
                            if (finfo != null)
                            {
                                targetMethodInfo.Invoke(targetComponent, new object[] { finfo.GetValue(this) });
                            }
                            else
                            {
                                Debug.LogError("callback uses an unknown parameter type");
                            }
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Returns without touching any field when the target or method is null or the signature is
		/// unsupported, so the previous binding stays in place.
		/// </summary>
		public void Fill (GameObject go, Component target, MethodInfo method) {
			if (target == null || method == null) {
				return ;
			}

			if (!CheckArguments(method)) {
				return ;
			}
			ParameterInfo[] pArray = method.GetParameters ();

			targetObject = go;
			targetComponent = target;
			targetMethod = method.Name;

			if (pArray.Length == 0) {
				arg_type = "";
				argumentName = "";
				return ;
			}

			Type arg_t = pArray [0].ParameterType;
			arg_type = arg_t.AssemblyQualifiedName;
			// Enums and components are tested first because their fields are not named after the
			// parameter type.
			if (arg_t.IsEnum) {
				argumentName = "a_Enum";
				return;
			} else if (arg_t.IsSubclassOf (typeof(Component))) {
				argumentName = "a_Component";
				return;
			} else {
				argumentName = MethodCaller.GetArgumentName (pArray [0]);
			}
		}
	    /// <summary>
	    /// The runtime type of o must equal the stored parameter type exactly, so an instance of a
	    /// subclass throws; enum values are stored through ToString.
	    /// </summary>
	    public void SetCallParameter (System.Object o) {
	        if (argumentName == "")
	        {
		        return ;
	        }
		    Type arg_t = System.Type.GetType(arg_type);
		    if (o.GetType () != arg_t) {
			    throw new Exception("trying to set a call parameter with object of wrong type");
		    }
		    if (argumentName == "a_Enum")
		    {
			    a_Enum = o.ToString();
		    }
		    else 
		    {
			    typeof(MethodCaller).GetField (argumentName).SetValue (this, o);
		    }
	    }

		/// <summary>
		/// Accepts a method with no parameters, or with exactly one parameter of a type that has a
		/// matching a_ field, an enum or a Component subclass; a parameter typed exactly Component
		/// is rejected because IsSubclassOf excludes the type itself.
		/// </summary>
		public static bool CheckArguments (MethodInfo info) {
			if (info.GetParameters ().Length == 0) {
				return true;
			}
			if (info.GetParameters ().Length == 1) {
				ParameterInfo param = info.GetParameters () [0];
				if (param.ParameterType == typeof(bool)
					|| param.ParameterType == typeof(int)
					|| param.ParameterType == typeof(float)
					|| param.ParameterType == typeof(double)
					|| param.ParameterType == typeof(Vector3)
					|| param.ParameterType == typeof(Quaternion)
					|| param.ParameterType == typeof(string)
					|| param.ParameterType == typeof(Displacement)
					|| param.ParameterType.IsEnum
					|| param.ParameterType.IsSubclassOf (typeof(Component))) {
					return true;
				}
			}
			return false;
		}

		public static string GetArgumentName (ParameterInfo info) {
			return "a_" + info.ParameterType.Name;
		}

		/// <summary>
		/// For example, a single float parameter gives " (Single)"; methods with two or more
		/// parameters give "" as parameterless ones do.
		/// </summary>
		public static string GetMethodSuffix (MethodInfo info) {
			if (info.GetParameters ().Length == 0) {
				return "";
			}
			if (info.GetParameters ().Length == 1) {
				return " (" + info.GetParameters () [0].ParameterType.Name + ")";
			}
			return "";
		}

		public static string GetMethodParamName (MethodInfo info) {
			if (info.GetParameters ().Length == 0) {
				return "";
			}
			if (info.GetParameters ().Length == 1) {
				// Same format that Fill stores in arg_type.
				return info.GetParameters () [0].ParameterType.AssemblyQualifiedName;
			}
			return "";
		}
   }

    [Serializable]
    public class KeyCallback
	{
		/// <summary>
		/// Each value names an exact modifier set, so NONE means that no Ctrl, Alt or Shift may be
		/// held.
		/// </summary>
		public enum HOTKEY
		{
			NONE = 0,
			CTRL,
			SHIFT,
			ALT,
			CTRL_SHIFT,
			CTRL_ALT,
			ALT_SHIFT,
			CTRL_ALT_SHIFT
		};
		public HOTKEY hotkey;
		public KeyCode keyCode;

        [SerializeField]
        public MethodCaller caller;
		public override string ToString ()
		{
			return keyCode.ToString () + "\t" + caller.ToString ();
		}
    }

    /// <summary>
    /// Xsm key matcher : object to call XSM methods based on user input
    /// </summary>
    [AddComponentMenu("XDE/UI/Xde Key Matcher")]
    public class XdeKeyMatcher : MonoBehaviour
	{
		[Tooltip("Name of the section in the help (optional)")]
		public string title;
		public KeyCallback[] callbacks;
		
		/// <summary>
		/// The match is exact: a CTRL binding fails if Shift is also held.
		/// </summary>
		bool CheckHotKey(Event e, KeyCallback kcb)
		{
			switch(kcb.hotkey)
			{
			case KeyCallback.HOTKEY.NONE	:	return !e.control && !e.alt && !e.shift;
			case KeyCallback.HOTKEY.ALT		:	return !e.control &&  e.alt && !e.shift;
			case KeyCallback.HOTKEY.CTRL	:	return  e.control && !e.alt && !e.shift;
			case KeyCallback.HOTKEY.SHIFT	:	return !e.control && !e.alt &&  e.shift;
			case KeyCallback.HOTKEY.CTRL_ALT	:	return  e.control &&  e.alt && !e.shift;
			case KeyCallback.HOTKEY.CTRL_SHIFT	:	return  e.control && !e.alt &&  e.shift;
			case KeyCallback.HOTKEY.ALT_SHIFT	:	return !e.control &&  e.alt &&  e.shift;
			case KeyCallback.HOTKEY.CTRL_ALT_SHIFT	:	return e.control && e.alt && e.shift;
			default : return false;
			}
		}
		
		/// <summary>
		/// OnGUI can run several times per frame, so only KeyDown events are handled; every
		/// callback whose key and modifiers match is called in array order, so duplicate bindings
		/// all fire.
		/// </summary>
		void OnGUI()
		{
			Event e = Event.current;
			if(e.isKey && e.type == EventType.KeyDown)
			{
				foreach(KeyCallback kcb in callbacks)
				{
					if(e.keyCode == kcb.keyCode && CheckHotKey(e, kcb))
					{
						kcb.caller.Call();
					}
				}
			}
		}


		/// <summary>
		/// Returns empty when the component is disabled; otherwise the optional title followed by
		/// one line per callback, such as "F1&lt;TAB&gt;Component:Method".
		/// </summary>
		public override string ToString ()
		{
			if (!enabled) {
				return "";
			}

			StringBuilder strb = new StringBuilder ();

			if (!String.IsNullOrEmpty (title)) {
				strb.AppendLine (title);
			}

			foreach (KeyCallback cb in callbacks) {
				strb.AppendLine (cb.ToString ());
			}

			return strb.ToString ();

		}

		public void Display () {
			// GUILayout needs a GUI context, so this must be called from an OnGUI method.
			GUILayout.Label(ToString());
		}
    }
}
