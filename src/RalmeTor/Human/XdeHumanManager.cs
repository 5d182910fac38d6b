using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using XdeNetwork;
using RalmeTor.Core;

namespace RalmeTor.Human
{
    /// <summary>
    /// Creates and drives the human users of a scene, one XdeHumanUser each: its prefab is
    /// instantiated under the manager, then configured (morphology from height and mass, tracking
    /// device, collision group, contact material, owner client), and at run time calibrated,
    /// attached to and detached from its tracker. Needs an XdeRPCApi beside it (see HumanChecker).
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde Human Manager")]
    public class XdeHumanManager : MonoBehaviour
    {
        public List<XdeHumanUser> users = new List<XdeHumanUser>();

        public void AddUser()
        {
            users.Add(new XdeHumanUser());
        }

        /// <summary>
        /// Removes the last user and its instance.
        /// </summary>
        public void RemoveUser()
        {
            if (users.Count == 0)
                return;
            DeleteUser(users.Count - 1);
            users.RemoveAt(users.Count - 1);
        }

        /// <summary>
        /// Instantiates the user's prefab under the manager, replacing an earlier instance.
        /// </summary>
        public void CreateUser(int i)
        {
            XdeHumanUser user = users[i];
            if (user.prefab == null)
            {
                Debug.LogWarning(name + ": user " + i + " has no prefab");
                return;
            }
            DeleteUser(i);
            user.instance = Instantiate(user.prefab, transform);
            user.instance.name = user.prefab.name + "_" + i;
        }

        public void DeleteUser(int i)
        {
            XdeHumanUser user = users[i];
            if (user.instance == null)
                return;
            if (Application.isPlaying)
                Destroy(user.instance);
            else
                DestroyImmediate(user.instance);
            user.instance = null;
        }

        /// <summary>
        /// Writes the user's settings into its instance: morphological parameters (stature from
        /// height, mass), the device of its trackers, the collision group of its bodies, the
        /// contact material of its skeletons and the owner client of its identities.
        /// </summary>
        public void ConfigureUser(int i)
        {
            XdeHumanUser user = users[i];
            if (user.instance == null)
                return;
            foreach (var parameters in user.instance.GetComponentsInChildren<XdeMorphologicalParameters>(true))
            {
                if (user.height > 0)
                    parameters.stature = user.height;
                if (user.mass > 0)
                    parameters.mass = user.mass;
            }
            if (user.device != null)
                foreach (var tracker in user.instance.GetComponentsInChildren<XdeSkeletonTracker>(true))
                    tracker.device = user.device;
            if (user.collisionGroup != null)
                foreach (var body in user.instance.GetComponentsInChildren<XdeRigidBody>(true))
                    if (!body.collisionGroups.Contains(user.collisionGroup))
                        body.collisionGroups.Add(user.collisionGroup);
            foreach (var skeleton in user.instance.GetComponentsInChildren<XdeSkeleton>(true))
                skeleton.contactMaterial = user.contactMaterial;
            if (!string.IsNullOrEmpty(user.clientId))
                foreach (var identity in user.instance.GetComponentsInChildren<XdeIdentity>(true))
                    identity.clientId = user.clientId;
        }

        /// <summary>
        /// Gives the identities of the user's instance their network ids.
        /// </summary>
        public void ActivateIdentities(int i)
        {
            if (users[i].instance != null)
                XdeIdentity.ActivateLocalIdentities(users[i].instance);
        }

        public async void UpdateUserAsync(int i)
        {
            await UpdateUserMorphologyAsync(i);
        }

        /// <summary>
        /// Rebuilds the morphology of every humanoid of the user from its parameters.
        /// </summary>
        public async Task UpdateUserMorphologyAsync(int i)
        {
            if (users[i].instance == null)
                return;
            foreach (var humanoid in users[i].instance.GetComponentsInChildren<XdeHumanoid>())
                await humanoid.UpdateMorphologyAsync();
        }

        /// <summary>
        /// Adds a PD controller to every serial hinge joint of the user that has none.
        /// </summary>
        public void CreateJointControllers(int i)
        {
            if (users[i].instance == null)
                return;
            foreach (var joint in users[i].instance.GetComponentsInChildren<XdeSerialHinge>(true))
            {
                if (joint.GetComponent<XdeSerialHingePDController>() != null)
                    continue;
                var controller = joint.gameObject.AddComponent<XdeSerialHingePDController>();
                controller.targetJoint = joint;
            }
        }

        public void DeleteJointControllers(int i)
        {
            if (users[i].instance == null)
                return;
            foreach (var controller in users[i].instance.GetComponentsInChildren<XdeSerialHingePDController>(true))
            {
                if (Application.isPlaying)
                    Destroy(controller);
                else
                    DestroyImmediate(controller);
            }
        }

        public async void CalibrateUser(int i)
        {
            foreach (var tracker in Trackers(i))
                await tracker.CalibrateRotationOffsets();
        }

        public async void AttachUser(int i)
        {
            foreach (var tracker in Trackers(i))
                await tracker.AttachAsync();
        }

        public async void DetachUser(int i)
        {
            foreach (var tracker in Trackers(i))
                await tracker.DetachAsync();
        }

        private XdeSkeletonTracker[] Trackers(int i)
        {
            return users[i].instance != null ? users[i].instance.GetComponentsInChildren<XdeSkeletonTracker>() : new XdeSkeletonTracker[0];
        }
    }
}
