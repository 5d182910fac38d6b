using RalmeTor.Core;
using UnityEngine;
using Xunit;

namespace Program.Tests.Start
{
    // Editor jobs run from the host's commands as a user does them.
    public class EditorJobTests : World
    {
        [Fact]
        public void AnImageOnlyTileIsPressedByItsImagesName()
        {
            string output = Host("--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                "click", "PC_Unselected", "window", "AddPlayerWindow", "click", "OK", "window", "AddPlayerWindow");
            Assert.Contains("[PC_Selected]", output);
            Assert.Contains("[INTERACT] Added player 1 to scene.", output);
        }

        [Fact]
        public void AMaterialMadeFromTheCreateMenuIsAssignedToTheSelection()
        {
            Host("--project", Project, "menu", "GameObject/3D Object/Cube", "menu", "GameObject/3D Object/Sphere", "menu", "Assets/Create/Material",
                "select", "Cube", "Sphere", "click", "Material=Assets/New Material.mat", "click", "Assign", "window", "AssignMaterialWindow");
            Assert.Equal("New Material", GameObject.Find("Sphere").GetComponent<Renderer>().sharedMaterial.name);
        }

        // The 3D model mode hides the radius, which keeps the view's default; the medial axes are computed in the
        // background while the editor waits. The new cable (its beam updated in edit mode) is inspected node by node.
        [Fact]
        public void ACableIsMadeFromACylinderOnceTheEditorHasWaitedForItsMedialAxes()
        {
            string output = Host("--project", Project, "menu", "GameObject/3D Object/Cylinder", "select", "Cylinder",
                "click", "Number of nodes=20", "window", "CreateCableWindow", "click", "Create", "window", "CreateCableWindow", "wait", "2",
                "select", "Cable", "tool", "Inspect Cable", "mouse", "move", "0,0");
            Assert.Contains("[Cable generation] Cable successfully generated for Cylinder", output);
            Assert.Contains("  | cable node index = ", output);
            Assert.NotNull(GameObject.Find("Cylinder").transform.Find("Cable").GetComponent<XdeCircularBeam>());
        }

        // The ruler casts the mouse ray; the view is framed on each object in turn (colliders other than the mesh's switched off).
        [Fact]
        public void TheRulerMeasuresBetweenTheFramedObjectsOnTheirMeshColliders()
        {
            string output = Host("--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                "menu", "GameObject/3D Object/Cube", "menu", "GameObject/3D Object/Sphere", "set", "Sphere/Transform.m_LocalPosition", "3,0,0",
                "select", "Cube", "Sphere", "menu", "Component/Physics/Mesh Collider", "set", "Cube/BoxCollider.m_Enabled", "false",
                "set", "Sphere/SphereCollider.m_Enabled", "false", "overlay", "INTERACT/Toolbar", "Ruler",
                "frame", "Cube", "mouse", "down", "0,0", "mouse", "up", "0,0", "frame", "Sphere", "mouse", "down", "3,0", "mouse", "up", "3,0");
            Assert.Contains("  | 3000.00 mm", output);
        }

        // Hovering the cylinder's top rim (away from the axis arrow drawn at its centre) picks the detected circle; the click moves the pivot onto its centre.
        [Fact]
        public void MoveOriginPutsThePivotOnTheCentreOfTheCircleDetectedUnderTheMouse()
        {
            string output = Host("--project", Project, "place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab",
                "menu", "GameObject/3D Object/Cylinder", "set", "Cylinder/Transform.m_LocalPosition", "2,0,0", "select", "Cylinder",
                "menu", "Component/Physics/Mesh Collider", "menu", "INTERACT/Graphics/Move Origin",
                "mouse", "move", "2.3,0.995", "mouse", "down", "2.3,0.995", "mouse", "up", "2.3,0.995", "tree");
            Assert.Contains("Cylinder (2, 1, 0)", output);
        }
    }
}
