/*
 * Static helpers for scene objects: the combined renderer bounds of a hierarchy, the grabbable
 * rigid body for a transform, and a test of whether a rigid body's joint chain reaches a weldable
 * or free joint.
 */
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Human;

namespace Interact.Immersion
{
    public static class Utils
    {
        public static Bounds GetBounds(GameObject p_object, 
            bool p_includeInactive = false, bool p_includeDisabled = false)
        {
            Renderer[] l_renderers = p_object.GetComponentsInChildren<Renderer>(p_includeInactive);
            
            // With no renderers, or none enabled when disabled ones are excluded, the result is a
            // zero-size box at the object's position.
            if (l_renderers.Length == 0) return new Bounds(p_object.transform.position, Vector3.zero);
            
            Bounds l_bounds = new Bounds();
            
            bool l_found = false;
            foreach (Renderer l_renderer in l_renderers)
            {
                if (!p_includeDisabled && !l_renderer.enabled) continue;

                // The first kept renderer seeds the box, so a default Bounds at the origin is
                // never encapsulated.
                if (!l_found)
                {
                    l_bounds = l_renderer.bounds;
                    l_found = true;
                }
                else
                {
                    l_bounds.Encapsulate(l_renderer.bounds);
                }
            }
            if (!l_found) return new Bounds(p_object.transform.position, Vector3.zero);
            return l_bounds;
        }
        
        public static bool GetGrabbable(Transform p_go, out XdeRigidBody p_rb)
        {
            p_rb = null;

            
            // Inside a skeleton hierarchy, the rigid body is taken from the direct parent of the
            // given transform instead of through the grabbable-part search.
            for (Transform l_transform = p_go; 
                 l_transform != null; l_transform = l_transform.parent)
            {
                if (l_transform.GetComponent<XdeSkeletonController>() != null)
                {
                    p_rb = p_go.parent.GetComponent<XdeRigidBody>();
                    return p_rb != null;
                }
            }
            
            do
            {
                XdeAsbPart l_asbPart = p_go.GetComponent<XdeAsbPart>();
                        
                // Walks up from the transform, skipping disabled or non-grabbable parts. The first
                // enabled grabbable XdeAsbPart decides, and the result is true only if a rigid
                // body sits on that same object.
                if (l_asbPart != null && l_asbPart.enabled)
                {
                    if (l_asbPart.Grabbable)
                    {
                        p_rb = p_go.GetComponent<XdeRigidBody>();
                        return p_rb != null;
                    }
                }
                
                p_go = p_go.parent;
            } while (p_go != null);
            
            return false;
        }

        internal static bool IsLinkedToFreeOrWeldableJoint(XdeRigidBody p_rb)
        {
            return IsLinkedToFreeOrWeldableJoint_Internal(p_rb, p_rb);
        }
        
        /// <summary>
        /// Follows parent joints upward from the body and returns true at the first weldable or
        /// free joint. It returns false at a body with no joint, at a joint with no parent, or at a
        /// joint whose parent is the starting body, which keeps the loop from cycling back.
        /// </summary>
        private static bool IsLinkedToFreeOrWeldableJoint_Internal(XdeRigidBody p_rb, XdeRigidBody p_root)
        {
            XdeJoint l_joint = p_rb.GetComponent<XdeJoint>();
            
            while (l_joint)
            {
                if (l_joint as XdeWeldableJoint != null || l_joint as XdeFreeJoint != null)
                    return true;
                
                if (l_joint.parentBody && l_joint.parentBody != p_root) 
                    l_joint = l_joint.parentBody.GetComponent<XdeJoint>();
                else return false;
            } 
            return false;
        }
    }
}
