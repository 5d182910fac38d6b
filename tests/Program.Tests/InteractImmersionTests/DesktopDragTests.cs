/*
 * Tests the desktop mouse dragger on a physics scene connected to an in-process server that each
 * test starts on its own port. The helpers here build the scene's manager, grabbable boxes and the
 * camera with its dragger through host commands. Serialized fields are written the way the
 * inspector writes them. Each test enters play mode and waits until the simulation is active. It
 * then sets the mouse state frame by frame and checks what the manipulator attached and where the
 * body went. Set and the two manager builders are internal so other test classes can use them.
 */
using System.Reflection;
using Interact.Immersion.Interaction;
using Interact.Simulation;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using UnityEditor;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.InputSystem;
using XdeNetwork;
using Xunit;
using static Program.Tests.RalmeTorTests.SimulationTests;

namespace Program.Tests.InteractImmersionTests
{
    // A left click on a body under the cursor attaches it to the position-based manipulator, and dragging carries it (and the body) along the view ray.
    public class DesktopDragTests : World
    {
        // A serialized field, set in the inspector: an object dropped on its field, a value typed in, a list element by
        // element, a struct field by field.
        internal static void Set(Object target, string field, object value)
        {
            // A field name that does not exist throws here, so a misspelled path fails loudly
            // instead of being skipped.
            var serialized = new SerializedObject(target);
            Write(serialized.FindProperty(field) ?? throw new System.ArgumentException("no serialized field " + field), value);
            // The written values reach the target only when they are applied.
            serialized.ApplyModifiedProperties();
        }

        static void Write(SerializedProperty property, object value)
        {
            // Cases are tried in order, so a Unity object is written as a reference before the
            // later cases are tried, and enums are stored as their integer value.
            switch (value)
            {
                // A null value clears object references only; for any other kind of property it
                // does nothing.
                case null: if (property.propertyType == SerializedPropertyType.ObjectReference) property.objectReferenceValue = null; break;
                case Object o: property.objectReferenceValue = o; break;
                case bool b: property.boolValue = b; break;
                case float f: property.floatValue = f; break;
                case int i: property.intValue = i; break;
                case string s: property.stringValue = s; break;
                case System.Enum e: property.intValue = System.Convert.ToInt32(e); break;
                case System.Collections.IList list:
                    // The array is resized to the list's length first, so extra old elements are
                    // dropped before each element is written.
                    property.arraySize = list.Count;
                    for (int i = 0; i < list.Count; i++)
                        Write(property.GetArrayElementAtIndex(i), list[i]);
                    break;
                default:
                    // Any other value is walked field by field, public and private alike; fields
                    // with no matching serialized child are skipped.
                    foreach (var f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (property.FindPropertyRelative(f.Name) is SerializedProperty child)
                            Write(child, f.GetValue(value));
                    break;
            }
        }

        // The [InteractManager] of a scene as the Component menu makes it (its Reset takes its XdeScene and services): its XdeScene
        // connects to the in-process server; the manager stays off and its server launcher goes.
        internal static XdeScene Manager(int port)
        {
            // The port is written to the client settings before any components are added.
            ClientSettings.getClientSettings().desc.connection.serverPort = port;
            Host("menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "[InteractManager]", "select", "[InteractManager]",
                "menu", "Component/Scripts/Interact.Simulation/InteractPhysicsManager", "set", "[InteractManager]/InteractPhysicsManager.m_Enabled", "false",
                "set", "[InteractManager]/SceneContext._monoInstallers.Array.size", "1",
                "set", "[InteractManager]/SceneContext._monoInstallers.Array.data[0]", "[InteractManager]/Installer");
            // The server launcher is removed, so only the in-process server that the test started
            // is used.
            Object.DestroyImmediate(GameObject.Find("[InteractManager]").GetComponent<Interact.Server.StartServers>()); // its Remove Component: no host command
            return GameObject.Find("[InteractManager]").GetComponent<XdeScene>();
        }

        // The shipped PhysicsManager with its Manipulator; its server launcher off, its XdeScene connects to the in-process server and starts.
        internal static XdeScene PhysicsManager(int port)
        {
            // The port is set before the prefab is placed, as in Manager.
            ClientSettings.getClientSettings().desc.connection.serverPort = port;
            Host("place", "Assets/INTERACT/00_CORE/Resources/Prefabs/PhysicsManager.prefab", "set", "PhysicsManager/XdeScene.autoConnect", "true",
                "set", "PhysicsManager/XdeScene.autoStart", "true", "set", "PhysicsManager/StartServers.m_Enabled", "false");
            return GameObject.Find("PhysicsManager").GetComponent<XdeScene>();
        }

        static XdeRigidBody Body(bool grabbable)
        {
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The unit cube sits at z 5, straight ahead of a camera at the origin that looks along
            // +z, so its near face is at z 4.5.
            body.transform.position = new Vector3(0, 0, 5);
            var rigidBody = body.AddComponent<XdeRigidBody>();
            body.AddComponent<XdeMeshCollider>();
            // The Grabbable flag decides whether a click may attach this body.
            body.AddComponent<RalmeTor.Assembly.XdeAsbPart>().Grabbable = grabbable;
            return rigidBody;
        }

        // The desktop camera and its dragger on the PhysicsManager's Manipulator.
        static Camera Dragger(out GameObject grip, out XdePositionBasedManipulator manipulator)
        {
            Host("menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Camera", "select", "Camera", "menu", "Component/Rendering/Camera",
                "select", "Manipulator", "menu", "Component/Scripts/Interact.Immersion.Interaction/DesktopCameraManipulator",
                "set", "Manipulator/DesktopCameraManipulator.m_manipulator", "Manipulator/XdePositionBasedManipulator",
                "set", "Manipulator/DesktopCameraManipulator.m_camera", "Camera/Camera");
            // The names found here are the ones the host commands above gave the objects.
            grip = GameObject.Find("Manipulator");
            manipulator = grip.GetComponent<XdePositionBasedManipulator>();
            return GameObject.Find("Camera").GetComponent<Camera>();
        }

        [Fact]
        public void LeftClickOnABodyAttachesItAndDraggingMovesTheManipulator()
        {
            // Each test uses a different port, so their servers do not clash.
            using var server = PhysicsServer.Server.Start(5980, "xsm");
            var scene = PhysicsManager(5980);
            var rigidBody = Body(true);
            var camera = Dragger(out var grip, out var manipulator);
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            var center = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // The centre ray hits the near face; its distance, 4.5, is the depth at which the drag
            // is kept.
            Assert.True(Physics.Raycast(camera.ScreenPointToRay(center), out var hit));
            InputState.SetMousePosition(center);
            InputState.SetMouseButton(0, true);
            PlayLoop.Frame();
            // Attaching can take a few frames after the click, so the test waits for it.
            PlayUntil(() => manipulator.AttachedRigidBody == rigidBody);
            Assert.Same(rigidBody, manipulator.AttachedRigidBody);

            InputState.SetMousePosition(new Vector2(Screen.width, Screen.height / 2f));
            PlayLoop.Frame();
            var ray = camera.ScreenPointToRay(new Vector2(Screen.width, Screen.height / 2f));
            // After the cursor moves to the right edge, the grip sits on the new ray at the same
            // 4.5 depth.
            Assert.True(Vector3.Distance(ray.GetPoint(hit.distance), grip.transform.position) < 1e-3f);
            // the body follows, held where it was grabbed
            PlayUntil(() => Vector3.Distance(rigidBody.transform.position, grip.transform.position + 0.5f * Vector3.forward) < 1e-3f);
            Assert.True(Vector3.Distance(rigidBody.transform.position, grip.transform.position + 0.5f * Vector3.forward) < 1e-3f);
        }

        [Fact]
        public void NoAttachOnANonGrabbablePartAnInvalidCursorOrBeforeTheSimulationRuns()
        {
            using var server = PhysicsServer.Server.Start(5986, "xsm");
            var scene = PhysicsManager(5986);
            Body(false);
            var grabbable = Body(true);
            // The grabbable body is placed behind the camera, and the non-grabbable one stays in
            // front.
            grabbable.transform.position = new Vector3(0, 0, -5);
            var camera = Dragger(out _, out var manipulator);
            var center = new Vector2(Screen.width / 2f, Screen.height / 2f);
            PlayLoop.EnterPlayMode();

            // Turned around, the camera faces the grabbable body, but this click comes before the
            // simulation is active.
            camera.transform.rotation = Quaternion.Euler(0, 180, 0);
            InputState.SetMousePosition(center);
            InputState.SetMouseButton(0, true);
            PlayLoop.Frame(); // the simulation is not running yet
            InputState.SetMouseButton(0, false);
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);

            // A NaN cursor gives no valid ray, so this click may not attach anything.
            InputState.SetMousePosition(new Vector2(float.NaN, float.NaN));
            InputState.SetMouseButton(0, true);
            PlayLoop.Frame();
            InputState.SetMouseButton(0, false);
            PlayLoop.Frame();

            camera.transform.rotation = Quaternion.identity;
            InputState.SetMousePosition(center);
            InputState.SetMouseButton(0, true);
            // Twenty frames of holding the button over the non-grabbable body still attach
            // nothing.
            for (int i = 0; i < 20; i++)
                PlayLoop.Frame();
            Assert.Null(manipulator.AttachedRigidBody);
        }

        // With the camera rig's own dragger (Interact.Immersion.DesktopCameraManipulator, two levels below the camera): a
        // click on a part whose body is switched off attaches nothing, and the physics goes on, so the next drag carries its body.
        [Fact]
        public void AFailedAttachOfTheRigsDraggerLeavesThePhysicsRunningForTheNextDrag()
        {
            using var server = PhysicsServer.Server.Start(5991, "xsm");
            var scene = PhysicsManager(5991);
            var off = Body(true);
            var box = Body(true);
            // The second box is 2 to the right of the one that gets switched off, so the two
            // clicks land on different bodies.
            box.transform.position = new Vector3(2, 0, 5);
            Host("menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Rig", "select", "Rig", "menu", "Component/Rendering/Camera",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Arm", "parent", "Arm", "Rig",
                "menu", "GameObject/Create Empty", "set", "GameObject/GameObject.m_Name", "Dragger", "parent", "Dragger", "Arm", "select", "Dragger",
                "menu", "Component/Scripts/Interact.Immersion/DesktopCameraManipulator", "set", "Dragger/XdePositionBasedManipulator.baseFrame", "Dragger");
            var camera = GameObject.Find("Rig").GetComponent<Camera>();
            var dragger = GameObject.Find("Dragger").transform;
            PlayLoop.EnterPlayMode();
            PlayUntil(() => scene.SimulationState == SIMULATION_STATE.ACTIVE);
            // The body is switched off only after the simulation is running, so the first click
            // lands on a body that is already disabled.
            off.enabled = false;

            // Clicking at the disabled body's screen position attaches nothing, and the button is
            // released right after.
            InputState.SetMousePosition(camera.WorldToScreenPoint(off.transform.position));
            InputState.SetMouseButton(0, true);
            PlayLoop.Frame();
            InputState.SetMouseButton(0, false);
            var pause = System.Diagnostics.Stopwatch.StartNew();
            PlayUntil(() => pause.ElapsedMilliseconds > 500); // the user's pause between the clicks
            InputState.SetMousePosition(camera.WorldToScreenPoint(box.transform.position));
            InputState.SetMouseButton(0, true);
            // The second click waits until the box is attached, and the dragger's position at that
            // moment is saved.
            PlayUntil(() => dragger.GetComponent<XdePositionBasedManipulator>().AttachedRigidBody == box);
            var grabbed = dragger.position;
            InputState.SetMousePosition(new Vector2(Screen.width / 4f, Screen.height / 4f));
            PlayLoop.Frame();
            // The lag compares how far the box has moved from its start with how far the dragger
            // has moved since the grab; zero means the box kept its hold.
            System.Func<float> lag = () => Vector3.Distance(box.transform.position - new Vector3(2, 0, 5), dragger.position - grabbed);
            PlayUntil(() => lag() < 1e-3f);
            // The cursor moved to a quarter of the screen, so the dragger must have moved, or the
            // lag check would pass trivially.
            Assert.NotEqual(grabbed, dragger.position);
            Assert.True(lag() < 1e-3f, box.transform.position.ToString());
        }
    }
}
