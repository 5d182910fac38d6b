/*
 * Keeps this object's joint welded while no manipulator holds it and unwelds it while at least one
 * does. On enable it subscribes to the attach and detach events of every XdeGraspManipulator and
 * XdeManipulator present at that moment, then welds. On disable it unsubscribes and unwelds.
 * m_numberOfManipulatorAttached counts the current holders, and WeldJointOnHierarchy reads it when
 * deciding, walking up through fixed joints to a joint that can be welded.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;

namespace Interact.Immersion
{
    public class UnweldWhenGrasped : MonoBehaviour
    {
        /// <summary>
        /// Holds the number of attaches minus detaches for this body; it is compared with zero to
        /// decide whether welding is allowed.
        /// </summary>
        private int m_numberOfManipulatorAttached;
        
        private void OnEnable()
        {
            foreach (XdeGraspManipulator l_graspManipulator in FindObjectsByType<XdeGraspManipulator>(FindObjectsSortMode.None))
            {
                l_graspManipulator.AttachedEvent += AttachedEvent;
                l_graspManipulator.DetachedEvent += DetachedEvent;
            }
            
            foreach (XdeManipulator l_manipulator in FindObjectsByType<XdeManipulator>(FindObjectsSortMode.None))
            {
                l_manipulator.AttachedEvent += AttachedEvent;
                l_manipulator.DetachedEvent += DetachedEvent;
            }
            WeldJointOnHierarchy(GetComponent<XdeRigidBody>(), true);
        }

        private void OnDisable()
        {
            foreach (XdeGraspManipulator l_graspManipulator in FindObjectsByType<XdeGraspManipulator>(FindObjectsSortMode.None))
            {
                l_graspManipulator.AttachedEvent -= AttachedEvent;
                l_graspManipulator.DetachedEvent -= DetachedEvent;
            }
            
            foreach (XdeManipulator l_manipulator in FindObjectsByType<XdeManipulator>(FindObjectsSortMode.None))
            {
                l_manipulator.AttachedEvent -= AttachedEvent;
                l_manipulator.DetachedEvent -= DetachedEvent;
            }
            
            WeldJointOnHierarchy(GetComponent<XdeRigidBody>(), false);
        }

        private void DetachedEvent(XdeBody p_rb)
        {
            if (p_rb != GetComponent<XdeRigidBody>()) return;
            // The decrement comes before the weld call, so the last detach brings the count to
            // zero and the weld is applied.
            m_numberOfManipulatorAttached--;

            WeldJointOnHierarchy(p_rb, true);
        }

        private void AttachedEvent(XdeBody p_rb)
        {
            if (p_rb != GetComponent<XdeRigidBody>()) return;

            // This runs before the increment, because for an XdeUnitJoint, Weld(false) is applied
            // only while the count is still zero, that is, for the first holder.
            WeldJointOnHierarchy(p_rb, false);
            
            m_numberOfManipulatorAttached++;
        }
        
        private void WeldJointOnHierarchy(XdeBody p_rb, bool p_weld)
        {
            // Stops the recursion at the top of a chain of fixed joints.
            if (p_rb == null) return;
            
            XdeUnitJoint l_offAxisJoint = p_rb.GetComponent<XdeUnitJoint>();
            if (l_offAxisJoint && m_numberOfManipulatorAttached <= 0)
            {
                l_offAxisJoint.Weld(p_weld);
                return;
            }
            
            XdeWeldableJoint l_weldableJoint = p_rb.GetComponent<XdeWeldableJoint>();
            if (l_weldableJoint)
            {
                // A weldable joint is welded only when welding is requested and no one holds it;
                // any other call unwelds it.
                if (p_weld && m_numberOfManipulatorAttached <= 0) l_weldableJoint.Weld();
                else l_weldableJoint.Unweld();
                return;
            }
            
            XdeFixedJoint l_fixedJoint = p_rb.GetComponent<XdeFixedJoint>();
            if (l_fixedJoint)
            {
                // A fixed joint passes the request to its parent body, so the weld lands on the
                // first unit or weldable joint up the chain.
                WeldJointOnHierarchy(l_fixedJoint.parentBody, p_weld);
            }
        }
    }
}
