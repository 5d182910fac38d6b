/*
 * Abstract base for bodies. It holds a contact material and collision groups, resolves with no
 * super-component and no dependencies, and raises attach and detach events when a manipulator
 * grabs or releases it.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;
using xde.client.core;

namespace RalmeTor.Core
{
    [AddComponentMenu("")]
    public abstract class XdeBody : XdeSuperBehaviour
    {
        public RalmeTor.Core.Collision.XdeContactMaterial contactMaterial;
        public List<RalmeTor.Core.Collision.XdeCollisionGroup> collisionGroups = new List<RalmeTor.Core.Collision.XdeCollisionGroup>();

        public override RalmeTor.Core.Component.IUnitySuperComponent GetSuperComponentForResolve()
        {
            return null;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            return new IXdeEditorBehaviour[] { };
        }

        public delegate void AttachedHandler(XdeManipulator manipulator);

        public event AttachedHandler AttachedEvent;


        public delegate void DetachedHandler(XdeManipulator manipulator);

        public event DetachedHandler DetachedEvent;

        public void CallAttachedEvent(XdeManipulator manipulator)
        {
            // The null check skips the call when no handler is subscribed.
            if (AttachedEvent != null)
                AttachedEvent(manipulator);
        }

        public void CallDetachedEvent(XdeManipulator manipulator)
        {
            if (DetachedEvent != null)
                DetachedEvent(manipulator);
        }

        /// <summary>
        /// Subclasses supply both the Unity-side body interface and the client body.
        /// </summary>
        public abstract RalmeTor.Core.Component.IBodyComponent BodyInterface { get; }
        public abstract Body BodyClientComponent{ get; }
    }
}
