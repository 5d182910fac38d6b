/*
 * Inspector for bandwidth control components. It draws the default fields and, only while physics
 * is active, shows buttons that send the edited publish period or compression level to the
 * component.
 */
using UnityEngine;
using UnityEditor;


using RalmeTor.Core;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeBandwidthControl))]
    public class XdeBandwidthControlInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            base.DrawDefaultInspector();

            XdeBandwidthControl t = target as XdeBandwidthControl;

            if ( XdeSceneInspector.IsPhysicActive )
            {
                if ( GUILayout.Button("Update publish period") )
                {
                    // Passes the component's own field value back through its setter.
                    t.SetPublishPeriod(t.publishPeriod);
                }

                if ( GUILayout.Button("Update compression level") )
                {
                    t.SetPublishCompressionLevel(t.compressionLevel);
                }
            }
        }
    }
}
