using Xunit;

namespace Program.Tests.Start
{
    public class StartTests : World
    {
        [Fact]
        public void BuiltInMenuCreatesACubeThatSurvivesPlayMode()
        {
            var output = Host("--project", Project, "menu", "GameObject/3D Object/Cube", "play", "3", "tree");
            Assert.Contains("Cube (0, 0, 0) [Transform, MeshFilter, MeshRenderer, BoxCollider]", output);
        }
    }
}
