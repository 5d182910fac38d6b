/*
 * Replaces a joint component on a GameObject with a joint of another type while carrying over what
 * both types share. Two tables built once in the static constructor and keyed by the plain type
 * name drive it: getters read a joint into a JointInfo of parent and child bodies, configuration
 * frame, axis and center, and writers add the new component and copy back the fields that type
 * uses. Swap reads with the old type's getter, refuses when a joint monitor is on the same
 * GameObject, destroys the old joint and calls the writer for the new name. Fields the new type
 * does not use are simply not written.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core
{
    public static class XdeJointSwapper
    {
        /// <summary>
        /// Reads one concrete joint type into a JointInfo; each getter casts with as, so it expects
        /// the instance to be of the type whose name keys it in getters.
        /// </summary>
        public delegate JointInfo GetJointInfoDelegate(XdeJoint joint);
        /// <summary>
        /// Keyed by GetType().Name, so a subclass under another name finds no entry and Swap falls
        /// back to GetJointBase.
        /// </summary>
        private static Dictionary<string, GetJointInfoDelegate> getters;

        /// <summary>
        /// Sets only the bodies; frame null, axis Vector3.up and center zero are the defaults every
        /// other getter starts from, so a type that sets no axis hands on Vector3.up. Used as is
        /// for free and fixed joints and as the fallback for unlisted types.
        /// </summary>
        private static JointInfo GetJointBase(XdeJoint joint)
        {
            JointInfo ji = new JointInfo
            {
                parent = joint.parentBody,
                child = joint.childBody,
                frame = null,
                axis = Vector3.up,
                center = Vector3.zero,

            };
            return ji;
        }

        private static JointInfo GetJointHinge(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeHingeJoint hjoint = joint as XdeHingeJoint;
            ji.frame = hjoint.configurationTransform;
            ji.axis = hjoint.axis;
            ji.center = hjoint.center;
            return ji;
        }

        private static JointInfo GetJointPrismatic(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdePrismaticJoint joint_ = joint as XdePrismaticJoint;
            ji.frame = joint_.configurationTransform;
            ji.axis = joint_.axis;
            return ji;
        }
        /// <summary>
        /// Ball joints set no axis, so swapping one to a hinge gives the hinge axis Vector3.up and
        /// the ball's center.
        /// </summary>
        private static JointInfo GetJointBall(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeBallJoint joint_ = joint as XdeBallJoint;
            ji.frame = joint_.configurationTransform;
            ji.center = joint_.center;
            return ji;
        }
        private static JointInfo GetJointHelical(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeHelicalJoint joint_ = joint as XdeHelicalJoint;
            ji.frame = joint_.configurationTransform;
            ji.axis = joint_.axis;
            return ji;
        }
        private static JointInfo GetJointCylindrical(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeCylindricalJoint joint_ = joint as XdeCylindricalJoint;
            ji.frame = joint_.configurationTransform;
            ji.center = joint_.center;
            ji.axis = joint_.axis;
            return ji;
        }
        /// <summary>
        /// Planar, cardan, rectangular, cubic, line-on-plane and point-on-plane joints carry only
        /// the configuration frame besides the bodies.
        /// </summary>
        private static JointInfo GetJointPlanar(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdePlanarJoint joint_ = joint as XdePlanarJoint;
            ji.frame = joint_.configurationTransform;
            return ji;
        }
        private static JointInfo GetJointCardan(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeCardanJoint joint_ = joint as XdeCardanJoint;
            ji.frame = joint_.configurationTransform;
            return ji;
        }
        private static JointInfo GetJointRectangular(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeRectangularJoint joint_ = joint as XdeRectangularJoint;
            ji.frame = joint_.configurationTransform;
            return ji;
        }
        private static JointInfo GetJointCubic(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeCubicJoint joint_ = joint as XdeCubicJoint;
            ji.frame = joint_.configurationTransform;
            return ji;
        }
        private static JointInfo GetJointLineOnPlane(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdeLineOnPlaneJoint joint_ = joint as XdeLineOnPlaneJoint;
            ji.frame = joint_.configurationTransform;
            return ji;
        }
        private static JointInfo GetJointPointOnPlane(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdePointOnPlaneJoint joint_ = joint as XdePointOnPlaneJoint;
            ji.frame = joint_.configurationTransform;
            return ji;
        }
        /// <summary>
        /// With hinge and cylindrical, one of the three types that copy both axis and center.
        /// </summary>
        private static JointInfo GetJointPointOnLine(XdeJoint joint)
        {
            JointInfo ji = GetJointBase(joint);
            XdePointOnLineJoint joint_ = joint as XdePointOnLineJoint;
            ji.frame = joint_.configurationTransform;
            ji.axis = joint_.axis;
            ji.center = joint_.center;
            return ji;
        }


        /// <summary>
        /// Adds a joint of one concrete type to go, writes from the info only the fields that type
        /// uses and returns the new component.
        /// </summary>
        public delegate XdeJoint CreateJointDelegate(GameObject go, JointInfo info);
        private static Dictionary<string, CreateJointDelegate> writers;
        /// <summary>
        /// Runs once before the first use of Swap; both tables list the same fourteen names, so
        /// every name accepted as a target also has a getter.
        /// </summary>
        static XdeJointSwapper()
        {

            Dictionary<string, GetJointInfoDelegate> _getters = new Dictionary<string, GetJointInfoDelegate>();
            _getters.Add("XdeFreeJoint", GetJointBase);
            _getters.Add("XdeFixedJoint", GetJointBase);
            _getters.Add("XdeHingeJoint", GetJointHinge);
            _getters.Add("XdePrismaticJoint", GetJointPrismatic);
            _getters.Add("XdeBallJoint", GetJointBall);
            _getters.Add("XdeHelicalJoint", GetJointHelical);
            _getters.Add("XdeCylindricalJoint", GetJointCylindrical);
            _getters.Add("XdePlanarJoint", GetJointPlanar);
            _getters.Add("XdeCardanJoint", GetJointCardan);
            _getters.Add("XdeRectangularJoint", GetJointRectangular);
            _getters.Add("XdeCubicJoint", GetJointCubic);
            _getters.Add("XdeLineOnPlaneJoint", GetJointLineOnPlane);
            _getters.Add("XdePointOnPlaneJoint", GetJointPointOnPlane);
            _getters.Add("XdePointOnLineJoint", GetJointPointOnLine);
            getters = _getters;

            Dictionary<string, CreateJointDelegate> _writers = new Dictionary<string, CreateJointDelegate>();
            _writers.Add("XdeFreeJoint", CreateFree);
            _writers.Add("XdeFixedJoint", CreateFixed);
            _writers.Add("XdeHingeJoint", CreateHinge);
            _writers.Add("XdePrismaticJoint", CreatePrismatic);
            _writers.Add("XdeBallJoint", CreateBall);
            _writers.Add("XdeHelicalJoint", CreateHelical);
            _writers.Add("XdeCylindricalJoint", CreateCylindrical);
            _writers.Add("XdePlanarJoint", CreatePlanar);
            _writers.Add("XdeCardanJoint", CreateCardan);
            _writers.Add("XdeRectangularJoint", CreateRectangular);
            _writers.Add("XdeCubicJoint", CreateCubic);
            _writers.Add("XdeLineOnPlaneJoint", CreateLineOnPlane);
            _writers.Add("XdePointOnPlaneJoint", CreatePointOnPlane);
            _writers.Add("XdePointOnLineJoint", CreatePointOnLine);

            writers = _writers;
        }

        /// <summary>
        /// The bodies are the only fields every type shares, so each writer calls this first.
        /// </summary>
        private static void WriteJointBase(XdeJoint j,JointInfo ji)
        {
            j.parentBody = ji.parent;
            j.childBody = ji.child;
        }

        private static XdeJoint CreateFree(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeFreeJoint>();
            WriteJointBase(j, ji);
            return j;
        }
        private static XdeJoint CreateFixed(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeFixedJoint>();
            WriteJointBase(j, ji);
            return j;
        }
        /// <summary>
        /// Example: swapping a prismatic joint to a hinge copies frame and axis, but the prismatic
        /// getter never sets center, so the new hinge gets Vector3.zero.
        /// </summary>
        private static XdeJoint CreateHinge(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeHingeJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            j.center = ji.center;
            return j;
        }
        private static XdeJoint CreatePrismatic(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePrismaticJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            return j;
        }
        private static XdeJoint CreateBall(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeBallJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.center = ji.center;
            return j;
        }
        private static XdeJoint CreateHelical(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeHelicalJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            return j;
        }
        private static XdeJoint CreateCylindrical(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeCylindricalJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            j.center = ji.center;
            return j;
        }
        /// <summary>
        /// Only the frame is written here; any axis or center read from the old joint is discarded.
        /// </summary>
        private static XdeJoint CreatePlanar(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePlanarJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateCardan(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeCardanJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateRectangular(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeRectangularJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateCubic(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeCubicJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateLineOnPlane(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeLineOnPlaneJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreatePointOnPlane(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePointOnPlaneJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreatePointOnLine(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePointOnLineJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            j.center = ji.center;
            return j;
        }

        /// <summary>
        /// Only the target name is checked against the table; an old joint of an unlisted type is
        /// still swapped, keeping just its parent and child bodies. Swapping to the same type
        /// rebuilds the component from the copied fields.
        /// </summary>
        public static void Swap(XdeJoint oJoint,string newJointName)
        {
            if(!writers.ContainsKey(newJointName))
            {
                Debug.LogWarning("Joint Swap : Joint type <" + newJointName + "> unsupported");
                return;
            }
            string oJointName = oJoint.GetType().Name;
            GetJointInfoDelegate getter = GetJointBase;
            if (getters.ContainsKey(oJointName))
            {
                getter = getters[oJointName];
            }
            // Read before anything is destroyed, since the getter needs the live old component.
            JointInfo ji = getter(oJoint);

            GameObject go = oJoint.gameObject;
            // Any joint monitor on the GameObject blocks the swap, whichever joint it watches;
            // nothing has changed yet, so the early return leaves the object as it was.
            foreach (var behaviour in go.GetComponents<Behaviour>())
            {
                if(behaviour is XdeUnitJointMonitor || behaviour is XdeUnitJointPositionMonitor)
                {
                    Debug.LogWarning("JointSwap : A component depends on the joint, can't perform remove operation ");
                    return;
                }
            }

            // DestroyImmediate removes the old joint at once instead of at the end of the frame,
            // so it is gone when the writer adds the new component to the same GameObject.
            UnityEngine.Object.DestroyImmediate(oJoint);
            // The new joint returned by the writer is discarded; callers get no reference to it.
            writers[newJointName](go,ji);

        }
    }
}
