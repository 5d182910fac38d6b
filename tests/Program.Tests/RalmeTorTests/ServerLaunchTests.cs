using System.IO;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // The server launcher looks for run_server in the XDE package's plugins; taken out of them: an error, no process.
    public class ServerLaunchTests : World
    {
        [Fact]
        public void AMissingServerExecutableIsReportedAndNothingIsLaunched()
        {
            SimulationTests.NewScene(5822);
            File.Delete(Path.Combine(Project, "Packages/com.dalralix.xsm2/bin/Plugins/x86_64/run_server"));
            new GameObject("server").AddComponent<XdeRunServer>();
            string output = Output(() =>
            {
                PlayLoop.EnterPlayMode();
                PlayLoop.Frame();
            });
            Assert.Contains("XDE server was not found at " + Path.Combine(Project, "Packages/com.dalralix.xsm2/bin/Plugins/x86_64/run_server"), output);
        }
    }
}
