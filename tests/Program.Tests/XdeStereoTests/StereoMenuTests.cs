using RalmeTor.Core;
using UnityEditor;
using UnityEditor.Host;
using UnityEngine;
using Xunit;
using XdeStereo;

namespace Program.Tests.XdeStereoTests
{
    // The GameObject/Xde menu creates the holo scene root and the ART origin; the origin's inspector turns its axes.
    public class StereoMenuTests : World
    {
        // The menu items are found in the loaded scripts, as the host loads them at start.

        [Fact]
        public void MenuCreatesTheHoloSceneAndATaggedArtOriginWhoseInspectorSetsYUp()
        {
            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Create Holo Scene"));
            var holo = GameObject.Find("XDE HOLO SCENE");
            Assert.NotNull(holo.GetComponent<XdeZMQHoloScene>());

            Assert.True(EditorHost.ExecuteMenuItem("GameObject/Xde/Create ART origin"));
            var origin = Selection.activeGameObject;
            Assert.Equal("ART origin", origin.name);
            Assert.Same(origin, GameObject.FindGameObjectWithTag("ORIGIN"));

            EditorHost.PressButton("Y Up");
            EditorHost.DrawInspector(origin.GetComponent<XdeArtOrigin>());
            Assert.True(origin.GetComponent<XdeArtOrigin>().YUp);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(-90, 0, 0), origin.transform.localRotation), 3);
        }
    }
}
