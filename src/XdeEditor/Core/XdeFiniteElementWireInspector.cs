/*
 * Draws the Unity inspector for XdeFiniteElementWire objects as two toolbar tabs. The basic tab
 * first draws the inherited body inspector and shows warnings about nodes, attach points and array
 * lengths, then edits the material, the configuration and the attach points. The advanced tab
 * edits damping, start velocities, gizmo display and network compression settings. Both tabs use
 * serialized properties that are looked up by field name in OnEnable. CSV imports call methods on
 * the target directly, using a scale shared between the two import rows.
 */
using UnityEditor;
using UnityEngine;

using RalmeTor.Core;


using xde_types.core;

namespace XdeEditor.Core
{
	[CustomEditor(typeof(XdeFiniteElementWire))]
	[CanEditMultipleObjects]
	public class XdeFiniteElementWireInspector : XdeBodyEditor
	{
		private bool convertedConfiguration = false;

		/// <summary>
		/// Scale passed to every CSV import; the reference-configuration row and the
		/// start-configuration row both read and write this one field, so editing it in either row
		/// changes it for both.
		/// </summary>
		private float importScale = 0.001f;

		/// <summary>
		/// Selected tab, kept only on this editor instance: 0 draws BasicGUI and any other value
		/// draws AdvancedGUI.
		/// </summary>
		private int toolbarIndex = 0;
		private string[] toolbarStrings = new string[]
		{
			"Base Settings", "Advanced Settings"
		};

		private SerializedProperty angleToleranceProp;
		private SerializedProperty attachColorProp;
		private SerializedProperty attachPointsProp;
		private SerializedProperty axisColorProp;
		private SerializedProperty beamMaterialProp;
		private SerializedProperty circlesColorProp;
		private SerializedProperty configurationTypeProp;
		private SerializedProperty customStartConfigurationProp;
		private SerializedProperty displayAttachPointsProp;
		private SerializedProperty displayAxisProp;
		private SerializedProperty displayModeProp;
		private SerializedProperty displayNodesProp;
		private SerializedProperty displayScaleProp;
		private SerializedProperty keep_rendering_updatedProp;
		private SerializedProperty maxSkipProp;
		private SerializedProperty nbNodesProp;
		private SerializedProperty referenceConfigurationProp;
		private SerializedProperty referenceEndPositionProp;
		private SerializedProperty referenceStartPositionProp;
		private SerializedProperty showGizmosProp;
		private SerializedProperty startConfigurationProp;
		private SerializedProperty startVelocitiesProp;
		private SerializedProperty translationAmbientDampingProp;
		private SerializedProperty useCompressionProp;

		/// <summary>
		/// Each string must match a serialized field name on XdeFiniteElementWire; a name that is
		/// not found leaves its property null.
		/// </summary>
		void OnEnable ()
		{
			angleToleranceProp				= serializedObject.FindProperty("angleTolerance");
			attachColorProp					= serializedObject.FindProperty("attachColor");
			attachPointsProp				= serializedObject.FindProperty("attachPoints");
			axisColorProp					= serializedObject.FindProperty("axisColor");
			beamMaterialProp				= serializedObject.FindProperty("beamMaterial");
			circlesColorProp				= serializedObject.FindProperty("circlesColor");
			configurationTypeProp			= serializedObject.FindProperty("configurationType");
			customStartConfigurationProp	= serializedObject.FindProperty("customStartConfiguration");
			displayAttachPointsProp			= serializedObject.FindProperty("displayAttachPoints");
			displayAxisProp					= serializedObject.FindProperty("displayAxis");
			displayModeProp					= serializedObject.FindProperty("displayMode");
			displayNodesProp				= serializedObject.FindProperty("displayNodes");
			displayScaleProp				= serializedObject.FindProperty("displayScale");
			keep_rendering_updatedProp		= serializedObject.FindProperty("keep_rendering_updated");
			maxSkipProp						= serializedObject.FindProperty("maxSkip");
			nbNodesProp						= serializedObject.FindProperty("nbNodes");
			referenceConfigurationProp		= serializedObject.FindProperty("referenceConfiguration");
			referenceEndPositionProp		= serializedObject.FindProperty("referenceEndPosition");
			referenceStartPositionProp		= serializedObject.FindProperty("referenceStartPosition");
			showGizmosProp					= serializedObject.FindProperty("showGizmos");
			startConfigurationProp			= serializedObject.FindProperty("startConfiguration");
			startVelocitiesProp				= serializedObject.FindProperty("startVelocities");
			translationAmbientDampingProp	= serializedObject.FindProperty("translationAmbientDamping");
			useCompressionProp				= serializedObject.FindProperty("useCompression");
		}

		/// <summary>
		/// The radius is shown in millimetres by multiplying by 1e3, so a radius of 0.0025 reads
		/// "2.50 mm". Lengths are shown in metres to three decimals. The radius line is skipped
		/// while no material is assigned.
		/// </summary>
		void DisplayInfos(XdeFiniteElementWire cm)
		{
			EditorGUILayout.LabelField("Beam infos", EditorStyles.boldLabel);
			if (cm.beamMaterial != null)
			{
				EditorGUILayout.LabelField("Radius " + string.Format("{0:0.00 mm}", cm.beamMaterial.Radius * 1e3f));
			}
			EditorGUILayout.LabelField("Total length " + string.Format("{0:0.000 m}", cm.BeamLength));
			EditorGUILayout.LabelField("Average segment length " + string.Format("{0:0.000 m}", cm.SegmentLength));
			EditorGUILayout.Space();
		}

		/// <summary>
		/// Replaces the base inspector entirely; the inherited body GUI is drawn only from
		/// BasicGUI, so the advanced tab does not show it.
		/// </summary>
		override public void OnInspectorGUI()
		{
			toolbarIndex = GUILayout.Toolbar(toolbarIndex, toolbarStrings);

			if (toolbarIndex == 0)
			{
				BasicGUI();
			}
			else
			{
				AdvancedGUI();
			}
		}

		/// <summary>
		/// The warnings below read fields of the target object directly, not the serialized
		/// properties, so they reflect the values from before any edit made later in this same
		/// pass.
		/// </summary>
		private void BasicGUI()
		{
			bool showFailedAttachPoint = false;

			EditorGUILayout.LabelField("Body Collision properties", EditorStyles.boldLabel);

			base.OnInspectorGUI ();

			XdeFiniteElementWire bt = target as XdeFiniteElementWire;

			if (bt.attachPoints != null)
			{
				// Stays 0 for any configuration type other than the two handled, and then every
				// index-mode attach point is flagged. With wire_pos_config and nbNodes 10, nodeIds
				// 0 to 9 pass and 10 fails.
				int nbNodes = 0;

				if (bt.configurationType == wire_configuration.wire_pos_config)
				{
					nbNodes = bt.nbNodes;
				}
				else if (bt.configurationType == wire_configuration.wire_disp_config)
				{
					nbNodes = bt.referenceConfiguration.Length;
				}
					
				// Stops at the first invalid attach point, so a single message is shown however
				// many are wrong; attach points in other modes are only checked for a null entry
				// or body.
				for (int i = 0; i < bt.attachPoints.Length; i++)
				{
					XdeCircularBeamAttach attach = bt.attachPoints[i];

					if (attach == null || attach.body == null)
					{
						showFailedAttachPoint = true;
						break;
					}
					else if(attach.mode == beam_attach_mode.BEAM_ATTACH_BY_INDEX)
					{
						if (attach.nodeId < 0 || attach.nodeId >= nbNodes)
						{
							showFailedAttachPoint = true;
							break;
						}
					}
				}
			}

			if (showFailedAttachPoint)
			{
				GUILayout.Label("invalid attach points", Styles.FailedLabelStyle);
			}
			
			// This check uses nbNodes whatever the configuration type is.
			if (bt.nbNodes < 2)
			{
				GUILayout.Label("needs at least 2 nodes", Styles.FailedLabelStyle);
			}
			
			if (bt.configurationType == wire_configuration.wire_pos_config)
			{
				if (bt.referenceStartPosition == null || bt.referenceEndPosition == null)
				{
					GUILayout.Label("both start and end position must be defined", Styles.FailedLabelStyle);
				}
			}

			// The expected start length depends on the active configuration type: nbNodes for
			// positions and the length of referenceConfiguration for displacements.
			if (bt.customStartConfiguration)
			{
				int nbStarts = bt.startConfiguration.Length;

				if (bt.configurationType == wire_configuration.wire_pos_config && bt.nbNodes != nbStarts)
				{
					GUILayout.Label("number of nodes in start configuration is incorrect.", Styles.FailedLabelStyle);
				}
				if (bt.configurationType == wire_configuration.wire_disp_config && bt.referenceConfiguration.Length != nbStarts)
				{
					GUILayout.Label("number of nodes in start configuration is incorrect.", Styles.FailedLabelStyle);
				}
			}
			
			// An empty start velocity array is accepted; any other length must equal nbNodes.
			if (bt.startVelocities.Length != 0 && bt.startVelocities.Length != bt.nbNodes)
			{
				GUILayout.Label("start velocities length should be either 0 or equal to number of nodes.", Styles.FailedLabelStyle);
			}

			// The first change-check span covers only the material and the damping fields. It ends
			// before the Create Material button because that button writes to the target directly
			// and sets modified itself.
			EditorGUI.BeginChangeCheck();
			bool modified = false;

			DisplayInfos(bt);
			EditorGUILayout.LabelField("Physical properties", EditorStyles.boldLabel);
			EditorGUILayout.PropertyField (beamMaterialProp, new GUIContent("Beam Material"));
			EditorGUILayout.PropertyField(translationAmbientDampingProp, new GUIContent("AmbientDamping", "Damping coeff value per linear mass"));
			modified = EditorGUI.EndChangeCheck();
			if (bt.beamMaterial == null)
			{
				GUILayout.Label("Missing beam material", Styles.FailedLabelStyle);
				if (GUILayout.Button("Create Material"))
				{
					// The asset name is the object name with spaces removed plus "Material", so
					// "Wire 1" becomes "Wire1Material".
					string path = bt.name.Replace(" ", string.Empty) + "Material";
					bt.beamMaterial = BeamMaterialCreator.CreateBeamMaterial(path);
					modified = true;
				}
			}
			
			EditorGUI.BeginChangeCheck();

			EditorGUILayout.Space();
			if (convertedConfiguration)
			{
				GUILayout.Label("deprecated positions configuration has been converted to displacements", Styles.InfoLabelStyle);
			}
			EditorGUILayout.PropertyField(configurationTypeProp, new GUIContent("Configuration Type"));
			// The fields shown depend on the target's current type, so a change in the dropdown
			// above shows the other fields only after it has been applied and the inspector
			// redraws.
			if(bt.configurationType == wire_configuration.wire_pos_config)
			{
				EditorGUILayout.PropertyField(nbNodesProp, new GUIContent("Number of Nodes"));
				EditorGUILayout.PropertyField(referenceStartPositionProp, new GUIContent("Reference Start Position"));
				EditorGUILayout.PropertyField(referenceEndPositionProp, new GUIContent("Reference End Position"));
			}
			else if(bt.configurationType == wire_configuration.wire_disp_config)
			{
				EditorGUILayout.BeginHorizontal();
				{
					importScale = EditorGUILayout.FloatField(new GUIContent("Import scale"), importScale);
					if (GUILayout.Button("Import from CSV"))
					{
						string path = EditorUtility.OpenFilePanel("Select CSV file", "", "");
						if (!string.IsNullOrEmpty(path))
						{
							// DisplayDialog returns true for the first button, "positions", and
							// false for "displacements".
							if (EditorUtility.DisplayDialog("Choose type of data to import", "Import csv as positions or displacements?", "positions", "displacements"))
							{
								bt.ImportReferencePosition(path, importScale);
							}
							else
							{
								bt.ImportReferenceConfiguration(path, importScale);
							}
						}
					}
				}
				EditorGUILayout.EndHorizontal();
				// Passing true draws the array's children, so each element can be edited.
				EditorGUILayout.PropertyField(referenceConfigurationProp, new GUIContent("Reference Configuration", "Rest position of the beam elements when no efforts applied"), true);
			}

			EditorGUILayout.Space();
			EditorGUILayout.PropertyField(customStartConfigurationProp, new GUIContent("Use custom initial configuration"));
			if(bt.customStartConfiguration)
			{
				EditorGUILayout.BeginHorizontal();
				{
					importScale = EditorGUILayout.FloatField(new GUIContent("Import scale"), importScale);
					if(GUILayout.Button("Import from CSV"))
					{
						string path = EditorUtility.OpenFilePanel("Select CSV file", "", "");
						if (!string.IsNullOrEmpty(path))
						{
							bt.ImportStartConfiguration(path, importScale);
						}
					}
				}
				EditorGUILayout.EndHorizontal();
				EditorGUILayout.PropertyField(startConfigurationProp, new GUIContent("Initial Configuration", "Position of the beam nodes at the start of simulation"), true);
			}

			EditorGUILayout.Space();


			EditorGUILayout.PropertyField(attachPointsProp, new GUIContent("Attach Points"), true);

			// Combines both spans, so modified is true if the material or damping changed, a
			// material was created, or anything in the second span changed.
			modified |= EditorGUI.EndChangeCheck();

			// Properties are applied only when something changed. SetDirty also covers values
			// written straight onto the target, such as a newly created material.
			if(modified)
			{
				serializedObject.ApplyModifiedProperties();

				Undo.RecordObject(this.target, "Change Xde Circular Beam");

				EditorUtility.SetDirty(bt);
			}
		}

		/// <summary>
		/// Unlike BasicGUI, this tab uses no change check: it applies properties and records undo
		/// on every pass. Its damping field edits the same property as the one in the basic tab.
		/// </summary>
		private void AdvancedGUI()
		{
			XdeFiniteElementWire fem = target as XdeFiniteElementWire;

			GUILayout.Label("Advanced physical properties", EditorStyles.boldLabel);
			EditorGUILayout.PropertyField(translationAmbientDampingProp, new GUIContent("Trans ambient damping coeff", "Ambient damping applied to movements of the beam in the world"));
			EditorGUILayout.PropertyField(startVelocitiesProp, new GUIContent("Start Velocities", "Velocity of the beam nodes at the start of the simulation"), true);

			EditorGUILayout.Space();

			GUILayout.Label("Gizmos Options", EditorStyles.boldLabel);
			EditorGUILayout.PropertyField(showGizmosProp, new GUIContent("Always show gizmos", "Gizmos will be displayed even when beam is not currently selected"));
			// Reads the serialized value, so toggling it shows or hides the options below in the
			// same pass; hidden options keep their stored values.
			if (showGizmosProp.boolValue)
			{
				EditorGUILayout.PropertyField(displayModeProp, new GUIContent("Display Mode", "Neutral axis and beam nodes will display either the rest position, or the position at the start of simulation"));
				EditorGUILayout.PropertyField(displayNodesProp, new GUIContent("Display Nodes", "Shows little circles gizmos to highlight nodes in the start/rest position"));
				if (displayNodesProp.boolValue)
				{
					EditorGUILayout.PropertyField(circlesColorProp, new GUIContent("Nodes Color", "Node gizmos color"));
				}
				EditorGUILayout.PropertyField(displayAxisProp, new GUIContent("Display Neutral Axis", "Shows the center of the beam either in start/rest configuration"));
				if (displayAxisProp.boolValue)
				{
					EditorGUILayout.PropertyField(axisColorProp, new GUIContent("Neutral Axis Color", "Color of the axis gizmo"));
				}
				EditorGUILayout.PropertyField(displayAttachPointsProp, new GUIContent("Display Attach Points", "Gizmos will indicate attached rigidbodies as spheres and their corresponding beam nodes as cubes"));
				if (displayAttachPointsProp.boolValue)
				{
					EditorGUILayout.PropertyField(attachColorProp, new GUIContent("Attach Points Color", "Color of the attach point gizmos"));
					EditorGUILayout.PropertyField(displayScaleProp, new GUIContent("Attach Points Scale", "Change the size of the attach points gizmo to fit your scale"));
				}
			}

			EditorGUILayout.Space();

			GUILayout.Label("Network Options", EditorStyles.boldLabel);

			GUIContent compText				= new GUIContent("use compression"				, "send fewer data points to save bandwidth");
			GUIContent faitText				= new GUIContent("compression angle tolerance"	, " Beam points that don't deviate more than this angle may be skipped (degrees) ");
			GUIContent skipText				= new GUIContent("maximum skipped points"		, "Compression won't skip more than this number of points in a single iteration");
			
			EditorGUILayout.PropertyField(useCompressionProp, compText);
			EditorGUILayout.PropertyField(angleToleranceProp, faitText);
			EditorGUILayout.PropertyField(maxSkipProp, skipText);

			EditorGUILayout.Space();

			EditorGUILayout.PropertyField(keep_rendering_updatedProp, new GUIContent("Keep rendering updated (editor)"));

			serializedObject.ApplyModifiedProperties();

			Undo.RecordObject(this.target, "Change Xde Circular Beam");
		}
	}
}
