/*
 * Abstract base for manipulators: subclasses implement targeting, attaching and detaching, while
 * the base tracks attachedBody. RefreshAttachedRigidBody broadcasts an attach or detach through
 * the XdeIdentity RPC to all clients, or applies it locally when there is no identity. The RPC
 * handler resolves the body id through the injected scene manager's component map, updates
 * attachedBody and raises the manipulator event before the body's own event.
 */
using UnityEngine;
using XdeNetwork;
using xde.unity.math;
using System.Threading.Tasks;

namespace RalmeTor.Core
{
    /*! Base class for XDE manipulators enabling user interactions.
     * 
     * <p>This class should never be instantiated from Unity.</p>
     */
    [AddComponentMenu("")]
    public abstract class XdeManipulator : XdeBehaviour
    {
        #region DELEGATES

        public delegate void AttachedHandler(XdeBody body);
        
        public event AttachedHandler AttachedEvent;

        public delegate void DetachedHandler(XdeBody body);

        public event DetachedHandler DetachedEvent;

        #endregion

        #region INTERNALS

        [Zenject.Inject]
        XsmSceneManager xsmManager;

        protected XdeBody attachedBody;


        #endregion

        #region PROPERTIES

        /// <summary>
        /// Whether the manipulator attaches its target body automatically.
        /// </summary>
        public abstract bool AutoAttach { get; set; }

        /// <summary>
        /// Access the currently attached rigid body.
        /// </summary>
        public XdeBody AttachedRigidBody { get { return attachedBody; } }

        #endregion

        #region PUBLIC METHODS

        public abstract Task<bool> IsAttachedAsync();

        public abstract XdeBody TargetRigidBody { get; }

        public abstract void SetTargetRigidBody(XdeBody value);

        public abstract Task<bool> AttachRigidBodyAsync(XdeBody body);

        public abstract Task<bool> AttachAsync();

        public abstract Task<bool> DetachAsync();

        /// <summary>
        /// Update the references to the dragged object and its original relative pose, on all clients.
        /// </summary>
        public bool RefreshAttachedRigidBody(bool attach, long bodyId)
        {
            // An attach whose id does not resolve here returns false before any RPC is sent; a
            // detach skips this check.
            if (attach && GetBodyFromId(bodyId) == null)
                return false;

            XdeIdentity identity = GetComponent<XdeIdentity>();

            if (identity == null)
            {
                Debug.LogWarning("You should add a XdeIdentity on " + name + " to access XdeManipulator events on all clients.");

                // Without an identity, the refresh runs only on this client.
                RPCRefreshAttachedRigidBody(attach, bodyId);

            }
            else identity.CallRPC(RPCRefreshAttachedRigidBody, XdeRPCMode.All, null, attach, bodyId);

            // True means the refresh was dispatched, not that remote clients have applied it.
            return true;
        }

        public XdeBody GetBodyFromId(long bodyId)
        {
            // Returns null when the manager was not injected or the id is unknown.
            if (xsmManager == null || !xsmManager.ComponentMap.ContainsKey(bodyId)) return null;

            RalmeTor.Core.Component.UCRigidBody    ucBody = xsmManager.ComponentMap[bodyId] as RalmeTor.Core.Component.UCRigidBody;
            RalmeTor.Core.Component.UCCircularBeam ucBeam = xsmManager.ComponentMap[bodyId] as RalmeTor.Core.Component.UCCircularBeam;

            // A rigid body entry wins; a beam entry yields its behaviour cast to XdeCircularBeam;
            // any other component type gives null.
            return (ucBody != null) ? ucBody.RigidBody : ((ucBeam != null) ? (ucBeam.GetBehaviour() as XdeCircularBeam) : null);
        }

        #endregion

        #region UNDER THE HOOD

        /// <summary>
        /// Called on all clients when remote invocation of RefreshAttachedRigidBody is received.
        /// </summary>
        protected virtual void RPCRefreshAttachedRigidBody(bool attach, long bodyId)
        {
            if (attach)
            {
                // The previous body is replaced without a detach event; if the id does not resolve
                // on this client, attachedBody becomes null and no event fires.
                attachedBody = GetBodyFromId(bodyId);

                if (attachedBody != null)
                {
                    AttachedEvent?.Invoke(attachedBody);

                    // Rigidbody attached event
                    attachedBody.CallAttachedEvent(this);
                }
            }
            else
            {
                // A detach with nothing attached raises no events, but still clears the reference.
                if (attachedBody != null)
                {
                    DetachedEvent?.Invoke(attachedBody);

                    // Rigidbody detached event
                    attachedBody.CallDetachedEvent(this);
                }

                attachedBody = null;
            }
        }

        #endregion
    }
}
