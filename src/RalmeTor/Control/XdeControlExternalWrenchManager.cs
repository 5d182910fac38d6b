using System;
using System.Collections.Generic;
using UnityEngine;

using xde.unity.math;
using xde.control;
using xde.control.serialisation;
using RalmeTor.Core;

namespace RalmeTor.Control
{
    /// <summary>
    /// A manager for the external wrenches of a rigid body
    /// </summary>
    public class XdeControlExternalWrenchManager : MonoBehaviour
    {
        public XdeControlEfforts efforts;

        protected XdeScene xdeScene;

        [Serializable]
        public class ExternalWrench
        {
            public XdeControlEfforts efforts;
            public XdeControlEfforts.XdeControlWrench wrench;
            public XdeControlExternalWrenchViewer viewer;
            public XdeControlExternalLoad load;

            /// <summary>
            /// Refreshes the Ids of the viewer and load
            /// </summary>
            public void RefreshIds()
            {
                // Ids are positions in efforts.extWrench, so they change whenever an earlier
                // wrench is removed; RefreshWrenchIds must follow every removal.
                int id = efforts.extWrench.IndexOf(wrench);
                viewer.extWrenchId = id;

                if (load != null)
                    load.extWrenchId = id;
            }
        }

        protected void Awake()
        {
            xdeScene = XdeScene.Instance;
        }

        /// <summary>
        /// Runs in step with efforts.extWrench when all changes go through this manager; the
        /// indexes here and there differ if wrenches are added elsewhere.
        /// </summary>
        protected List<ExternalWrench> externalWrenches = new List<ExternalWrench>();

        /// <summary>
        /// The number of external wrenches
        /// </summary>
        public int ExternalWrenchesCount
        {
            get { return externalWrenches.Count; }
        }

        /// <summary>
        /// Adds an external wrench to the body
        /// The wrench is expressed in world and is a force/torque couple.
        /// Optionnaly, the torque can be expressed at an offset on the body.
        /// </summary>
        public void AddExternalWrench(XdeRigidBody body, Vector3 bodyOffset, float viewerMaxForce = 50.0f)
        {
            //add an external wrench frame to the body
            GameObject wrenchBone = new GameObject(body.name + "_extWrench");
            // The frame is a child of the body, so bodyOffset is in the body's local axes and
            // moves with the body.
            wrenchBone.transform.parent = body.transform;
            Displacement localDisp = new Displacement(bodyOffset, Quaternion.identity);
            localDisp.ToTransformLocal(wrenchBone.transform);
            XdeControlEfforts.XdeControlWrench wrench = new XdeControlEfforts.XdeControlWrench(body, default(xde.unity.math.Wrench), wrenchBone.transform);
            efforts.extWrench.Add(wrench);
            // Valid only because the wrench was just appended at the end of the list.
            int wrenchId = efforts.extWrench.Count - 1;
            // While running, the engine must be told about the new body list; when stopped, this
            // happens at start.
            if (xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                efforts.UpdateExtWrenchBodies();
            } 

            //add display for the control effort
            GameObject display = GameObject.Instantiate((GameObject)Resources.Load("ControlArrow"));
            display.transform.parent = body.transform;
            display.transform.localPosition = Vector3.zero;
            display.transform.localRotation = Quaternion.identity;
            display.transform.localScale = 0.02f * Vector3.one;

            //add external wrench viewer
            XdeControlExternalWrenchViewer viewer = this.efforts.gameObject.AddComponent<XdeControlExternalWrenchViewer>();
            viewer.efforts = efforts;
            viewer.extWrenchId = wrenchId;
            viewer.maxForce = viewerMaxForce;
            viewer.maxScale = 0.4f;
            // Forces are stored negated, so the viewer shows the opposite to display the force the
            // user set.
            viewer.showOpposite = true;
            viewer.forceDisplay = display.transform;

            //add the wrench template
            ExternalWrench newWrench = new ExternalWrench();
            newWrench.wrench = wrench;
            newWrench.viewer = viewer;
            newWrench.load = null;
            newWrench.efforts = efforts;
            externalWrenches.Add(newWrench);
        }

        /// <summary>
        /// Removes an external wrench to the body
        /// </summary>
        public void RemoveExternalWrench(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return;

            XdeControlEfforts.XdeControlWrench wrench = externalWrenches[wrenchId].wrench;
            XdeControlExternalWrenchViewer viewer = externalWrenches[wrenchId].viewer;
            
            // Order matters: the frame and the arrow go before the wrench is taken out, and the
            // ids are refreshed only after both lists have shrunk. A load component on the frame
            // is destroyed with it.
            DestroyImmediate(wrench.frame.gameObject);
            DestroyImmediate(viewer.forceDisplay.gameObject);
            // List.Remove takes out the first matching reference only.
            efforts.extWrench.Remove(wrench);
            externalWrenches.RemoveAt(wrenchId);
            DestroyImmediate(viewer);
            RefreshWrenchIds();

            if (xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                efforts.UpdateExtWrenchBodies();
            }
        }

        /// <summary>
        /// Switches the attached body
        /// </summary>
        public void SwitchBody(int wrenchId, XdeRigidBody body, Vector3 bodyOffset)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return;

            //change the frame
            XdeControlEfforts.XdeControlWrench wrench = externalWrenches[wrenchId].wrench;
            wrench.body = body;
            // Parenting keeps the world pose, so ToTransformLocal must follow to place the frame
            // at the new offset.
            wrench.frame.parent = body.transform;
            Displacement localDisp = new Displacement(bodyOffset, Quaternion.identity);
            localDisp.ToTransformLocal(wrench.frame);

            //change the display
            Transform forceDisplay = externalWrenches[wrenchId].viewer.forceDisplay;
            forceDisplay.parent = body.transform;

            //re-register the wrenches with the control manager 
            if (xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                efforts.UpdateExtWrenchBodies();
            }
        }

        /// <summary>
        /// Adds an external load to the external wrench
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public void AddExternalLoad(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return;

            // Added on the frame object; mass starts at 0 so no force is applied until it is set.
            XdeControlExternalLoad load = externalWrenches[wrenchId].wrench.frame.gameObject.AddComponent<XdeControlExternalLoad>();
            load.efforts = efforts;
            load.mass = 0.0f;
            externalWrenches[wrenchId].load = load;

            // Gives the new load its wrench id.
            RefreshWrenchIds();
        }

        /// <summary>
        /// Removes the external load from the external wrench
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public void RemoveExternalLoad(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return;

            // Between load removal and the next change, the wrench keeps the last force the load
            // wrote.
            DestroyImmediate(externalWrenches[wrenchId].load);
            externalWrenches[wrenchId].load = null;
        }
        #region Utils
        protected void RefreshWrenchIds()
        {
            for (int i = 0; i < externalWrenches.Count; i++)
            {
                externalWrenches[i].RefreshIds();
            }
        }
        #endregion
        #region public interface
        /// <summary>
        /// Retrieves the body where the wrench is applied
        /// </summary>
        /// <param name="wrenchId"></param>
        public XdeRigidBody GetBody(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return null;

            return externalWrenches[wrenchId].wrench.body;
        }

        /// <summary>
        /// Retrieves an external wrench center
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public Vector3 GetEffortCenter(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return Vector3.zero;

            Transform frameTransform = externalWrenches[wrenchId].wrench.frame;            
            // Local to the parent body, matching what SetEffortCenter writes.
            return Displacement.FromTransformLocal(frameTransform).position;
        }

        /// <summary>
        /// Retrieves an external wrench force value mapped from the ext storage part
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public Vector3 GetEffortForce(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return Vector3.zero;

            Vector3 force = externalWrenches[wrenchId].wrench.wrench.force;
            // Stored values are the negated force; this returns the force as the user set it, and
            // SetEffortForce negates it again.
            force = -force;
            return force;
        }

        /// <summary>
        /// Sets an external wrench center
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public void SetEffortCenter(int wrenchId, UnityEngine.Vector3 center)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return;

            Transform frameTransform = externalWrenches[wrenchId].wrench.frame;
            Displacement disp = new Displacement(center, Quaternion.identity);
            disp.ToTransformLocal(frameTransform);
        }

        /// <summary>
        /// Sets an external wrench force mapped into the ext storage values
        /// </summary>
        /// <param name="wrenchId"></param>
        /// <param name="force"></param>
        public void SetEffortForce(int wrenchId, UnityEngine.Vector3 force)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return;

            externalWrenches[wrenchId].wrench.wrench.force = -force;
        }

        /// <summary>
        /// Checks if a wrench is load dependent
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public bool IsExternalWrenchLoad(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return false;

            return externalWrenches[wrenchId].load != null;
        }

        /// <summary>
        /// Gets the load dependent mass
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public float GetLoadMass(int wrenchId)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return 0.0f;

            XdeControlExternalLoad load = externalWrenches[wrenchId].load;
            if (load != null)
                return load.mass;
            else
                return 0.0f;
        }

        /// <summary>
        /// Sets the load dependent mass
        /// </summary>
        /// <param name="wrenchId">The external wrench</param>
        public void SetLoadMass(int wrenchId, float mass)
        {
            if (wrenchId < 0 || wrenchId >= externalWrenches.Count)
                return;

            XdeControlExternalLoad load = externalWrenches[wrenchId].load;
            if (load != null)
                load.mass = mass;
        }
        #endregion
    }
}
