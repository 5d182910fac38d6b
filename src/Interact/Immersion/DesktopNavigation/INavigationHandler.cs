/*
 * Contracts for desktop navigation handlers. Initialize receives the camera root, a target and a
 * sensitivity, and Navigate receives input action callbacks. ITickableHandler adds a polled
 * UpdateNavigation and a Completed event that passes the handler itself.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation {
    public interface INavigationHandler {
        void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity);
        void Navigate(InputAction.CallbackContext p_context);
    }

    public interface ITickableHandler : INavigationHandler {
        event Action<ITickableHandler> Completed;
        void UpdateNavigation();
    }

}
