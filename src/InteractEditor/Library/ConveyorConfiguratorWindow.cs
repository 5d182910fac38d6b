/*
 * Popup window that collects a base GameObject, a conveyor length, an element gap and a speed. On
 * OK it instantiates the Conveyor prefab, copies these settings onto its Conveyor component and
 * asks it to generate. The base element follows the editor selection while the window exists, and
 * can also be picked by hand.
 */
using Interact.Library;
using InteractEditor.UI.Windows;
using UnityEditor;
using UnityEngine;

namespace InteractEditor.Library
{
	public class ConveyorConfiguratorWindow : InteractWindow
	{
		public float m_conveyorLength = 10f;
		public float m_gapBetweenElements = 1f;
		public float m_speed = 0.1f;

		private GameObject m_selectedGo;

		/// <summary>
		/// Keeps the base element in step with the active selection. It becomes null when nothing
		/// is selected, which disables OK.
		/// </summary>
		private void OnSelectionChange()
		{
			m_selectedGo = Selection.activeGameObject;

			FocusWindowIfItsOpen<ConveyorConfiguratorWindow>();
		}

		override protected void OnGUI()
		{
			EditorGUIUtility.labelWidth = 180;
			EditorGUIUtility.fieldWidth = 200;
			m_selectedGo = (GameObject) EditorGUILayout.ObjectField(
				"Base element",
				m_selectedGo,
				typeof(GameObject),
				true);

			GUILayout.Space(10);

			m_conveyorLength = EditorGUILayout.FloatField("Conveyor length (m)", m_conveyorLength);
			m_gapBetweenElements = EditorGUILayout.FloatField("Gap between elements (m)", m_gapBetweenElements);

			using (new EditorGUILayout.HorizontalScope())
			{
				EditorGUILayout.PrefixLabel("Conveyor speed (m/s)");

				// The slider and the text field both edit m_speed. A change check around each
				// control lets only the one the user touched write the value.
				EditorGUI.BeginChangeCheck();
				float speed = m_speed;
				speed = GUILayout.HorizontalSlider(
                    m_speed, 
                    0.0f, 1000f, 
                    GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
				if (EditorGUI.EndChangeCheck())
				{
					m_speed = speed;
				}

				EditorGUI.BeginChangeCheck();
				float textSpeed = m_speed;
				// The field shows two decimals. Input that does not parse as a float leaves the
				// speed unchanged, and unlike the slider this field is not limited to 0–1000.
				if (!float.TryParse(
					EditorGUILayout.TextField(
						m_speed.ToString("F2"),
						GUILayout.MaxWidth(70)),
					out textSpeed))
				{
					textSpeed = m_speed;
				}
				if (EditorGUI.EndChangeCheck())
				{
					m_speed = textSpeed;
				}
			}

			GUILayout.Space(20);

			using (new EditorGUILayout.HorizontalScope())
			{
				GUILayout.FlexibleSpace();

				// OK needs a base element. GUI.enabled is reset before Cancel so that Cancel
				// always stays clickable.
				GUI.enabled = m_selectedGo != null;
				if (GUILayout.Button("OK", GUILayout.Width(80)))
				{
					Close();
					GenerateConveyor();
				}

				GUILayout.Space(30);

				GUI.enabled = true;
				if (GUILayout.Button("Cancel", GUILayout.Width(80)))
				{
					Close();
				}

				GUILayout.FlexibleSpace();
			}

			GUILayout.FlexibleSpace();

			GUILayout.Space(10);
		}

		private void GenerateConveyor()
		{
			GameObject newGo = (GameObject) PrefabUtility.InstantiatePrefab(
				AssetDatabase.LoadAssetAtPath<GameObject>("Assets/INTERACT/09_LIBRARY/Prefabs/Conveyor.prefab"));

			Conveyor conveyor = newGo.GetComponent<Conveyor>();
			conveyor.BaseElement = m_selectedGo;
			conveyor.ConveyorLength = m_conveyorLength;
			conveyor.GapBetweenElements = m_gapBetweenElements;
			conveyor.Speed = m_speed;

			conveyor.Generate();
		}
	}
}
