/*
 * Adds an eyedropper button beside an ObjectField so the user can fill the field by clicking an
 * object in the Scene view. The constructor builds the button and a hidden yellow highlight over
 * the field's input row. TogglePicking, StartPicking and StopPicking flip the picking flag, show
 * or hide the highlight, attach or detach the scene GUI handler, and report the state through the
 * picking callback. While picking, the handler outlines the hovered pickable object, assigns a
 * clicked one and ends picking, and Escape ends it with no change. Pick applies visibility,
 * pickability and the optional filter, then maps the object to the field's type.
 */
using System;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace InteractEditor.UI.Utils
{
    /// <summary>
    /// Utility class to handle picking objects for object fields in the UI.
    /// </summary>
    public class ObjectFieldPickerController
    {
        /// <summary>
        /// Any of the three delegates may be null. A null filter accepts every object, and null
        /// picking or picked callbacks are skipped.
        /// </summary>
        public ObjectFieldPickerController(ObjectField p_targetField, Action<bool> p_onPicking, Action<UnityEngine.Object> p_onPicked, Func<GameObject, bool> p_filter)
        {
            m_filter = p_filter;
            m_onPicked = p_onPicked;
            m_onPicking = p_onPicking;
            m_targetField = p_targetField;

            // The highlight goes into the field's input row, found by USS class name. If neither
            // class is present, the field itself is used.
            m_targetInputRow = m_targetField.Q(null, "unity-base-field__input") ?? m_targetField.Q(null, "unity-object-field__input") ?? m_targetField;

            m_pickTargetButton = new Button(TogglePicking)
            {
                tooltip = "Pick from Scene",
                style =
                {
                    width = EditorGUIUtility.singleLineHeight,
                    height = EditorGUIUtility.singleLineHeight,
                    marginLeft = 0,
                    marginRight = 0,
                    marginTop = 0,
                    marginBottom = 0
                }
            };

            // If the built-in eyedropper icon is not found, the button is left without an image.
            var icon = EditorGUIUtility.IconContent("d_eyeDropper.Large@2x").image as Texture2D;
            if (icon != null)
                m_pickTargetButton.style.backgroundImage = new StyleBackground(icon);

            // Put pick button to the right of the object selector, inside the same input row.
            var objectSelector = m_targetField.Q(null, "unity-object-field__selector");

            if (objectSelector is not null)
            {
                var row = objectSelector.parent;
                row.style.flexDirection = FlexDirection.Row;
                row.style.alignItems = Align.Center;
                // Example: a selector at index 1 puts the button at index 2, directly after it.
                int index = row.IndexOf(objectSelector) + 1;
                row.Insert(index, m_pickTargetButton);
            }
            else
            {
                // Without a selector, the button goes right after the field in its parent. A field
                // with no parent gets the button as its own first child, because IndexOf returns
                // -1 and -1 + 1 is 0.
                var parent = m_targetField.parent ?? m_targetField;
                int idx = parent.IndexOf(m_targetField);
                parent.Insert(Mathf.Clamp(idx + 1, 0, parent.childCount), m_pickTargetButton);
            }

            // CREATE THE HIGHLIGHT
            m_targetHighlight = new VisualElement
            {
                pickingMode = PickingMode.Ignore,
                style =
                {
                    position = Position.Absolute,
                    top = -2,
                    bottom = -2,
                    left = -2,
                    right = -2,

                    backgroundColor = new Color(1f, 1f, 0f, 0.2f),
                    borderTopWidth = 1f,
                    borderRightWidth = 1f,
                    borderBottomWidth = 1f,
                    borderLeftWidth = 1f,
                    borderTopColor = Color.yellow,
                    borderRightColor = Color.yellow,
                    borderBottomColor = Color.yellow,
                    borderLeftColor = Color.yellow,
                    borderTopLeftRadius = 4f,
                    borderTopRightRadius = 4f,
                    borderBottomLeftRadius = 4f,
                    borderBottomRightRadius = 4f,
                    display = DisplayStyle.None
                }
            };

            // The highlight covers the input row with a 2-pixel overhang on each side. It ignores
            // the mouse so it never blocks the field, and it stays hidden until StartPicking.
            m_targetInputRow.Add(m_targetHighlight);
        }

        #region FIELDS
        private ObjectField m_targetField;
        private Button m_pickTargetButton;
        /// <summary>
        /// True between StartPicking and StopPicking. The scene GUI handler returns at once while
        /// it is false.
        /// </summary>
        private bool m_isPickingTarget;
        private VisualElement m_targetInputRow;
        private VisualElement m_targetHighlight;
        private readonly Func<GameObject, bool> m_filter;
        private readonly Action<bool> m_onPicking;
        private readonly Action<UnityEngine.Object> m_onPicked;
        #endregion

        #region BINDING
        public void TogglePicking()
        {
            if (m_isPickingTarget)
            {
                StopPicking();
            }
            else
            {
                StartPicking();
            }
        }

        public void StartPicking()
        {
            m_isPickingTarget = true;
            ShowTargetHighlight(m_isPickingTarget);
            SceneView.duringSceneGui += OnTargetPickSceneGUI;
            // Callers learn that picking has started through the same callback that later reports
            // false.
            m_onPicking?.Invoke(m_isPickingTarget);
        }

        public void StopPicking()
        {
            m_isPickingTarget = false;
            ShowTargetHighlight(m_isPickingTarget);
            SceneView.duringSceneGui -= OnTargetPickSceneGUI;
            m_onPicking?.Invoke(m_isPickingTarget);
        }

        private void ShowTargetHighlight(bool on)
        {
            if (m_targetHighlight == null) return;
            m_targetHighlight.style.display = on ? DisplayStyle.Flex : DisplayStyle.None;
        }
        #endregion

        #region TARGET PICKING
        /// <summary>
        /// Returns false for a null or destroyed object, for one that is hidden or unpickable in
        /// the Scene view, or for one the filter rejects. Otherwise it returns true, with the
        /// GameObject itself for GameObject fields or the first component of the field's type on
        /// the object or its parents. That component can be null and true is still returned.
        /// </summary>
        protected virtual bool Pick(GameObject p_gameObject, out UnityEngine.Object p_result)
        {
            p_result = null;

            if (!p_gameObject)
                return false;

            // Do not pick hidden or pick disabled objects
            var sceneVisibilityManager = SceneVisibilityManager.instance;
            if (sceneVisibilityManager.IsHidden(p_gameObject) || sceneVisibilityManager.IsPickingDisabled(p_gameObject))
            {
                return false;
            }

            // Run the filter, if it returns ok, output the field target
            if (m_filter is not null && !m_filter.Invoke(p_gameObject))
            {
                return false;
            }

            // A field with no object type is treated as accepting any UnityEngine.Object.
            var type = m_targetField.objectType ?? typeof(UnityEngine.Object);
            p_result = type == typeof(GameObject) ? p_gameObject : p_gameObject.GetComponentInParent(type);

            return true;
        }

        private void OnTargetPickSceneGUI(SceneView p_sceneView)
        {
            if (!m_isPickingTarget) return;

            Event e = Event.current;

            switch (e.type)
            {
                // Registering a passive default control keeps the Scene view's own click-to-select
                // from taking the mouse while picking.
                case EventType.Layout:
                    HandleUtility.AddDefaultControl(GUIUtility.GetControlID(FocusType.Passive));
                    break;

                case EventType.MouseDown:
                    // Only a left click without Alt picks, so Alt with a left click is left to
                    // Scene view navigation.
                    if (e.button != 0 || e.alt)
                        break;

                    var go = HandleUtility.PickGameObject(e.mousePosition, true);
                    if (Pick(go, out var result))
                    {
                        // The order is assign, consume the event, notify, then stop picking, which
                        // detaches this handler. A null result is assigned but not pinged.
                        m_targetField.value = result;
                        e.Use();
                        m_onPicked?.Invoke(result);
                        StopPicking();
                        // As per Unity convention, ping the object after we have picked it, so 
                        // the user can see where the object is located in the scene.
                        if (result)
                            EditorGUIUtility.PingObject(result);
                    }
                    break;

                case EventType.Repaint:
                    // Find object to highlight using ray tracing rather than HandleUtility.PickGameObject
                    // I've seen a scenario where PickGameObject was failing due to some gizmo is drawing in the middle of the screen.
                    var trace = HandleUtility.RaySnap(HandleUtility.GUIPointToWorldRay(Event.current.mousePosition));
                    // RaySnap returns a boxed RaycastHit or null, so a miss skips the hover
                    // outline for this frame.
                    if (trace is not RaycastHit rayCast)
                        break;

                    var curGo = rayCast.transform.gameObject;
                    if (!Pick(curGo, out var curFrom))
                        break;
                    // Only component results are outlined, so a GameObject-typed field gets no
                    // hover outline.
                    if (curFrom is not Component componentFrom)
                        break;

                    var renderers = componentFrom.GetComponentsInChildren<Renderer>();
                    if (renderers.Length == 0)
                        break;

                    // Outlines every renderer on the matched component's object and its children.
                    Handles.DrawOutline(renderers, Color.yellow, Color.green, 0.1f);
                    break;

                case EventType.KeyDown:
                    if (e.keyCode == KeyCode.Escape)
                    {
                        StopPicking();
                        e.Use();
                    }
                    break;

                case EventType.MouseMove:
                    // Repainting on mouse move lets the Repaint case redraw the hover outline
                    // under the cursor.
                    var view = SceneView.lastActiveSceneView;
                    view?.Repaint();
                    break;
            }
        }
        #endregion
    }
}
