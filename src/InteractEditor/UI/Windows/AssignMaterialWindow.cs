/*
 * Editor window that assigns a chosen material to the selected game objects. The base class's
 * enable sequence runs three steps in order. It first binds the window's text field, object field
 * and button footer. It then limits the object field to materials and wires the selection,
 * value-change and footer handlers. Last, it fills the selection summary and sets the Assign
 * button's state.
 */
using InteractEditor.UI.Components;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
namespace InteractEditor.UI.Windows
{
	public class AssignMaterialWindow : BaseWindow
	{
		private TextField           m_selectedGoField;
		private ObjectField         m_materialField;
		private ButtonsFooter       m_buttonsFooter;

		public AssignMaterialWindow() { }

		public static void Window()
		{
			// The window is sized from the base class defaults, about 465 by 233 pixels, and
			// centred on the main editor window.
			AssignMaterialWindow wnd = GetWindowWithRect<AssignMaterialWindow>(GetScreenCenteredRect(m_defaultWindowWidth, m_defaultWindowHeight), true, "Assign Material");
			wnd.position = GetScreenCenteredRect(m_defaultWindowWidth, m_defaultWindowHeight);
			wnd.Show();
		}

		protected override void OnInitView()
		{
			// Q returns the first element of each type in the cloned template, so these bindings
			// depend on the template's element order.
			m_selectedGoField   = Root.Q<TextField>();
			m_materialField     = Root.Q<ObjectField>();
			m_buttonsFooter     = Root.Q<ButtonsFooter>();
		}

		protected override void OnInitData()
		{
			m_materialField.objectType = typeof(Material);

			// Callbacks
			Selection.selectionChanged               += UpdateSelectedGoField;
			// Static editor event: these handlers outlive the window unless removed in
			// OnCloseWindow and OnDestroy (the title bar's close only destroys the window), so
			// every subscription added here needs a matching removal there.
			Selection.selectionChanged               += UpdateAssignButton;
			m_materialField.RegisterValueChangedCallback(e => UpdateAssignButton());

			m_buttonsFooter.AddOnClickActionTo(m_buttonsFooter.GetButtonAtIndex(0), Assign);
			m_buttonsFooter.AddOnClickActionTo(m_buttonsFooter.GetButtonAtIndex(1), CloseWindow);
			// Enter on footer button 0 assigns and on button 1 closes, matching the click actions
			// registered above.
			m_buttonsFooter.onPressEnter += (int p_index) => { 
				if (p_index == 0)
					Assign(); 
				else if (p_index == 1)
					CloseWindow();
			};
		}

		protected override void OnInitController()
		{
			// The summary field is display-only and is refreshed here and on each selection
			// change.
			m_selectedGoField.SetEnabled(false);
			UpdateSelectedGoField();
			UpdateAssignButton();
		}

		protected override void OnCloseWindow()
		{
			// Remove callbacks
			Selection.selectionChanged -= UpdateSelectedGoField;
			Selection.selectionChanged -= UpdateAssignButton;
		}

		private void                OnDestroy()
		{
			Selection.selectionChanged -= UpdateSelectedGoField;
			Selection.selectionChanged -= UpdateAssignButton;
		}

		private void                UpdateSelectedGoField()
		{
			if (Selection.gameObjects.Length != 0)
				m_selectedGoField.value = Selection.gameObjects.Length.ToString() + " object(s) selected";
			else
				m_selectedGoField.value = "No selection";
		}

		private void                UpdateAssignButton()
		{
			// Assign is enabled only when the selection yields at least one mesh and a material is
			// set. For example, two selected objects with no material chosen keep it disabled.
			bool enable = GetMeshCount() >= 1
							&& (Material)m_materialField.value != null;
			m_buttonsFooter.GetButtonAtIndex(0).SetEnabled(enable);
		}

		private void                Assign()
		{
			AssignMaterial.Assign(Selection.gameObjects, (Material)m_materialField.value);
			// Closing through CloseWindow also runs OnCloseWindow, which removes the selection
			// handlers.
			CloseWindow();
		}

		private static int          GetMeshCount() => AssignMaterial.CountMeshes(Selection.gameObjects);
	}
}
