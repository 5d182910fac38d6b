// Stand-in for the Unity editor: finding the project's editor hooks by reflection, as the editor does after a domain reload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEditor
{
    internal static class EditorReflection
    {
        // The project folder: UNITY_PROJECT, else the current directory (as Application.dataPath's parent).
        public static string ProjectFolder
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PROJECT");
                return Path.GetFullPath(string.IsNullOrEmpty(p) ? Directory.GetCurrentDirectory() : p).Replace('\\', '/').TrimEnd('/');
            }
        }

        static bool IsFrameworkAssembly(Assembly a)
        {
            string n = a.GetName().Name ?? "";
            return a.IsDynamic || n == "mscorlib" || n == "netstandard" || n.StartsWith("System", StringComparison.Ordinal)
                || n.StartsWith("Microsoft", StringComparison.Ordinal) || n.StartsWith("xunit", StringComparison.Ordinal);
        }

        public static IEnumerable<Type> TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        static Type[] s_Types;
        static int s_AssemblyCount;

        // The types of the loaded non-framework assemblies (read again when an assembly was loaded since).
        public static IEnumerable<Type> AllTypes()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_Types == null || assemblies.Length != s_AssemblyCount)
            {
                s_Types = assemblies.Where(a => !IsFrameworkAssembly(a)).SelectMany(TypesOf).ToArray();
                s_AssemblyCount = assemblies.Length;
            }
            return s_Types;
        }

        public static IEnumerable<(MethodInfo method, T attribute)> StaticMethodsWith<T>() where T : Attribute
        {
            foreach (Type t in AllTypes())
            {
                MethodInfo[] methods;
                try { methods = t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); }
                catch (Exception) { continue; }
                foreach (MethodInfo m in methods)
                {
                    T[] attrs;
                    try { attrs = (T[])m.GetCustomAttributes(typeof(T), false); }
                    catch (Exception) { continue; }
                    foreach (T a in attrs) yield return (m, a);
                }
            }
        }

        // Calls a message method (any access, no parameters) found on the object's type or a base type.
        public static void CallMessage(object target, string name)
        {
            if (target == null) return;
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
                return;
            }
        }

        public static void Invoke(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
        }
    }
}
