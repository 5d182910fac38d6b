/*
 * Runs the host program on a project with a list of editor commands. These cover menu items, field
 * sets, selection, parenting, inspector clicks and file answers. Checks the scene tree the host
 * prints, the objects and assets made, and the error the host ends with on a bad field path.
 */
using System.IO;
using RalmeTor.Core.UI;
using UnityEngine;
using Xunit;

namespace Program.Tests.Start
{
    // The editor actions of the host that the editor jobs start from.
    public class EditorCommandTests : World
    {
        [Fact]
        public void GroupPartsRunsByItsPathWithoutTheShortcutOnPlacedAndRenamedObjects()
        {
            // The two selected objects are grouped through the menu item's path, after Sphere has
            // been renamed to Ball.
            string output = Host("--project", Project, "menu", "GameObject/3D Object/Cube", "menu", "GameObject/3D Object/Sphere",
                "set", "Cube/Transform.m_LocalPosition", "1,0,0", "set", "Sphere/Transform.m_LocalPosition", "3,0,0", "set", "Sphere/GameObject.m_Name", "Ball",
                "select", "Cube", "Ball", "menu", "INTERACT/Graphics/Group Parts", "tree");
            // The group takes the first object's name plus _Grouped and sits at its position.
            // Carriage returns are stripped so the match holds whatever the line endings.
            Assert.Contains("Cube_Grouped (1, 0, 0) [Transform]\n  Cube (1, 0, 0)", output.Replace("\r", ""));
            Assert.Contains("  Ball (3, 0, 0)", output);
        }

        [Fact]
        public void ParentKeepsTheWorldPoseAndTheComponentMenuMakesTheMainCameraAndAMeshCollider()
        {
            // The empty is raised to y = 2 and scaled by 2 before the cube at x = 1 is put under
            // it.
            string output = Host("--project", Project, "menu", "GameObject/Create Empty", "set", "GameObject/Transform.m_LocalPosition", "0,2,0",
                "set", "GameObject/Transform.m_LocalScale", "2,2,2", "menu", "GameObject/3D Object/Cube", "set", "Cube/Transform.m_LocalPosition", "1,0,0",
                "parent", "Cube", "GameObject", "select", "Cube", "menu", "Component/Physics/Mesh Collider", "menu", "Component/Rendering/Camera",
                "set", "Cube/GameObject.m_TagString", "MainCamera", "tree");
            // The cube's line still reads (1, 0, 0) after parenting. Its component list keeps the
            // primitive's BoxCollider next to the added MeshCollider and Camera.
            Assert.Contains("  Cube (1, 0, 0) [Transform, MeshFilter, MeshRenderer, BoxCollider, MeshCollider, Camera]", output);
            // The MainCamera tag is what lets Camera.main find the cube's camera.
            Assert.Equal("Cube", Camera.main.name);
            Assert.NotNull(Camera.main.GetComponent<MeshCollider>().sharedMesh);
        }

        [Fact]
        public void AnAssetsInspectorButtonMakesACollisionGroupAndTheRuleStaysEditable()
        {
            // The G1 path is passed with file before the Create new group click, and the group
            // asset is written there.
            string output = Host("--project", Project, "menu", "Assets/Create/XDE/CollisionRule", "inspect", "Assets/CollisionRule.asset",
                "file", Path.Combine(Project, "Assets", "G1.asset"), "click", "Create new group", "inspect", "Assets/CollisionRule.asset",
                "inspect", "Assets/CollisionRule.asset", "set", "Assets/CollisionRule.asset/XdeCollisionRule.groups.Array.size", "2");
            Assert.True(File.Exists(Path.Combine(Project, "Assets", "G1.asset")));
            // The rule's inspector still draws its interaction matrix after the group is made and
            // its groups are grown.
            Assert.Contains("  | Interaction matrix", output);
        }

        [Fact]
        public void AMistakenFieldNameEndsTheHostWithTheEditorsMessage()
        {
            // Main is called in process with its output captured, and a bad field path makes it
            // return 2.
            string output = Output(() => Assert.Equal(2, UnityHost.HostProgram.Main(new[] { "--project", Project, "menu", "GameObject/3D Object/Cube",
                "set", "Cube/Transform.m_Nope", "1", "tree" })));
            Assert.Contains("host: No serialized field 'm_Nope' on Transform of 'Cube'", output);
            // No "> tree" echo means the commands after the failing set were not run.
            Assert.DoesNotContain("> tree", output);
        }

        [Fact]
        public void TheEdlSetUpAddsItsFeatureToTheUrpRendererOfTheGraphicsSettings()
        {
            // The URP asset made by the menu becomes the graphics settings' render pipeline before
            // the appearance's inspector button is clicked.
            string output = Host("--project", Project, "menu", "Assets/Create/Rendering/URP Asset (with Universal Renderer)",
                "set", "ProjectSettings/GraphicsSettings.asset/GraphicsSettings.m_CustomRenderPipeline", "Assets/New Universal Render Pipeline Asset.asset",
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/Scripts/xde.unity/OctopclAppearance",
                "set", "GameObject/OctopclAppearance.postProcess", "Edl", "inspect", "GameObject", "GameObject", "click", "Add EDL Renderer Feature",
                "inspect", "GameObject", "GameObject");
            // The feature goes to the renderer named after the pipeline asset with _Renderer.
            Assert.Contains("Added EDL Renderer Feature to New Universal Render Pipeline Asset_Renderer.", output);
        }

        [Fact]
        public void InstallDependenciesAddsALocalPackageToTheManifest()
        {
            // Install Dependencies picks up a local package folder that holds only a package.json
            // with its name and version.
            string package = Path.Combine(Project, "Assets", "INTERACT", "00_CORE", "Editor", "Dependencies", "com.example.tools");
            Directory.CreateDirectory(package);
            File.WriteAllText(Path.Combine(package, "package.json"), "{\"name\":\"com.example.tools\",\"version\":\"1.0.0\"}");
            string output = Host("--project", Project, "menu", "Help/INTERACT/Install Dependencies");
            Assert.Contains("Installed com.example.tools", output);
            // The manifest entry maps the package name to a file: reference to its folder.
            Assert.Contains("\"com.example.tools\": \"file:" + package, File.ReadAllText(Path.Combine(Project, "Packages", "manifest.json")));
        }

        [Fact]
        public void GrownCallbacksAndHandParametersHaveTheirNestedObjects()
        {
            string output = Host("--project", Project, "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/UI/Xde Key Matcher",
                "set", "GameObject/XdeKeyMatcher.callbacks.Array.size", "1", "inspect", "GameObject", "XdeKeyMatcher",
                "menu", "Component/XDE/Hand/Xde Hand Parameters", "inspect", "GameObject", "XdeHandParameters", "menu", "Component/XDE/Hand/Xde Hand Tracker",
                "set", "GameObject/XdeHandTracker.boneMapping.Array.size", "1", "set", "GameObject/XdeHandTracker.boneMapping.Array.data[0].name", "Right Palm",
                "inspect", "GameObject", "XdeHandTracker", "click", "Set Device Preset", "inspect", "GameObject", "XdeHandTracker");
            Assert.DoesNotContain("Exception", output);
            // Growing callbacks through its size gives the new element a non-null caller.
            Assert.NotNull(GameObject.Find("GameObject").GetComponent<XdeKeyMatcher>().callbacks[0].caller);
            // The hand parameters come with their nested finger and bone objects down to
            // fingers[4].fingerBones[3].
            Assert.NotNull(GameObject.Find("GameObject").GetComponent<RalmeTor.Hand.XdeHandParameters>().internalParams.fingers[4].fingerBones[3]);
            Assert.Equal("Right Palm", GameObject.Find("GameObject").GetComponent<RalmeTor.Hand.XdeHandTracker>().boneMapping[0].name); // an element without a parameterless constructor
            Assert.Equal(21, GameObject.Find("GameObject").GetComponent<RalmeTor.Hand.XdeHandTracker>().boneMapping.Count); // the hand tracker inspector's ART preset
        }
    }
}
