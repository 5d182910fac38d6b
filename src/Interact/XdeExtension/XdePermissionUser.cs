using UnityEngine;
using RalmeTor.Core;

namespace Interact.XdeExtension
{
    /// <summary>
    /// Base class to inherit to create a new permission system. The class
    /// allows to have a reference to a XdePermissionFilter component, which
    /// enables or not, the capabilities of the object. 
    ///
    /// The class implements the interface <see cref="IXdePermissionUser"/>. Children classes
    /// call <see cref="CheckPermission"/> in the methods where permission logic has to be
    /// executed (like a keystroke or mouse event, for instance).
    /// </summary>
    [RequireComponent(typeof(IXdePermissionFilter))]
    public abstract class XdePermissionUser : MonoBehaviour, IXdePermissionUser
    {
        private IXdePermissionFilter m_permissionFilter;

        /// <summary>
        /// Awake function called when the object is instantiated
        /// </summary>
        protected virtual void Awake()
        {
            // The filter is looked up once at Awake; call UpdatePermission again if the filter
            // component is added or replaced later.
            UpdatePermission();
        }

        /// <summary>
        /// The component implements IXdePermissionUser function <see cref="IXdePermissionUser.CheckPermission"/>.
        /// </summary>
        /// <returns> True if permission is granted, false otherwise </returns>
        public bool CheckPermission()
        {
            // Permission is denied when there is no filter.
            bool permission = false;

            if (m_permissionFilter != null)
            {
                permission = m_permissionFilter.HasPermission();
            }

            return permission;

        }

        /// <summary>
        /// The component implements IXdePermissionUser function <see cref="IXdePermissionUser.UpdatePermission"/>.
        /// </summary>
        public void UpdatePermission()
        {
            m_permissionFilter = GetComponent<IXdePermissionFilter>();
        }
    }
}
