/*
 * Loads the client plugins and opens a session on a local physics server. Builds two rigid bodies
 * joined by a hinge as typed client components and walks them through the start sequence. Then
 * sets and reads the hinge's position on the server.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using xde.client;
using xde.client.core;
using xde.unity.math;
using Xunit;

namespace Program.Tests.Sdk
{
    // The typed client-side mirrors of server components, loaded as plugins and driven over a session.
    public class ClientSdkTests : World
    {
        /// <summary>
        /// Each run takes the next port atomically, starting at 5701, so every test run in this
        /// class gets a port of its own.
        /// </summary>
        static int s_port = 5700;

        /// <summary>
        /// Updates the session about every millisecond until the task finishes or 5 s pass, then
        /// returns the task's result.
        /// </summary>
        static T Pump<T>(xsm2.XsmClient session, Task<T> task)
        {
            var watch = Stopwatch.StartNew();
            while (!task.IsCompleted && watch.ElapsedMilliseconds < 5000)
            {
                session.Update();
                Thread.Sleep(1);
            }
            return task.GetAwaiter().GetResult();
        }

        [Fact]
        public void ComponentsAreSentRegisteredAndOperatedOnTheServer()
        {
            int port = Interlocked.Increment(ref s_port);
            using var server = PhysicsServer.Server.Start(port, "xsm");
            var session = new xsm2.XsmClient("test");
            var client = new XdeClient(session);
            Assert.Contains("core", string.Join(",", client.loadPlugins()));
            session.TransportConnect("ws://127.0.0.1:" + port + "/ws", null, false, true);
            var watch = Stopwatch.StartNew();
            while (!session.ConnectedToTransport && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(5);
            Pump(session, session.OpenSession("xsm", "test", "", "", ""));
            // ContinueWith gives init's task an int result, so Pump can wait on it.
            Pump(session, client.init().ContinueWith(t => 0));

            var parent = (RigidBody)client.CreateComponent(RigidBody.Type);
            var child = (RigidBody)client.CreateComponent(RigidBody.Type);
            var hinge = (HingeJoint)client.CreateComponent(HingeJoint.Type);
            hinge.parent_body = parent;
            hinge.child_body = child;
            hinge.p_axis = new Vector3d(0, 0, 1);
            hinge.p_damping = 3.5;

            // Starting before the scene is sent returns -1. Each later step returns 0 in this
            // order: send, create, configure, register.
            Assert.Equal(-1, Pump(session, client.START_SIMULATIONAsync()));
            Assert.Equal(0, Pump(session, client.send_scene_to_server()));
            Assert.Equal(0, Pump(session, client.CREATE_COMPONENTSAsync()));
            Assert.Equal(0, Pump(session, client.CONFIGURE_COMPONENTSAsync()));
            Assert.Equal(0, Pump(session, client.REGISTER_COMPONENTS()));
            Assert.True(client.ComponentsRegistered);
            Pump(session, hinge.call_setPositionAsync(0.7));
            // The position set through the hinge's call is read back from the server.
            Assert.Equal(0.7, Pump(session, hinge.call_getPositionAsync()));
            // After registration, the start returns 0 and the server scene runs.
            Assert.Equal(0, Pump(session, client.START_SIMULATIONAsync()));
            Assert.True(server.Scene.Running);
        }
    }
}
