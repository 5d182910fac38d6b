/*
 * Inspector for XdeRigidBodySlidingVelocity that, in play mode only, adds a button passing the
 * component's velocity field to WriteVelocity.
 */
using RalmeTor.Core;
using UnityEditor;
using UnityEngine;

namespace XdeEditor.Core
{
    [CustomEditor(typeof(XdeRigidBodySlidingVelocity))]
    public class XdeRigidBodySlidingVelocityInspector : Editor
    {
        override public void OnInspectorGUI()
        {
            XdeRigidBodySlidingVelocity target2 = target as XdeRigidBodySlidingVelocity;

            DrawDefaultInspector();

            // Outside play mode only the serialized fields show.
            if(Application.isPlaying)
            {
                if(GUILayout.Button("Update velocity"))
                {
                    target2.WriteVelocity(target2.velocity);
                }
            }
        }
    }
}
