/*
 * Checks that the scene context binds a separate parametric-hand adapter to every hand behaviour
 * when play mode starts. The context is given the scene's own installer plus a hand installer.
 */
using RalmeTor.Core;
using RalmeTor.Hand;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Program.Tests.RalmeTorTests
{
    // The scene context runs the scene's installers and injects each physics behaviour with its own adapter.
    public class InstallerTests : World
    {
        [Fact]
        public void AHandInstallerGivesEachHandItsOwnAdapter()
        {
            var scene = SimulationTests.NewScene(5819);
            var context = scene.GetComponentInChildren<Zenject.SceneContext>();
            // The installer list is replaced, not extended, so only these two installers run. The
            // hand installer is added at run time to the context's own object.
            context.Installers = new Zenject.MonoInstaller[] { context.GetComponent<Installer>(), context.gameObject.AddComponent<HandInstaller>() };
            var left = new GameObject("left").AddComponent<XdeParametricHand>();
            var right = new GameObject("right").AddComponent<XdeParametricHand>();

            PlayLoop.EnterPlayMode();

            Assert.Equal("UCParametricHand", left.UnityComponent.GetType().Name);
            Assert.Equal("UCParametricHand", right.UnityComponent.GetType().Name);
            Assert.NotSame(left.UnityComponent, right.UnityComponent);
        }
    }
}
