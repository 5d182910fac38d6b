// Test support: one world at a time (the engine stand-in is global), reset before each test, and the host's output captured.
using System;
using System.IO;
using UnityEditor.Host;
using UnityEngine.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public abstract class World : IDisposable
    {
        protected readonly string Project = Path.Combine(Path.GetTempPath(), "unity-project-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            ScriptAssemblies.Add(Project, System.Reflection.Assembly.Load("Assembly-CSharp")); // loaded at start, as the editor loads the project's scripts from Library/ScriptAssemblies
            Directory.CreateDirectory(Path.Combine(Project, "Assets"));
            UnityHost.HostProgram.LinkViews(Project); // the project's own assets (views, prefabs, art), as they stand in the repository's Assets folder
            Environment.SetEnvironmentVariable("UNITY_PROJECT", Project);
            Directory.SetCurrentDirectory(Project);
            PlayLoop.ResetWorld();
            EditorHost.Reset();
        }

        /// <summary>Runs the start (stubs/UnityHost) with these commands and returns what it printed.</summary>
        protected static string Host(params string[] args) => Output(() => Assert.Equal(0, UnityHost.HostProgram.Main(args)));

        /// <summary>Runs the action, then the continuations and editor updates it queued, and returns what it printed.</summary>
        protected static string Output(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
                PlayLoop.Pump();
                EditorHost.Tick();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public void Dispose()
        {
            if (PlayLoop.IsPlaying)
                PlayLoop.ExitPlayMode();
            PlayLoop.ResetWorld();
            try { Directory.Delete(Project, true); } catch (IOException) { }
        }
    }
}
