using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using xde.client;
using xde.unity.math;
using Xunit;

namespace Program.Tests.Sdk
{
    // N7: the generated client components of each SDK part serialize and read back their parameters, and the math the
    // adapters convert poses with composes and inverts.
    public class GeneratedCodeTests : World
    {
        [Theory]
        [InlineData(typeof(xde.client.core.HingeJoint))]
        [InlineData(typeof(xde.client.eflexible.Winch))]
        [InlineData(typeof(xde.client.control.RobotMonitor))]
        [InlineData(typeof(xde.client.haptic.VirtuoseCartesian))]
        [InlineData(typeof(xde.client.human.MorphologicalParameters))]
        [InlineData(typeof(xde.client.robots.TrajectoryRecorder))]
        [InlineData(typeof(xde.client.hand.LeapSmartAttach))]
        public void ParametersSurviveSerialization(Type type)
        {
            var client = new XdeClient(new xsm2.XsmClient("test"));
            client.loadPlugins();
            string name = (string)type.GetProperty("Type", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
            dynamic written = client.CreateComponent(name), read = client.CreateComponent(name);
            var parameters = type.GetFields().Where(f => f.Name.StartsWith("p_") && (f.FieldType == typeof(double) || f.FieldType == typeof(int) || f.FieldType == typeof(bool) || f.FieldType == typeof(string))).ToList();
            Assert.NotEmpty(parameters);
            for (int i = 0; i < parameters.Count; i++)
                parameters[i].SetValue(written, parameters[i].FieldType == typeof(double) ? 1.5 + i : parameters[i].FieldType == typeof(int) ? 7 + i
                    : parameters[i].FieldType == typeof(bool) ? (object)true : "value" + i);

            var bytes = new byte[(int)written.size()];
            Assert.Equal(bytes.Length, (int)written.serialize(bytes, 0));
            Assert.Equal(bytes.Length, (int)read.deserialize(bytes, 0));
            foreach (FieldInfo parameter in parameters)
                Assert.Equal(parameter.GetValue(written), parameter.GetValue(read));
        }

        [Fact]
        public void DisplacementsComposeAndInvertAsTransforms()
        {
            var parent = new GameObject("parent").transform;
            parent.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
            var child = new GameObject("child").transform;
            child.SetParent(parent, false);
            child.localPosition = new Vector3(0, 0, 2);
            Displacementd world = Displacementd.FromTransformWorld(child);
            Displacementd local = Displacementd.FromTransformWorld(parent).inverse * world;
            Assert.Equal(2, local.position.z, 5);
            Assert.Equal(3, world.position.x, 5);
            Displacementd identity = world * world.inverse;
            Assert.Equal(0, identity.position.x, 5);
            Assert.Equal(1, Math.Abs(identity.rotation.w), 5);
        }
    }
}
