/*
 * Draws XdeRigidBody and XdeUnitJoint references as an object field with an eyedropper toggle, so
 * the target can be picked by clicking in the scene view. Each drawer owns a PropertyDrawerUtils
 * that holds the picking state. OnGUI registers the callbacks once; the scene view callback then
 * handles the click, the hover outline and Escape. The next OnGUI whose counter equals
 * PickedDrawerID writes the picked component into the property. The counter is reset on each
 * editor update and incremented on each OnGUI call, so its value tells apart the fields drawn by
 * one drawer.
 */
using System;
using UnityEditor;
using UnityEngine;
using RalmeTor.Core;

namespace InteractEditor.XdeExtension
{
	public class PropertyDrawerUtils
	{
		/// <summary>
		/// True while waiting for a scene click. It is set by the toggle and cleared by a click,
		/// Escape or a selection change.
		/// </summary>
		public bool ObjectPickerMode { get; set; } = false;
		
		/// <summary>
		/// Counter value of the field that receives the pick; 0 means none.
		/// </summary>
		public int PickedDrawerID { get; set; } = 0;
		
		public GameObject PickedObject { get; set; } = null;

		public bool CallbackRegistered { get; set; } = false;

		public int CurrentPropertyDrawerID { get; set; } = 0;
		
		public int ObjectPickerId { get; set; } = 0;
		
		/// <summary>
		/// Runs on EditorApplication.update, so counting starts from 1 again after each update.
		/// </summary>
		public void ResetPropertyDrawerID()
		{
			CurrentPropertyDrawerID = 0;
		}

		public void UpdateCallback(SceneView p_view)
		{
			if (ObjectPickerMode)
			{
				Event currentEvent = Event.current;
				switch (currentEvent.type)
				{
					// Object Picking 
					case EventType.Layout: HandleUtility.AddDefaultControl(0); break;
					case EventType.MouseMove: SceneView.lastActiveSceneView?.Repaint(); break;
					case EventType.MouseDown:
						// Only a left click without Alt ends picking, which leaves Alt-drag free
						// for camera orbit.
						if (currentEvent.button == 0 && !currentEvent.alt)
						{
							// A hidden or unpickable result clears both the pick and its target
							// field.
							PickedObject = HandleUtility.PickGameObject(Event.current.mousePosition, true);
							ObjectPickerMode = false;
							
							if (IsValidGameObjectForPicking(PickedObject))
							{
								foreach (Component c in Selection.activeGameObject.GetComponents<Component>())
									if (c != null)
										EditorUtility.SetDirty(c);
							}
							else
							{
								PickedObject = null;
								PickedDrawerID = 0;
							}
						}
						break;
	
					case EventType.Repaint:
						// The cast turns RaySnap's result into a nullable hit, so a miss becomes
						// null.
						var hitInfo = HandleUtility.RaySnap(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition)) as RaycastHit?;
						if (hitInfo != null)
						{
							GameObject hitObject = hitInfo.Value.transform.gameObject;
							if (IsValidGameObjectForPicking(hitObject))
							{
								// The outline covers every renderer under the nearest XdeRigidBody
								// ancestor of the hovered object, not just the object itself.
								XdeRigidBody xdeRigidBody = hitObject.GetComponentInParent<XdeRigidBody>();
								if (xdeRigidBody != null)
								{
									var renderers = xdeRigidBody.GetComponentsInChildren<Renderer>();
									if (renderers.Length > 0)
									{
										Handles.DrawOutline(renderers, Color.yellow, Color.green, 0.1f);
									}
								}
							}
						}
						
						break;
						
					// Handle keydown events
					case EventType.KeyDown: 
						if (currentEvent.keyCode == KeyCode.Escape)
						{
							ObjectPickerMode = false;
							foreach (Component c in Selection.activeGameObject.GetComponents<Component>())
								if (c != null) EditorUtility.SetDirty(c);
						}
						break;
				}
			}
		}
		
		private bool IsValidGameObjectForPicking(GameObject p_gameObject)
		{
			// Is this gameObject visible & pickable?
			if (p_gameObject == null || SceneVisibilityManager.instance.IsHidden(p_gameObject)||
			    SceneVisibilityManager.instance.IsPickingDisabled(p_gameObject))
				return false;
			
			return true;
		}
		
		public void SelectionChanged()
		{
			ObjectPickerMode = false;
		}
	}

	[CustomPropertyDrawer(typeof(XdeRigidBody))]
	public class XdeRigidBodyPropertyDrawer : XdePickerPropertyDrawer<XdeRigidBody>
	{
		public XdeRigidBodyPropertyDrawer() { }
	}
	
	[CustomPropertyDrawer(typeof(XdeUnitJoint))]
	public class XdeUnitJointPropertyDrawer : XdePickerPropertyDrawer<XdeUnitJoint>
	{
		public XdeUnitJointPropertyDrawer() { }
	}
	
	public class XdePickerPropertyDrawer<T> : PropertyDrawer
	{
		private PropertyDrawerUtils m_drawerUtils = new PropertyDrawerUtils();

		
		private GUIStyle m_buttonNormal;
		private GUIStyle m_buttonToggled;
		
		public XdePickerPropertyDrawer() { }
		
		 	
		private void InitializeStyles()
		{
			// Styles are built lazily inside OnGUI because GUI.skin can only be read during GUI
			// calls.
			if (m_buttonNormal == null || m_buttonToggled == null)
			{
				m_buttonNormal = new GUIStyle(GUI.skin.button);
				// The toggled style uses the pressed background as its normal background, so an
				// active toggle looks held down.
				m_buttonToggled = new GUIStyle(m_buttonNormal) { normal = { background = m_buttonNormal.active.background } };
			}
		}
		public override void OnGUI(Rect p_position, SerializedProperty p_property, GUIContent p_label)
		{ 
			InitializeStyles();

			// If the property has different values, we disable this custom behaviour.
			if (p_property.hasMultipleDifferentValues)
			{
				EditorGUI.PropertyField(p_position, p_property, new GUIContent(p_property.displayName));
				return;
			}
			
			// In this method, we assume that two updates cannot interact with a same PropertyField inside the same frame.
			// Because the way Unity works, all GUI functions are updated between two UPDATES, so we can abuse this fact to increment 
			// a value each frame to identify the property drawer
			m_drawerUtils.CurrentPropertyDrawerID++;
			
			// Register scene callback scene for GameObject picking
			if (!m_drawerUtils.CallbackRegistered)
			{
				m_drawerUtils.CallbackRegistered = true;
				EditorApplication.update -= m_drawerUtils.ResetPropertyDrawerID;
				EditorApplication.update += m_drawerUtils.ResetPropertyDrawerID;
				SceneView.duringSceneGui -= m_drawerUtils.UpdateCallback;
				SceneView.duringSceneGui += m_drawerUtils.UpdateCallback;
				Selection.selectionChanged -= m_drawerUtils.SelectionChanged;
				Selection.selectionChanged += m_drawerUtils.SelectionChanged;
			}
			
			// If the picked object still not been saved set it 
			if (!m_drawerUtils.ObjectPickerMode && m_drawerUtils.PickedDrawerID == m_drawerUtils.CurrentPropertyDrawerID)
			{ 
				EditorGUIUtility.PingObject(m_drawerUtils.PickedObject);
				// GetComponentInParent also searches ancestors, so clicking a child mesh of a
				// rigid body yields that rigid body.
				Component picked = m_drawerUtils.PickedObject != null ? m_drawerUtils.PickedObject.GetComponentInParent(typeof(T)) : null;
				// A picked object without that component leaves the reference as it is.
				if (picked != null)
					p_property.objectReferenceValue = picked;
				p_property.serializedObject.ApplyModifiedProperties();
				// Clearing the pick makes sure it is applied to one field only.
				m_drawerUtils.PickedObject = null;
				m_drawerUtils.PickedDrawerID = 0;
			}
			
			EditorGUI.BeginProperty(p_position, p_label, p_property);
			
			// Highlight the label when waiting for object pick 
			if (m_drawerUtils.ObjectPickerMode && this.GetHashCode() == m_drawerUtils.ObjectPickerId)
			{ 
				EditorGUI.DrawRect(new Rect
				{
					x = EditorGUIUtility.labelWidth + p_position.height,
					y = p_position.y  - 2,
					width = p_position.width - EditorGUIUtility.labelWidth + 3,
					height = p_position.height  + 4
				}, Color.yellow);
				
				if (Event.current.type == EventType.Layout)
					m_drawerUtils.PickedDrawerID = m_drawerUtils.ObjectPickerMode ? m_drawerUtils.CurrentPropertyDrawerID : 0;
			}
			
			// Let the default object field setup itself
			p_property.objectReferenceValue = EditorGUI.ObjectField(
				new Rect(p_position.x, p_position.y, p_position.width - p_position.height, p_position.height),
				p_label, p_property.objectReferenceValue, typeof(T), true);
			
			// Handle object picking logic (helps to associate joints with rigidbodies)
			Rect buttonPos = new Rect(p_position.x + (p_position.width - p_position.height) + 1 ,p_position.y, p_position.height, p_position.height);
			m_drawerUtils.ObjectPickerMode = GUI.Toggle(buttonPos,m_drawerUtils.ObjectPickerMode, new GUIContent("", "Pick a gameObject in the scene"), 
				m_drawerUtils.ObjectPickerMode ? m_buttonToggled : m_buttonNormal);
			m_drawerUtils.ObjectPickerId = this.GetHashCode();

			// The icon is inset by one pixel on each side inside the button.
			Rect iconPos = new Rect(buttonPos);
			iconPos.height -= 2;
			iconPos.width -= 2;
			iconPos.x += 1;
			iconPos.y += 1;
			GUI.DrawTexture(iconPos, EditorGUIUtility.IconContent("d_eyeDropper.Large@2x").image, ScaleMode.ScaleToFit, true);
			
			EditorGUI.EndProperty();
		}
	}
}
