/*
 * Drives the beam, collision rule, contact material and manipulator inspectors through the editor
 * host. There, pressed buttons and entered values are queued and used by the next DrawInspector,
 * and each test checks the component, asset database, selection or undo state that is left. Two
 * tests run the whole editor as a separate host process from a command list, one of them against a
 * physics server on port 6431. The last group calls XdeCollisionRule's CleanUp, CopyGroupRules and
 * GetInfo directly to pin the rules the matrix drawing relies on.
 */
using System.IO;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;

namespace Program.Tests.XdeEditorTests
{
    // The beam inspector, collision rule matrix and manipulator inspectors: their buttons act on what they inspect;
    // then the collision rule's own rules that the matrix rests on.
    public class BeamRuleManipulatorInspectorTests : World
    {
        /// <summary>
        /// Queues every label before a single draw, so all the buttons are pressed during the same
        /// inspector pass; the matrix tests rely on this to set two cells at once.
        /// </summary>
        static void Click(Object target, params string[] labels)
        {
            foreach (string label in labels) EditorHost.PressButton(label);
            EditorHost.DrawInspector(target);
        }

        [Fact]
        public void BeamInspectorConvertsDeprecatedPositionsToADisplacementReference()
        {
            var beam = new GameObject("My Beam").AddComponent<XdeCircularBeam>();
            beam.configurationType = xde_types.core.beam_configuration.configuration_positions;
            // Three points along X on the deprecated positions list. After conversion each becomes
            // one displacement of the reference configuration in the same order, so the third
            // keeps position (2,0,0).
            beam.referencePositions = new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(2, 0, 0) };

            Click(beam, "Convert beam to displacement reference");

            Assert.Equal(xde_types.core.beam_configuration.NonOriented, beam.configurationType);
            Assert.Empty(beam.referencePositions);
            Assert.Equal(3, beam.referenceConfiguration.Length);
            Assert.Equal(new Vector3(2, 0, 0), beam.referenceConfiguration[2].position);
            // The conversion is recorded as an undo step named after the component.
            Assert.Contains("Change Xde Circular Beam", EditorHost.UndoSteps);
        }

        [Fact]
        public void BeamInspectorCreatesAMaterialAssetNamedAfterTheBeam()
        {
            var beam = new GameObject("My Beam").AddComponent<XdeCircularBeam>();

            Click(beam, "Create Material");

            Assert.NotNull(beam.beamMaterial);
            // The asset is named from the GameObject name without its space plus Material: "My
            // Beam" gives MyBeamMaterial, stored under Resources/BeamMaterials.
            Assert.Equal("MyBeamMaterial", beam.beamMaterial.name);
            Assert.Equal("Assets/Resources/BeamMaterials/MyBeamMaterial.asset", AssetDatabase.GetAssetPath(beam.beamMaterial));
        }

        [Fact]
        public void ASecondBeamOfTheSameNameGetsANewMaterialAssetAndLeavesTheFirstBeamsOne()
        {
            var first = new GameObject("My Beam").AddComponent<XdeCircularBeam>();
            var second = new GameObject("My Beam").AddComponent<XdeCircularBeam>();

            Click(first, "Create Material");
            Click(second, "Create Material");

            Assert.Equal("Assets/Resources/BeamMaterials/MyBeamMaterial.asset", AssetDatabase.GetAssetPath(first.beamMaterial));
            // The second creation finds the first path taken and gets a free name with " 1" added,
            // so the first beam's material asset is not overwritten.
            Assert.Equal("Assets/Resources/BeamMaterials/MyBeamMaterial 1.asset", AssetDatabase.GetAssetPath(second.beamMaterial));
        }

        [Fact]
        public void BeamInspectorFlagsANodeAttachBeyondTheLastReferenceNode()
        {
            var beam = new GameObject("beam").AddComponent<XdeCircularBeam>();
            beam.configurationType = xde_types.core.beam_configuration.NonOriented;
            beam.referenceConfiguration = new xde.unity.math.Displacement[3];
            var attach = beam.gameObject.AddComponent<XdeCircularBeamAttach>();
            attach.body = new GameObject("body").AddComponent<XdeRigidBody>();
            attach.mode = xde_types.core.beam_attach_mode.BEAM_ATTACH_BY_INDEX;
            attach.nodeId = 3; // the nodes are 0 to 2
            beam.attachPoints = new[] { attach };

            // Drawing alone, with no button pressed, is enough for the attach check to run and
            // draw its warning.
            EditorHost.DrawInspector(beam);

            Assert.Contains("invalid attach points", EditorHost.Drawn);
        }

        // the swept volume's inspector closed (another object inspected) while its computation runs: the computation still ends
        // and its mesh still reaches the renderer, ready to export.
        [Fact]
        public void ASweptVolumeComputedWhileAnotherObjectIsInspectedStillReachesItsRenderer()
        {
            using var server = PhysicsServer.Server.Start(6431, "xsm");
            string asset = Path.Combine(Project, "Assets", "Sweep.asset");
            // The port is passed to the host through the client settings asset. The command list
            // builds a scene with rule sets and a Zenject context, and a three-point cable that is
            // converted to displacements. It adds a swept volume on that cable, plays, records for
            // a while and starts the computation. It then inspects the cable instead, so the swept
            // volume's inspector is not drawn while the computation runs. Finally it inspects the
            // swept volume again and exports the mesh to Sweep.asset.
            string output = Host("--project", Project, "set", "Assets/Resources/XsmClientSettings.asset/ClientSettings.desc.connection.serverPort", "6431",
                "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Xde Scene",
                "menu", "Component/XDE/Collision/Xde Collision Rule Set", "menu", "Component/XDE/Collision/Xde Contact Rule Set",
                "menu", "GameObject/Zenject/Scene Context", "select", "SceneContext", "menu", "Component/XDE/Xde Installer",
                "set", "SceneContext/SceneContext._monoInstallers.Array.size", "1", "set", "SceneContext/SceneContext._monoInstallers.Array.data[0]", "SceneContext",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "cable", "select", "cable", "menu", "Component/XDE/Bodies/Xde Circular Beam",
                "menu", "Assets/Create/XDE/BeamMaterial", "set", "cable/XdeCircularBeam.beamMaterial", "Assets/BeamMaterial.asset",
                "set", "cable/XdeCircularBeam.configurationType", "configuration_positions", "set", "cable/XdeCircularBeam.referencePositions.Array.size", "3",
                "set", "cable/XdeCircularBeam.referencePositions.Array.data[0]", "0.1,0,0", "set", "cable/XdeCircularBeam.referencePositions.Array.data[1]", "0.0707,0.0707,0",
                "set", "cable/XdeCircularBeam.referencePositions.Array.data[2]", "0,0.1,0", "click", "Convert beam to displacement reference", "inspect", "cable", "XdeCircularBeam",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "sweep", "drag", "src/RalmeTor/Core/XdeBeamSweptVolume.cs", "sweep",
                "set", "sweep/XdeBeamSweptVolume.beam", "cable/XdeCircularBeam", "play", "20", "wait", "2", "inspect", "sweep", "XdeBeamSweptVolume",
                "click", "Create XdeBeamSweptVolumeRenderer", "inspect", "sweep", "XdeBeamSweptVolume", "click", "Record trajectory", "inspect", "sweep", "XdeBeamSweptVolume",
                "wait", "1", "click", "Stop recording", "inspect", "sweep", "XdeBeamSweptVolume", "wait", "1",
                "click", "Compute beam trajectory swept volume", "inspect", "sweep", "XdeBeamSweptVolume", "inspect", "cable", "XdeCircularBeam", "wait", "2",
                "inspect", "sweep", "XdeBeamSweptVolume", "file", asset, "click", "Export mesh", "inspect", "sweep", "XdeBeamSweptVolume");

            Assert.Contains("[Progress] XdeBeamSweptVolume done", output);
            // The progress line shows the computation ended even though its inspector was closed.
            // The exported mesh must hold 24 vertices, written as 3 * 8.
            Assert.Equal(3 * 8, AssetDatabase.LoadAssetAtPath<Mesh>("Assets/Sweep.asset").vertexCount);
        }

        // From the host: the skeleton inspector's Generate Prefab writes a prefab that holds its children's meshes and material.
        [Fact]
        public void GeneratePrefabKeepsTheChildrensMeshesAndMaterialInThePrefabFile()
        {
            // The cube's mesh and material start as built-in resources. Generate Prefab is
            // expected to store them inside Body.prefab, so both report the prefab's own path.
            Host("--project", Project, "menu", "GameObject/Create Empty", "select", "GameObject", "menu", "Component/XDE/Human/Xde FullBody",
                "set", "GameObject/GameObject.m_Name", "Body", "menu", "GameObject/3D Object/Cube", "parent", "Cube", "Body",
                "inspect", "Body", "XdeFullBody", "click", "Generate Prefab", "inspect", "Body", "XdeFullBody");
            EditorHost.Reset(); // read back from the file

            var prefab = AssetDatabase.LoadAssetAtPath<GameObject>("Assets/Body.prefab");
            Mesh mesh = prefab.transform.Find("Cube").GetComponent<MeshFilter>().sharedMesh;
            Material material = prefab.transform.Find("Cube").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.NotNull(mesh);
            // 24 is the vertex count of the cube primitive, four per face, so the stored mesh is
            // whole.
            Assert.Equal(24, mesh.vertexCount);
            Assert.Equal("Assets/Body.prefab", AssetDatabase.GetAssetPath(mesh));
            Assert.Equal("Assets/Body.prefab", AssetDatabase.GetAssetPath(material));
        }

        [Fact]
        public void CollisionRuleInspectorCreatesGroupsAndSetsTheirPairsInTheMatrix()
        {
            var rule = ScriptableObject.CreateInstance<XdeCollisionRule>();
            AssetDatabase.CreateAsset(rule, "Assets/rule.asset");
            // NextFilePath answers the save dialog that Create new group opens, and the group
            // takes the file's name: Tools, then Parts.
            EditorHost.NextFilePath = "Assets/Tools.asset";
            Click(rule, "Create new group");
            EditorHost.NextFilePath = "Assets/Parts.asset";
            Click(rule, "Create new group");

            // cells drawn in order (0,0), (1,0), (1,1): tools-tools none, parts-tools contact
            Click(rule, "N none", "C contact");

            Assert.Equal(new[] { "Tools", "Parts" }, rule.groups.ConvertAll(g => g.name));
            Assert.Equal(xde_types.core.collision_mode.MODE_NONE, rule.GetInfo(0, 0).mode);
            Assert.Equal(xde_types.core.collision_mode.MODE_CONTACT, rule.GetInfo(0, 1).mode);
            // One CGInfo serves a pair in both orders, so (0,1) and (1,0) return the same object.
            // The third cell (1,1) was never set and has none, which leaves two infos in all.
            Assert.Same(rule.GetInfo(1, 0), rule.GetInfo(0, 1));
            Assert.Null(rule.GetInfo(1, 1));
            Assert.Equal(2, rule.infos.Count);
        }

        [Fact]
        public void CopyingARuleFromAssetsWhoseGroupWasDeletedGivesTheBodiesTheLocalGroups()
        {
            var rule = ScriptableObject.CreateInstance<XdeCollisionRule>();
            AssetDatabase.CreateAsset(rule, "Assets/rule.asset");
            EditorHost.NextFilePath = "Assets/Tools.asset";
            Click(rule, "Create new group");
            EditorHost.NextFilePath = "Assets/Parts.asset";
            Click(rule, "Create new group");
            Click(rule, "N none", "C contact");
            var tools = rule.groups[0];
            // Deleting Parts' asset leaves the asset rule holding a group whose asset no longer
            // exists; the copy below must still succeed.
            AssetDatabase.DeleteAsset("Assets/Parts.asset");
            var body = new GameObject("tool").AddComponent<XdeRigidBody>();
            body.collisionGroups.Add(tools);
            EditorHost.EnterValue("Display Advanced Collisions", "true"); // Project Settings > Xsm: the rule slots with their Select buttons
            SettingsService.OpenProjectSettings("Project/XsmEditorSettingsIMGUISettings");
            var ruleSet = new GameObject("rules").AddComponent<XdeCollisionRuleSet>();
            ruleSet.rules.Add(rule);

            // Select marks the rule's slot, and the copy then replaces it with a new rule that has
            // new group instances. The tool body is repointed to the copy's Tools group, while the
            // asset rule keeps its original group.
            Click(ruleSet, "Select");
            Click(ruleSet, "Copy selected rule from Assets");

            var copy = ruleSet.rules[0];
            Assert.NotSame(rule, copy);
            Assert.NotSame(tools, copy.groups[0]);
            Assert.Same(copy.groups[0], body.collisionGroups[0]);
            Assert.Same(tools, rule.groups[0]);
        }

        [Fact]
        public void CollisionRuleCleanUpKeepsTheFirstInfoOfAPairInEitherOrderAndDropsInfosOfNullGroups()
        {
            var rule = ScriptableObject.CreateInstance<XdeCollisionRule>();
            var a = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var b = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            rule.groups.AddRange(new[] { a, b, null });
            var first = new CGInfo { groupA = a, groupB = b, mode = xde_types.core.collision_mode.MODE_CONTACT };
            rule.infos.Add(first);
            rule.infos.Add(new CGInfo { groupA = b, groupB = a, mode = xde_types.core.collision_mode.MODE_INTERFERENCE });
            rule.infos.Add(new CGInfo { groupA = a, groupB = null });

            // The null group is dropped, leaving two groups. The a–b info is kept, and the later
            // b–a info counts as the same pair and is discarded. The info with a null groupB is
            // dropped too. GetInfo(1,0) then finds the kept info in the reverse order.
            rule.CleanUp(true);

            Assert.Equal(2, rule.groups.Count);
            Assert.Same(first, Assert.Single(rule.infos));
            Assert.Same(first, rule.GetInfo(1, 0));
        }

        [Fact]
        public void CopyingGroupRulesGivesTheNewGroupTheSelfRuleAndTheOthersButSkipsDefaults()
        {
            var rule = ScriptableObject.CreateInstance<XdeCollisionRule>();
            var from = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var other = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var third = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            var to = ScriptableObject.CreateInstance<XdeCollisionGroup>();
            rule.groups.AddRange(new[] { from, other, third, to });
            rule.infos.Add(new CGInfo { groupA = from, groupB = from, mode = xde_types.core.collision_mode.MODE_NONE });
            rule.infos.Add(new CGInfo { groupA = other, groupB = from, mode = xde_types.core.collision_mode.MODE_INTERFERENCE });
            rule.infos.Add(new CGInfo { groupA = from, groupB = third, mode = xde_types.core.collision_mode.MODE_CONTACT });

            // from has a self rule (NONE), a rule as groupB with other (INTERFERENCE) and a rule
            // with third (CONTACT). to, at index 3, gets NONE with itself, NONE with from and
            // INTERFERENCE with other, but no info with third. That makes three new infos on top
            // of the three originals, six in all.
            rule.CopyGroupRules(from, to);

            Assert.Equal(xde_types.core.collision_mode.MODE_NONE, rule.GetInfo(3, 3).mode);
            Assert.Equal(xde_types.core.collision_mode.MODE_NONE, rule.GetInfo(3, 0).mode);
            Assert.Equal(xde_types.core.collision_mode.MODE_INTERFERENCE, rule.GetInfo(3, 1).mode);
            Assert.Null(rule.GetInfo(3, 2));
            Assert.Equal(6, rule.infos.Count);
        }

        [Fact]
        public void ContactMaterialInspectorSelectsOnlyTheBodiesUsingItAndKeepsTheSelectionWhenNoneDoes()
        {
            var steel = ScriptableObject.CreateInstance<XdeContactMaterial>();
            var rubber = ScriptableObject.CreateInstance<XdeContactMaterial>();
            var unused = ScriptableObject.CreateInstance<XdeContactMaterial>();
            var a = new GameObject("a").AddComponent<XdeRigidBody>();
            var b = new GameObject("b").AddComponent<XdeRigidBody>();
            var c = new GameObject("c").AddComponent<XdeRigidBody>();
            a.contactMaterial = steel;
            b.contactMaterial = rubber;
            c.contactMaterial = steel;
            EditorHost.Tick();

            Selection.objects = new Object[0];
            Click(steel, "Select Bodies using this material");
            // Only the bodies using steel are selected, as GameObjects and in the order a then c;
            // b, using rubber, is left out.
            Assert.Equal(new Object[] { a.gameObject, c.gameObject }, Selection.objects);

            Selection.objects = new Object[] { b.gameObject };
            // No body uses this material, so the previous selection of b stays instead of being
            // cleared.
            Click(unused, "Select Bodies using this material");
            Assert.Equal(new Object[] { b.gameObject }, Selection.objects);
        }

        [Fact]
        public void VelocityManipulatorInspectorCreatesItsBodyAndAnInputAxisDevice()
        {
            var go = new GameObject("manipulator");
            var manipulator = go.AddComponent<XdeVelocityBasedManipulator>();

            // Both buttons act in one pass. The first adds an XdeRigidBody on the manipulator's
            // own object and makes it the target. The second adds an XdeVelocityInput, and device
            // is set to the XdeVelocityProvider found on the object.
            Click(manipulator, "Create a RigidBody here", "Add Input Axis based velocity");

            Assert.Same(go.GetComponent<XdeRigidBody>(), manipulator.targetRigidBody);
            Assert.NotNull(manipulator.targetRigidBody);
            Assert.Same(go.GetComponent<XdeVelocityProvider>(), manipulator.device);
            Assert.NotNull(go.GetComponent<XdeVelocityInput>());
        }

        [Fact]
        public void VelocityManipulatorInspectorAssociatesTheBodyAlreadyOnTheObject()
        {
            var go = new GameObject("manipulator");
            var body = go.AddComponent<XdeRigidBody>();
            var manipulator = go.AddComponent<XdeVelocityBasedManipulator>();

            // The existing body becomes the target, and no second XdeRigidBody is added.
            Click(manipulator, "Associate current RigidBody");

            Assert.Same(body, manipulator.targetRigidBody);
            Assert.Single(go.GetComponents<XdeRigidBody>());
        }

        [Fact]
        public void PositionManipulatorInspectorAddsAnArtDevice()
        {
            var go = new GameObject("manipulator");
            var manipulator = go.AddComponent<XdePositionBasedManipulator>();

            // Add Art adds an XdeART on the manipulator's object and sets it as the device.
            Click(manipulator, "Add Art");

            Assert.NotNull(manipulator.device);
            Assert.Same(go.GetComponent<XdeART>(), manipulator.device);
        }

        // The body picked in the inspector is an undo step: Undo takes it back.
        [Fact]
        public void PositionManipulatorInspectorsPickedBodyIsUndone()
        {
            var body = new GameObject("body").AddComponent<XdeRigidBody>();
            var manipulator = new GameObject("manipulator").AddComponent<XdePositionBasedManipulator>();

            // The field's value is given as the GameObject name and component type,
            // body/XdeRigidBody, and is applied on the next draw.
            EditorHost.EnterValue("Rigid Body", "body/XdeRigidBody");
            EditorHost.DrawInspector(manipulator);
            Assert.Same(body, manipulator.targetRigidBody);

            Undo.PerformUndo();
            Assert.Null(manipulator.targetRigidBody);
        }
    }
}
