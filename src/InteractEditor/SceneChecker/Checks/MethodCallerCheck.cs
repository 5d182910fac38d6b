using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.UI;

namespace InteractEditor.SceneChecker.Checks
{
	/// <summary>
	/// Provides compile checks related to <see cref="MethodCaller"/> behaviour.
	/// </summary>
	public class MethodCallerCheck : ISceneCheck
	{
		/// <inheritdoc/>
		public void Check(
			SceneCheckContext context,
			bool dryrun,
			List<SceneIssue> issues,
			List<Component> modifiedComponents
		)
		{
			// Generate a list of MethodCaller obtained from various sources
			List<KeyValuePair<MethodCaller, MonoBehaviour>> methodCallerSources = new List<KeyValuePair<MethodCaller, MonoBehaviour>>();
			// Collects every callback on every input matcher with the behaviour that owns it, so
			// that the warning can point to that behaviour's GameObject. Null callback arrays are
			// skipped.
			for (int i = 0; i < context.KeyMatchers.Length; ++i)
			{
				if (context.KeyMatchers[i].callbacks != null)
				{
					for (int j = 0; j < context.KeyMatchers[i].callbacks.Length; ++j)
					{
						methodCallerSources.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(
							context.KeyMatchers[i].callbacks[j].caller, context.KeyMatchers[i]
						));
					}
				}
			}

			for (int i = 0; i < context.SpaceMouseMatchers.Length; ++i)
			{
				if (context.SpaceMouseMatchers[i].callbacks != null)
				{
					for (int j = 0; j < context.SpaceMouseMatchers[i].callbacks.Length; ++j)
					{
						methodCallerSources.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(
							context.SpaceMouseMatchers[i].callbacks[j].caller, context.SpaceMouseMatchers[i]
						));
					}
				}
			}

			for (int i = 0; i < context.ArtFlystickMatchers.Length; ++i)
			{
				if (context.ArtFlystickMatchers[i].m_callbacks != null)
				{
					for (int j = 0; j < context.ArtFlystickMatchers[i].m_callbacks.Length; ++j)
					{
						methodCallerSources.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(
							context.ArtFlystickMatchers[i].m_callbacks[j].cbMatch, context.ArtFlystickMatchers[i]
						));
					}
				}
			}

			for (int i = 0; i < context.OpenVrButtonMatchers.Length; ++i)
			{
				if (context.OpenVrButtonMatchers[i].m_callbacks != null)
				{
					for (int j = 0; j < context.OpenVrButtonMatchers[i].m_callbacks.Length; ++j)
					{
						methodCallerSources.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(
							context.OpenVrButtonMatchers[i].m_callbacks[j].cbMatch, context.OpenVrButtonMatchers[i]
						));
					}
				}
			}

			for (int i = 0; i < methodCallerSources.Count; ++i)
			{
				CheckMethodCaller(methodCallerSources[i].Key, methodCallerSources[i].Value, issues);
			}
		}

		private static bool CheckReturnType(MethodInfo methodInfo)
		{
			// Only these return types make a method callable by default. Methods with other return
			// types must carry InteractiveUserAction.
			return (
				methodInfo.ReturnType == typeof(void) ||
				methodInfo.ReturnType == typeof(bool) ||
				methodInfo.ReturnType == typeof(int) ||
				methodInfo.ReturnType == typeof(Task) ||
				methodInfo.ReturnType == typeof(Task<bool>) ||
				methodInfo.ReturnType == typeof(Task<int>)
			);
		}

		private static List<MethodInfo> FindAllowedMethods(Component component)
		{
			List<MethodInfo> callerMethods = new List<MethodInfo>();
			if (component == null) return callerMethods;

			// From that component, obtain the list of specific methods that can be called
			MethodInfo[] methods = component.GetType().GetMethods();
			for (int i = 0; i < methods.Length; ++i)
			{
				// GetMethods() without binding flags already returns only public methods,
				// including inherited ones, so this test never removes anything.
				if (!methods[i].IsPublic) continue;

				if (CheckReturnType(methods[i]))
				{
					if (MethodCaller.CheckArguments(methods[i]))
					{
						callerMethods.Add(methods[i]);
					}
				}
				else
				{
					foreach (object attr in methods[i].GetCustomAttributes(true))
					{
						// A method with several InteractiveUserAction attributes is added once per
						// attribute. This is harmless because the list is only searched.
						if (attr is InteractiveUserAction && MethodCaller.CheckArguments(methods[i]))
						{
							callerMethods.Add(methods[i]);
						}
					}
				}
			}

			return callerMethods;
		}

		/// <summary>
		/// Performs compilation checks related to <paramref name="methodCaller"/>
		/// </summary>
		/// <param name="methodCaller"> The method caller target to verify </param>
		/// <param name="behaviour"> The component which owns <paramref name="methodCaller"/> </param>
		/// <param name="issues"> The list of issues to be filled</param>
		public static void CheckMethodCaller(MethodCaller methodCaller, MonoBehaviour behaviour, List<SceneIssue> issues)
		{
			// Only check methods on targets
			if (methodCaller is null ||
				methodCaller.targetComponent == null ||
				methodCaller.targetMethod is null ||
				methodCaller.targetComponent.GetType().ToString() == "UnityEngine.Component"
			)
			{
				return;
			}

			// From that component, obtain the list of specific methods that can be called
			List<MethodInfo> callerMethodInfo = FindAllowedMethods(methodCaller.targetComponent);

			// Then check if the targeted method is contained within the list
			for (int j = 0; j < callerMethodInfo.Count; ++j)
			{
				// A match needs both the method name and the argument type name recorded on the
				// caller, so an overload whose parameter has changed is still reported.
				if (callerMethodInfo[j].Name == methodCaller.targetMethod)
				{
					if (MethodCaller.GetMethodParamName(callerMethodInfo[j]) == methodCaller.arg_type)
					{
						return;
					}
				}
			}

			// If nothing was found, it is an issue
			issues.Add(new SceneIssue(
				string.Format(
					"\'{0}\' has no method \'{1}\'",
					methodCaller.targetComponent.GetType(),
					methodCaller.targetMethod
				),
				behaviour.gameObject,
				SceneIssueLevel.Warning
			));
		}
	}
}
