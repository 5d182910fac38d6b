/*
 * Adds a Scene view overlay with three measuring toggles (ruler, protractor, caliper) and turns
 * the other toggles off when one is switched on. Each Create method builds the same three buttons
 * for its layout, routes each button's value change into ToggleTools, and stores the toolbar in
 * m_root. ToggleTools sets the built-in transform tool to None when a measure tool turns on. It
 * then walks this overlay's instance in every open Scene view through GetRoot and switches the
 * other buttons off. Hiding the overlay or changing the active editor tool turns every measure
 * button off. Each button owns its own tool editor, which is hooked into scene GUI only while the
 * button is attached to a panel.
 */
using InteractEditor.CustomTools;
using UnityEditor;
using UnityEditor.EditorTools;
using UnityEditor.Overlays;
using UnityEditor.Toolbars;
using UnityEngine;
using UnityEngine.UIElements;

namespace InteractEditor.UI.Overlays
{
    [Overlay(typeof(SceneView), "INTERACT/Toolbar", "Measure Tools", true)]
    [Icon("Assets/INTERACT/00_CORE/MenuIcons/interact_icon.png")]
    public class MeasureToolbar : ToolbarOverlay, ICreateHorizontalToolbar, ICreateVerticalToolbar
    {
        private MeasureToolbar() : base() 
        {
            // Hiding the overlay must not leave a measuring tool running, so visibility changes go
            // through OnDisplayedChanged.
            displayedChanged += OnDisplayedChanged;
            // Any change of editor tool passes a null active button, which switches every measure
            // button off in every Scene view.
            ToolManager.activeToolChanged += () => ToggleTools(false);
        }

        #region FIELDS
        /// <summary>
        /// Holds the most recently built content. Each Create method overwrites it, so ToggleTools
        /// reaches only the buttons of the layout built last.
        /// </summary>
        private VisualElement m_root;
        #endregion

        #region UTILS
        /// <summary>
        /// The new value is passed along with the button itself, so ToggleTools can tell the
        /// clicked button apart from the others.
        /// </summary>
        private void AddButton(MeasureToolButton p_button, OverlayToolbar p_toolbar)
        {
            // Register a callback to handle "ON" events for the tool
            p_button.RegisterValueChangedCallback(p_evt => ToggleTools(p_evt.newValue, p_button));
            p_toolbar.Add(p_button);
        }
        #endregion

        #region CREATION
        /// <summary>
        /// The layout value goes to each button, and for horizontal and vertical layouts the
        /// buttons show only their icon.
        /// </summary>
        public OverlayToolbar CreateHorizontalToolbarContent()
        {
            OverlayToolbar toolbar = new OverlayToolbar();

            // Add the buttons to the toolbar
            AddButton(new RulerButton(Layout.Horizontal), toolbar);
            AddButton(new ProtractorButton(Layout.Horizontal), toolbar);
            AddButton(new CaliperButton(Layout.Horizontal), toolbar);
            m_root = toolbar;

            return toolbar;
        }

        public OverlayToolbar CreateVerticalToolbarContent()
        {
            OverlayToolbar toolbar = new();

            // Add the buttons to the toolbar
            AddButton(new RulerButton(Layout.Vertical), toolbar);
            AddButton(new ProtractorButton(Layout.Vertical), toolbar);
            AddButton(new CaliperButton(Layout.Vertical), toolbar);
            m_root = toolbar;

            return toolbar;
        }

        /// <summary>
        /// Panel is the only layout in which the buttons show their text label and get left
        /// padding.
        /// </summary>
        public override VisualElement CreatePanelContent()
        {
            OverlayToolbar toolbar = new();

            // Add the buttons to the toolbar
            AddButton(new RulerButton(Layout.Panel), toolbar);
            AddButton(new ProtractorButton(Layout.Panel), toolbar);
            AddButton(new CaliperButton(Layout.Panel), toolbar);
            m_root = toolbar;

            return toolbar;
        }
        #endregion

        #region TOOLS
        private void OnDisplayedChanged(bool p_displayed)
        {
            if (!p_displayed)
            {
                ToggleTools(false);
            }
        }

        /// <summary>
        /// Traced cases: (true, button) sets Tools.current to None, turns that button on and turns
        /// every other found button off. (false, button) turns only that button off and leaves the
        /// rest as they are. (false, null) turns every found button off.
        /// </summary>
        private void ToggleTools(bool p_value, MeasureToolButton p_activeButton = null)
        {
            // Disable the main tools (translate, rotate, scale...)
            if (p_value) 
                Tools.current = Tool.None;

            // On change of the measure tool, modify the value
            if (p_activeButton != null)
                p_activeButton.ToggleTool(p_value);

            // Forcing value of all the assets to be off in any sceneView
            foreach (SceneView item in SceneView.sceneViews)
            {
                // The id matches the one in this class's Overlay attribute, which is why the
                // overlay found here is cast to MeasureToolbar.
                item.TryGetOverlay("INTERACT/Toolbar", out Overlay overlay);
                if (overlay == null)
                    continue;

                foreach (VisualElement visualElement in ((MeasureToolbar)overlay).GetRoot().Children())
                {
                    if (visualElement is MeasureToolButton measureButton)
                    {
                        // The clicked button was already set above, so it is skipped here by
                        // reference.
                        if (measureButton != p_activeButton)
                        {
                            // On change of any other bool value (on mode), fully disable the other tools 
                            if (p_value || (p_activeButton == null))
                            {
                                measureButton.ToggleTool(false);
                            }
                        }
                    }
                }
            }
        }

        private VisualElement GetRoot()
        {
            return m_root;
        }
        #endregion

        #region BUTTONS
        /// <summary>
        /// Base toggle shared by the three measuring buttons. It picks label and icon by layout,
        /// draws a 1-pixel border, and colours that border while the tool is on.
        /// </summary>
        public abstract class MeasureToolButton : EditorToolbarToggle
        {
            private Color m_borderColor;

            internal MeasureToolButton(string p_text, string p_iconPath, string p_tooltip, Layout p_layout)
            {
                if (p_layout == Layout.Panel) style.paddingLeft = 5;
                text = p_layout == Layout.Panel ? p_text : null;
                icon = EditorGUIUtility.Load(p_iconPath) as Texture2D;
                tooltip = p_tooltip;
                // Saves the starting bottom border colour so ToggleTool can restore it on all four
                // sides when the tool turns off.
                m_borderColor = style.borderBottomColor.value;
                style.borderBottomWidth = 1;
                style.borderTopWidth = 1;
                style.borderRightWidth = 1;
                style.borderLeftWidth = 1;
            }

            internal virtual void ToggleTool(bool p_value)
            {
                // Setting value updates the toggle's checked state. The border then shows the
                // highlight colour when on and returns to the saved colour when off.
                value = p_value;
                if (value)
                {
                    // The on-state colour is parsed from a fixed hex string on each call.
                    ColorUtility.TryParseHtmlString("#36A9E1", out Color color);
                    style.borderBottomColor = color;
                    style.borderTopColor = color;
                    style.borderRightColor = color;
                    style.borderLeftColor = color;
                }
                else
                {
                    style.borderBottomColor = m_borderColor;
                    style.borderTopColor = m_borderColor;
                    style.borderRightColor = m_borderColor;
                    style.borderLeftColor = m_borderColor;
                }
            }
        }

        /// <summary>
        /// Ruler toggle registered as a Scene view toolbar element. Its tool editor is created with
        /// the button and lives as long as it does.
        /// </summary>
        [EditorToolbarElement(ID, typeof(SceneView))]
        public class RulerButton : MeasureToolButton
        {
            private readonly RulerToolEditor m_rulerToolEditor;
            private const string ID = "INTERACT/Ruler";
            public RulerButton(Layout p_layout) : 
                base("Ruler", "Assets/INTERACT/00_CORE/Resources/ToolIcons/measureWhite.png", "Measure distances in scene view", p_layout)
            {
                m_rulerToolEditor = new RulerToolEditor();
                // Each button builds its own tool editor and hooks it into scene GUI and new-scene
                // events while attached to a panel; enable decides whether the tool reacts.
                RegisterCallback<AttachToPanelEvent>(_ =>
                {
                    // Adding on attach and removing on detach keeps one handler per attached
                    // button, even when the button is rebuilt for another layout.
                    SceneView.duringSceneGui += m_rulerToolEditor.OnToolGUI;
                    UnityEditor.SceneManagement.EditorSceneManager.newSceneCreated += m_rulerToolEditor.OnNewSceneCreated;
                });
                RegisterCallback<DetachFromPanelEvent>(_ =>
                {
                    SceneView.duringSceneGui -= m_rulerToolEditor.OnToolGUI;
                    UnityEditor.SceneManagement.EditorSceneManager.newSceneCreated -= m_rulerToolEditor.OnNewSceneCreated;
                });
            }

            /// <summary>
            /// Turning off also calls ResetTool on the tool editor, while turning on only enables
            /// it.
            /// </summary>
            internal override void ToggleTool(bool p_value)
            {
                base.ToggleTool(p_value);
                m_rulerToolEditor.enable = p_value;
                if (!m_rulerToolEditor.enable)
                {
                    m_rulerToolEditor.ResetTool();
                }
            }
        }

        /// <summary>
        /// Protractor toggle with the same wiring as RulerButton. It owns a protractor tool editor.
        /// </summary>
        [EditorToolbarElement(ID, typeof(SceneView))]
        private class ProtractorButton : MeasureToolButton
        {
            private readonly ProtractorToolEditor m_protractorToolEditor;
            private const string ID = "INTERACT/Protractor";
            public ProtractorButton(Layout p_layout) :
                base("Protractor", "Assets/INTERACT/00_CORE/Resources/ToolIcons/protractorWhite.png", "Measure angles in scene view", p_layout)
            {
                m_protractorToolEditor = new ProtractorToolEditor();
                // Uses the same attach and detach pairing as the ruler, so a detached protractor
                // button leaves no scene GUI handler behind.
                RegisterCallback<AttachToPanelEvent>(_ =>
                {
                    SceneView.duringSceneGui += m_protractorToolEditor.OnToolGUI;
                    UnityEditor.SceneManagement.EditorSceneManager.newSceneCreated += m_protractorToolEditor.OnNewSceneCreated;
                });
                RegisterCallback<DetachFromPanelEvent>(_ =>
                {
                    SceneView.duringSceneGui -= m_protractorToolEditor.OnToolGUI;
                    UnityEditor.SceneManagement.EditorSceneManager.newSceneCreated -= m_protractorToolEditor.OnNewSceneCreated;
                });
            }

            /// <summary>
            /// The base method updates the toggle and its border, then enables the editor. When the
            /// tool is turned off, the editor is reset.
            /// </summary>
            internal override void ToggleTool(bool p_value)
            {
                base.ToggleTool(p_value);
                m_protractorToolEditor.enable = p_value;
                if (!m_protractorToolEditor.enable)
                {
                    m_protractorToolEditor.ResetTool();
                }
            }
        }

        /// <summary>
        /// Caliper toggle with the same wiring as RulerButton. It owns a caliper tool editor.
        /// </summary>
        [EditorToolbarElement(ID, typeof(SceneView))]
        private class CaliperButton : MeasureToolButton
        {
            private readonly CaliperToolEditor m_caliperToolEditor;
            private const string ID = "INTERACT/Caliper";
            public CaliperButton(Layout p_layout) :
                base("Caliper", "Assets/INTERACT/00_CORE/Resources/ToolIcons/CaliperWhite.png", "Measure diameters in scene view", p_layout)
            {
                m_caliperToolEditor = new CaliperToolEditor();
                // Handlers are added while the button is in a panel and removed on detach, so
                // rebuilt layouts do not stack subscriptions.
                RegisterCallback<AttachToPanelEvent>(_ =>
                {
                    SceneView.duringSceneGui += m_caliperToolEditor.OnToolGUI;
                    UnityEditor.SceneManagement.EditorSceneManager.newSceneCreated += m_caliperToolEditor.OnNewSceneCreated;
                });
                RegisterCallback<DetachFromPanelEvent>(_ =>
                {
                    SceneView.duringSceneGui -= m_caliperToolEditor.OnToolGUI;
                    UnityEditor.SceneManagement.EditorSceneManager.newSceneCreated -= m_caliperToolEditor.OnNewSceneCreated;
                });
            }

            /// <summary>
            /// Follows the same order as the other buttons: border state, then enable, then reset
            /// when turned off.
            /// </summary>
            internal override void ToggleTool(bool p_value)
            {
                base.ToggleTool(p_value);
                m_caliperToolEditor.enable = p_value;
                if (!m_caliperToolEditor.enable)
                {
                    m_caliperToolEditor.ResetTool();
                }
            }
        }
        #endregion
    }
}
