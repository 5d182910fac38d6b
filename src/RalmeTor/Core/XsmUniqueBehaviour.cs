/*
 * Gives scene behaviours a serialized integer Id and registers them with XsmUIDManager on each
 * Unity serialization pass until the Id is set through the property. They are unregistered on
 * destroy.
 */
using UnityEngine;
using System;
using RalmeTor.Core.Component;

namespace RalmeTor.Core {
    [Serializable]
    public abstract class XsmUniqueBehaviour : MonoBehaviour, ISerializationCallbackReceiver
    {
        public delegate void XUBHandler(XsmUniqueBehaviour aID);
        public static XUBHandler registerHandler;
        public static XUBHandler deregisterHandler;

        [SerializeField, ReadOnly, HideInInspector] private int m_id = 0;
        public int Id {
            get { return m_id; }
            set { m_id = value; m_init = value; }
        }

        /// <summary>
        /// Not serialized, so it is -1 after loading, and registration repeats unless Id has been
        /// assigned since.
        /// </summary>
        private int m_init = -1;

        public void OnAfterDeserialize()
        {
            if (m_id == 0 || m_id != m_init)
                XsmUIDManager.RegisterID(this);
        }

        public void OnBeforeSerialize()
        {
            if (m_id == 0 || m_id != m_init)
                XsmUIDManager.RegisterID(this);
        }

        private void OnDestroy() {
            XsmUIDManager.UnregisterID(this);
        }
    }

}
