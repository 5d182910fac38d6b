// Stand-in for the Unity editor's script assemblies: the project's compiled scripts stand at <project>/Library/ScriptAssemblies, and Assembly.LoadFile of that file gives back the loaded assembly, as in Unity's Mono editor. Not a Unity API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine.Host
{
    public static class ScriptAssemblies
    {
        // Links the loaded assembly's file into the project's Library/ScriptAssemblies and puts the assembly in the cache that
        // .NET's Assembly.LoadFile keeps by full path (else LoadFile would load a second, isolated copy of its types).
        public static void Add(string project, Assembly scripts)
        {
            string folder = Path.Combine(Path.GetFullPath(project), "Library", "ScriptAssemblies");
            string file = Path.Combine(folder, Path.GetFileName(scripts.Location));
            Directory.CreateDirectory(folder);
            if (!File.Exists(file))
                File.CreateSymbolicLink(file, scripts.Location);
            var loaded = (Dictionary<string, Assembly>)typeof(Assembly).GetField("s_loadfile", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lock (loaded)
                loaded[file] = scripts;
            // the project's plugin assemblies (xsm_*_unity, such as XsmZMQServer's xsm_zmq_unity) are built into this one: their names
            // resolve to it
            if (s_Plugins == null)
                AppDomain.CurrentDomain.AssemblyResolve += s_Plugins = (sender, e) =>
                {
                    string name = new AssemblyName(e.Name).Name;
                    return name.StartsWith("xsm_", StringComparison.Ordinal) && name.EndsWith("_unity", StringComparison.Ordinal) ? scripts : null;
                };
        }

        static ResolveEventHandler s_Plugins;
    }
}
