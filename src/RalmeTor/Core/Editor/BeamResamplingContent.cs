/*
 * Shows a popup from an XdeCircularBeam's context menu where the user picks a new node count and
 * tangent factor, then calls BeamResampling.Resample. The menu handler creates the popup and calls
 * Init with the beam. OnGUI then edits the two values and runs the resample when the button is
 * pressed.
 */
using UnityEngine;
using UnityEditor;
using RalmeTor.Core.Editor;

namespace RalmeTor.Core.Editor {
public class BeamResamplingContent : PopupWindowContent
{
    private XdeCircularBeam beam;

    private int currentNbNodes;
    private int newNbNodes;
    /// <summary>
    /// Defaults to 2 and is passed unchanged as Resample's tangent scale.
    /// </summary>
    private float tangentFactor = 2.0f;

	[UnityEditor.MenuItem("CONTEXT/XdeCircularBeam/Resample Beam")]
	private static void Resample(MenuCommand command)
	{
		var beam = (XdeCircularBeam)command.context;

        BeamResamplingContent popup = new BeamResamplingContent();
        popup.Init(beam);

        var pos = new Rect(0, 0, 500, 100);
        // The width set here replaces the 500 given above, so the popup rect is 400 by 100.
        pos.width = 400;
        PopupWindow.Show(pos, popup);
	}

    public void Init(XdeCircularBeam b)
    {
        this.beam = b;
        this.currentNbNodes = b.NbNodes;
        // The current count is a snapshot taken at Init, and the label keeps showing it after a
        // resample.
        this.newNbNodes = this.currentNbNodes;
    }

    public override void OnGUI(Rect rect)
    {
        if (this.beam == null)
        {
            return;
        }

        EditorGUILayout.LabelField("Current nb Nodes : " + this.currentNbNodes, EditorStyles.boldLabel);

        this.newNbNodes = EditorGUILayout.IntField(new GUIContent("New number of nodes"), this.newNbNodes);
        this.tangentFactor = EditorGUILayout.FloatField(new GUIContent("Tangent factor"), this.tangentFactor);

        // Disabling the button below 2 matches Resample's own lower limit.
        EditorGUI.BeginDisabledGroup(this.newNbNodes < 2);
        if (GUILayout.Button("Resample"))
        {
            BeamResampling.Resample(this.beam, this.newNbNodes,this.tangentFactor);
        }
        EditorGUI.EndDisabledGroup();
    }
}

}//namespace
