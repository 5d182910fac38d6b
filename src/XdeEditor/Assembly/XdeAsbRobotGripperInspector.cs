using UnityEngine;
using UnityEditor;
using RalmeTor.Assembly;

namespace XdeEditor.Assembly
{
	/// <summary>
	/// Inspector for the XdeAsbRobotGripper class.
	/// </summary>
	/// <cref><see cref="RalmeTor.Assembly.XdeAsbRobotGripper"/></cref>
	[CustomEditor(typeof(XdeAsbRobotGripper))]
	public class XdeAsbRobotGripperInspector : Editor
	{
		/// <summary>
		/// The OnInspectorGUI method.
		/// </summary>
		public override void OnInspectorGUI()
		{
			DrawDefaultInspector();
			// Add a button to set up the link between the gripper's MouseManipulators and the GraspManipulator's bodies.
			if (GUILayout.Button("Set up the Grasp Manipulator"))
			{
                // Changes are made on the component directly, not through serializedObject, so
                // they bypass the serialized property path.
                var ropener = target as XdeAsbRobotGripper;
				// With no grasp manipulator assigned the button does nothing.
				if (ropener.graspManipulator != null)
				{
					Undo.RecordObject(ropener.graspManipulator, "Set up the Grasp Manipulator");
					foreach (var jointController in ropener.jointControllers)
					{
						// Controllers without a controller or target joint, or joints without an
						// XdeRigidBody, yield null and are skipped.
						var body = jointController.controller?.targetJoint?.GetComponent<RalmeTor.Core.XdeRigidBody>();
						// The Contains check keeps graspBodies free of duplicates, so pressing the
						// button again adds only bodies not yet linked.
						if (body != null && !ropener.graspManipulator.graspBodies.Contains(body)) 
							ropener.graspManipulator.graspBodies.Add(body);
					}
				}
			}
		}
	}
}
