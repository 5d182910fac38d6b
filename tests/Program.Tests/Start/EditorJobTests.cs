using UnityEngine;
using Xunit;

namespace Program.Tests.Start
{
    // Editor jobs run from the host's commands as a user does them (issue 19).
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
    }
}
