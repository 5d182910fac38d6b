/*
 * Draws the default inspector for XdePeformanceStress, plus an Update button that calls
 * UpdateBandwidth and then UpdateExtraCpu on the inspected object.
 */
using UnityEditor;
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace XdeEditor.Core
{
	[CustomEditor(typeof(XdePeformanceStress))]
	public class XdePeformanceStressEditor : Editor
	{
		public override void OnInspectorGUI()
		{
			XdePeformanceStress script = target as XdePeformanceStress;
			DrawDefaultInspector();

			if (GUILayout.Button("Update"))
			{
				script.UpdateBandwidth();
				script.UpdateExtraCpu();
			}
		}
	}

}
