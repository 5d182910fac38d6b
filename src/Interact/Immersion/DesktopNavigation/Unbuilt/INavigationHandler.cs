/*
 * Declares desktop navigation handlers, which are initialized with a camera root, target and
 * sensitivity and then receive input callbacks; tickable handlers are also updated and report
 * completion.
 */
namespace Interact.Immersion.DesktopNavigation
{
    using System;
    using UnityEngine;
    using UnityEngine.InputSystem;

    public interface INavigationHandler
    {
        void Initialize(Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity);
        void Navigate(InputAction.CallbackContext p_context);
    }

    public interface ITickableHandler : INavigationHandler
    {
        event Action<ITickableHandler> Completed;
        void UpdateNavigation();
    }
}
