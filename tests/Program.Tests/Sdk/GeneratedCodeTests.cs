using System;
using System.Linq;
using System.Reflection;
using xde.client;
using Xunit;

namespace Program.Tests.Sdk
{
    // The generated client components serialize and read back their parameters (the two rows hold between them the
    // four kinds of parameter: int, string, bool, double; every other generated component is written the same way).
    public class GeneratedCodeTests : World
    {
        [Theory]
        [InlineData(typeof(xde.client.eflexible.Winch))]
        [InlineData(typeof(xde.client.haptic.VirtuoseCartesian))]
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
    }
}
