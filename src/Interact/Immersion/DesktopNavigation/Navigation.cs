using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// A CAD-style mouse scheme for the desktop camera. The actions of the Navigation map drive the
    /// handlers (orbit, local rotation, pan, arrow pan, pan focus, zoom); focus, go-to and slerp
    /// go-to are started by code. Which mouse and key gestures trigger each action is the control
    /// scheme of DesktopNavigationControls named as GetName.
    /// </summary>
    public abstract class Navigation
    {
        /// <summary>
        /// Per-handler factors: rotation in degrees per pixel, translate (pan) and zoom as a
        /// fraction of the target distance per pixel or scroll unit, deltaTimeTranslate (arrow pan)
        /// as a fraction of the target distance per second.
        /// </summary>
        [Serializable]
        public struct NavigationSensitivity
        {
            public float rotation;
            public float translate;
            public float deltaTimeTranslate;
            public float zoom;
        }

        /// <summary>
        /// Cursors shown while orbiting and panning; none keeps the system cursor.
        /// </summary>
        [Serializable]
        public class NavigationCursors
        {
            public Texture2D orbital;
            public Texture2D pan;
            public Vector2 hotspot;
        }

        /// <summary>
        /// The user's factor on the pan and zoom speed, shared by every navigation.
        /// </summary>
        public static float UserSensitivity { get; set; } = 1f;

        public static float Sensitivity => UserSensitivity;

        /// <summary>
        /// True when a pan starts, false when it ends.
        /// </summary>
        public static event Action<bool> OnPanChanged;

        /// <summary>
        /// True when an orbit starts, false when it ends.
        /// </summary>
        public static event Action<bool> OnOrbitalChanged;

        private readonly OrbitalRotateHandler m_orbit = new OrbitalRotateHandler();
        private readonly LocalRotateXYHandler m_localRotate = new LocalRotateXYHandler();
        private readonly PanHandler m_pan = new PanHandler();
        private readonly PanArrowsHandler m_panArrows = new PanArrowsHandler();
        private readonly PanFocusHandler m_panFocus = new PanFocusHandler();
        private readonly ZoomHandler m_zoom = new ZoomHandler();
        private readonly FocusHandler m_focus = new FocusHandler();
        private readonly GotoHandler m_goto = new GotoHandler();
        private readonly SlerpGotoHandler m_slerpGoto = new SlerpGotoHandler();

        private readonly List<ITickableHandler> m_tickedHandlers = new List<ITickableHandler>();
        private readonly List<(InputAction action, Action<InputAction.CallbackContext> callback)> m_bindings = new List<(InputAction, Action<InputAction.CallbackContext>)>();

        private DesktopNavigationControls m_controls;
        private NavigationCursors m_cursors;
        private int m_gesturesInProgress;

        public bool IsNavigating => m_gesturesInProgress > 0 || m_tickedHandlers.Count > 0;

        /// <summary>
        /// Name of the control scheme holding this navigation's bindings.
        /// </summary>
        public abstract string GetName();

        protected virtual NavigationSensitivity Sensitivities => new NavigationSensitivity
        {
            rotation = 0.2f,
            // negative: the scene follows the mouse
            translate = -0.001f,
            deltaTimeTranslate = 0.5f,
            zoom = 0.001f,
        };

        public void Initialize(Transform p_rootCamera, Target p_target, DesktopNavigationControls p_controls, NavigationCursors p_cursors)
        {
            m_controls = p_controls;
            m_cursors = p_cursors;
            Reset(p_rootCamera, p_target);

            foreach (ITickableHandler i_handler in new ITickableHandler[] { m_panArrows, m_panFocus, m_focus, m_goto, m_slerpGoto })
                i_handler.Completed += OnHandlerCompleted;

            DesktopNavigationControls.NavigationActions l_actions = m_controls.Navigation;
            BindGesture(l_actions.Orbit, m_orbit, p_started => OnOrbitalChanged?.Invoke(p_started), m_cursors?.orbital);
            BindGesture(l_actions.Pan, m_pan, p_started => OnPanChanged?.Invoke(p_started), m_cursors?.pan);
            BindGesture(l_actions.LocalRotate, m_localRotate, p_started => { }, null);
            Bind(l_actions.Zoom, p_context => m_zoom.Navigate(p_context), false);
            Bind(l_actions.PanArrows, p_context =>
            {
                m_panArrows.Navigate(p_context);
                if (p_context.ReadValue<Vector2>() != Vector2.zero)
                    Tick(m_panArrows);
            }, true);
            Bind(l_actions.PanFocus, p_context =>
            {
                m_panFocus.Navigate(p_context);
                Tick(m_panFocus);
            }, false);
        }

        /// <summary>
        /// Gives the handlers another camera or target.
        /// </summary>
        public void Reset(Transform p_rootCamera, Target p_target)
        {
            NavigationSensitivity l_sensitivity = Sensitivities;
            foreach (INavigationHandler i_handler in new INavigationHandler[] { m_orbit, m_localRotate, m_pan, m_panArrows, m_panFocus, m_zoom, m_focus, m_goto, m_slerpGoto })
                i_handler.Initialize(p_rootCamera, p_target, l_sensitivity);
        }

        public void Enable()
        {
            m_controls.Navigation.Enable();
        }

        public void Disable()
        {
            m_controls.Navigation.Disable();
            EndGestures();
        }

        public void EnableArrows()
        {
            m_controls.Navigation.PanArrows.Enable();
        }

        public void DisableArrows()
        {
            m_controls.Navigation.PanArrows.Disable();
            m_tickedHandlers.Remove(m_panArrows);
        }

        /// <summary>
        /// Unbinds the actions, so another navigation can use the same controls.
        /// </summary>
        public void Remove()
        {
            foreach (var (i_action, i_callback) in m_bindings)
            {
                i_action.started -= i_callback;
                i_action.performed -= i_callback;
                i_action.canceled -= i_callback;
            }
            m_bindings.Clear();
            foreach (ITickableHandler i_handler in new ITickableHandler[] { m_panArrows, m_panFocus, m_focus, m_goto, m_slerpGoto })
                i_handler.Completed -= OnHandlerCompleted;
            m_tickedHandlers.Clear();
            EndGestures();
        }

        /// <summary>
        /// Advances the running animations (focus, go-to, arrow pan...) by one frame.
        /// </summary>
        public void UpdateTickedHandlers()
        {
            foreach (ITickableHandler i_handler in m_tickedHandlers.ToArray())
                i_handler.UpdateNavigation();
        }

        /// <summary>
        /// A time of zero or less focuses at once.
        /// </summary>
        public void Focus(Bounds p_bounds, float p_time)
        {
            m_focus.DoFocus(p_bounds, p_time);
            if (p_time > 0.0f)
                Tick(m_focus);
        }

        public void Goto(Vector3 p_position, bool p_keepFocus, float p_time, Action p_onCompleted)
        {
            m_goto.DoGoto(p_position, p_keepFocus, p_time, p_onCompleted);
            if (p_time > 0.0f)
                Tick(m_goto);
        }

        public void SlerpGoto(Quaternion p_from, Quaternion p_to, float p_time, Action p_onCompleted)
        {
            m_slerpGoto.DoSlerpGoTo(p_from, p_to, p_time, p_onCompleted);
            if (p_time > 0.0f)
                Tick(m_slerpGoto);
        }

        private void Tick(ITickableHandler p_handler)
        {
            if (!m_tickedHandlers.Contains(p_handler))
                m_tickedHandlers.Add(p_handler);
        }

        private void OnHandlerCompleted(ITickableHandler p_handler)
        {
            m_tickedHandlers.Remove(p_handler);
        }

        /// <summary>
        /// A gesture lasts from the action's start to its cancel: the event and the cursor tell
        /// when it starts and ends, and each value moves the camera.
        /// </summary>
        private void BindGesture(InputAction p_action, INavigationHandler p_handler, Action<bool> p_changed, Texture2D p_cursor)
        {
            Bind(p_action, p_context =>
            {
                if (p_context.started)
                {
                    m_gesturesInProgress++;
                    p_changed(true);
                    if (p_cursor != null)
                        Cursor.SetCursor(p_cursor, m_cursors.hotspot, CursorMode.Auto);
                }
                else if (p_context.performed)
                {
                    p_handler.Navigate(p_context);
                }
                else if (p_context.canceled)
                {
                    m_gesturesInProgress = Mathf.Max(0, m_gesturesInProgress - 1);
                    p_changed(false);
                    if (p_cursor != null)
                        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                }
            }, true);
        }

        private void Bind(InputAction p_action, Action<InputAction.CallbackContext> p_callback, bool p_withStartAndCancel)
        {
            p_action.performed += p_callback;
            if (p_withStartAndCancel)
            {
                p_action.started += p_callback;
                p_action.canceled += p_callback;
            }
            m_bindings.Add((p_action, p_callback));
        }

        private void EndGestures()
        {
            if (m_gesturesInProgress > 0)
            {
                OnPanChanged?.Invoke(false);
                OnOrbitalChanged?.Invoke(false);
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
            m_gesturesInProgress = 0;
        }
    }

    /// <summary>Unity scene view: orbit Alt + left button, pan middle button, look around right button.</summary>
    public class UnityNavigation : Navigation
    {
        public override string GetName() => "Unity";
    }

    /// <summary>CATIA: pan middle button, orbit middle + right buttons.</summary>
    public class CatiaNavigation : Navigation
    {
        public override string GetName() => "Catia";
    }

    /// <summary>Inventor: pan middle button, orbit Shift + middle button.</summary>
    public class InventorNavigation : Navigation
    {
        public override string GetName() => "Inventor";
    }

    /// <summary>Revit: pan middle button, orbit Shift + middle button.</summary>
    public class RevitNavigation : Navigation
    {
        public override string GetName() => "Revit";
    }

    /// <summary>SolidWorks: orbit middle button, pan Ctrl + middle button.</summary>
    public class SolidworksNavigation : Navigation
    {
        public override string GetName() => "Solidworks";
    }

    /// <summary>SketchUp: orbit middle button, pan Shift + middle button.</summary>
    public class SketchupNavigation : Navigation
    {
        public override string GetName() => "Sketchup";
    }
}
