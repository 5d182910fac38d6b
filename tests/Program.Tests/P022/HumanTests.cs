using RalmeTor.Human;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.P022
{
    // K6: the human manager's inspector creates a user from its prefab and configures its morphology from the user's height and mass.
    public class HumanTests : World
    {
        static XdeHumanManager Manager(double height, double mass, out XdeMorphologicalParameters prefabParameters)
        {
            var prefab = new GameObject("manikin");
            prefabParameters = new GameObject("body").AddComponent<XdeMorphologicalParameters>();
            prefabParameters.transform.SetParent(prefab.transform, false);
            var manager = new GameObject("humans").AddComponent<XdeHumanManager>();
            manager.AddUser();
            manager.users[0].prefab = prefab;
            manager.users[0].height = height;
            manager.users[0].mass = mass;
            return manager;
        }

        [Fact]
        public void CreateAndConfigureUserGiveTheInstanceTheUsersStatureAndMass()
        {
            var manager = Manager(1.85, 92, out var prefabParameters);
            EditorHost.PressButton("Create User");
            EditorHost.DrawInspector(manager);
            var instance = manager.users[0].instance;
            Assert.NotNull(instance);
            Assert.Equal("manikin_0", instance.name);
            Assert.Same(manager.transform, instance.transform.parent);

            EditorHost.PressButton("Configure User");
            EditorHost.DrawInspector(manager);
            var parameters = instance.GetComponentInChildren<XdeMorphologicalParameters>();
            Assert.Equal(1.85, parameters.stature);
            Assert.Equal(92, parameters.mass);
            Assert.Equal(1.7, prefabParameters.stature);
        }

        [Fact]
        public void AZeroHeightOrMassKeepsThePrefabsMorphology()
        {
            var manager = Manager(0, 0, out _);
            manager.CreateUser(0);
            manager.ConfigureUser(0);
            var parameters = manager.users[0].instance.GetComponentInChildren<XdeMorphologicalParameters>();
            Assert.Equal(1.7, parameters.stature);
            Assert.Equal(50, parameters.mass);
        }

        [Fact]
        public void CreatingAgainReplacesTheInstanceAndRemoveUserDeletesIt()
        {
            var manager = Manager(1.8, 80, out _);
            manager.CreateUser(0);
            var first = manager.users[0].instance;
            manager.CreateUser(0);
            Assert.True(first == null);
            Assert.Single(manager.GetComponentsInChildren<XdeMorphologicalParameters>());
            manager.RemoveUser();
            Assert.Empty(manager.users);
            Assert.Empty(manager.GetComponentsInChildren<XdeMorphologicalParameters>());
        }
    }
}
